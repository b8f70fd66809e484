/*
 * Declares empty data contracts in the update service's namespace so the client can deserialize
 * these results. Because they have no data members, any content a reply carries for them is
 * dropped.
 */
using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
	// Results of update service operations whose members no caller reads.

	[DataContract(Namespace = Constants.UpdateServiceNamespace)]
	public class CompanyData
	{
	}

	[DataContract(Namespace = Constants.UpdateServiceNamespace)]
	public class FlcUpdateDTO
	{
	}

	[DataContract(Namespace = Constants.UpdateServiceNamespace)]
	public class NewsInfo
	{
	}

	[DataContract(Namespace = Constants.UpdateServiceNamespace)]
	public class SonoDictionaryElement
	{
	}

	[DataContract(Namespace = Constants.UpdateServiceNamespace)]
	public class ContentDTO
	{
	}
}
