using System;

namespace TORDALOR3.Utility.Extensions
{
	/// <summary>
	/// Null checks used by the stores and the product catalog.
	/// </summary>
	public static class ObjectExtensions
	{
		public static bool IsNull(this object o)
		{
			return o == null;
		}

		public static bool IsNotNull(this object o)
		{
			return o != null;
		}

		/// <summary>
		/// Gives the selected value, or null when the object itself is null.
		/// </summary>
		public static R With<T, R>(this T o, Func<T, R> selector) where T : class where R : class
		{
			return o == null ? null : selector(o);
		}

		public static bool IsNullEmpty(this string s)
		{
			return string.IsNullOrEmpty(s);
		}
	}
}
