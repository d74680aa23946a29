using Startup;

namespace j
{
	/// <summary>
	/// A store bridge: lists products (Z), sells one (h) and answers the registered receiver
	/// through Callback. C() runs every frame while the bridge is in the tree.
	/// </summary>
	public abstract class jS : SceneState
	{
		// Command names of the bridge protocol.
		protected const string aXk = "init";
		protected const string aXl = "getProducts";
		protected const string aXL = "getProductsInfo";
		protected const string aXm = "purchase";
		protected const string aXK = "consumePurchases";
		protected const string aXn = "restorePurchases";

		protected jR aXO;

		public void Register(jR plugin)
		{
			A(plugin);
		}

		public virtual void A(jR plugin)
		{
			aXO = plugin;
		}

		/// <summary>
		/// The store ids of the products, ';'-separated.
		/// </summary>
		protected abstract string y();

		/// <summary>
		/// Lists the products; answered "getProducts;..." or "error;".
		/// </summary>
		public abstract void Z();

		/// <summary>
		/// Sells a product; answered "purchase;..." or "error;".
		/// </summary>
		public abstract void h(string productId);

		public virtual void C()
		{
		}

		/// <summary>
		/// Answers a bridge command without a store (null, with the answer in response) or returns
		/// the error text.
		/// </summary>
		protected virtual string A(string command, out string response, params string[] args)
		{
			response = null;
			return "unknown store command " + command;
		}

		public override void Tick()
		{
			base.Tick();
			C();
		}

		protected void Callback(string answer)
		{
			if (aXO != null)
			{
				aXO.a(answer);
			}
		}
	}
}
