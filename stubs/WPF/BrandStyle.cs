// Stands in for the maker's WPF library (replacement written for this project): the brand colours.
namespace Selvinex.WPF
{
	using System.Windows.Media;


	/// <summary>
	/// The colours of the brand that reports and views use.
	/// </summary>
	public static class BrandStyle
	{
		public static readonly Color COLOR_DARK_BLUE = Color.FromRgb(0x1F, 0x3A, 0x68);
		public static readonly Color COLOR_DARK_ORANGE = Color.FromRgb(0xC8, 0x5A, 0x00);
		public static readonly Color COLOR_DARK_TEXT = Color.FromRgb(0x20, 0x20, 0x20);
	}
}
