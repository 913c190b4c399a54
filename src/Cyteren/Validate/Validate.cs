using System;

namespace Cyteren.Validate
{
	/// <summary>
	/// Argument checks; each throws an ArgumentException (or a subclass) naming the argument.
	/// </summary>
	public static class Validate
	{
		public static void NotNull(object value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name, string.Format("The argument {0} must not be null.", name));
			}
		}

		public static void NotEmpty(string value, string name)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentException(string.Format("The argument {0} must not be empty.", name), name);
			}
		}
	}
}
