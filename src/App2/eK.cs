using System.Text;
using App.Configuration;

namespace App2
{
	/// <summary>
	/// Ids made from text.
	/// </summary>
	public static class eK
	{
		/// <summary>
		/// The hex digest of the text's UTF-8 bytes.
		/// </summary>
		public static string A(string text)
		{
			ContentHash hash = new ContentHash();
			hash.Update(Encoding.UTF8.GetBytes(text ?? string.Empty));
			StringBuilder builder = new StringBuilder();
			foreach (byte b in hash.Digest())
			{
				builder.Append(b.ToString("x2"));
			}
			return builder.ToString();
		}
	}
}
