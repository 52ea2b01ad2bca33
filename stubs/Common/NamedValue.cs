// Stands in for the maker's Common library (replacement written for this project): a value with a display name.
namespace Selvinex.Common
{
	/// <summary>
	/// A value shown by its name, e.g. as a drop-down item.
	/// </summary>
	public class NamedValue<T>
	{
		public T Value { get; private set; }
		public string Name { get; private set; }

		public NamedValue(T value, string name) {
			this.Value = value;
			this.Name = name;
		}

		public override string ToString() {
			return this.Name;
		}
	}
}
