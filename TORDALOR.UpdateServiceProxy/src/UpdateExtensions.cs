/*
 * Enums exchanged with the update service under its data-contract namespace; each
 * UpdateExtensionId member carries a directory name and one or more file extensions.
 */
using System.Runtime.Serialization;
using TORDALOR.UpdateServiceProxy.Common.Attributes;

namespace TORDALOR.UpdateServiceProxy
{
	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public enum DeskBookId
	{
		[EnumMember]
		Unknown,
		[EnumMember]
		Okato,
		[EnumMember]
		Kbk
	}

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public enum UpdateExtensionId
	{
		[ExtensionRelativeDir("TaxFormTemplates")]
		[UpdatesFileExtension(".tif")]
		[EnumMember]
		TaxFormTemplates = 1,

		/// <summary>
		/// This member lists two extensions, which UpdatesFileExtension permits through
		/// AllowMultiple.
		/// </summary>
		[ExtensionRelativeDir("FSGSFormTemplates")]
		[UpdatesFileExtension(".xml")]
		[UpdatesFileExtension(".rar")]
		[EnumMember]
		FSGSFormTemplates = 2
	}
}
