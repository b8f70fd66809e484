/*
 * Attribute that carries a directory name, set through the constructor or the property;
 * UpdateExtensionId members use it to name their directory.
 */
using System;

namespace TORDALOR.UpdateServiceProxy.Common.Attributes
{
	public class ExtensionRelativeDirAttribute : Attribute
	{
		string _dirrectoryName;

		public ExtensionRelativeDirAttribute(string dirrectoryName)
		{
			_dirrectoryName = dirrectoryName;
		}

		public string DirrectoryName
		{
			get
			{
				return _dirrectoryName;
			}
			set
			{
				_dirrectoryName = value;
			}
		}
	}
}
