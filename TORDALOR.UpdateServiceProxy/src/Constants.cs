/*
 * Shared string constants for the update service: the data-contract namespace, the special
 * category names, a news type, directory names and a cache file name. Two helpers bundle some of
 * these constants into arrays.
 */
namespace TORDALOR.UpdateServiceProxy
{
		public abstract class Constants
		{
				#region Constants

				internal const string UpdateServiceNamespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services";

				// "Особые" категории
				public const string CommonCriticalVersion = "CriticalVersion";

				public const string GNIVCCriticalVersion = "GNIVCExpress3.CriticalVersion";

				public const string TORDALORCriticalVersion = "TORDALOR.Client3.CriticalVersion";

				// Предопределенные типы новостей
				public const string SettingsNewsType = "Setting";

				// Имена каталогов
				public const string ExtensionsDirectoryName = @"Extensions";

				public const string DeskBooksDirectoryName = @"DeskBooks";

				public const string CacheFileName = @"cache.xml";

				#endregion // Constants

				#region Методы

				/// <summary>
				/// The three special categories, as IsSpecialCategory counts them.
				/// </summary>
				public static string[] GetSpecialCategories()
				{
						// A new array is built on each call, so a caller that changes it affects
						// no one else. The order differs from the order of the declarations.
						return new string[] { CommonCriticalVersion, TORDALORCriticalVersion, GNIVCCriticalVersion };
				}

				/// <summary>
				/// Returns a fresh array holding the Extensions and DeskBooks directory names.
				/// </summary>
				public static string[] GetDirectoriesThatAreUpdatedIndependently()
				{
						return new string[] { ExtensionsDirectoryName, DeskBooksDirectoryName };
				}

				#endregion // Методы
		}
}
