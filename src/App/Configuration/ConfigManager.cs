/*
 * Keeps one ConfigEntry per key type, fills it with XmlSection objects read from disk, bundles, a
 * content list or raw bytes, and answers typed lookups by matching each section's runtime type.
 * Register creates an entry and loads it once; Load always reloads. In the editor ForceLoad reads
 * the entry's folder, taking protobuf files first during play and skipping XML files listed as
 * converted. In a player it reads the named bundle and then the content list, using live data in
 * place of a packed file when LiveAssets returns some. Save writes sections back, and only in the
 * editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using App2;
using Core;
using Startup;

namespace App.Configuration {

	public class ConfigManager {

		private static ConfigManager instance;

		private Dictionary<Type, ConfigEntry> entries = new Dictionary<Type, ConfigEntry>();

		///////////////////////////////////////////////////////////////////////////

		public static ConfigManager Instance {
			get { return instance ?? (instance = new ConfigManager()); }
		}

		public void Load<T>(string path, string bundleName = null, string contentListPath = null, bool logErrors = true) {
			Register<T>(path, bundleName, contentListPath, logErrors, true);
		}

		public T GetSection<T>(Type configType) where T : XmlSection {
			return GetSection<T>(configType, true);
		}

		public bool HasSection<T>(Type configType) where T : XmlSection {
			return GetSection<T>(configType, false) != null;
		}

		/// <summary>
		/// Feeds the UTF-8 bytes of text to ContentHash in a single update and returns its digest.
		/// </summary>
		public static byte[] ComputeHash(string text) {
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			ContentHash hash = new ContentHash();
			hash.Update(bytes);
			return hash.Digest();
		}

		public bool IsRegistered<T>() {
			return entries.ContainsKey(typeof(T));
		}

		/// <summary>
		/// The first call for a T stores all three sources and loads at once, whatever reload says.
		/// Later calls load again only when reload is true, and then take only the new path, so
		/// bundle name and content list keep their first values. With reload false a later call
		/// does nothing, which lets callers register on every access.
		/// </summary>
		public void Register<T>(string path, string bundleName = null, string contentListPath = null, bool logErrors = true, bool reload = false) {
			ConfigEntry entry;
			if (!entries.TryGetValue(typeof(T), out entry)) {
				entry = new ConfigEntry() { Path = path, BundleName = bundleName, ContentListPath = contentListPath };
				entries.Add(typeof(T), entry);
				ForceLoad(entry, logErrors);
				return;
			}
			if (reload) {
				entry.Path = path;
				ForceLoad(entry, logErrors);
			}
		}

		/// <summary>
		/// An entry made here has no sources, so a later Register for the same T without reload
		/// finds it and loads no files. Sections already held are replaced by those parsed from
		/// data.
		/// </summary>
		public void LoadFromBytes<T>(IEnumerable<byte[]> data, bool logErrors = true) {
			ConfigEntry entry;
			if (!entries.TryGetValue(typeof(T), out entry)) {
				entry = new ConfigEntry();
				entries.Add(typeof(T), entry);
			}
			LoadFromBytes(entry, data, logErrors);
		}

		public void Save<T>(XmlSection section) {
			if (!UnityEngine.Application.isEditor) {
				return;
			}

			ConfigEntry entry;
			if (!entries.TryGetValue(typeof(T), out entry)) {
				Logger.Error("ConfigManager.Save<" + typeof(T).Name + "> failed, config not initialized (Load must be called before)", null);
				return;
			}

			// A held section of the same or a derived type counts as existing, and the new section
			// replaces the first such match.
			SectionEntry sectionEntry = GetSectionEntry(typeof(T), section.GetType());
			// With no match a new XML file is written into the entry's folder and kept in memory,
			// e.g. path Assets/AppConfig and type name N give Assets/AppConfig/N.xml.
			if (sectionEntry == null) {
				string xmlPath = entry.Path + "/" + XmlTools.GetXmlTypeName(section.GetType()) + ".xml";
				XmlTools.SaveXml(xmlPath, section);
				entry.Sections.Add(new SectionEntry() { XmlPath = xmlPath, Section = section });
				return;
			}

			sectionEntry.Section = section;
			// Sections read from a protobuf file during play have both paths, so both copies are
			// rewritten. Sections from bundles, content lists or bytes have neither and change
			// only in memory.
			if (!string.IsNullOrEmpty(sectionEntry.StoragePath)) {
				byte[] bytes = ProtobufSerializer.Serialize(section);
				Logger.WriteAllBytes(sectionEntry.StoragePath, bytes);
			}
			if (!string.IsNullOrEmpty(sectionEntry.XmlPath)) {
				XmlTools.SaveXml(sectionEntry.XmlPath, section);
			}
		}

		///////////////////////////////////////////////////////////////////////////

		private void ForceLoad(ConfigEntry entry, bool logErrors = true) {
			// Clearing first makes a reload replace the sections instead of adding to them.
			entry.Sections.Clear();

			// The editor reads only the folder at entry.Path; bundle name and content list are not
			// consulted there.
			if (UnityEngine.Application.isEditor) {
				LoadFromFileSystem(entry, logErrors);
				return;
			}

			// In a player the bundle and the content list are both read when set, and their
			// sections are added in that order.
			if (entry.BundleName != null) {
				ResourceLoader loader = SceneState.TickGuarded<ResourceLoader>();
				string[] fileNames = loader.GetBundleFileNames(entry.BundleName, logErrors);
				if (fileNames == null) {
					Logger.Error("ConfigManager.ForceLoad failed, could not obtain content of bundle " + entry.BundleName, null);
				} else {
					foreach (string fileName in fileNames) {
						// Non-null bytes from LiveAssets are used instead of the bundle's copy of
						// that file.
						byte[] liveData = LiveAssets.OnBundleLoadFailed(fileName);
						ContentSource source;
						if (liveData != null) {
							source = new BytesContentSource(fileName, liveData, logErrors);
						} else {
							source = new BundleContentSource(fileName, logErrors, null);
						}
						// Files that fail to load give null and are dropped without adding an
						// entry.
						XmlSection section = LoadSection(source);
						if (section != null) {
							entry.Sections.Add(new SectionEntry() { Section = section });
						}
					}
				}
			}

			if (entry.ContentListPath != null) {
				// The content list names resources; each is loaded like a bundle file, but from
				// resources when no live data exists.
				XmlAssetBundleContent content = XmlTools.LoadXml<XmlAssetBundleContent>(entry.ContentListPath, true);
				if (content != null) {
					foreach (string name in content.Names) {
						byte[] liveData = LiveAssets.OnBundleLoadFailed(name);
						ContentSource source;
						if (liveData != null) {
							source = new BytesContentSource(name, liveData, logErrors);
						} else {
							source = new ResourceContentSource(name, logErrors);
						}
						XmlSection section = LoadSection(source);
						if (section != null) {
							entry.Sections.Add(new SectionEntry() { Section = section });
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when nothing matches, and logs that only when logErrors is true, which lets
		/// HasSection probe. An unregistered config still logs in GetSectionEntry either way.
		/// </summary>
		private T GetSection<T>(Type configType, bool logErrors) where T : XmlSection {
			SectionEntry entry = GetSectionEntry(configType, typeof(T));
			if (logErrors && entry == null) {
				Logger.Error("ConfigManager.GetSectionEntry: Section " + typeof(T).Name + " not found", null);
			}
			return entry == null ? null : entry.Section as T;
		}

		private SectionEntry GetSectionEntry(Type configType, Type sectionType) {
			ConfigEntry entry;
			if (!entries.TryGetValue(configType, out entry)) {
				Logger.Error("ConfigManager.GetSectionEntry(" + configType.Name + ") failed, config not loaded", null);
				return null;
			}

			// Matching is by assignability, so asking for a base type returns a derived section;
			// asking for XmlSection matches every held section. Order is load order, the first
			// match wins, and duplicates only produce a warning.
			List<SectionEntry> matches = entry.Sections.Where(x => sectionType.IsAssignableFrom(x.Section.GetType())).ToList();
			if (matches.Count <= 0) {
				return null;
			}
			if (matches.Count > 1) {
				string folder = configType.ToString();
				if (configType == typeof(AppConfigLoader)) {
					folder = AppConfigLoader.AppConfigPath;
				}
				Logger.Warning("Found mutliple xml sections of the type " + sectionType + ". Make sure there is no copy of a file in the " + folder + " folder.", null);
			}
			return matches[0];
		}

		private void LoadFromBytes(ConfigEntry entry, IEnumerable<byte[]> data, bool logErrors) {
			entry.Sections.Clear();
			foreach (byte[] bytes in data) {
				XmlSection section = XmlTools.LoadXmlFromString(Encoding.UTF8.GetString(bytes), null, logErrors, null) as XmlSection;
				if (section != null) {
					entry.Sections.Add(new SectionEntry() { Section = section });
				}
			}
		}

		private void LoadFromFileSystem(ConfigEntry entry, bool logErrors = true) {
			if (!UnityEngine.Application.isEditor) {
				Logger.Error("ConfigApp.LoadFromFileSystem('" + entry.Path + "') can only be called in the editor mode", null);
				return;
			}

			// A missing folder logs the path and then asserts only when logErrors is true, because
			// the assert condition reduces to !logErrors.
			if (!Directory.Exists(entry.Path)) {
				Logger.Error(entry.Path);
				Logger.Assert(Directory.Exists(entry.Path) || !logErrors, "ConfigApp.LoadFromFileSystem('" + entry.Path + "'): Path does not exist");
				return;
			}

			// During play protobuf files are read first and remember both their own path and the
			// XML path they map to, for Save.
			if (UnityEngine.Application.isPlaying) {
				foreach (string file in Logger.GetFiles(entry.Path, false).Where(x => IsProtobufFile(x))) {
					XmlSection section = ProtobufSerializer.Deserialize<XmlSection>(new FileContentSource(file, logErrors));
					if (section != null) {
						entry.Sections.Add(new SectionEntry() { Section = section, StoragePath = file, XmlPath = ProtobufSerializer.GetXmlPath(file) });
					}
				}
			}

			// During play, XML files in ProtobufSerializer's converted list are skipped; outside
			// play every XML file in the folder is read.
			foreach (string file in Logger.GetFiles(entry.Path, false).Where(x => IsXmlFile(x))) {
				if (UnityEngine.Application.isPlaying && ProtobufSerializer.GetConvertedXmlPaths().Contains(file)) {
					continue;
				}
				XmlSection section = XmlTools.LoadXml<XmlSection>(file, logErrors);
				if (section == null) {
					continue;
				}
				entry.Sections.Add(new SectionEntry() { Section = section, XmlPath = file });
			}
		}

		private XmlSection LoadSection(ContentSource source) {
			// The extension check here is case-sensitive, unlike IsProtobufFile. Other sources are
			// read as text and parsed as XML with errors logged, and text that cannot be read
			// gives null.
			if (source.Path.EndsWith(".protobuf.bytes")) {
				return ProtobufSerializer.Deserialize<XmlSection>(source);
			}
			string text = source.ReadText();
			if (text == null) {
				return null;
			}
			return XmlTools.LoadXmlFromString(text, null, true, null) as XmlSection;
		}

		private static bool IsProtobufFile(string path) {
			return path.EndsWith(".protobuf.bytes", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsXmlFile(string path) {
			return path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase);
		}

		///////////////////////////////////////////////////////////////////////////

		private class ConfigEntry {
			public string BundleName;
			public string ContentListPath;
			public string Path;
			public List<SectionEntry> Sections = new List<SectionEntry>();
		}

		/// <summary>
		/// StoragePath and XmlPath are set only for sections read from disk in the editor or newly
		/// saved there; both tell Save where to write, and when both are null a save changes memory
		/// only.
		/// </summary>
		private class SectionEntry {
			public string StoragePath;
			public XmlSection Section;
			public string XmlPath;
		}
	}
}
