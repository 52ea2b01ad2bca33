// Stands in for the maker's Common library (replacement written for this project): a per-owner debug logger.
namespace Selvinex.Common
{
	/// <summary>
	/// A logger named after its owner (a text, or the owner's type), which ToString gives back.
	/// </summary>
	public class DebugLogger
	{
		private readonly string name;

		public DebugLogger(object owner) {
			this.name = owner as string ?? owner.GetType().Name;
		}

		public override string ToString() {
			return this.name;
		}
	}
}
