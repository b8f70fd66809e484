/*
 * Data-contract record for one tax department and its mail server: the department's name, code,
 * region, email, certificate bytes and blocked flag, then the server's email, host, SMTP, POP3 and
 * WCF ports and certificate bytes. TaxDepartmentInfo.Data carries it.
 */
namespace TORDALOR.UpdateServiceProxy
{
	using System.Xml.Serialization;
	using System.Runtime.Serialization;

	[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
	public class TaxDepartmentPostServerInfo
	{
		[DataMember]
		public string TaxDepartmentName;
		
		[DataMember]
		public string TaxDepartmentTaxCode;
		
		[DataMember]
		public int TaxDepartmentRegionCode;
		
		[DataMember]
		public string TaxDepartmentEmail;
		
		[DataMember]
		public byte[] TaxDepartmentCertificateData;

		[DataMember]
		public bool TaxDepartmentBlocked;

		[DataMember]
		public string PostServerEmail;

		[DataMember]
		public string PostServerHost;

		[DataMember]
		public int PostServerSMTPPort;

		[DataMember]
		public int PostServerPOP3Port;
		
		[DataMember]
		public int PostServerWCFPort;
		
		[DataMember]
		public byte[] PostServerCertificateData;
	}
}
