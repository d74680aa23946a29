namespace Gameplay
{
	/// <summary>
	/// Returns true when the mesh, with the given object transform, matches.
	/// </summary>
	public interface IMeshMatcher
	{
		/// <param name="transform">
		/// Object transform.
		/// </param>
		bool Matches( UnityEngine.Mesh mesh, UnityEngine.Transform transform );
	}
}
