// Stands in for the maker's Common library (replacement written for this project): the culture-change callback interface.
namespace Selvinex.Common
{
	/// <summary>
	/// Implemented by controls that rewrite their texts when Localizer.Culture changes.
	/// </summary>
	public interface ILocalizable
	{
		void OnCultureChange();
	}
}
