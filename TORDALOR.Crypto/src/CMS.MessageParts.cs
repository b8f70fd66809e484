/*
 * Builds and edits detached CMS SignedData messages, mostly through the native CryptMsg* message
 * functions and, for the digest-algorithm list, through BouncyCastle's ASN.1 classes. Each Add
 * method decodes the bytes it is given and returns a newly encoded message, or the same input
 * array when there is nothing to add, so calls can be chained starting from MakeEmptyMessage.
 * SignHash does the whole job for one certificate and a precomputed hash. Native memory for a call
 * goes into a Stack<PtrToRelease> whose entries free their blocks only in finalizers, so each
 * method keeps that stack alive until encoding is done. Every CryptMsgGetParam read here is a pair
 * of calls: a size query, then a fill.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Xml;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using System.ComponentModel;
using CryptMsgParamType = TORDALOR.Crypto.NativeMethods.MessageParameterTypes;
using CryptMsgFlags = TORDALOR.Crypto.NativeMethods.EncodedMessageTypes;
using CryptMsgControlType = TORDALOR.Crypto.NativeMethods.MessageControlTypes;

namespace TORDALOR.Crypto
{
	public partial class CMS
	{
		private partial class _CMS
		{
			#region

			private static int bufferSize = 65536;

			#endregion
			/// <summary>
			/// Produces a detached SignedData with one signer for a hash the caller already
			/// computed: Hash is signed as given and no content is hashed here. An empty
			/// DigestAlgorithmOid or SignatureAlgorithmOid is replaced by the OID that
			/// GetCryptAlgOID picks from the certificate for the hash or signature group. The
			/// certificate goes through VerifyCertificate before any native memory is allocated.
			/// </summary>
			public byte[] SignHash(
				byte[] Hash,
				X509Certificate2 Certificate,
				string DigestAlgorithmOid,
				string SignatureAlgorithmOid
				)
			{
				if (Hash == null)
				{
					throw new ArgumentNullException("Hash");
				}

				if (Certificate == null)
				{
					throw new ArgumentNullException("Certificate");
				}

				VerifyCertificate(Certificate);

				// Every AllocHGlobal, StringToHGlobalAnsi and StructureToPtr call below receives
				// this stack, and nothing is freed explicitly.
				Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
				byte[] result = null;
				IntPtr pDigestOID =
					string.IsNullOrEmpty(DigestAlgorithmOid) ?
					StringToHGlobalAnsi(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID), PointersToRelease) :
					StringToHGlobalAnsi(DigestAlgorithmOid, PointersToRelease);
				IntPtr pSigantureOID =
					string.IsNullOrEmpty(SignatureAlgorithmOid) ?
					StringToHGlobalAnsi(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID), PointersToRelease) :
					StringToHGlobalAnsi(SignatureAlgorithmOid, PointersToRelease);

				using (CCryptProv prov = new CCryptProv())
				{
					uint dwKeySpec = 0;
					CMSG_SIGNER_ENCODE_INFO SignerEncodeInfo = new CMSG_SIGNER_ENCODE_INFO();
					SignerEncodeInfo.cbSize = (uint)Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO));
					// Certificate.Handle points to a CERT_CONTEXT. pCertInfo is its fourth field,
					// and each of the three fields before it takes one pointer-sized slot after
					// alignment (4+4+4 bytes on 32-bit, 8+8+8 on 64-bit), so it sits at offset 3 *
					// IntPtr.Size.
					SignerEncodeInfo.pCertInfo = Marshal.ReadIntPtr(Certificate.Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size);
					// Yields the provider bound to the certificate's key and its key spec; both go
					// into the signer so the temporary encode below can sign.
					ThrowIfFailed(prov.Initialize(Certificate, 0, out dwKeySpec));
					SignerEncodeInfo.hCryptProv = prov.GetHandle;
					SignerEncodeInfo.dwKeySpec = dwKeySpec;
					SignerEncodeInfo.SignerId.dwIdChoice = 0;
					SignerEncodeInfo.HashAlgorithm.pszObjId = pDigestOID;
					IntPtr pSignerEncodeInfo = StructureToPtr(SignerEncodeInfo, PointersToRelease);

					CMSG_SIGNED_ENCODE_INFO SignedEncodeInfo = new CMSG_SIGNED_ENCODE_INFO();
					SignedEncodeInfo.cbSize = (uint)Marshal.SizeOf(SignedEncodeInfo);
					SignedEncodeInfo.cSigners = 1;
					SignedEncodeInfo.rgSigners = pSignerEncodeInfo;
					SignedEncodeInfo.cCertEncoded = 1;
					// The bytes from GetArrayOfEncodedCertificate are copied into unmanaged memory
					// as the single encoded-certificate entry, so the certificate is embedded in
					// the message.
					byte[] cert = GetArrayOfEncodedCertificate(new X509Certificate2Collection(Certificate), PointersToRelease);
					SignedEncodeInfo.rgCertEncoded = AllocHGlobal(cert.Length, PointersToRelease);
					Marshal.Copy(cert, 0, SignedEncodeInfo.rgCertEncoded, cert.Length);
					IntPtr pSignedEncodeInfo = StructureToPtr(SignedEncodeInfo, PointersToRelease);

					uint dataSize = 0;
					uint paramIndex = 0;
					// First pass: encode a detached signed message over empty content. The native
					// signer created here only builds the message frame; its signature covers
					// nothing the caller supplied, and it is deleted after decoding.
					using (
						HCRYPTMSG msg =
						NativeMethods.CryptMsgOpenToEncode(
							ENCODING_TYPE_DER,
							(uint)CryptMsgFlags.CMSG_DETACHED_FLAG,
							NativeMethods.CMSG_SIGNED,
							pSignedEncodeInfo,
							IntPtr.Zero,
							IntPtr.Zero
							)
						)
					{
						if (msg.IsInvalid)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}
						// A null buffer with length 0 and final=true closes the content at zero
						// bytes, which the detached flag permits.
						if (!NativeMethods.CryptMsgUpdate(msg, null, 0, true))
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						result = null;
						dataSize = 0;

						// With a null buffer the call sets dataSize to the needed length; the
						// second call fills an array of exactly that length.
						if (!NativeMethods.CryptMsgGetParam(
							msg,
							(uint)CryptMsgParamType.CMSG_CONTENT_PARAM,
							paramIndex,
							result,
							ref dataSize
							)
							)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						result = new byte[dataSize];
						if (!NativeMethods.CryptMsgGetParam(
							msg,
							(uint)CryptMsgParamType.CMSG_CONTENT_PARAM,
							paramIndex,
							result,
							ref dataSize
							)
							)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}
					}

					// Second pass: decode the frame so its signer can be swapped for one that
					// carries the real signature.
					using (
						HCRYPTMSG msg =
						NativeMethods.CryptMsgOpenToDecode(
							ENCODING_TYPE_DER,
							(uint)CryptMsgFlags.CMSG_DETACHED_FLAG,
							0,
							IntPtr.Zero,
							IntPtr.Zero,
							IntPtr.Zero)
						)
					{
						if (msg.IsInvalid)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						if (!NativeMethods.CryptMsgUpdate(msg, result, (uint)result.Length, true))
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						// CMSG_CTRL_DEL_SIGNER reads the signer index through a pointer. A
						// pointer-sized zero here selects index 0, the only signer.
						IntPtr dwSignerIndex = AllocHGlobal(IntPtr.Size, PointersToRelease);
						Marshal.WriteIntPtr(dwSignerIndex, IntPtr.Zero);
						if (!NativeMethods.CryptMsgControl(msg, 0, (uint)CryptMsgControlType.CMSG_CTRL_DEL_SIGNER, dwSignerIndex))
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						using (CCryptUniHash uniHash = new CCryptUniHash())
						{
							// The hash object takes the OID the signer info names.
							ThrowIfFailed(uniHash.Initialize(prov, Marshal.PtrToStringAnsi(pDigestOID)));
							// The caller's hash becomes the hash object's value instead of being
							// computed from data.
							ThrowIfFailed(uniHash.SetValue(Hash));
							byte[] EncryptedHash;
							ThrowIfFailed(uniHash.Sign(out EncryptedHash, 0, SignerEncodeInfo.dwKeySpec));
							// The signer info stores the signature in the reverse of the byte
							// order Sign returns. AddMessgeSignature does no reversal, so its
							// Signature argument must already be in this stored order.
							Array.Reverse(EncryptedHash);

							#region Create data for signature

							byte[] issuer = null;
							byte[] serial = null;
							using (CCertContext crt = new CCertContext())
							{
								ThrowIfFailed(crt.Initialize(Certificate.GetRawCertData()));
								// Issuer and serial are read from the raw certificate and identify
								// the signer in the signer info.
								issuer = crt.Issuer();
								serial = crt.SerialNumber();
							}

							CMSG_CMS_SIGNER_INFO signer = new CMSG_CMS_SIGNER_INFO();
							signer.dwVersion = NativeMethods.CMSG_SIGNED_DATA_V1;
							// With the issuer-and-serial choice, the first blob of CERT_ID
							// occupies the issuer slot of the native union, so KeyId carries the
							// issuer name and SerialNumber carries the serial.
							signer.SignerId.dwIdChoice = NativeMethods.CERT_ID_ISSUER_SERIAL_NUMBER;
							signer.SignerId.KeyId.cbData = (uint)issuer.Length;
							signer.SignerId.KeyId.pbData = AllocHGlobal(issuer.Length, PointersToRelease);
							Marshal.Copy(issuer, 0, signer.SignerId.KeyId.pbData, issuer.Length);
							signer.SignerId.SerialNumber.cbData = (uint)serial.Length;
							signer.SignerId.SerialNumber.pbData = AllocHGlobal(serial.Length, PointersToRelease);
							Marshal.Copy(serial, 0, signer.SignerId.SerialNumber.pbData, serial.Length);

							// Reuses the same unmanaged OID strings as the frame signer. AuthAttrs
							// and UnauthAttrs stay zero, so the added signer has no signed or
							// unsigned attributes.
							signer.HashAlgorithm.pszObjId = pDigestOID;
							signer.HashEncryptionAlgorithm.pszObjId = pSigantureOID;

							signer.EncryptedHash.cbData = (uint)EncryptedHash.Length;
							signer.EncryptedHash.pbData = AllocHGlobal(EncryptedHash.Length, PointersToRelease);
							Marshal.Copy(EncryptedHash, 0, signer.EncryptedHash.pbData, EncryptedHash.Length);

							#endregion

							IntPtr pMSignerSignEncoded = StructureToPtr(signer, PointersToRelease);

							// Adds the prepared signer info as a new signer of the decoded
							// message; the encoded message read next includes it.
							if (!NativeMethods.CryptMsgControl(
								msg,
								0,
								(uint)CryptMsgControlType.CMSG_CTRL_ADD_CMS_SIGNER_INFO,
								pMSignerSignEncoded
								)
								)
							{
								ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
							}

							result = null;
							dataSize = 0;

							// CMSG_ENCODED_MESSAGE re-encodes the decoded message with the signer
							// change applied.
							if (!NativeMethods.CryptMsgGetParam(
								msg,
								(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
								paramIndex,
								result,
								ref dataSize
								)
								)
							{
								ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
							}

							result = new byte[dataSize];
							if (!NativeMethods.CryptMsgGetParam(
								msg,
								(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
								paramIndex,
								result,
								ref dataSize
								)
								)
							{
								ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
							}
						}
					}
				}
				// Keeps the native buffers alive until the signer has been added and the message
				// encoded.
				GC.KeepAlive(PointersToRelease);
				return result;
			}

			/// <summary>
			/// Encodes a detached signed message with zero signers, no certificates and no content;
			/// every field except cbSize is left zero. Its bytes can be passed to the Add methods.
			/// </summary>
			public static byte[] MakeEmptyMessage()
			{
				Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
				byte[] EmptyMessage = null;

				using (CCryptProv prov = new CCryptProv())
				{
					CMSG_SIGNED_ENCODE_INFO SignedEncodeInfo = new CMSG_SIGNED_ENCODE_INFO();
					SignedEncodeInfo.cbSize = (uint)Marshal.SizeOf(SignedEncodeInfo);
					IntPtr pSignedEncodeInfo = StructureToPtr(SignedEncodeInfo, PointersToRelease);

					uint dataSize = 0;
					uint paramIndex = 0;
					using (
						HCRYPTMSG msg =
						NativeMethods.CryptMsgOpenToEncode(
							ENCODING_TYPE_DER,
							(uint)CryptMsgFlags.CMSG_DETACHED_FLAG,
							NativeMethods.CMSG_SIGNED,
							pSignedEncodeInfo,
							IntPtr.Zero,
							IntPtr.Zero
							)
						)
					{
						if (msg.IsInvalid)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						if (!NativeMethods.CryptMsgUpdate(msg, null, 0, true))
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						EmptyMessage = null;
						dataSize = 0;

						// Reads CMSG_CONTENT_PARAM, as the first pass of SignHash does.
						if (!NativeMethods.CryptMsgGetParam(
							msg,
							(uint)CryptMsgParamType.CMSG_CONTENT_PARAM,
							paramIndex,
							EmptyMessage,
							ref dataSize
							)
							)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}

						EmptyMessage = new byte[dataSize];

						if (!NativeMethods.CryptMsgGetParam(
							msg,
							(uint)CryptMsgParamType.CMSG_CONTENT_PARAM,
							paramIndex,
							EmptyMessage,
							ref dataSize
							)
							)
						{
							ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
						}
					}
				}
				GC.KeepAlive(PointersToRelease);
				return EmptyMessage;
			}

			/// <summary>
			/// Adds digest algorithm identifiers to the SignedData digestAlgorithms set and
			/// re-encodes the message with BouncyCastle. An empty OID collection, or one whose OIDs
			/// are all already present, returns the same Message array without re-encoding.
			/// Example: with an existing set {A}, a request [A, B, B] gives newSet {B} and a
			/// resulting set A then B.
			/// </summary>
			public static byte[] AddMessgeDigestAlgorithms(
				byte[] Message,
				ICollection<string> DigestAlgorithmOids
				)
			{
				if (Message == null)
				{
					throw new ArgumentNullException("Message");
				}
				if (DigestAlgorithmOids == null)
				{
					throw new ArgumentNullException("DigestAlgorithmOids");
				}
				if (DigestAlgorithmOids.Count < 1)
				{
					return Message;
				}

				// The outer ContentInfo is read with streaming parsers and its content taken as a
				// SEQUENCE, which SignedData.GetInstance maps. Input that is not a ContentInfo
				// wrapping a sequence fails at the cast or at GetInstance.
				Asn1StreamParser aParser = new Asn1StreamParser(Message);

				Org.BouncyCastle.Asn1.Asn1Sequence aSeq =
					Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(
						new ContentInfoParser((Asn1SequenceParser)aParser.ReadObject()).GetContent(Asn1Tags.Sequence).ToAsn1Object());

				SignedData aSignedData = SignedData.GetInstance(aSeq);
				Dictionary<string, DerSequence> newSet = new Dictionary<string, DerSequence>();
				foreach (string oid in DigestAlgorithmOids)
				{
					// Skips OIDs repeated in the request, so only the first occurrence counts.
					if (!newSet.ContainsKey(oid))
					{
						// Existing entries are compared by OID only, with or without parameters;
						// a new entry is written with an explicit NULL parameter.
						DerSequence algoId =
							new DerSequence(
								new DerObjectIdentifier(oid),
								DerNull.Instance
								);
						bool alreadyPresent = false;
						foreach (Asn1Encodable da in aSignedData.DigestAlgorithms)
						{
							if (AlgorithmIdentifier.GetInstance(da).Algorithm.Id == oid)
							{
								alreadyPresent = true;
								break;
							}
						}
						if (!alreadyPresent)
						{
							newSet.Add(oid, algoId);
						}
					}
				}
				if (newSet.Count < 1)
				{
					return Message;
				}

				// Existing entries keep their original encoding, parameters included, and new ones
				// follow them.
				List<Asn1Encodable> newList = new List<Asn1Encodable>(aSignedData.DigestAlgorithms.Count + newSet.Count);
				foreach (Asn1Encodable da in aSignedData.DigestAlgorithms)
				{
					newList.Add(da);
				}
				foreach (KeyValuePair<string, DerSequence> kv in newSet)
				{
					newList.Add(kv.Value);
				}
				// Only digestAlgorithms changes; content info, certificates, CRLs and signer infos
				// are carried over as parsed objects.
				SignedData aNewSignedData = new SignedData(
					new DerSet(newList.ToArray()),
					aSignedData.EncapContentInfo,
					aSignedData.Certificates,
					aSignedData.CRLs,
					aSignedData.SignerInfos
					);

				// Rewraps the result under the signedData content type, because the parsing above
				// unwrapped the outer ContentInfo.
				ContentInfo aContentInfo = new ContentInfo(
					CmsObjectIdentifiers.SignedData,
					aNewSignedData
					);
				var cmsSignedData = new Org.BouncyCastle.Cms.CmsSignedData(aContentInfo);

				return cmsSignedData.GetEncoded();
			}

			/// <summary>
			/// Returns each digestAlgorithms entry as a dotted OID string, in set order. An empty
			/// set gives an empty list.
			/// </summary>
			public static ICollection<string> GetMessgeDigestAlgorithms(
				byte[] Message
				)
			{
				if (Message == null)
				{
					throw new ArgumentNullException("Message");
				}
				Org.BouncyCastle.Asn1.Asn1StreamParser aParser = new Org.BouncyCastle.Asn1.Asn1StreamParser(Message);

				Org.BouncyCastle.Asn1.Asn1Sequence aSeq =
					Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(
						new ContentInfoParser((Asn1SequenceParser)aParser.ReadObject()).GetContent(Asn1Tags.Sequence).ToAsn1Object()
						);

				SignedData aSignedData = SignedData.GetInstance(aSeq);
				List<string> lstOIDs = new List<string>();
				foreach (var da in aSignedData.DigestAlgorithms)
				{
					// Reads the first element of each AlgorithmIdentifier sequence, which is the
					// OID, and ignores its parameters; ToString on the identifier yields the
					// dotted form.
					lstOIDs.Add(((Asn1Object)((DerSequence)da).Parser.ReadObject()).ToString());
				}

				return lstOIDs;
			}

			/// <summary>
			/// Embeds certificates in the message, skipping any whose thumbprint is already in it
			/// or appears earlier in Certificates. Every certificate is checked by
			/// VerifyCertificate before the message is decoded, so one failing check leaves nothing
			/// done. An empty collection returns the same Message array; otherwise the message is
			/// re-encoded even when nothing new is added.
			/// </summary>
			public static byte[] AddMessgeCertificates(
				byte[] Message,
				X509Certificate2Collection Certificates
				)
			{
				if (Message == null)
				{
					throw new ArgumentNullException("Message");
				}
				if (Certificates == null)
				{
					throw new ArgumentNullException("Certificates");
				}
				if (Certificates.Count < 1)
				{
					return Message;
				}

				X509Certificate2Enumerator crtEnum = Certificates.GetEnumerator();
				while (crtEnum.MoveNext())
				{
					VerifyCertificate(crtEnum.Current);
				}

				Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
				byte[] result = null;

				using (
					HCRYPTMSG msg =
					NativeMethods.CryptMsgOpenToDecode(
						ENCODING_TYPE_DER,
						(uint)CryptMsgFlags.CMSG_DETACHED_FLAG,
						0,
						IntPtr.Zero,
						IntPtr.Zero,
						IntPtr.Zero
						)
					)
				{
					if (msg.IsInvalid)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}
					if (!NativeMethods.CryptMsgUpdate(msg, Message, (uint)Message.Length, true))
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

					// Existing certificates are read once and used for every thumbprint comparison
					// below.
					X509Certificate2Collection msgCertificates = GetMsgCertificates(msg);
					
					Dictionary<string, X509Certificate2> newCertificates = new Dictionary<string, X509Certificate2>();
					crtEnum = Certificates.GetEnumerator();
					while (crtEnum.MoveNext())
					{
						X509Certificate2 loopCert = crtEnum.Current;
						// Thumbprint is the comparison key, so two objects for the same
						// certificate count as one.
						if (!newCertificates.ContainsKey(loopCert.Thumbprint))
						{
							bool alreadyPresent = false;
							X509Certificate2Enumerator mceEnum = msgCertificates.GetEnumerator();
							while (mceEnum.MoveNext())
							{
								if (mceEnum.Current.Thumbprint == loopCert.Thumbprint)
								{
									alreadyPresent = true;
									break;
								}
							}
							if (!alreadyPresent)
							{
								newCertificates.Add(loopCert.Thumbprint, loopCert);
							}
						}
					}

					foreach (KeyValuePair<string, X509Certificate2> kvCrt in newCertificates)
					{
						// Each certificate is added to the decoded message, and the encoded read
						// below reflects all of the additions.
						AddCertificate(msg, kvCrt.Value);
					}

					uint dataSize = 0;
					result = null;
					if (!NativeMethods.CryptMsgGetParam(
						msg,
						(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
						0,
						result,
						ref dataSize
						)
						)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

					result = new byte[dataSize];
					if (!NativeMethods.CryptMsgGetParam(
						msg,
						(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
						0,
						result,
						ref dataSize
						)
						)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

				}
				GC.KeepAlive(PointersToRelease);
				return result;
			}

			/// <summary>
			/// Adds one signer whose signature was produced elsewhere, identified by the issuer and
			/// serial of Certificate. Unlike SignHash, both OIDs are required: null or empty throws
			/// ArgumentNullException. Signers already in the message are left in place.
			/// </summary>
			public static byte[] AddMessgeSignature(
				byte[] Message,
				byte[] Signature,
				X509Certificate2 Certificate,
				string DigestAlgorithmOid,
				string SignatureAlgorithmOid
				)
			{
				if (Message == null)
				{
					throw new ArgumentNullException("Message");
				}
				if (Signature == null)
				{
					throw new ArgumentNullException("Signature");
				}
				VerifyCertificate(Certificate);
				if (string.IsNullOrEmpty(DigestAlgorithmOid))
				{
					throw new ArgumentNullException("DigestAlgorithmOid");
				}
				if (string.IsNullOrEmpty(SignatureAlgorithmOid))
				{
					throw new ArgumentNullException("SignatureAlgorithmOid");
				}

				Stack<PtrToRelease> PointersToRelease = new Stack<PtrToRelease>();
				byte[] result = null;
				// These unmanaged ANSI copies are referenced by the signer structure and must stay
				// allocated until CryptMsgControl has returned.
				IntPtr pDigestOID = StringToHGlobalAnsi(DigestAlgorithmOid, PointersToRelease);
				IntPtr pSigantureOID = StringToHGlobalAnsi(SignatureAlgorithmOid, PointersToRelease);

				using (
					HCRYPTMSG msg =
					NativeMethods.CryptMsgOpenToDecode(
						ENCODING_TYPE_DER,
						(uint)CryptMsgFlags.CMSG_DETACHED_FLAG,
						0,
						IntPtr.Zero,
						IntPtr.Zero,
						IntPtr.Zero)
					)
				{
					if (msg.IsInvalid)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

					if (!NativeMethods.CryptMsgUpdate(msg, Message, (uint)Message.Length, true))
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

					#region Create data for signature

					byte[] issuer = null;
					byte[] serial = null;
					using (CCertContext crt = new CCertContext())
					{
						ThrowIfFailed(crt.Initialize(Certificate.GetRawCertData()));
						issuer = crt.Issuer();
						serial = crt.SerialNumber();
					}

					CMSG_CMS_SIGNER_INFO signer = new CMSG_CMS_SIGNER_INFO();
					signer.dwVersion = NativeMethods.CMSG_SIGNED_DATA_V1;
					signer.SignerId.dwIdChoice = NativeMethods.CERT_ID_ISSUER_SERIAL_NUMBER;
					signer.SignerId.KeyId.cbData = (uint)issuer.Length;
					signer.SignerId.KeyId.pbData = AllocHGlobal(issuer.Length, PointersToRelease);
					Marshal.Copy(issuer, 0, signer.SignerId.KeyId.pbData, issuer.Length);
					signer.SignerId.SerialNumber.cbData = (uint)serial.Length;
					signer.SignerId.SerialNumber.pbData = AllocHGlobal(serial.Length, PointersToRelease);
					Marshal.Copy(serial, 0, signer.SignerId.SerialNumber.pbData, serial.Length);

					signer.HashAlgorithm.pszObjId = pDigestOID;
					signer.HashEncryptionAlgorithm.pszObjId = pSigantureOID;

					// The signature bytes are copied unchanged.
					signer.EncryptedHash.cbData = (uint)Signature.Length;
					signer.EncryptedHash.pbData = AllocHGlobal(Signature.Length, PointersToRelease);
					Marshal.Copy(Signature, 0, signer.EncryptedHash.pbData, Signature.Length);
					#endregion

					IntPtr pMSignerSignEncoded = StructureToPtr(signer, PointersToRelease);

					if (!NativeMethods.CryptMsgControl(
						msg,
						0,
						(uint)CryptMsgControlType.CMSG_CTRL_ADD_CMS_SIGNER_INFO,
						pMSignerSignEncoded
						)
						)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}
					uint dataSize = 0;
					uint paramIndex = 0;
					result = null;
					if (!NativeMethods.CryptMsgGetParam(
						msg,
						(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
						paramIndex,
						result,
						ref dataSize
						)
						)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}

					result = new byte[dataSize];
					if (!NativeMethods.CryptMsgGetParam(
						msg,
						(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
						paramIndex,
						result,
						ref dataSize
						)
						)
					{
						ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
					}
				}
				GC.KeepAlive(PointersToRelease);
				return result;
			}

			/// <summary>
			/// Reads the current encoded form of a message that is already open, using the
			/// size-query and fill pair.
			/// </summary>
			public static byte[] GetEncodedMessage(HCRYPTMSG msg)
			{
				if (msg == null)
				{
					throw new ArgumentNullException("msg");
				}
				byte[] result = null;
				// The starting value of 4 is only passed in alongside a null buffer; the first
				// call replaces it with the required length.
				uint dataSize = sizeof(uint);

				if (!NativeMethods.CryptMsgGetParam(
					msg,
					(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
					0,
					result,
					ref dataSize
					)
					)
				{
					ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
				}

				result = new byte[dataSize];
				if (!NativeMethods.CryptMsgGetParam(
					msg,
					(uint)CryptMsgParamType.CMSG_ENCODED_MESSAGE,
					0,
					result,
					ref dataSize
					)
					)
				{
					ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
				}

				return result;
			}

			/// <summary>
			/// Sequentially marshaled, like every struct below: field order and widths decide the
			/// native offsets, so fields cannot be reordered or retyped.
			/// </summary>
			private struct CADES_AUTH_PARA
			{
				public uint dwSize;
				public uint dwAuthType;
				public IntPtr wszUsername;
				public IntPtr wszPassword;
				public IntPtr pClientCertificate;
			}

			private struct CADES_BLOB_ARRAY
			{
				public uint cValue;
				public IntPtr rgValue;
			}

			private struct CADES_COSIGN_PARA
			{
				public uint dwSize;
				public IntPtr pSigner;
				public IntPtr pCadesSignPara;
			}

			private struct CADES_ENCODE_INFO
			{
				public uint dwSize;
				public IntPtr pSignedEncodeInfo;
				public uint cSignerCerts;
				public IntPtr rgSignerCerts;
				public uint cHashAlgorithms;
				public IntPtr rgHashAlgorithms;
			}

			private struct CADES_PROXY_PARA
			{
				public uint dwSize;
				public IntPtr wszProxyUri;
				public IntPtr pProxyAuthPara;
			}

			private struct CADES_SERVICE_CONNECTION_PARA
			{
				public uint dwSize;
				public IntPtr wszUri;
				public IntPtr pAuthPara;
			}

			private struct CADES_SIGN_MESSAGE_PARA
			{
				public uint dwSize;
				public IntPtr pSignMessagePara;
				public IntPtr pCadesSignPara;
			}

			private struct CADES_SIGN_PARA
			{
				public uint dwSize;
				public uint dwCadesType;
				public PCCERT_CONTEXT pSignerCert;
				public IntPtr szHashAlgorithm;
				public IntPtr hAdditionalStore;
				public IntPtr pTspConnectionPara;
				public IntPtr pProxyPara;
			}

			private struct CADES_VERIFICATION_INFO
			{
				public uint dwSize;
				public uint dwStatus;
				public IntPtr pSignerCert;
			}

			private struct CADES_VERIFICATION_PARA
			{
				public uint dwSize;
				public IntPtr pMessageContentHash;
				public IntPtr pProxyPara;
				public IntPtr hStore;
				/// <summary>
				/// A bool field in a struct marshals by default as a 4-byte Win32 BOOL.
				/// </summary>
				public bool bReserved2;
				public IntPtr pReserved3;
				public uint dwCadesType;
			}

			private struct CADES_VERIFY_MESSAGE_PARA
			{
				public uint dwSize;
				public IntPtr pVerifyMessagePara;
				public IntPtr pCadesVerifyPara;
			}

			/// <summary>
			/// IdChoice numbers the union choices from 1. The frame signer in SignHash leaves
			/// dwIdChoice at 0.
			/// </summary>
			private struct CERT_ID
			{
				public uint dwIdChoice;
				public CRYPT_OBJID_BLOB KeyId;
				public CRYPT_OBJID_BLOB SerialNumber;
				public enum IdChoice : int
				{
					CERT_ID_ISSUER_SERIAL_NUMBER = 1,
					CERT_ID_KEY_IDENTIFIER,
					CERT_ID_SHA1_HASH,
				}
			}

			/// <summary>
			/// SignHash and AddMessgeSignature pass this form to CMSG_CTRL_ADD_CMS_SIGNER_INFO.
			/// </summary>
			private struct CMSG_CMS_SIGNER_INFO
			{
				public uint dwVersion;
				public CERT_ID SignerId;
				public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
				public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
				public CRYPT_DATA_BLOB EncryptedHash;
				public CRYPT_ATTRIBUTES AuthAttrs;
				public CRYPT_ATTRIBUTES UnauthAttrs;
			}

			private struct CMSG_CTRL_ADD_SIGNER_UNAUTH_ATTR_PARA
			{
				public uint cbSize;
				public uint dwSignerIndex;
				public CRYPT_DATA_BLOB BLOB;
			}

			private struct CMSG_CTRL_DECRYPT_PARA
			{
				public uint cbSize;
				public HCRYPTPROV hCryptProv;
				public uint dwKeySpec;
				public uint dwRecipientIndex;
			}

			private struct CMSG_CTRL_VERIFY_SIGNATURE_EX_PARA
			{
				public uint cbSize;
				public IntPtr hCryptProv;
				public uint dwSignerIndex;
				public uint dwSignerType;
				public IntPtr pvSigner;
			}

			private struct CMSG_ENVELOPED_ENCODE_INFO
			{
				public uint cbSize;
				public IntPtr hCryptProv;
				public CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
				public IntPtr pvEncryptionAuxInfo;
				public uint cRecipients;
				public IntPtr rgpRecipients;
				public IntPtr rgCmsRecipients;
				public uint cCertEncoded;
				public IntPtr rgCertEncoded;
				public uint cCrlEncoded;
				public IntPtr rgCrlEncoded;
				public uint cAttrCertEncoded;
				public IntPtr rgAttrCertEncoded;
				public uint cUnprotectedAttr;
				public IntPtr rgUnprotectedAttr;
			}

			/// <summary>
			/// Zero counts leave CRLs and attribute certificates out; MakeEmptyMessage leaves every
			/// count at zero.
			/// </summary>
			private struct CMSG_SIGNED_ENCODE_INFO
			{
				public uint cbSize;
				public uint cSigners;
				public IntPtr rgSigners;
				public uint cCertEncoded;
				public IntPtr rgCertEncoded;
				public uint cCrlEncoded;
				public IntPtr rgCrlEncoded;
				public uint cAttrCertlEncoded;
				public IntPtr rgAttrCertEncoded;
			}

			/// <summary>
			/// HashEncryptionAlgorithm and pvHashEncryptionAuxInfo come after SignerId at the end;
			/// SignHash leaves them zero.
			/// </summary>
			private struct CMSG_SIGNER_ENCODE_INFO
			{
				public uint cbSize;
				public IntPtr pCertInfo;
				public HCRYPTPROV hCryptProv;
				public uint dwKeySpec;
				public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
				public IntPtr pvHashAuxInfo;
				public uint cAuthAttr;
				public IntPtr rgAuthAttr;
				public uint cUnauthAttr;
				public IntPtr rgUnauthAttr;
				public CERT_ID SignerId;
				public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
				public IntPtr pvHashEncryptionAuxInfo;
			}

			private struct CMSG_SIGNER_INFO
			{
				public uint dwVersion;
				public CERT_NAME_BLOB Issuer;
				public CRYPT_INTEGER_BLOB SerialNumber;
				public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
				public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
				public CRYPT_DATA_BLOB EncryptedHash;
				public CRYPT_ATTRIBUTES AuthAttrs;
				public CRYPT_ATTRIBUTES UnauthAttrs;
			}

			private struct CMSG_STREAM_INFO
			{
				public uint cbContent;
				public NativeMethods.PFN_CMSG_STREAM_OUTPUT pfnStreamOutput;
				public IntPtr pvArg;
			}

			/// <summary>
			/// pszObjId is marshaled as an LPStr, so StructureToPtr allocates a separate native
			/// string that only Marshal.DestroyStructure frees; the typed constructor of
			/// PtrToRelease handles that.
			/// </summary>
			internal struct CRYPT_ATTRIBUTE
			{
				[MarshalAs(UnmanagedType.LPStr)]
				public string pszObjId;
				public uint cValue;
				public IntPtr rgValue;
			}

			private struct CRYPT_ATTRIBUTES
			{
				public uint cAttr;
				public IntPtr rgAttr;
			}

			private struct PROV_ENUMALGS
			{
				public uint aiAlgid;
				public uint dwBitLen;
				public uint dwNameLen;
				public IntPtr pszObjId;
			}

			private delegate bool WriteToMessageCallback(
				HCRYPTMSG msg,
				ref object callbackData
				);

			/// <summary>
			/// Starts with HeaderReady set to false and an empty recipients list.
			/// </summary>
			private class DecryptCallbackData
			{
				public bool HeaderReady = false;
				public Stack<PtrToRelease> PointersToRelease;
				public IntPtr pSerialNumber;
				public IntPtr pIssuer;
				public X509Certificate2 Certificate;
				public CCryptProv prov;
				public bool GetRecipientsOnly;
				public List<X509IssuerSerial> recipients = new List<X509IssuerSerial>();
			}

			/// <summary>
			/// Owns one HGlobal block, which only the finalizer frees, once the garbage collector
			/// collects the wrapper, not when the method returns. When a structType is given, the
			/// structure's own marshaled allocations are destroyed before the block is freed.
			/// </summary>
			internal class PtrToRelease
			{
				private IntPtr ptr;
				private Type structType;

				public PtrToRelease(IntPtr ptr)
				{
					this.ptr = ptr;
				}
				public PtrToRelease(IntPtr ptr, Type structType)
				{
					this.ptr = ptr;
					this.structType = structType;
				}

				/// <summary>
				/// Finalizers run in no fixed order, so blocks that point at each other may be
				/// freed in any sequence.
				/// </summary>
				~PtrToRelease()
				{
					if (structType != null)
					{
						Marshal.DestroyStructure(ptr, structType);
					}
					Marshal.FreeHGlobal(ptr);
				}
			}
		}

		/// <summary>
		/// The Description attributes carry a Russian-language message for each code. The values
		/// are consecutive codes, not separate bits: 0x1 | 0x2 gives 0x3, which is
		/// CADES_VERIFY_NO_VALID_SIGNATURE_TIMESTAMP.
		/// </summary>
		[FlagsAttribute]
		public enum CADES_VERIFICATION_INFO_Status : uint
		{
			[Description("Успешная проверка подписи")]
			CADES_VERIFY_SUCCESS = 0x0,
			[Description("Отсутствуют или имеют неправильный формат атрибуты со ссылками и значениями доказательств подлинности")]
			CADES_VERIFY_INVALID_REFS_AND_VALUES = 0x1,
			[Description("Сертификат, на ключе которого было подписано сообщение, не найден")]
			CADES_VERIFY_SIGNER_NOT_FOUND = 0x2,
			[Description("В сообщении не найден действительный штамп времени на подпись")]
			CADES_VERIFY_NO_VALID_SIGNATURE_TIMESTAMP = 0x3,
			[Description("Значения ссылок на доказательства подлинности и сами доказательства, вложенные в сообщение, не соответствуют друг другу")]
			CADES_VERIFY_REFS_AND_VALUES_NO_MATCH = 0x4,
			[Description("Не удалось построить цепочку для сертификата, на ключе которого подписано сообщение")]
			CADES_VERIFY_NO_CHAIN = 0x5,
			[Description("Ошибка проверки конечного сертификата на отзыв")]
			CADES_VERIFY_END_CERT_REVOCATION = 0x6,
			[Description("Ошибка проверки сертификата цепочки на отзыв")]
			CADES_VERIFY_CHAIN_CERT_REVOCATION = 0x7,
			[Description("Сообщение содержит неверную подпись")]
			CADES_VERIFY_BAD_SIGNATURE = 0x8,
			[Description("В сообщении не найден действительный штамп времени на доказательства подлинности подписи")]
			CADES_VERIFY_NO_VALID_CADES_C_TIMESTAMP = 0x9,
			[Description("Неверная политика")]
			CADES_VERIFY_BAD_POLICY = 0xA,
			[Description("Встречен неподдерживаемый атрибут")]
			CADES_VERIFY_UNSUPPORTED_ATTRIBUTE = 0xB,
			[Description("Ошибочная политика")]
			CADES_VERIFY_FAILED_POLICY = 0xC,
			[Description("Значение подписанного атрибута content-type не совпадает со значением, указанным в поле encapContentInfo.eContentType")]
			CADES_VERIFY_ECONTENTTYPE_NO_MATCH = 0xD
		}

		[FlagsAttribute]
		public enum CadesType : uint
		{
			/// <summary>
			/// Because CADES_DEFAULT is 0, it reads as absent in any flag test.
			/// </summary>
			CADES_DEFAULT = 0,
			CADES_BES = 1,
			/// <summary>
			/// Shifts bind before |, so this is 1 | 4 | 8 | 16 | 64 = 93 (0x5D), which includes the
			/// CADES_BES bit.
			/// </summary>
			CADES_X_LONG_TYPE_1 = CADES_BES | 1 << 2 | 1 << 3 | 1 << 4 | 1 << 6
		}

		public delegate byte[] AttibutesProcessDelegate(byte[] Attibutes);

		public delegate bool ProgressNotifier(long bytesProcessed);
	}
}
