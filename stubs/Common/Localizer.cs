// Stands in for the maker's Common library (replacement written for this project): English/German texts by culture.
namespace Selvinex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;


	/// <summary>
	/// Picks the English or the German text by Culture and tells the subscribed controls when
	/// Culture changes.
	/// </summary>
	public static class Localizer
	{
		public static readonly CultureInfo ENGLISH_CULTURE = new CultureInfo("en-US");
		public static readonly CultureInfo GERMAN_CULTURE = new CultureInfo("de-DE");

		public static readonly LocalizerText TEXT_BUTTON_ACCEPT = ("Accept", "Übernehmen");
		public static readonly LocalizerText TEXT_BUTTON_CANCEL = ("Cancel", "Abbrechen");
		public static readonly LocalizerText TEXT_BUTTON_CONNECT = ("Connect", "Verbinden");
		public static readonly LocalizerText TEXT_BUTTON_NO = ("No", "Nein");
		public static readonly LocalizerText TEXT_BUTTON_OK = ("OK", "OK");
		public static readonly LocalizerText TEXT_BUTTON_RETRY = ("Retry", "Wiederholen");
		public static readonly LocalizerText TEXT_BUTTON_YES = ("Yes", "Ja");
		public static readonly LocalizerText TEXT_CHECK_BOX_GPE = ("GPE", "GPE");
		public static readonly LocalizerText TEXT_HINT_EMPTY = ("No entries", "Keine Einträge");
		public static readonly LocalizerText TEXT_HINT_UNSELECTED = ("Please select", "Bitte auswählen");
		public static readonly LocalizerText TEXT_LABEL_BAUD_X = ("{0} Baud", "{0} Baud");
		public static readonly LocalizerText TEXT_LABEL_CONTROL_AUTHORITY_X = ("Control authority: {0}", "Steuerungshoheit: {0}");
		public static readonly LocalizerText TEXT_LABEL_PASSWORD = ("Password:", "Passwort:");
		public static readonly LocalizerText TEXT_LABEL_USER_X = ("User: {0}", "Benutzer: {0}");
		public static readonly LocalizerText TEXT_LABEL_VALUE = ("Value:", "Wert:");
		public static readonly LocalizerText TEXT_LABEL_VALUE_WITH_UNIT = ("Value [{0}]:", "Wert [{0}]:");
		public static readonly LocalizerText TEXT_TOOL_TIP_GPE_EXPLANATION = ("Sends the commands with the control flag 'Activate GPE'", "Sendet die Befehle mit dem Steuer-Flag 'Activate GPE'");
		public static readonly LocalizerText TEXT_UNIT_MICRO_METRE = ("µm", "µm");
		public static readonly LocalizerText TEXT_UNIT_MICRO_METRE_PER_SECOND = ("µm/s", "µm/s");
		public static readonly LocalizerText TEXT_UNIT_MILLI_NEWTON = ("mN", "mN");
		public static readonly LocalizerText TEXT_UNIT_PERCENT = ("%", "%");
		public static readonly LocalizerText TEXT_WORD_ERROR = ("Error", "Fehler");

		private static readonly List<ILocalizable> subscribers = new List<ILocalizable>();
		private static CultureInfo culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == GERMAN_CULTURE.TwoLetterISOLanguageName ? GERMAN_CULTURE : ENGLISH_CULTURE;

		/// <summary>
		/// Setting another culture calls OnCultureChange of every subscriber.
		/// </summary>
		public static CultureInfo Culture {
			get { return culture; }
			set {
				if (value.Equals(culture)) {
					return;
				}
				culture = value;
				ILocalizable[] items;
				lock (subscribers) {
					items = subscribers.ToArray();
				}
				Array.ForEach(items, i => i.OnCultureChange());
			}
		}

		public static bool IsGerman { get { return culture.TwoLetterISOLanguageName == GERMAN_CULTURE.TwoLetterISOLanguageName; } }

		public static bool IsEnglish { get { return !IsGerman; } }

		public static void SubscribeCultureChange(ILocalizable item, bool callNow = false) {
			lock (subscribers) {
				if (!subscribers.Contains(item)) {
					subscribers.Add(item);
				}
			}
			if (callNow) {
				item.OnCultureChange();
			}
		}

		public static void UnsubscribeCultureChange(ILocalizable item) {
			lock (subscribers) {
				subscribers.Remove(item);
			}
		}

		public static string GetString(string en, string de, params object[] args) {
			var text = IsGerman ? de : en;
			return args == null || args.Length == 0 ? text : string.Format(text, args);
		}

		public static string GetString((string en, string de) text, params object[] args) {
			return GetString(text.en, text.de, args);
		}

		public static string GetString(LocalizerText text, params object[] args) {
			return GetString(text.English, text.German, args);
		}

		/// <summary>
		/// Turns the name of an enum value into words: "CmdSuccess" gives "Cmd Success",
		/// "MOVE_TO_POSITION_V5" gives "Move to position V5"; flag combinations are joined by commas.
		/// </summary>
		public static string GetString(Enum value) {
			var texts = new List<string>();
			foreach (var name in value.ToString().Split(new[] { ", " }, StringSplitOptions.None)) {
				var words = new StringBuilder();
				if (name.ToUpperInvariant() == name) {
					foreach (var word in name.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries)) {
						var hasDigits = word.IndexOfAny("0123456789".ToCharArray()) >= 0;
						words.Append(words.Length == 0 ? word.Substring(0, 1) + word.Substring(1).ToLowerInvariant() : " " + (hasDigits ? word : word.ToLowerInvariant()));
					}
				}
				else {
					for (var i = 0; i < name.Length; i++) {
						if (name[i] == '_') {
							words.Append(' ');
						}
						else {
							words.Append(i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]) ? " " : string.Empty).Append(name[i]);
						}
					}
				}
				texts.Add(words.ToString());
			}
			return string.Join(", ", texts);
		}

		public static string GetBooleanString(bool value) {
			return value ? GetString("Yes", "Ja") : GetString("No", "Nein");
		}
	}
}
