// Stands in for I2 Localization's LocalizationManager (I2.Loc): no language files ship, so the only language is the one the game's texts are written in (English) and every term is missing (null, as I2 answers for a missing term); the current language can be set and read.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		public delegate void OnLocalizeCallback();

		/// <summary>Raised when the current language changes.</summary>
		public static event OnLocalizeCallback OnLocalizeEvent;

		static readonly List<string> languages = new List<string> { "English" };
		static readonly List<string> languageCodes = new List<string> { "en" };

		static string currentLanguage = "English";
		static string currentLanguageCode = "en";

		public static string CurrentLanguage
		{
			get => currentLanguage;
			set
			{
				if (string.IsNullOrEmpty(value) || value == currentLanguage)
					return;
				currentLanguage = value;
				currentLanguageCode = GetLanguageCode(value);
				OnLocalizeEvent?.Invoke();
			}
		}

		public static string CurrentLanguageCode
		{
			get => currentLanguageCode;
			set
			{
				if (string.IsNullOrEmpty(value) || value == currentLanguageCode)
					return;
				currentLanguageCode = value;
				currentLanguage = GetLanguageFromCode(value) ?? value;
				OnLocalizeEvent?.Invoke();
			}
		}

		/// <summary>The culture of the current language code (the invariant culture when the code names none).</summary>
		public static CultureInfo CurrentCulture
		{
			get
			{
				if (string.IsNullOrEmpty(currentLanguageCode))
					return CultureInfo.InvariantCulture;
				try
				{
					return CultureInfo.GetCultureInfo(currentLanguageCode);
				}
				catch (CultureNotFoundException)
				{
					return CultureInfo.InvariantCulture;
				}
			}
		}

		/// <summary>Null, as I2 answers for a term it has no translation of: there are no translations.</summary>
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return null;
		}

		public static List<string> GetAllLanguages(bool SkipDisabled = true)
		{
			return new List<string>(languages);
		}

		public static List<string> GetAllLanguagesCode()
		{
			return new List<string>(languageCodes);
		}

		/// <summary>The code of a known language name ("" when unknown).</summary>
		public static string GetLanguageCode(string language)
		{
			int i = languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
			return i >= 0 ? languageCodes[i] : "";
		}

		/// <summary>The name of a known language code (null when unknown).</summary>
		public static string GetLanguageFromCode(string Code)
		{
			int i = languageCodes.FindIndex(c => string.Equals(c, Code, StringComparison.OrdinalIgnoreCase));
			return i >= 0 ? languages[i] : null;
		}
	}
}
