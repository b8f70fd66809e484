namespace TORDALOR.UI.WinForms
{
	using System;
	using System.Security.Cryptography.X509Certificates;

	/// <summary>
	/// Представляет аргументы события вызванного при изменении дайлога "Список сертификатов".
	/// </summary>
	public class CertificateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Старый сертификат.
		/// </summary>
		public readonly X509Certificate2 OldCertificate;

		/// <summary>
		/// Новый сертификат.
		/// </summary>
		public readonly X509Certificate2 NewCertificate;

		/// <summary>
		/// Инициализирует экземпляр класса.
		/// </summary>
		public CertificateChangedEventArgs(X509Certificate2 oldCert, X509Certificate2 newCert)
		{
			// Stored without null checks, so a handler can receive null for either certificate.
			// Both fields stay fixed after construction.
			this.OldCertificate = oldCert;
			this.NewCertificate = newCert;
		}
	}
}
