using Startup;

namespace Ads
{
	/// <summary>
	/// The economy's state: registration on the shop server (aIU), running (q, a), its serialized
	/// state (r, f), the initial inventory (R), currency text (A) and gift credits (a).
	/// EconomyBase implements it.
	/// </summary>
	public abstract class GO : SceneState
	{
		/// <summary>
		/// Set once the shop server answered the handshake.
		/// </summary>
		public bool aIU;

		public abstract string r();

		public abstract ItemCounts R();

		public abstract void f(string serializedState);

		public abstract bool q();

		public abstract void a(bool running);

		public abstract string A(int amount, bool addSign);

		public abstract int a(int type, int value, int level);
	}
}
