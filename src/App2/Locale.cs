/*
 * Maps Unity system languages to two-letter codes and maps those codes to .NET culture names. It
 * builds a CultureInfo from an explicit culture name, a language code, or the English default, in
 * that order of preference.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace App2
{
	public class Locale
	{
		/// <summary>
		/// Languages not listed here have no code. SerboCroatian maps to "hr".
		/// </summary>
		private static Dictionary<SystemLanguage, string> languageCodes = new Dictionary<SystemLanguage, string>
		{
			{
				SystemLanguage.English,
				"en"
			},
			{
				SystemLanguage.German,
				"de"
			},
			{
				SystemLanguage.French,
				"fr"
			},
			{
				SystemLanguage.Italian,
				"it"
			},
			{
				SystemLanguage.Czech,
				"cs"
			},
			{
				SystemLanguage.Hungarian,
				"hu"
			},
			{
				SystemLanguage.Norwegian,
				"no"
			},
			{
				SystemLanguage.Polish,
				"pl"
			},
			{
				SystemLanguage.Romanian,
				"ro"
			},
			{
				SystemLanguage.Slovenian,
				"sl"
			},
			{
				SystemLanguage.Slovak,
				"sk"
			},
			{
				SystemLanguage.Spanish,
				"es"
			},
			{
				SystemLanguage.Swedish,
				"sv"
			},
			{
				SystemLanguage.Russian,
				"ru"
			},
			{
				SystemLanguage.SerboCroatian,
				"hr"
			}
		};

		/// <summary>
		/// The keys match the codes in languageCodes. "no" maps to the Bokmål culture "nb-NO", and
		/// the default "en" maps to "en-GB".
		/// </summary>
		private static Dictionary<string, string> cultureNames = new Dictionary<string, string>
		{
			{
				"en",
				"en-GB"
			},
			{
				"de",
				"de-DE"
			},
			{
				"fr",
				"fr-FR"
			},
			{
				"it",
				"it-IT"
			},
			{
				"cs",
				"cs-CZ"
			},
			{
				"hu",
				"hu-HU"
			},
			{
				"no",
				"nb-NO"
			},
			{
				"pl",
				"pl-PL"
			},
			{
				"ro",
				"ro-RO"
			},
			{
				"sl",
				"sl-SI"
			},
			{
				"sk",
				"sk-SK"
			},
			{
				"es",
				"es-ES"
			},
			{
				"sv",
				"sv-SE"
			},
			{
				"ru",
				"ru-RU"
			},
			{
				"hr",
				"hr-HR"
			}
		};

		/// <summary>
		/// A non-empty l is used as the culture name directly. Otherwise m is looked up as a
		/// language code, and an unknown code falls back to the default. For example, (null, "no")
		/// gives nb-NO and (null, "xx") gives en-GB. When l is empty, a null m makes the dictionary
		/// lookup throw.
		/// </summary>
		public static CultureInfo CreateCulture(string l, string m)
		{
			if (!string.IsNullOrEmpty(l))
			{
				return new CultureInfo(l);
			}
			string name = string.Empty;
			if (Locale.cultureNames.TryGetValue(m, out name))
			{
				return new CultureInfo(name);
			}
			return new CultureInfo(Locale.cultureNames[Locale.DefaultLanguage()]);
		}

		public static string DefaultLanguage()
		{
			return "en";
		}

		/// <summary>
		/// Returns the shared static dictionary itself, so a change made by a caller is seen by
		/// every user.
		/// </summary>
		public static Dictionary<SystemLanguage, string> GetLanguageCodes()
		{
			return Locale.languageCodes;
		}

		public class LocaleTag
		{
			public LocaleTag()
			{
			}
		}
	}
}
