namespace j
{
	/// <summary>
	/// What a store bridge answers to: one text per answer, fields split by ';' ("getProducts;...",
	/// "purchase;...", "error;").
	/// </summary>
	public interface jR
	{
		void a(string answer);
	}
}
