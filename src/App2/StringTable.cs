/*
 * Keeps one static table of translated strings, stored in sheets that each carry attributes, and
 * answers lookups from the sheets compatible with a shared attribute dictionary. In the editor the
 * sheets are built by parsing spreadsheet XML files under Assets/Strings. Elsewhere they are
 * deserialized from Strings/Serialized.bytes, which Save writes from the sheets built in the
 * editor. Find searches compatible sheets first and then skin files, and Expand resolves [key]
 * references and the [empty], %0a and #n markers. Create or Reset must run before most static
 * members, because they use the instance without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using ProtoBuf;
using UnityEngine;

namespace App2
{
	public class StringTable
	{
		/// <summary>
		/// Raised when a required workbook node is missing. AddWorkbook catches it as Core.Ep, so a
		/// bad workbook is logged instead of thrown.
		/// </summary>
		private class WorkbookException : Core.Ep
		{
			public WorkbookException(string l) : base(l)
			{
			}
		}

		/// <summary>
		/// Searched in order after the sheets, and emptied by Reset.
		/// </summary>
		private List<SkinFile> skins = new List<SkinFile>();

		/// <summary>
		/// Filter values for IsCompatible, which Lookup and SetString also read and write. Reset
		/// carries this dictionary over to the new instance.
		/// </summary>
		private Dictionary<string, string> attributes = new Dictionary<string, string>();

		private const string ResourcePath = "Strings/Serialized.bytes";

		private const string AssetPath = "Assets/Strings/Serialized.bytes";

		private static StringTable instance;

		private StringSheetCollection sheets;

		/// <summary>
		/// Set for each workbook in AddWorkbook and used by every XPath query that names the "ss"
		/// prefix.
		/// </summary>
		private XmlNamespaceManager namespaceManager;

		/// <summary>
		/// Outside the editor, sheets is left null when the resource is missing or fails to
		/// deserialize.
		/// </summary>
		private StringTable()
		{
			if (Application.isEditor)
			{
				this.sheets = new StringSheetCollection();
				IEnumerable<string> enumerable = Core.Logger.a("Assets/Strings", false);
				// Only entries ending in ".xml" are read and added as workbooks.
				foreach (string current in enumerable.Where(new Func<string, bool>(StringTable.IsXmlFile)))
				{
					string data = Core.Logger.F(current);
					this.AddWorkbook(data);
				}
				return;
			}
			TextAsset textAsset = App.Configuration.ResourceLoader.A((TrackedComponent)null, "Strings/Serialized.bytes") as TextAsset;
			if (textAsset == null)
			{
				Core.Logger.a("failed to initialize StringTable, asset Strings/Serialized.bytes could not be loaded", null);
				return;
			}
			using (MemoryStream memoryStream = new MemoryStream(textAsset.bytes))
			{
				try
				{
					this.sheets = Serializer.Deserialize<StringSheetCollection>(memoryStream);
				}
				catch (Exception exception)
				{
					Core.Logger.A("failed to initialize StringTable, deserialization of Strings/Serialized.bytes failed", exception, null);
					return;
				}
			}
		}

		public static void AddSkin(SkinFile l)
		{
			if (l == null)
			{
				Core.Logger.j();
				return;
			}
			if (StringTable.instance == null)
			{
				Core.Logger.j();
				return;
			}
			StringTable.instance.skins.Add(l);
		}

		/// <summary>
		/// Returns false and changes nothing if a table already exists; otherwise builds one
		/// through Reset.
		/// </summary>
		public static bool Create()
		{
			if (StringTable.instance != null)
			{
				Core.Logger.A("StringTable.Create() called twice");
				return false;
			}
			StringTable.Reset();
			return true;
		}

		public static void Destroy()
		{
			StringTable.instance = null;
		}

		/// <summary>
		/// l is a regular expression matched against keys in the compatible sheets only. A key
		/// present in several sheets appears once for each sheet.
		/// </summary>
		public static List<KeyValuePair<string, string>> FindByKeyPattern(string l)
		{
			Regex keyPattern = new Regex(l);
			IEnumerable<StringSheet> enumerable = StringTable.instance.sheets.Sheets.Where((StringSheet sheet) => sheet.Attributes.IsCompatible(StringTable.instance.attributes));
			IEnumerable<Dictionary<string, string>> enumerable2 = enumerable.Select((StringSheet sheet) => sheet.Translations);
			List<KeyValuePair<string, string>> list = enumerable2.SelectMany((Dictionary<string, string> translations) => translations)
				.Where((KeyValuePair<string, string> entry) => keyPattern.IsMatch(entry.Key))
				.ToList<KeyValuePair<string, string>>();
			// Walking from the end, each entry is removed and its expanded copy appended, so every
			// entry is expanded once and the order is reversed: [A,B,C] becomes [C',B',A'].
			for (int i = list.Count - 1; i >= 0; i--)
			{
				KeyValuePair<string, string> keyValuePair = list[i];
				string value = StringTable.Expand(keyValuePair.Value);
				list.RemoveAt(i);
				list.Add(new KeyValuePair<string, string>(keyValuePair.Key, value));
			}
			return list;
		}

		/// <summary>
		/// Collects the first value of attribute l from each sheet, whether or not the sheet is
		/// compatible. Sheets without that attribute are skipped, and values are not deduplicated.
		/// For example, sheets tagged lang=en, lang=de and untagged give ["en","de"].
		/// </summary>
		public static List<string> GetAttributeValues(string l)
		{
			if (StringTable.instance == null && !AssetLoader.a())
			{
				StringTable.Reset();
			}
			if (StringTable.instance == null)
			{
				return null;
			}
			return StringTable.instance.sheets.Sheets
				.Select((StringSheet sheet) => (from attribute in sheet.Attributes.Entries
				where attribute.Name.Equals(l)
				select attribute.Value).FirstOrDefault<string>())
				.Where((string value) => value != null)
				.ToList<string>();
		}

		/// <summary>
		/// Reads the attribute dictionary, not the translations, and returns an empty string when
		/// the key is missing.
		/// </summary>
		public static string Lookup(string l)
		{
			if (StringTable.instance.attributes.ContainsKey(l))
			{
				return StringTable.instance.attributes[l];
			}
			return string.Empty;
		}

		/// <summary>
		/// Rebuilds the table from its source but keeps the previous attribute dictionary. Skins
		/// added to the old instance are dropped.
		/// </summary>
		public static void Reset()
		{
			Dictionary<string, string> previous = StringTable.instance != null ? StringTable.instance.attributes : null;
			StringTable.instance = new StringTable();
			StringTable.instance.attributes = previous ?? StringTable.instance.attributes;
			StringTable.instance.skins.Clear();
		}

		public static void ClearStrings()
		{
			StringTable.instance.attributes.Clear();
		}

		/// <summary>
		/// Rebuilds first, so the file reflects the current XML when run in the editor.
		/// FileMode.Create truncates the file before writing, so a failed serialization returns
		/// null and leaves the file partly written.
		/// </summary>
		public static string Save()
		{
			StringTable.Reset();
			using (FileStream fileStream = new FileStream("Assets/Strings/Serialized.bytes", FileMode.Create, FileAccess.Write, FileShare.None))
			{
				try
				{
					Serializer.Serialize<StringSheetCollection>(fileStream, StringTable.instance.sheets);
				}
				catch (Exception exception)
				{
					Core.Logger.A("StringTable.Serialize failed", exception, null);
					return null;
				}
			}
			return "Assets/Strings/Serialized.bytes";
		}

		public static void SetString(string l, string m)
		{
			StringTable.instance.attributes[l] = m;
		}

		/// <summary>
		/// Returns the id itself, with a warning, when no text is found.
		/// </summary>
		public static string Translate(string l)
		{
			string text = StringTable.TranslateOrDefault(l, null);
			if (text == null)
			{
				UnityEngine.Debug.LogWarning("Global.Translate: id '" + l + "' not found.");
				return l;
			}
			return text;
		}

		/// <summary>
		/// Returns m when there is no table or the key is not found; found text is expanded.
		/// </summary>
		public static string TranslateOrDefault(string l, string m)
		{
			if (StringTable.instance == null)
			{
				Core.Logger.j();
				return m;
			}
			string text = StringTable.instance.Find(l);
			if (text != null)
			{
				return StringTable.Expand(text);
			}
			return m;
		}

		/// <summary>
		/// The first cell of each row is its key. Rows before the first row whose key is empty, or
		/// which has no cells, are attribute rows: value column n gives sheet n an attribute named
		/// by the key. Later rows are translations. For example, rows [lang,en,de], [""],
		/// [hello,Hello,Hallo] make two sheets, lang=en with hello→Hello and lang=de with
		/// hello→Hallo.
		/// </summary>
		private void AddWorksheet(XmlNode l)
		{
			XmlNodeList xmlNodeList = l.SelectNodes(".//ss:Row", this.namespaceManager);
			if (xmlNodeList == null)
			{
				throw new StringTable.WorkbookException("node ss:Row not found");
			}
			bool flag = true;
			List<StringSheet> list = new List<StringSheet>();
			foreach (XmlNode xmlNode in xmlNodeList)
			{
				XmlNodeList xmlNodeList2 = xmlNode.SelectNodes(".//ss:Cell", this.namespaceManager);
				if (xmlNodeList2 == null)
				{
					throw new StringTable.WorkbookException("node ss:Cell not found");
				}
				if (xmlNodeList2.Count >= 1)
				{
					string text = this.GetCellData(xmlNodeList2[0]);
					if (text.Length == 0)
					{
						flag = false;
					}
					else if (flag)
					{
						// num is the 1-based value column, which matches the 0-based ss:Index from
						// GetCellIndex because the key takes column one. An ss:Index of 4 means
						// value column 3, which is list[2].
						int i = 1;
						int num = 1;
						while (i < xmlNodeList2.Count)
						{
							int num2 = this.GetCellIndex(xmlNodeList2[i]);
							if (num2 >= 0)
							{
								num = num2;
							}
							// Attribute rows create sheets on demand, including a sheet for a
							// column whose attribute cell is empty.
							while (list.Count <= num - 1)
							{
								list.Add(new StringSheet());
							}
							StringAttributes sheetAttributes = list[num - 1].Attributes;
							string text2 = this.GetCellData(xmlNodeList2[i]);
							if (!string.IsNullOrEmpty(text2))
							{
								sheetAttributes.AddAttribute(text, text2);
							}
							i++;
							num++;
						}
					}
					else
					{
						int j = 1;
						int num3 = 1;
						while (j < xmlNodeList2.Count)
						{
							int num4 = this.GetCellIndex(xmlNodeList2[j]);
							if (num4 >= 0)
							{
								num3 = num4;
							}
							// Translation rows cannot create sheets; a cell past the last sheet
							// ends the row.
							if (num3 > list.Count)
							{
								break;
							}
							string text3 = this.GetCellData(xmlNodeList2[j]);
							if (!string.IsNullOrEmpty(text3))
							{
								Dictionary<string, string> translations = list[num3 - 1].Translations;
								try
								{
									// Add throws on a key that repeats within a sheet; the first
									// value is kept and the clash is logged.
									translations.Add(text, text3);
								}
								catch (ArgumentException ex)
								{
									Core.Logger.A(string.Concat(new string[]
									{
										"StringTable.AddWorksheet: \"",
										text,
										" | ",
										text3,
										"\""
									}), ex, null);
								}
							}
							j++;
							num3++;
						}
					}
				}
				else
				{
					flag = false;
				}
			}
			// If the flag is still true, no separator row was seen, and the whole worksheet is
			// discarded.
			if (flag)
			{
				Core.Logger.A("StringTable: invalid worksheet");
			}
			else
			{
				this.sheets.Sheets.AddRange(list);
			}
		}

		/// <summary>
		/// Clearing XmlResolver stops external DTDs and entities from being fetched. Worksheets
		/// whose name starts with "_" are skipped. Only Core.Ep exceptions are caught, so XML parse
		/// errors reach the caller.
		/// </summary>
		private void AddWorkbook(string l)
		{
			try
			{
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.Load(new StringReader(l));
				this.namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
				this.namespaceManager.AddNamespace("ss", "urn:schemas-microsoft-com:office:spreadsheet");
				XmlNodeList xmlNodeList = xmlDocument.SelectNodes("//ss:Worksheet", this.namespaceManager);
				if (xmlNodeList == null)
				{
					throw new StringTable.WorkbookException("node ss:Worksheet not found");
				}
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					XmlNode xmlNode2 = xmlNode.SelectSingleNode("@ss:Name", this.namespaceManager);
					if (xmlNode2 == null)
					{
						throw new StringTable.WorkbookException("attribute @ss:Name not found");
					}
					string innerText = xmlNode2.InnerText;
					if (!innerText.StartsWith("_"))
					{
						this.AddWorksheet(xmlNode);
					}
				}
			}
			catch (Core.Ep exception)
			{
				Core.Logger.A("error during StringTable creation", exception, null);
			}
		}

		/// <summary>
		/// A cell without an ss:Data child reads as an empty string, which counts as no value.
		/// </summary>
		private string GetCellData(XmlNode l)
		{
			XmlNode xmlNode = l.SelectSingleNode("./ss:Data", this.namespaceManager);
			if (xmlNode == null)
			{
				return string.Empty;
			}
			return xmlNode.InnerText;
		}

		/// <summary>
		/// Returns -1 when the cell has no ss:Index; otherwise the 0-based column. Non-numeric text
		/// makes Convert throw.
		/// </summary>
		private int GetCellIndex(XmlNode l)
		{
			XmlNode xmlNode = l.SelectSingleNode("@ss:Index", this.namespaceManager);
			if (xmlNode == null)
			{
				return -1;
			}
			return Convert.ToInt32(xmlNode.InnerText) - 1;
		}

		/// <summary>
		/// The first compatible sheet that has the key wins, in sheet order, and then the skins are
		/// tried. The value is returned raw, not expanded.
		/// </summary>
		private string Find(string l)
		{
			string str = null;
			if (this.sheets.Sheets.Where((StringSheet sheet) => sheet.Attributes.IsCompatible(this.attributes)).Any((StringSheet sheet) => sheet.Translations.TryGetValue(l, out str)))
			{
				return str;
			}
			foreach (SkinFile current in StringTable.instance.skins)
			{
				string text = current.GetValue(l);
				if (text != null)
				{
					return text;
				}
			}
			return null;
		}

		/// <summary>
		/// Exactly "[empty]" gives an empty string. Each [key] is replaced with its found value,
		/// then %0a becomes a newline and #n becomes {n} for string.Format. For example, "Hi
		/// [name]#0%0a" with name→Bob gives "Hi Bob{0}\n".
		/// </summary>
		private static string Expand(string l)
		{
			if (l == "[empty]")
			{
				return string.Empty;
			}
			int num = l.IndexOf("[");
			while (num >= 0)
			{
				int num2 = l.IndexOf("]", num);
				if (num2 >= 0)
				{
					string text = l.Substring(num + 1, num2 - num - 1);
					string text2 = StringTable.instance.Find(text);
					if (string.IsNullOrEmpty(text2))
					{
						Core.Logger.b("StringTable: internal replacement '[" + text + "]' not found", null);
					}
					else
					{
						l = l.Replace("[" + text + "]", text2);
					}
				}
				else
				{
					Core.Logger.b("StringTable: replacement syntax error '" + l + "'", null);
					break;
				}
				// If the next '[' is at the same position, the reference could not be resolved, so
				// expansion stops there rather than looping. Text inserted by a replacement is
				// scanned again, so nested references resolve.
				int num3 = num;
				num = l.IndexOf("[");
				if (num3 == num)
				{
					break;
				}
			}
			l = l.Replace("%0a", "\n");
			l = Regex.Replace(l, "\\#(?<number>[0-9]+)", "{${number}}");
			return l;
		}

		private static bool IsXmlFile(string l)
		{
			return l.EndsWith(".xml");
		}
	}
}
