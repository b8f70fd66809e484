namespace TORDALOR.UpdateServiceProxy
{
		using System;
		using System.Xml.Serialization;
		using System.Runtime.Serialization;

		/// <summary>
		/// Per-office entry. HashCode lets the server decide whether the client's data is stale,
		/// and HaveUpdates is null until the server sets it.
		/// </summary>
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public class TaxDepartmentInfo
		{
				/// <summary>
				/// Код НО
				/// </summary>
				[DataMember]
				public string TaxCode;

				/// <summary>
				/// Хэш-код НО
				/// </summary>
				[DataMember]
				public int HashCode;

				/// <summary>
				/// Признак наличия обновлений (данные сервера обновлений)
				/// </summary>
				[DataMember]
				public bool? HaveUpdates;

				/// <summary>
				/// Данные НО
				/// </summary>
				[DataMember]
				public TaxDepartmentPostServerInfo Data;
		}
}
