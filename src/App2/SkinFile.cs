/*
 * Loads a text resource of key=value lines from Strings/gamebase and serves its values by key.
 * Load is the only way to create one, and it returns null when the resource is missing.
 * StringTable consults skin files after its sheets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace App2
{
	public class SkinFile
	{
		private string path;

		private Dictionary<string, string> values = new Dictionary<string, string>();

		private SkinFile()
		{
		}

		public static SkinFile Load(string l)
		{
			SkinFile skinFile = new SkinFile();
			skinFile.path = "Strings/gamebase/" + l + ".txt";
			TextAsset textAsset = App.Configuration.ResourceLoader.A((TrackedComponent)null, skinFile.path) as TextAsset;
			if (textAsset == null)
			{
				Core.Logger.a("failed to load skinfile '" + skinFile.path + "'", null);
				return null;
			}
			skinFile.Parse(textAsset.text);
			return skinFile;
		}

		/// <summary>
		/// Returns null for a missing key, which lets callers tell it apart from an empty value.
		/// </summary>
		public string GetValue(string l)
		{
			string result;
			if (!this.values.TryGetValue(l, out result))
			{
				return null;
			}
			return result;
		}

		private void Parse(string l)
		{
			using (StringReader stringReader = new StringReader(l))
			{
				string l2;
				while ((l2 = stringReader.ReadLine()) != null)
				{
					this.ParseLine(l2);
				}
			}
		}

		/// <summary>
		/// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Nothing is trimmed,
		/// so spaces stay part of the key and the value. Lines without '=', blank lines included,
		/// are logged and skipped. If a key repeats, the first value is kept.
		/// </summary>
		private void ParseLine(string l)
		{
			int num = l.IndexOf('=');
			if (num < 0)
			{
				Core.Logger.a(string.Concat(new string[]
				{
					"SkinFile '",
					this.path,
					"', failed to parse line '",
					l,
					"'"
				}), null);
				return;
			}
			string key = l.Substring(0, num);
			string value = l.Substring(num + 1);
			if (this.values.ContainsKey(key))
			{
				Core.Logger.a(string.Concat(new string[]
				{
					"SkinFile '",
					this.path,
					"', key '",
					key,
					"' defined twice"
				}), null);
				return;
			}
			this.values[key] = value;
		}
	}
}
