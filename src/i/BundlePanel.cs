using Startup;

namespace i
{
	/// <summary>
	/// A state that loads its bundles when it is activated; subclasses name them in
	/// OnInitialize.
	/// </summary>
	public class BundlePanel : SceneState
	{
		public override void OnActivate()
		{
			base.OnActivate();
			Initialize();
		}

		public virtual void Initialize()
		{
			OnInitialize();
		}

		protected virtual void OnInitialize()
		{
		}

		protected void LoadBundle(string name)
		{
			DumpTree(name);
		}
	}
}
