using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App.Configuration;
using Startup;

namespace ClientUpdate {

	/// <summary>
	/// The list of client versions from the update server: which bundles changed in which version,
	/// which versions are mandatory and which need a new client.
	/// </summary>
	public class VersionHistory {

		private List<XmlVersion> versions = new List<XmlVersion>();

		public VersionHistory() {
		}

		/// <summary>
		/// Reads a cached history file as it was downloaded (compressed).
		/// </summary>
		public VersionHistory(string path) : this(BundleCompression.A(File.ReadAllBytes(path))) {
		}

		/// <summary>
		/// Parses the uncompressed XML; throws when it is not a version history.
		/// </summary>
		public VersionHistory(byte[] data) {
			XmlVersionHistory history = XmlTools.LoadXmlFromString(Encoding.UTF8.GetString(data), typeof(XmlVersionHistory), true) as XmlVersionHistory;
			if (history == null || history.Versions == null) {
				throw new Core.Ep("invalid version history");
			}
			this.versions.AddRange(history.Versions.Where(x => x != null).OrderBy(x => x.Id));
		}

		/// <summary>
		/// Adds a version for the running build, used when no history could be loaded.
		/// </summary>
		public void A(bool mandatory, bool mainBundle, XmlBundle[] bundles) {
			this.versions.Add(new XmlVersion {
				Id = SceneState.TickGuarded<AppConfig>().Wq.MainBundleVersion,
				Mandatory = mandatory,
				MainBundle = mainBundle,
				Bundles = bundles ?? new XmlBundle[0]
			});
			this.versions = this.versions.OrderBy(x => x.Id).ToList();
		}

		/// <summary>
		/// The latest version, or null for an empty history.
		/// </summary>
		public XmlVersion A() {
			return this.versions.Count == 0 ? null : this.versions[this.versions.Count - 1];
		}

		/// <summary>
		/// The highest mandatory version id, 0 when none is mandatory.
		/// </summary>
		public int B() {
			return this.versions.Where(x => x.Mandatory).Select(x => x.Id).DefaultIfEmpty(0).Max();
		}

		/// <summary>
		/// The highest version id that needs a new client, 0 when there is none.
		/// </summary>
		public int a() {
			return this.versions.Where(x => x.MainBundle).Select(x => x.Id).DefaultIfEmpty(0).Max();
		}

		/// <summary>
		/// Names of all bundles defined up to the given version.
		/// </summary>
		public string[] A(int version) {
			return this.versions.Where(x => x.Id <= version && x.Bundles != null)
				.SelectMany(x => x.Bundles)
				.Select(x => x.Name)
				.Distinct()
				.ToArray();
		}

		/// <summary>
		/// The latest definition of a bundle; version is the id of the version that defines it
		/// (0 when the bundle is unknown).
		/// </summary>
		public XmlBundle A(string bundle, out int version) {
			return this.A(bundle, int.MaxValue, out version);
		}

		/// <summary>
		/// The definition of a bundle in the highest version not above maxVersion.
		/// </summary>
		public XmlBundle A(string bundle, int maxVersion, out int version) {
			version = 0;
			for (int i = this.versions.Count - 1; i >= 0; i--) {
				XmlVersion current = this.versions[i];
				if (current.Id > maxVersion || current.Bundles == null) {
					continue;
				}
				XmlBundle result = current.Bundles.FirstOrDefault(x => x.Name == bundle);
				if (result != null) {
					version = current.Id;
					return result;
				}
			}
			return null;
		}
	}
}
