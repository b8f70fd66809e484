using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using TORDALOR.Crypto.FZ63;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;

namespace TORDALOR.Crypto
{
	/// <summary>
	/// Класс для работы с сертификатами.
	/// </summary>
	public static class CertificateHelper
	{
		/// <summary>
		/// Является ли сертификат взаимным для указанного корневого.
		/// </summary>
		/// <param name="Root">Корневой сертификат.</param>
		/// <param name="Certificate">Проверяемый сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Root is null.</exception>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public static bool IsCross(X509Certificate Root, X509Certificate Certificate)
		{
			if (Root == null)
				throw new ArgumentNullException("Root");
			if (Certificate == null)
				throw new ArgumentNullException("Certificate");

			// A cross certificate must repeat the root's subject and public key exactly. The
			// issuer is not compared.
			if (!Root.SubjectDN.Equals(Certificate.SubjectDN))
				return false; // subject сертификата не равен subject корневого

			// строгая проверка на равенство открытых ключей корневого сертификата и сертификата
			AsymmetricKeyParameter RootPublicKey = Root.GetPublicKey();
			AsymmetricKeyParameter CertificatePublicKey = Certificate.GetPublicKey();
			if (!RootPublicKey.Equals(CertificatePublicKey))
				return false;

			// строгая проверка значения basicConstraints сертификата
			X509Extension BasicConstraintsExtensions = Certificate.CertificateStructure.TbsCertificate.Extensions?.GetExtension(X509Extensions.BasicConstraints);
			// The extension must be present and critical, and the path length must be 0.
			// GetBasicConstraints returns -1 for an end-entity certificate, so that case is
			// rejected too.
			if (BasicConstraintsExtensions == null ||
			    !BasicConstraintsExtensions.IsCritical ||
			    Certificate.GetBasicConstraints() != 0)
				return false;

			return true;
		}

		/// <summary>
		/// Является ли сертификат взаимным для указанного корневого.
		/// </summary>
		/// <param name="root">Корневой сертификат.</param>
		/// <param name="certificate">Проверяемый сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">root равен null.</exception>
		/// <exception cref="System.ArgumentNullException">certificate равен null.</exception>
		public static bool IsCross(X509Certificate2 root, X509Certificate2 certificate)
		{
			return IsCross(root.ConvertCertificate(), certificate.ConvertCertificate());
		}

		/// <summary>
		/// Проверка запроса на взаимный сертификат.
		/// </summary>
		/// <param name="cert">Сертификат на основе которого сделан запрос.</param>
		/// <param name="certificateRequest">Запрос на сертификат.</param>
		/// <returns>Если все проверки прошли успешно то возвращается null, иначе строка с описанием ошибок.</returns>
		/// <exception cref="System.ArgumentNullException">cert равен null.</exception>
		/// <exception cref="System.ArgumentNullException">certificateRequest равен null.</exception>
		public static string CheckCrossRequest(X509Certificate2 cert, byte[] certificateRequest)
		{
			if (cert == null)
				throw new ArgumentNullException("cert");
			if (certificateRequest == null)
				throw new ArgumentNullException("certificateRequest");

			X509Certificate certificate = cert.ConvertCertificate();

			// Errors build up as CRLF-separated lines. The method returns null only when no check
			// added any text.
			string error = "";

			try
			{
				// считываем запрос на сертификат
				// Verify checks the request's self-signature. If it fails, this throws into the
				// outer catch, and the later comparisons are skipped.
				Pkcs10CertificationRequest request = ReadVerifiedRequest(certificateRequest); // верифицируем запрос
				CertificationRequestInfo requestInfo = request.GetCertificationRequestInfo();

				// сравним данные сертификата и запроса.
				// сравниваем поля Subject
				if (!certificate.SubjectDN.Equals(requestInfo.Subject))
				{
					error += @"Значения полей ""Subject"" сертификата и запроса не совпадают." + "\r\n";
				}

				// сравниваем открытые ключи
				AsymmetricKeyParameter certificatePublicKey = certificate.GetPublicKey();
				AsymmetricKeyParameter requestPublicKey = request.GetPublicKey();
				if (!certificatePublicKey.Equals(requestPublicKey))
				{
					error += "Открытый ключ в сертификате не совпадает с открытым ключом в запросе." + "\r\n";
				}

				// сравниваем политики сертификации
				List<string> certificateCertificatePolicies = new List<string>();
				// A missing or malformed policy extension is swallowed here and leaves the list
				// empty. Such a certificate still matches a request that has no policies.
				try
				{
					X509Extension extCertificatePolicies = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(X509Extensions.CertificatePolicies);
					if (extCertificatePolicies == null)
						throw new Exception("В сертификате отсутствует дополнение CertificatePolicies (2.5.29.32).");
					DerSequence seqCertificatePolicies = (DerSequence)extCertificatePolicies.GetParsedValue();
					if (seqCertificatePolicies == null || seqCertificatePolicies.Count < 1)
						throw new Exception("В сертификате отсутствует дополнение CertificatePolicies (2.5.29.32).");
					for (int i = 0; i < seqCertificatePolicies.Count; i++)
						certificateCertificatePolicies.Add(PolicyInformation.GetInstance(seqCertificatePolicies[i]).PolicyIdentifier.Id);
				}
				catch { }
				List<string> requestCertificatePolicies = new List<string>();
				// Only a well-formed extensionRequest attribute is read, either the PKCS#9 one or
				// the Microsoft one: a sequence of an OID and a set with exactly one value. If
				// both are present, each one adds its policies to the same list.
				foreach (Asn1Encodable asn1Object in requestInfo.Attributes)
				{
					try
					{
						if (!(asn1Object is DerSequence))
							continue;
						DerSequence derSequence = (DerSequence)asn1Object;
						if (derSequence.Count != 2 ||
						    !(derSequence[0] is DerObjectIdentifier) ||
						    !(derSequence[1] is Asn1Set))
							continue;
						DerObjectIdentifier oid = (DerObjectIdentifier)derSequence[0];
						Asn1Set attributeValueset = (Asn1Set)derSequence[1];
						if (attributeValueset.Count != 1)
							continue;
						if (!oid.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest) &&
						    !oid.Equals(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes))
							continue;
						X509Extension extCertificatePolicies = X509Extensions.GetInstance(attributeValueset[0]).GetExtension(X509Extensions.CertificatePolicies);
						if (extCertificatePolicies == null)
							throw new Exception("В запросе отсутствует дополнение CertificatePolicies (2.5.29.32).");
						DerSequence seqCertificatePolicies = (DerSequence)extCertificatePolicies.GetParsedValue();
						if (seqCertificatePolicies == null || seqCertificatePolicies.Count < 1)
							throw new Exception("В запросе отсутствует дополнение CertificatePolicies (2.5.29.32).");
						for (int i = 0; i < seqCertificatePolicies.Count; i++)
							requestCertificatePolicies.Add(PolicyInformation.GetInstance(seqCertificatePolicies[i]).PolicyIdentifier.Id);
					}
					catch { }
				}
				bool areEqual = true;
				// The comparison is on sorted OID strings, so order does not matter but duplicates
				// do. For example, {A,B} equals {B,A}, and {A,A} does not equal {A}.
				if (certificateCertificatePolicies.Count != requestCertificatePolicies.Count)
				{
					areEqual = false;
				}
				else
				{
					certificateCertificatePolicies.Sort();
					requestCertificatePolicies.Sort();
					for (int i = 0; i < certificateCertificatePolicies.Count; i++)
					{
						if (certificateCertificatePolicies[i] != requestCertificatePolicies[i])
						{
							areEqual = false;
							break;
						}
					}
				}
				if (!areEqual)
				{
					error += @"Значения дополнений CertificatePolicies (2.5.29.32) в сертификата и запросе не совпадают." + "\r\n";
				}

				// сравниваем SubjectSignTool
				string strCertificateSubjectSignTool = "";
				try
				{
					X509Extension extSubjectSignTool = certificate.CertificateStructure.TbsCertificate.Extensions.GetExtension(Oids.SubjectSignTool);
					if (extSubjectSignTool == null)
						throw new Exception("В сертификате отсутствует дополнение SubjectSignTool (1.2.643.100.111).");

					SubjectSignTool subjectSignTool = SubjectSignTool.GetInstance(extSubjectSignTool);
					// An empty value, or a value longer than 200 characters, is treated like a
					// missing extension, and the comparison uses "".
					if (subjectSignTool == null || string.IsNullOrEmpty(subjectSignTool.ToString()) || subjectSignTool.ToString().Length > 200)
						throw new Exception("Неправильное значение дополнения SubjectSignTool (1.2.643.100.111).");
					strCertificateSubjectSignTool = subjectSignTool.ToString();
				}
				catch { }
				string strRequestSubjectSignTool = "";
				foreach (Asn1Encodable asn1Object in requestInfo.Attributes)
				{
					try
					{
						if (!(asn1Object is DerSequence))
							continue;
						DerSequence derSequence = (DerSequence)asn1Object;
						if (derSequence.Count != 2 ||
						    !(derSequence[0] is DerObjectIdentifier) ||
						    !(derSequence[1] is Asn1Set))
							continue;
						DerObjectIdentifier oid = (DerObjectIdentifier)derSequence[0];
						Asn1Set attributeValueset = (Asn1Set)derSequence[1];
						if (attributeValueset.Count != 1)
							continue;
						if (!oid.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest) &&
						    !oid.Equals(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes))
							continue;
						// If more than one attribute carries the extension, the last one read
						// wins. Any failure leaves "" in place, so a request and a certificate
						// that both lack the extension compare equal.
						strRequestSubjectSignTool = SubjectSignTool.GetInstance(X509Extensions.GetInstance(attributeValueset[0]).GetExtension(Oids.SubjectSignTool)).ToString();
					}
					catch { }
				}
				if (strCertificateSubjectSignTool != strRequestSubjectSignTool)
				{
					error += @"Значения дополнений SubjectSignTool (1.2.643.100.111) в сертификате и запросе не совпадают." + "\r\n";
				}

				// проверка значения basicConstraints сертификата
				BasicConstraints basicConstraints = null;
				foreach (Asn1Encodable asn1Object in requestInfo.Attributes)
				{
					try
					{
						if (!(asn1Object is DerSequence))
							continue;
						DerSequence derSequence = (DerSequence)asn1Object;
						if (derSequence.Count != 2 ||
						    !(derSequence[0] is DerObjectIdentifier) ||
						    !(derSequence[1] is Asn1Set))
							continue;
						DerObjectIdentifier oid = (DerObjectIdentifier)derSequence[0];
						Asn1Set attributeValueset = (Asn1Set)derSequence[1];
						if (attributeValueset.Count != 1)
							continue;
						if (!oid.Equals(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest) &&
						    !oid.Equals(BouncyCastleEx.MicrosoftObjectIdentifiers.Pkcs9AtExtendedCertificateAttributes))
							continue;
						X509Extension basicConstraintsExtensions = X509Extensions.GetInstance(attributeValueset[0]).GetExtension(X509Extensions.BasicConstraints);
						// Only a critical BasicConstraints counts. If the extension is absent, the
						// null access throws, and the catch skips that attribute.
						if (basicConstraintsExtensions.IsCritical)
							basicConstraints = BasicConstraints.GetInstance(basicConstraintsExtensions);
					}
					catch { }
				}
				if (basicConstraints == null)
				{
					error += "Неправильное значение дополнения BasicConstraints (2.5.29.19)." + "\r\n";
				}
				else
				{
					// должен быть "Subject Type = End Entity" и "Path Length Constraint = None"
					if (basicConstraints.PathLenConstraint == null || basicConstraints.PathLenConstraint.IntValue != 0)
						error += "Неправильное значение PathLenConstraint дополнения BasicConstraints (2.5.29.19)." + "\r\n";
				}
			}
			catch (Exception ex)
			{
				error += string.Format("Ошибка при проверке запроса на сертификат: {0}." + "\r\n", ex.Message);
			}

			return error != "" ? error : null;
		}

		/// <summary>
		/// Является ли сертификат самоподписанным.
		/// </summary>
		/// <param name="Certificate">Сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public static bool IsRoot(X509Certificate Certificate)
		{
			if (Certificate == null)
				throw new ArgumentNullException("Certificate");
			// This compares names only. It does not check a signature or the key.
			return Certificate.IssuerDN.Equals(Certificate.SubjectDN);
		}

		/// <summary>
		/// Данные запроса на сертификат.
		/// </summary>
		public class CertRequestInfo
		{
			/// <summary>
			/// Данные находящиеся в поле Subject.
			/// </summary>
			public X509Name Subject { get; set; }
		}

		/// <summary>
		/// Reads a PKCS#10 request, PEM or DER, and throws when its signature does not verify.
		/// </summary>
		internal static Pkcs10CertificationRequest ReadVerifiedRequest(byte[] certRequest)
		{
			Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(Helper.ReadCryptoMessage(certRequest));
			if (!request.Verify()) throw new Exception("Подпись запроса на сертификат неверна.");
			return request;
		}

		/// <summary>
		/// Получить информацию из запроса на сертификат.
		/// </summary>
		/// <param name="certRequest">Запрос на сертификат.</param>
		/// <returns></returns>
		public static CertRequestInfo GetCertRequestInfo(byte[] certRequest)
		{
			// A request whose signature fails throws here, so the subject is returned only
			// from a request that verifies.
			Pkcs10CertificationRequest request = ReadVerifiedRequest(certRequest);
			return new CertRequestInfo() { Subject = request.GetCertificationRequestInfo().Subject };
		}

		/// <summary>
		/// Получить данные из поля Subject запроса на сертификат.
		/// </summary>
		/// <param name="certRequest">Запрос на сертификат.</param>
		/// <returns></returns>
		public static X509Name GetCertRequestSubject(byte[] certRequest)
		{
			Pkcs10CertificationRequest request = ReadVerifiedRequest(certRequest);
			return request.GetCertificationRequestInfo().Subject;
		}

		/// <summary>
		/// Получить список ошибок валидации запроса на сертификат созданного по шаблону УЦ ФСС.
		/// </summary>
		/// <param name="CertificateRequest">Запрос на сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">CertificateRequest равен null.</exception>
		public static IList<Exception> CheckValidCertificateRequestFss(byte[] CertificateRequest)
		{
			if (CertificateRequest == null)
				throw new ArgumentNullException("CertificateRequest");

			List<Exception> errors = new List<Exception>();

			// Parsing and Verify run outside the try, so a bad request throws here instead of
			// landing in the error list.
			Pkcs10CertificationRequest request = ReadVerifiedRequest(CertificateRequest); // верифицируем запрос
			var requestInfo = request.GetCertificationRequestInfo();

			try
			{
				var requestSubject = requestInfo.Subject.ToAsn1Object() as DerSequence;
				if (requestSubject == null)
					throw new ArgumentNullException("В запросе отсутствует Subject.");

				// получаем значение поля RNS
				DerStringBase itemRNS = null;
				foreach (var setItem in requestSubject)
				{
					// Each RDN's first attribute is the only one examined. Multi-valued RDNs are
					// not fully checked, and an unexpected structure throws into the error list.
					var seqItem = ((DerSet)setItem)[0];
					if (((DerObjectIdentifier)((DerSequence)seqItem)[0]).Equals(Oids.FssRns))
					{
						if (((DerSequence)seqItem)[1] is DerPrintableString || ((DerSequence)seqItem)[1] is DerUtf8String)
						{
							// A second RNS value makes the request invalid, even when both values
							// are equal.
							if (itemRNS != null)
								throw new Exception(@"Поле ""Subject"" содержит более одного экземпляра атрибута ""Реестровый номер ФСС (1.2.643.3.141.1.1)"".");

							itemRNS = (DerStringBase)((DerSequence)seqItem)[1];
						}
						else
						{
							throw new Exception(@"Поле ""Subject"" содержит атрибут ""Реестровый номер ФСС (1.2.643.3.141.1.1)"" записанный в неправильном формате.");
						}
					}
				}

				// получаем значение поля KP
				DerStringBase itemKP = null;
				foreach (var setItem in requestSubject)
				{
					var seqItem = ((DerSet)setItem)[0];
					if (((DerObjectIdentifier)((DerSequence)seqItem)[0]).Equals(Oids.FssKp))
					{
						if (((DerSequence)seqItem)[1] is DerPrintableString || ((DerSequence)seqItem)[1] is DerUtf8String)
						{
							if (itemKP != null)
								throw new Exception(@"Поле ""Subject"" содержит более одного экземпляра атрибута ""Код подразделения ФСС (1.2.643.3.141.1.2)"".");

							itemKP = (DerStringBase)((DerSequence)seqItem)[1];
						}
						else
						{
							throw new Exception(@"Поле ""Subject"" содержит атрибут ""Код подразделения ФСС (1.2.643.3.141.1.2)"" записанный в неправильном формате.");
						}
					}
				}

				// RNS and KP must be present together or absent together. When both are absent,
				// the request passes.
				if (itemRNS != null && itemKP == null)
				{
					throw new Exception(@"Поле ""Subject"" содержит атрибут ""Реестровый номер ФСС (1.2.643.3.141.1.1)"" и не содержит атрибут ""Код подразделения ФСС (1.2.643.3.141.1.2)"".");
				}
				if (itemRNS == null && itemKP != null)
				{
					throw new Exception(@"Поле ""Subject"" содержит атрибут ""Код подразделения ФСС (1.2.643.3.141.1.2)"" и не содержит атрибут ""Реестровый номер ФСС (1.2.643.3.141.1.1)"".");
				}
			}
			catch (Exception ex)
			{
				errors.Add(ex);
			}

			return errors;
		}

		/// <summary>
		/// Проверяет наличие соответствия открытых ключей сертификата и запроса на сертификат.
		/// </summary>
		/// <param name="cert">Сертификат.</param>
		/// <param name="certificateRequest">Запрос на сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">cert равен null.</exception>
		/// <exception cref="System.ArgumentNullException">certificateRequest равен null.</exception>
		public static bool IsPublicKeyMatch(X509Certificate2 cert, byte[] certificateRequest)
		{
			if (cert == null)
				throw new ArgumentNullException("cert");
			if (certificateRequest == null)
				throw new ArgumentNullException("certificateRequest");

			var certificate = cert.ConvertCertificate();

			try
			{
				// считываем запрос на сертификат
				Pkcs10CertificationRequest request = ReadVerifiedRequest(certificateRequest); // верифицируем запрос

				// сравниваем открытые ключи
				AsymmetricKeyParameter certificatePublicKey = certificate.GetPublicKey();
				AsymmetricKeyParameter requestPublicKey = request.GetPublicKey();
				// Any parse, verify or key failure counts as a mismatch, not an exception.
				return certificatePublicKey.Equals(requestPublicKey);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Получить имя ключевого контейнера использованного для создания сертификата.
		/// </summary>
		/// <param name="certificate">Сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">certificate равен null.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Ошибка WinAPI CertGetCertificateContextProperty.</exception>
		public static string GetContainerName(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			uint pcbData = 0; // переменная куда будет помещен размер буффера
			// The first call passes a null buffer so the API only reports the size. If the
			// certificate has no bound key container, the call fails and a Win32Exception is
			// thrown.
			if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(certificate.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			IntPtr pvData = Marshal.AllocHGlobal(new IntPtr(pcbData)); // выделяем память под буфер
			try
			{
				// CERT_KEY_PROV_INFO_PROP_ID is 2 in the Windows CryptoAPI. The first call with a
				// null buffer only returns the needed size in pcbData, and this second call fills
				// the buffer. The returned structure points into this same buffer, so the strings
				// must be read before it is freed.
				if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(certificate.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pvData, ref pcbData))
					throw new Win32Exception(Marshal.GetLastWin32Error());

				// преобразуем IntPtr в строку. она содержит имя ключевого контейнера
				return ((CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pvData, typeof(CRYPT_KEY_PROV_INFO))).pwszContainerName;
			}
			finally
			{
				Marshal.FreeHGlobal(pvData);
			}
		}

		/// <summary>
		/// Получить имя криптографического провайдера использованного для создания сертификата.
		/// </summary>
		/// <param name="certificate">Сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">certificate равен null.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Ошибка WinAPI CertGetCertificateContextProperty.</exception>
		public static string GetProviderName(X509Certificate2 certificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			uint pcbData = 0; // переменная куда будет помещен размер буффера
			if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(certificate.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref pcbData))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			IntPtr pvData = Marshal.AllocHGlobal(new IntPtr(pcbData)); // выделяем память под буфер
			try
			{
				// The provider name comes from the same key-provider property as in
				// GetContainerName. Only the field that is read differs.
				if (!NativeMethods.CertGetCertificateContextProperty_IntPtr(certificate.Handle, NativeMethods.CERT_KEY_PROV_INFO_PROP_ID, pvData, ref pcbData))
					throw new Win32Exception(Marshal.GetLastWin32Error());

				// преобразуем IntPtr в строку. она содержит имя криптографического провайдера
				return ((CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(pvData, typeof(CRYPT_KEY_PROV_INFO))).pwszProvName;
			}
			finally
			{
				Marshal.FreeHGlobal(pvData);
			}
		}

		/// <summary>
		/// Добавляет сертификат в хранилище. Также привязывает ключ сертификата к сертификату.
		/// </summary>
		/// <param name="certificate">Сертификат созданный по запросу.</param>
		/// <param name="storeLocation">Размещение хранилища.</param>
		/// <param name="oldCertificate">Сертификат по продленному запросу.</param>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public static void InstallCertificateInStore(X509Certificate2 certificate, StoreLocation storeLocation, X509Certificate2 oldCertificate)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			X509Store rs = new X509Store("Request", storeLocation);
			X509Store ms = new X509Store("My", storeLocation);
			try
			{
				// осуществляем поиск ключа
				rs.Open(OpenFlags.ReadWrite);
				X509Certificate2Collection findedCertificates = new X509Certificate2Collection();
				foreach (X509Certificate2 cert in rs.Certificates)
				{
					// Request-store entries hold the private keys of pending requests, and they
					// are matched to the new certificate by public key. The list can collect
					// several entries, all of which are deleted at the end.
					if (cert.GetPublicKeyString() == certificate.GetPublicKeyString())
						findedCertificates.Add(cert);
				}
				// A renewal may reuse the old certificate's key, so an empty list is an error only
				// when no oldCertificate was passed.
				if (findedCertificates.Count == 0 && oldCertificate == null)
					throw new CertificateNotFoundException(certificate.Thumbprint, CertificateStorageEnum.My, "Не найден ключевой контейнер!");

				CRYPT_KEY_PROV_INFO keyInfo;
				if (oldCertificate == null)
				{
					keyInfo = Key.GetCRYPT_KEY_PROV_INFO(findedCertificates[0]);
				}
				else
				{
					try
					{
						// The old certificate is looked up in My of storeLocation. If that lookup
						// fails, this falls back to the request-store entry.
						keyInfo = Key.GetCRYPT_KEY_PROV_INFO(oldCertificate.Thumbprint, "My", storeLocation);
					}
					catch (Exception)
					{
						if (findedCertificates.Count == 0)
							throw new CertificateNotFoundException(certificate.Thumbprint, CertificateStorageEnum.My, "Не найден ключевой контейнер!");
						keyInfo = Key.GetCRYPT_KEY_PROV_INFO(findedCertificates[0]);
					}
				}

				// добавляем сертификат в хранилище
				ms.Open(OpenFlags.ReadWrite);
				ms.Add(certificate);

				// привязываем к сертификату ключи
				X509Certificate2Collection resultFindedCertificates = ms.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
				if (resultFindedCertificates.Count == 0)
					throw new CertificateNotFoundException(certificate.Thumbprint, CertificateStorageEnum.My, "Новый сертификат не найден в хранилище!");
				
				Key.SetCRYPT_KEY_PROV_INFO(resultFindedCertificates[0], keyInfo);

				// удаляем запрос и ключи
				rs.RemoveRange(findedCertificates);
			}
			finally
			{
				rs.Close();
				ms.Close();
			}
		}

		/// <summary>
		/// Добавляет сертификат в хранилище. Также привязывает ключ сертификата к сертификату.
		/// </summary>
		/// <param name="certificate">Сертификат созданный по запросу.</param>
		/// <param name="storeLocation">Размещение хранилища.</param>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public static void InstallCertificateInStore(X509Certificate2 certificate, StoreLocation storeLocation)
		{
			InstallCertificateInStore(certificate, storeLocation, null);
		}

		/// <summary>
		/// Поиск в хранилище.
		/// </summary>
		/// <param name="Certificate">Сертификат. Поиск происходит по его отпечатку.</param>
		/// <param name="StoreName">Имя хранилища.</param>
		/// <param name="StoreLocation">Размещение хранилища.</param>
		/// <param name="OpenFlags">Режим открытия хранилища.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		public static X509Certificate2 FindInStore(X509Certificate2 Certificate, string StoreName, StoreLocation StoreLocation, OpenFlags OpenFlags)
		{
			if (Certificate == null)
				throw new ArgumentNullException("Certificate");

			return FindInStore(Certificate.Thumbprint, StoreName, StoreLocation, OpenFlags);
		}

		/// <summary>
		/// Поиск в хранилище.
		/// </summary>
		/// <param name="Thumbprint">Отпечаток сертификата.</param>
		/// <param name="StoreName">Имя хранилища.</param>
		/// <param name="StoreLocation">Размещение хранилища.</param>
		/// <param name="OpenFlags">Режим открытия хранилища.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Thumbprint is null or empty.</exception>
		/// <exception cref="System.ArgumentNullException">StoreName is null or empty.</exception>
		public static X509Certificate2 FindInStore(string Thumbprint, string StoreName, StoreLocation StoreLocation, OpenFlags OpenFlags)
		{
			if (string.IsNullOrEmpty(Thumbprint))
				throw new ArgumentNullException("Thumbprint");
			if (string.IsNullOrEmpty(StoreName))
				throw new ArgumentNullException("StoreName");

			X509Store store = null;
			X509Certificate2 result = null;
			try
			{
				store = new X509Store(StoreName, StoreLocation);
				store.Open(OpenFlags);
				// Passing false for validOnly means expired or untrusted certificates are also
				// returned. If there are several matches, the first one is taken.
				X509Certificate2Collection find = store.Certificates.Find(X509FindType.FindByThumbprint, Thumbprint, false);
				result = find.Count > 0 ? find[0] : null;
			}
			finally
			{
				if (store != null)
					store.Close();
			}
			return result;
		}

		/// <summary>
		/// Поиск в хранилище.
		/// </summary>
		/// <param name="subject">Субъект сертификата.</param>
		/// <param name="storeLocation">Размещение хранилища.</param>
		/// <param name="storeName">Имя хранилища.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Subject is null or empty.</exception>
		/// <exception cref="System.ArgumentNullException">StoreName is null or empty.</exception>
		public static IList<X509Certificate2> FindInStore(X500DistinguishedName subject, StoreLocation storeLocation, string storeName)
		{
			if (subject == null)
				throw new ArgumentNullException("subject");
			if (string.IsNullOrEmpty(storeName))
				throw new ArgumentNullException("storeName");

			X509Store store = null;
			List<X509Certificate2> result = new List<X509Certificate2>();
			try
			{
				store = new X509Store(storeName, storeLocation);
				store.Open(OpenFlags.ReadOnly);
				// Subjects are compared by their parsed X509Name with Equivalent, not by raw
				// bytes.
				X509Name x509Subject = X509Name.GetInstance(subject.RawData);
				foreach (var cert in store.Certificates)
				{
					X509Name certSubject = X509Name.GetInstance(cert.SubjectName.RawData);
					if (x509Subject.Equivalent(certSubject))
					{
						result.Add(cert);
					}
				}

				return result;
			}
			finally
			{
				if (store != null)
					store.Close();
			}

		}

		/// <summary>
		/// Проверка подписи под сертификатом.
		/// </summary>
		/// <param name="issuerCertificate">Сертификат подписавший сертификат.</param>
		/// <param name="certificate">Проверяемый сертификат.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">Certificate is null.</exception>
		/// <exception cref="System.ArgumentNullException">IssuerCertificate is null.</exception>
		public static bool VerifySignature(X509Certificate2 issuerCertificate, X509Certificate2 certificate)
		{
			if (issuerCertificate == null)
				throw new ArgumentNullException("issuerCertificate");
			if (certificate == null)
				throw new ArgumentNullException("certificate");

			// The subject and the issuer are passed as certificate contexts, shown by type 2 for
			// both. With encoding type 1, CryptoAPI checks the certificate's signature with the
			// issuer's public key. Nothing else about the chain is checked here.
			return NativeMethods.CryptVerifyCertificateSignatureEx(
				IntPtr.Zero,
				WinCrypt.X509_ASN_ENCODING,
				2, // CRYPT_VERIFY_CERT_SIGN_SUBJECT_CERT
				certificate.Handle,
				2, // CRYPT_VERIFY_CERT_SIGN_ISSUER_CERT
				issuerCertificate.Handle,
				0,
				IntPtr.Zero
			);
		}

		/// <summary>
		/// Проверка подписи под сертификатом. В случае невалидности подписи выброс исключения.
		/// </summary>
		/// <param name="issuerCertificate">Сертификат подписавший сертификат.</param>
		/// <param name="certificate">Проверяемый сертификат.</param>
		public static void VerifySignatureAndThrowOnError(X509Certificate2 issuerCertificate, X509Certificate2 certificate)
		{
			if (!VerifySignature(issuerCertificate, certificate))
			{
				// This reads the last error set by CryptVerifyCertificateSignatureEx in
				// VerifySignature. No other native call must run between the two calls, or the
				// error code is lost.
				int err = Marshal.GetLastWin32Error();
				throw new ApplicationException(string.Format("Подпись под сертификатом недействительна. Код ошибки: 0x{0:X8}. Сообщение: {1}",
				                                             err, new Win32Exception(err).Message));
			}
		}

		/// <summary>
		/// Удаляет сертификат из хранилища.
		/// </summary>
		/// <param name="certificate">Сертификат.</param>
		/// <param name="storeLocation">Уровень хранилища.</param>
		/// <param name="storeName">Имя хранилища.</param>
		/// <exception cref="System.ArgumentNullException">certificate равен null.</exception>
		/// <exception cref="System.ArgumentNullException">storeName равен null или пустой строке.</exception>
		public static void DeleteCertificateFromStore(X509Certificate2 certificate, StoreLocation storeLocation, string storeName)
		{
			if (certificate == null)
				throw new ArgumentNullException("certificate");
			if (string.IsNullOrEmpty(storeName))
				throw new ArgumentNullException("storeName");

			X509Store store = new X509Store(storeName, storeLocation);
			try
			{
				store.Open(OpenFlags.ReadWrite);
				// Every copy with this thumbprint is removed. If nothing matches, the store is
				// left unchanged.
				X509Certificate2Collection finded = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
				store.RemoveRange(finded);
			}
			finally
			{
				store.Close();
			}
		}
	}
}
