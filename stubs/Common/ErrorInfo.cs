// Stands in for the maker's Common library (replacement written for this project): an exception with notices.
namespace Selvinex.Common
{
	using System;
	using System.Collections.Generic;


	/// <summary>
	/// An exception whose message is meant for the user, with notices that tell what to do about it.
	/// </summary>
	public class ErrorInfo : Exception
	{
		private readonly List<string> notices = new List<string>();

		public string[] Notices { get { return this.notices.ToArray(); } }

		public ErrorInfo(string message, params string[] notices) : base(message) {
			this.notices.AddRange(notices);
		}

		public ErrorInfo(string message, Exception inner) : base(message, inner) {
		}

		public void AddNotice(string notice) {
			this.notices.Add(notice);
		}
	}
}
