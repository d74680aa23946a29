namespace Ads
{
	/// <summary>
	/// Base of the economy: initialized when first activated, and the GO members mapped onto the
	/// named ones.
	/// </summary>
	public abstract class EconomyBase : GO
	{
		private bool initialized;

		public bool Registered
		{
			get { return aIU; }
		}

		public override void OnActivate()
		{
			base.OnActivate();
			if (!initialized)
			{
				initialized = true;
				Initialize();
			}
		}

		public virtual void Initialize()
		{
		}

		public abstract void SetRunning(bool value);

		public abstract bool IsRunning();

		public abstract void LoadEconomyState(string serializedState);

		public abstract string SerializeState();

		public abstract ItemCounts GetInitialInventory();

		public abstract string FormatCurrency(int amount, bool addSign = false);

		/// <summary>
		/// The credits of gift type at level, without granting them.
		/// </summary>
		public abstract int GetArmorCount(int type, int amount = 0, int level = -1);

		/// <summary>
		/// Grants the credits of gift type at level once and returns them.
		/// </summary>
		public abstract int GetArmorCountByKey(int type, int value, int level);

		public override string r()
		{
			return SerializeState();
		}

		public override ItemCounts R()
		{
			return GetInitialInventory();
		}

		public override void f(string serializedState)
		{
			LoadEconomyState(serializedState);
		}

		public override bool q()
		{
			return IsRunning();
		}

		public override void a(bool running)
		{
			SetRunning(running);
		}

		public override string A(int amount, bool addSign)
		{
			return FormatCurrency(amount, addSign);
		}

		public override int a(int type, int value, int level)
		{
			return GetArmorCountByKey(type, value, level);
		}
	}
}
