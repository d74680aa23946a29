/*
 * Holds the names of bundles and scenes that failed or were skipped while loading, and formats the
 * failures as a multi-line report.
 */
using System.Text;

namespace App2
{
	public class LoadErrors
	{
		public string[] FailedBundles;

		public string[] FailedScenes;

		public string[] SkippedBundles;

		public string[] SkippedScenes;

		public LoadErrors()
		{
		}

		/// <summary>
		/// Only the failed lists are printed; the skipped lists are left out. A null or empty list
		/// also drops its heading, so with no failures the result is just "Loading failed\n".
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Loading failed\n");
			if (this.FailedBundles != null && this.FailedBundles.Length > 0)
			{
				stringBuilder.Append("--Failed bundles--\n");
				string[] failedBundles = this.FailedBundles;
				for (int i = 0; i < failedBundles.Length; i++)
				{
					string str = failedBundles[i];
					// Adding a char to a string puts each name on its own line.
					stringBuilder.Append(str + '\n');
				}
			}
			if (this.FailedScenes != null && this.FailedScenes.Length > 0)
			{
				stringBuilder.Append("--Failed scenes--\n");
				string[] failedScenes = this.FailedScenes;
				for (int j = 0; j < failedScenes.Length; j++)
				{
					string str2 = failedScenes[j];
					stringBuilder.Append(str2 + '\n');
				}
			}
			return stringBuilder.ToString();
		}
	}
}
