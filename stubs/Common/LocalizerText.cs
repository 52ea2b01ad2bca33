// Stands in for the maker's Common library (replacement written for this project): an English/German text pair.
namespace Selvinex.Common
{
	/// <summary>
	/// A text in English and German; Localizer.GetString picks the one of the current culture.
	/// </summary>
	public class LocalizerText
	{
		public string English { get; private set; }
		public string German { get; private set; }

		public LocalizerText(string en, string de) {
			this.English = en;
			this.German = de;
		}

		public static implicit operator LocalizerText((string en, string de) text) {
			return new LocalizerText(text.en, text.de);
		}

		public override string ToString() {
			return Localizer.GetString(this);
		}
	}
}
