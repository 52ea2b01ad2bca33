// Stands in for the maker's Common library (replacement written for this project): a warning with notices.
namespace Selvinex.Common
{
	/// <summary>
	/// A warning for the user and the notices that go with it.
	/// </summary>
	public class WarningInfo
	{
		public string Message { get; private set; }
		public string[] Notices { get; private set; }

		public WarningInfo(string message, params string[] notices) {
			this.Message = message;
			this.Notices = notices;
		}

		public override string ToString() {
			return this.Message;
		}
	}
}
