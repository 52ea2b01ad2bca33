// Stands in for the maker's WPF library (replacement written for this project): one text of a report line.
namespace Selvinex.WPF
{
	using System.Windows.Media;


	/// <summary>
	/// A text of a report line, starting at its indent (in characters from the line's start),
	/// in its colour.
	/// </summary>
	public class PrintableReportItem
	{
		public string Text { get; private set; }
		public int Indent { get; private set; }
		public Color Color { get; private set; }

		public PrintableReportItem(string text, int indent, Color color) {
			this.Text = text ?? string.Empty;
			this.Indent = indent;
			this.Color = color;
		}
	}


	/// <summary>
	/// A report text in the brand's text colour.
	/// </summary>
	public class TextReportItem : PrintableReportItem
	{
		public TextReportItem(string text, int indent) : base(text, indent, BrandStyle.COLOR_DARK_TEXT) {
		}
	}
}
