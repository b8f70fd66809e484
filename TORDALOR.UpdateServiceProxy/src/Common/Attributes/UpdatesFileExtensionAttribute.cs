/*
 * Attribute that carries one file extension string; it is limited to fields and AllowMultiple lets
 * an enum member list several extensions.
 */
using System;

namespace TORDALOR.UpdateServiceProxy.Common.Attributes
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class UpdatesFileExtensionAttribute : Attribute
	{
		string _fileExtension;

		public UpdatesFileExtensionAttribute(string extension)
		{
			_fileExtension = extension;
		}

		public string Extension
		{
			set { _fileExtension = value; }
			get { return _fileExtension; }
		}
	}
}
