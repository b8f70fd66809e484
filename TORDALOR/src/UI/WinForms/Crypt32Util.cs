namespace TORDALOR.UI.WinForms
{
	using System;
	using System.Runtime.InteropServices;
	using TORDALOR.Crypto;

	/// <summary>
	/// Содержит функции crypt32 для локализации названий хранилищ.
	/// </summary>
	internal static class Crypt32Util
	{
		/// <summary>
		/// Ищет локализацию названия хранилища.
		/// </summary>
		[DllImport("crypt32.dll")]
		private static extern IntPtr CryptFindLocalizedName(
			[In, MarshalAs(UnmanagedType.LPWStr)] string pwszCryptName
			);

		/// <summary>
		/// Возвращает локализированное название хранилища.
		/// </summary>
		/// <param name="storeName">Название хранилища.</param>
		/// <returns>Локализованное название хранилища.</returns>
		public static string FindLocalizedName(string storeName)
		{
			if (storeName == null)
			{
				throw new ArgumentNullException("storeName");
			}
			// Zero means no localized name was found, and then the name passed in is returned
			// unchanged. Otherwise the string is copied, and the pointer is never freed here.
			IntPtr pTmp = CryptFindLocalizedName(storeName);
			if (IntPtr.Zero == pTmp)
			{
				return storeName;
			}
			return Marshal.PtrToStringUni(pTmp);
		}
	}
}
