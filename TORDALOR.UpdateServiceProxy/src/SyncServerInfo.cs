/*
 * Data-contract pair describing a sync server certificate: its thumbprint and its raw bytes.
 */
namespace TORDALOR.UpdateServiceProxy
{
	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public class SyncServerInfo
	{
		[DataMember]
		public string CertThumbprint;

		[DataMember]
		public byte[] CertRawData;
	}
}
