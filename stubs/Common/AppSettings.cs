// Stands in for the maker's Common library (replacement written for this project): a string settings store.
namespace Selvinex.Common
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Win32;


	/// <summary>
	/// Named text values, loaded from and saved to a registry key, or taken from the command line.
	/// </summary>
	public class AppSettings
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The value of the name, or null when it is not set; setting null removes it.
		/// </summary>
		public string this[string name] {
			get { return this.values.TryGetValue(name, out var value) ? value : null; }
			set {
				if (value == null) {
					this.values.Remove(name);
				}
				else {
					this.values[name] = value;
				}
			}
		}

		/// <summary>
		/// Reads every value of the key and closes it; a null key (not created yet) reads nothing.
		/// </summary>
		protected void LoadFromRegistry(RegistryKey key) {
			if (key == null) {
				return;
			}
			using (key) {
				foreach (var name in key.GetValueNames()) {
					this[name] = key.GetValue(name)?.ToString();
				}
			}
		}

		/// <summary>
		/// Writes every value as a string into the key and closes it.
		/// </summary>
		protected void SaveToRegistry(RegistryKey key) {
			using (key) {
				foreach (var value in this.values) {
					key.SetValue(value.Key, value.Value, RegistryValueKind.String);
				}
			}
		}

		/// <summary>
		/// Takes each command line argument of the form name=value (a leading "-" or "/" is
		/// ignored), e.g. "ip=192.168.0.10".
		/// </summary>
		protected void LoadFromArguments() {
			var args = Environment.GetCommandLineArgs();
			for (var i = 1; i < args.Length; i++) {
				var separator = args[i].IndexOf('=');
				if (separator > 0) {
					this[args[i].Substring(0, separator).TrimStart('-', '/')] = args[i].Substring(separator + 1);
				}
			}
		}
	}
}
