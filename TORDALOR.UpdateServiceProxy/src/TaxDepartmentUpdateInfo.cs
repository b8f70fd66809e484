using System.Runtime.Serialization;

namespace TORDALOR.UpdateServiceProxy
{
		/// <summary>
		/// Данные обновления информации в НО
		/// </summary>
		[DataContract(Namespace = "http://schemas.datacontract.org/2004/07/TORDALOR.Update.Services")]
		public class TaxDepartmentUpdateInfo
		{
				/// <summary>
				/// Только проверка наличия обновлений (без включения данных об НО в ответ от сервера обновлений)
				/// </summary>
				[DataMember]
				public bool IsCheckOnly;

				/// <summary>
				/// Информация от НО
				/// </summary>
				[DataMember]
				public TaxDepartmentInfo[] TaxDepartmentsInfo;
		}
}
