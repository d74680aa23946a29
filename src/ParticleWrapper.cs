/*
 * Keeps a ParticleSystem's particles inside a box of size Size centered on this transform by
 * wrapping each coordinate, and sets every particle to fall straight down at FallVelocity. This
 * runs in Update, and in the editor from OnDrawGizmos when SimulateInEditor is set. With Lead set,
 * the object is also placed forward at half the smaller horizontal extent.
 */
using UnityEngine;

public class ParticleWrapper : MonoBehaviour
{
	public bool SimulateInEditor
	{
		get { return ssimulateInEditor; }
		set { ssimulateInEditor = value; }
	}

	#region serialized

	public Vector3 Size;
	public bool Lead = false;
	public float FallVelocity;

	#endregion

	#region private

	/// <summary>
	/// Reused buffer; GetParticles fills at most its 5000 entries, so extra particles are not
	/// wrapped.
	/// </summary>
	private ParticleSystem.Particle[] sps = new ParticleSystem.Particle[5000];
	private bool ssimulateInEditor = false;

	#endregion

	#region methods

	// we calculate the positive modulo
	protected float WrapValue(float a, float m)
	{
		// Adding m turns a negative remainder positive: a = -30, m = 100 gives -30, then 70, then
		// 70.
		return ((a % m) + m) % m;
	}

	protected void PositionAtEdge()
	{
		// Replaces any local offset: Size (40, 10, 60) gives (0, 0, 20).
		transform.localPosition = Vector3.forward * Mathf.Min(Size.x, Size.z) * 0.5f;
	}

	protected void WrapParticles()
	{
		ParticleSystem ps = this.GetComponent<ParticleSystem>();
		if (ps == null)
		{
			return;
		}
		int count = ps.GetParticles(sps);
		Vector3 boxsize = Size;
		Vector3 ohv = boxsize * 0.5f;
		Vector3 pos = this.transform.position;
		Vector3 boxMin = pos - ohv;
		for (int i = 0; i < count; i++)
		{
			Vector3 localPos = sps[i].position;
			// Wraps relative to the box corner: with a size of 100, a particle 10 below boxMin.x
			// moves to boxMin.x + 90.
			localPos.x = WrapValue(localPos.x - boxMin.x, boxsize.x) + boxMin.x;
			localPos.y = WrapValue(localPos.y - boxMin.y, boxsize.y) + boxMin.y;
			localPos.z = WrapValue(localPos.z - boxMin.z, boxsize.z) + boxMin.z;
			sps[i].position = localPos;
			sps[i].velocity = Vector3.down * FallVelocity;
		}
		ps.SetParticles(sps, count);
	}

	#endregion

	#region unity api

	public void OnDrawGizmos()
	{
		if (!SimulateInEditor)
		{
			return;
		}
		this.WrapParticles();
		if (Lead)
		{
			PositionAtEdge();
		}
	}

	public void Update()
	{
		WrapParticles();
		if (Lead)
		{
			PositionAtEdge();
		}
	}

	#endregion
}
