// Stands in for the maker's WPF library (replacement written for this project): a text report that is printed or saved as PDF.
namespace Selvinex.WPF
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Documents;
	using System.Windows.Media;
	using PdfSharp.Drawing;
	using PdfSharp.Fonts;
	using PdfSharp.Pdf;


	/// <summary>
	/// A report of header lines and lines of items, set in a fixed-width font so that the items'
	/// indents (in characters) form columns. An item that reaches past the next one's indent
	/// pushes it on by one space.
	/// </summary>
	public class PrintableReport
	{
		private const string FONT_FAMILY = "Courier New";
		private const double FONT_SIZE = 9.0;   // points
		private const double MARGIN = 36.0;     // points

		private readonly List<string> header = new List<string>();
		private readonly List<PrintableReportItem[]> lines = new List<PrintableReportItem[]>();

		static PrintableReport() {
			// PDFsharp's core build finds no fonts by itself; under Windows it may take the
			// installed ones.
			GlobalFontSettings.UseWindowsFontsUnderWindows = true;
		}

		public void AddHeader(string text) {
			this.header.Add(text);
		}

		public void AddNext(string text) {
			this.AddNext(new TextReportItem(text, 0));
		}

		public void AddNext(string text, int indent, Color color) {
			this.AddNext(new PrintableReportItem(text, indent, color));
		}

		public void AddNext(params PrintableReportItem[] items) {
			this.lines.Add(items);
		}

		/// <summary>
		/// The line's items with the column each starts at.
		/// </summary>
		private static IEnumerable<(int column, PrintableReportItem item)> Arrange(PrintableReportItem[] line) {
			int column = 0;

			foreach (PrintableReportItem item in line) {
				int start = (column == 0) ? item.Indent : Math.Max(item.Indent, column + 1);
				yield return (start, item);
				column = start + item.Text.Length;
			}
		}

		/// <summary>
		/// Pages of the given size (device-independent units, e.g. a printer's printable area),
		/// the header first in bold.
		/// </summary>
		public DocumentPaginator CreatePaginator(double width, double height) {
			FlowDocument document = new FlowDocument {
				PageWidth = width,
				PageHeight = height,
				ColumnWidth = width,
				PagePadding = new Thickness(MARGIN * 96.0 / 72.0),
				FontFamily = new FontFamily(FONT_FAMILY),
				FontSize = FONT_SIZE * 96.0 / 72.0,
			};

			foreach (string text in this.header)
				document.Blocks.Add(new Paragraph(new Run(text)) { Margin = new Thickness(0), FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(BrandStyle.COLOR_DARK_TEXT) });

			foreach (PrintableReportItem[] line in this.lines) {
				Paragraph paragraph = new Paragraph { Margin = new Thickness(0) };
				int column = 0;

				foreach ((int start, PrintableReportItem item) in Arrange(line)) {
					paragraph.Inlines.Add(new Run(new string(' ', start - column) + item.Text) { Foreground = new SolidColorBrush(item.Color) });
					column = start + item.Text.Length;
				}

				// An empty line still takes the height of one.
				if (column == 0)
					paragraph.Inlines.Add(new Run(" "));

				document.Blocks.Add(paragraph);
			}

			return ((IDocumentPaginatorSource)document).DocumentPaginator;
		}

		/// <summary>
		/// Writes the report to an A4 PDF file, the header at the top of every page.
		/// </summary>
		public void SaveToPdf(string file) {
			using (PdfDocument document = new PdfDocument()) {
				XFont font = new XFont(FONT_FAMILY, FONT_SIZE);
				XFont bold = new XFont(FONT_FAMILY, FONT_SIZE, XFontStyleEx.Bold);
				double lineHeight = font.GetHeight();
				XGraphics graphics = null;
				double y = 0;

				void StartPage() {
					graphics?.Dispose();
					graphics = XGraphics.FromPdfPage(document.AddPage());
					y = MARGIN;

					foreach (string text in this.header) {
						graphics.DrawString(text, bold, new XSolidBrush(ToXColor(BrandStyle.COLOR_DARK_TEXT)), MARGIN, y, XStringFormats.TopLeft);
						y += lineHeight;
					}
					y += lineHeight;
				}

				StartPage();
				double charWidth = graphics.MeasureString("0", font).Width;

				foreach (PrintableReportItem[] line in this.lines) {
					if (y + lineHeight > graphics.PageSize.Height - MARGIN)
						StartPage();

					foreach ((int start, PrintableReportItem item) in Arrange(line))
						if (item.Text.Length > 0)
							graphics.DrawString(item.Text, font, new XSolidBrush(ToXColor(item.Color)), MARGIN + start * charWidth, y, XStringFormats.TopLeft);

					y += lineHeight;
				}

				graphics.Dispose();
				document.Save(file);
			}
		}

		private static XColor ToXColor(Color color) {
			return XColor.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
