/*
 * Data-contract shape for a list of certificates, each a thumbprint string paired with its content
 * as a string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public class CertificateList
	{
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public class Certificate
		{
			[DataMember]
			public string Thumbprint;

			[DataMember]
			public string Content;
		}

		/// <summary>
		/// Constructing the object gives an empty list. DataContractSerializer skips constructors
		/// and field initializers, so a received message that lacks this member leaves it null.
		/// </summary>
		[DataMember]
		public List<Certificate> Certificates = new List<Certificate>();
	}
}
