// Stands in for the maker's Flash library (replacement written for this project): the upload progress event of an Ethernet firmware transfer.
namespace Selvinex.Flash
{
	using Selvinex.Common;


	/// <summary>
	/// Sent to a port's listeners while a firmware image is uploaded to an Ethernet module.
	/// </summary>
	public class FtpUploadProgressEvent : TimeEvent
	{
		/// <summary>
		/// Part of the image transferred so far, in percent (0 to 100).
		/// </summary>
		public int Progress { get; private set; }

		public FtpUploadProgressEvent(object sender, int progress) : base(sender) {
			this.Progress = progress;
		}

		public override string ToString() {
			return Strings.WordSequence(base.ToString(), this.Progress + " %");
		}
	}
}
