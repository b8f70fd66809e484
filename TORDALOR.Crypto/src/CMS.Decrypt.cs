/*
 * Reads and builds CMS messages through the CryptoAPI low-level message functions. It can take the
 * single encoded signer out of a time-stamp token, read a decoded message's hash algorithm OID,
 * list or match the recipients of an enveloped-data message and decrypt it by streaming, and build
 * a detached signature over a hash the caller has already computed. Each streaming path opens a
 * decode handle with a stream output callback and passes the input to WriteToMessage.
 * WriteToMessage feeds the input in blocks and, after each block, calls DecryptCallback with a
 * DecryptCallbackData object that carries the certificate's serial and issuer pointers, the
 * provider and the recipient list. Unmanaged buffers are pushed onto a per-call PointersToRelease
 * stack, which GC.KeepAlive keeps reachable until the native data has been copied into managed
 * memory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TORDALOR.Crypto
{
    public partial class CMS
    {
        private partial class _CMS
        {
            /// <summary>
            /// Returns the DER-encoded signer info of the only signer in a complete time-stamp
            /// token. The token is decoded in one update, the signer count is checked, and the
            /// signer bytes are copied into a managed array through an unmanaged buffer.
            /// </summary>
            public static byte[] GetTimeStampCMSG_SIGNER_INFO(byte[] EncodedTimeStamp)
            {
                // Entry and exit trace lines run only when CMS.TraceMethod is set, and the same
                // pattern opens and closes the other public methods here.
                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                // Receives every unmanaged allocation made for this call through AllocHGlobal. It
                // stays referenced until the GC.KeepAlive below.
                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();
                IntPtr pbEncodedTimeStamp;
                uint cbEncodedTimeStamp;
                byte[] retVal;
                // No stream info is passed, so the decoder holds the whole token after one
                // CryptMsgUpdate and its parameters can be read at once.
                using (HCRYPTMSG msg =
                        NativeMethods.CryptMsgOpenToDecode(
                          CMS.ENCODING_TYPE_DER,
                          0,                                                  // dwFlags
                          0,                                                  // dwMsgType, set later
                          IntPtr.Zero,                                        // hCryptProv - use default
                          IntPtr.Zero,                                        // pRecipientInfo, not used
                          IntPtr.Zero))                                       // pStreamInfo
                {
                    // An invalid handle turns the thread's last Win32 error into an HRESULT, which
                    // ThrowIfFailed raises. Every native call in this file uses the same error
                    // path.
                    if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // fFinal is true because EncodedTimeStamp is the complete message. A malformed
                    // array fails here instead of at the parameter reads.
                    if (!NativeMethods.CryptMsgUpdate(msg, EncodedTimeStamp, (uint)EncodedTimeStamp.Length, true)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    uint signerInfoCount = 0;
                    uint signerInfoCountSize = (uint)Marshal.SizeOf(typeof(uint));
                    if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_SIGNER_COUNT_PARAM, 0, ref signerInfoCount, ref signerInfoCountSize)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    // Exactly one signer is accepted, so index 0 used below is always the only
                    // signer. Zero or several signers raise an exception.
                    if (signerInfoCount != 1) throw new Exception("GetTimeStampCMSG_SIGNER_INFO(): TimeStamp signer count is not equal to one");

                    pbEncodedTimeStamp = IntPtr.Zero;
                    cbEncodedTimeStamp = 0;
                    // The first call passes a null buffer and only reports the required length in
                    // cbEncodedTimeStamp. The second call, made after allocation, fills a buffer
                    // of exactly that length.
                    if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_ENCODED_SIGNER, 0, pbEncodedTimeStamp, ref cbEncodedTimeStamp)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // The buffer is registered on PointersToRelease, so it outlives the message
                    // handle that is closed at the end of the using block.
                    pbEncodedTimeStamp = AllocHGlobal((int)cbEncodedTimeStamp, PointersToRelease);

                    if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_ENCODED_SIGNER, 0, pbEncodedTimeStamp, ref cbEncodedTimeStamp)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                }

                // The copy runs after the handle has been closed. That works because
                // pbEncodedTimeStamp is this method's own allocation, not memory owned by the
                // handle.
                retVal = new byte[(int)cbEncodedTimeStamp];
                Marshal.Copy(pbEncodedTimeStamp, retVal, 0, (int)cbEncodedTimeStamp);
                // Keeps the allocation record reachable until Marshal.Copy has read the buffer.
                GC.KeepAlive(PointersToRelease);

                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                return retVal;
            }
            /// <summary>
            /// Returns the dotted OID string of the hash algorithm for a message handle the caller
            /// has already decoded. The handle is only read and is not closed here.
            /// </summary>
            public string MessageHashAlgorithm(HCRYPTMSG HCRYPTMSG)
            {
                if (null == HCRYPTMSG) throw new ArgumentNullException("MessageHashAlgorithm(): HCRYPTMSG == null");

                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();

                IntPtr pbComputedHash = IntPtr.Zero;
                uint cbComputedHash = 0;

                // Size query with a null buffer, followed by a second call into a buffer of the
                // reported length.
                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_HASH_ALGORITHM_PARAM, 0, pbComputedHash, ref cbComputedHash)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                pbComputedHash = AllocHGlobal((int)cbComputedHash, PointersToRelease);

                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_HASH_ALGORITHM_PARAM, 0, pbComputedHash, ref cbComputedHash)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                byte[] ComputedHash = new byte[(int)cbComputedHash];
                Marshal.Copy(pbComputedHash, ComputedHash, 0, (int)cbComputedHash);

                pbComputedHash = IntPtr.Zero;
                // The second round passes the byte count through an unmanaged eight-byte cell
                // instead of a ref uint. The cell is zeroed, so the size query starts from a
                // length of zero and ReadInt32 then reads the DWORD that the API writes at its
                // start.
                IntPtr pcbComputedHash = AllocHGlobal(Marshal.SizeOf(typeof(long)), PointersToRelease);
                Marshal.WriteInt64(pcbComputedHash, 0);

                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_HASH_ALGORITHM_PARAM, 0, pbComputedHash, pcbComputedHash)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                // hashLen is the full size of the algorithm-identifier structure together with the
                // data it points to, not the length of a hash value.
                int hashLen = Marshal.ReadInt32(pcbComputedHash);

                pbComputedHash = AllocHGlobal(hashLen, PointersToRelease);

                // This buffer is the one the OID is read from, so it must stay allocated until
                // PtrToStringAnsi below.
                if (!NativeMethods.CryptMsgGetParam(HCRYPTMSG, NativeMethods.CMSG_HASH_ALGORITHM_PARAM, 0, pbComputedHash, pcbComputedHash)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                ComputedHash = new byte[hashLen];
                Marshal.Copy(pbComputedHash, ComputedHash, 0, hashLen);
                // The buffer holds a CRYPT_ALGORITHM_IDENTIFIER, whose first field points to the OID string.
                string oid = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(pbComputedHash));
                // The OID string lies inside the pbComputedHash allocation, so the stack must stay
                // reachable until PtrToStringAnsi has copied it into a managed string.
                GC.KeepAlive(PointersToRelease);

                // The result is an OID string such as the one GetCryptAlgOID returns for the hash
                // group, not a friendly algorithm name.
                return oid;
            }
            /// <summary>
            /// Decrypts the enveloped-data message read from message into data with the private key
            /// of certificate. The key comes from a provider created and disposed inside this
            /// overload. Recipient matching and the switch to decryption happen in DecryptCallback
            /// while WriteToMessage streams the input.
            /// </summary>
            public void Decrypt(X509Certificate2 certificate,
                                                Stream message,
                                                Stream data,
                                                ProgressNotifier progressNotifier)
            {
                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();

                // The destination is stored on the instance before the decode handle exists, so it
                // is in place before any CryptMsgUpdate below can invoke the stream output
                // callback.
                m_outStream = data;

                CMSG_STREAM_INFO streamInfo = new CMSG_STREAM_INFO();
                // uint.MaxValue is CryptoAPI's indefinite-length value, so the total content size
                // does not have to be known when streaming starts.
                streamInfo.cbContent = uint.MaxValue; // no max
                // This delegate is passed to native code inside streamInfo. The GC.KeepAlive after
                // the using block keeps it alive for as long as the handle can call it.
                streamInfo.pfnStreamOutput = new NativeMethods.PFN_CMSG_STREAM_OUTPUT(CmsgStreamOutputCallback);
                // The stream info is marshalled into unmanaged memory owned by PointersToRelease,
                // which the handle refers to while decoding.
                IntPtr pStreamInfo = StructureToPtr(streamInfo, PointersToRelease);

                // DecryptCallback initialises this provider from the certificate only after a
                // matching recipient is found. It is disposed after the message handle, because
                // the using blocks unwind in reverse order.
                using (CCryptProv prov = new CCryptProv())
                using (HCRYPTMSG msg =
                        NativeMethods.CryptMsgOpenToDecode(
                          CMS.ENCODING_TYPE_DER,
                          0,                                                  // dwFlags
                          0,                                                  // dwMsgType, set later
                          IntPtr.Zero,                                        // hCryptProv - use default
                          IntPtr.Zero,                                        // pRecipientInfo, not used
                          pStreamInfo))
                {
                    if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // determine which index we need
                    DecryptCallbackData callbackData = new DecryptCallbackData();
                    callbackData.Certificate = certificate;
                    callbackData.PointersToRelease = PointersToRelease;

                    callbackData.prov = prov;

                    // CERT_CONTEXT holds dwCertEncodingType, pbCertEncoded, cbCertEncoded and
                    // pCertInfo, each padded to pointer width. That puts pCertInfo three pointer
                    // sizes from the handle: 12 bytes on 32-bit and 24 bytes on 64-bit.
                    CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(Marshal.ReadIntPtr(certificate.Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size), typeof(CERT_INFO));

                    IntPtr infoPtr = Marshal.ReadIntPtr(certificate.Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size);
                    // SerialNumber follows the DWORD dwVersion, which is padded to pointer
                    // alignment, so it starts one pointer size into CERT_INFO: 4 bytes on 32-bit,
                    // 8 on 64-bit.
                    callbackData.pSerialNumber = new IntPtr(infoPtr.ToInt64() + Marshal.SizeOf(new IntPtr()));

                    // Issuer follows SerialNumber (cbData and pbData, two pointer sizes) and
                    // SignatureAlgorithm (pszObjId plus a two-field blob, three pointer sizes). On
                    // 64-bit that places it at 8 + 40 = 48 bytes into CERT_INFO; on 32-bit at 4 +
                    // 20 = 24.
                    callbackData.pIssuer = new IntPtr(callbackData.pSerialNumber.ToInt64() + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()));

                    // write the data to the message in blocks just like the data was streamed from disk
                    WriteToMessage(message, msg, new WriteToMessageCallback(DecryptCallback), callbackData, progressNotifier);

                    // HeaderReady stays false only if the whole input was fed and CryptoAPI never
                    // reported a recipient count, as with an empty or truncated stream. In that
                    // case nothing was matched or decrypted.
                    if (!callbackData.HeaderReady)
                    {
                        throw new System.ComponentModel.Win32Exception(unchecked((int)0x80091010)); //  The streamed cryptographic message is not ready to return data.
                    }
                }

                // The handle was closed when the using block ended, so native code can no longer
                // call the delegate or read the stream info. Keeping both alive up to here covers
                // every CryptMsgUpdate made through WriteToMessage.
                GC.KeepAlive(streamInfo.pfnStreamOutput);
                GC.KeepAlive(PointersToRelease);

                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));
            }
            /// <summary>
            /// Does the same streamed decrypt as the overload above, but uses a key container
            /// supplied by the caller, which is neither created nor disposed here. Null arguments
            /// are rejected before the output stream is stored or any handle is opened.
            /// </summary>
            public void Decrypt(CCryptProv keyContainer,
                                                X509Certificate2 certificate,
                                                Stream message,
                                                Stream data,
                                                ProgressNotifier progressNotifier)
            {
                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                if (null == keyContainer) throw new ArgumentNullException("keyContainer");
                if (null == certificate) throw new ArgumentNullException("certificate");
                if (null == message) throw new ArgumentNullException("message");
                if (null == data) throw new ArgumentNullException("data");

                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();

                m_outStream = data;

                CMSG_STREAM_INFO streamInfo = new CMSG_STREAM_INFO();
                streamInfo.cbContent = uint.MaxValue; // no max
                // The delegate must outlive the handle. The GC.KeepAlive after the using block is
                // what guarantees that.
                streamInfo.pfnStreamOutput = new NativeMethods.PFN_CMSG_STREAM_OUTPUT(CmsgStreamOutputCallback);

                // Reads the CERT_CONTEXT at the certificate handle so that pCertInfo comes from
                // the managed struct instead of from a fixed pointer offset.
                CERT_CONTEXT certContext = (CERT_CONTEXT)Marshal.PtrToStructure(certificate.Handle, typeof(CERT_CONTEXT));

                using (HCRYPTMSG msg =
                        NativeMethods.CryptMsgOpenToDecode(
                          CMS.ENCODING_TYPE_DER,
                          0,                                                  // dwFlags
                          0,                                                  // dwMsgType, set later
                          IntPtr.Zero,                                        // hCryptProv - use default
                          IntPtr.Zero,                                        // pRecipientInfo, not used
                          StructureToPtr(streamInfo, PointersToRelease)))       //pStreamInfo
                {
                    if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // determine which index we need
                    DecryptCallbackData callbackData = new DecryptCallbackData();
                    callbackData.Certificate = certificate;
                    callbackData.PointersToRelease = PointersToRelease;
                    // If this container already holds a handle, DecryptCallback skips Initialize
                    // and passes that handle straight to CMSG_CTRL_DECRYPT.
                    callbackData.prov = keyContainer;

                    // Finds the serial number and issuer inside CERT_INFO at the same pointer-size
                    // offsets as in the overload above: one pointer for the serial, then five more
                    // for the issuer.
                    callbackData.pSerialNumber = new IntPtr(((IntPtr)certContext.pCertInfo).ToInt64() + Marshal.SizeOf(new IntPtr()));

                    callbackData.pIssuer = new IntPtr(callbackData.pSerialNumber.ToInt64() + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()));

                    // write the data to the message in blocks just like the data was streamed from disk
                    WriteToMessage(message, msg, new WriteToMessageCallback(DecryptCallback), callbackData, progressNotifier);

                    // Reached when the input ran out before the recipient infos could be parsed.
                    // The error code is the same stream-not-ready value that DecryptCallback
                    // tolerates while input is still arriving.
                    if (!callbackData.HeaderReady)
                    {
                        throw new System.ComponentModel.Win32Exception(unchecked((int)0x80091010)); //  The streamed cryptographic message is not ready to return data.
                    }
                }

                GC.KeepAlive(streamInfo.pfnStreamOutput);
                GC.KeepAlive(PointersToRelease);

                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));
            }
            /// <summary>
            /// Lists the issuer name and serial number of every recipient of an enveloped-data
            /// message without decrypting anything. Streaming stops once the header has been
            /// parsed, so later input blocks are not fed to the decoder.
            /// </summary>
            public List<X509IssuerSerial> GetRecipients(Stream message)
            {
                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();

                // Output is cleared for this path because decryption is never switched on here.
                m_outStream = null;

                CMSG_STREAM_INFO streamInfo = new CMSG_STREAM_INFO();
                streamInfo.cbContent = uint.MaxValue; // no max
                streamInfo.pfnStreamOutput = new NativeMethods.PFN_CMSG_STREAM_OUTPUT(CmsgStreamOutputCallback);
                IntPtr pStreamInfo = StructureToPtr(streamInfo, PointersToRelease);

                // Created outside the using blocks because its recipients list is returned after
                // the handle and the provider are gone.
                DecryptCallbackData callbackData = new DecryptCallbackData();

                // A provider is still created and stored in the callback data, although the
                // recipients-only path returns before any key is used.
                using (CCryptProv prov = new CCryptProv())
                using (HCRYPTMSG msg =
                        NativeMethods.CryptMsgOpenToDecode(
                          CMS.ENCODING_TYPE_DER,
                          0,                                                  // dwFlags
                          0,                                                  // dwMsgType, set later
                          IntPtr.Zero,                                        // hCryptProv - use default
                          IntPtr.Zero,                                        // pRecipientInfo, not used
                          pStreamInfo))
                {
                    if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                    // Makes DecryptCallback collect every recipient into callbackData.recipients
                    // and then return false, which ends WriteToMessage early.
                    callbackData.GetRecipientsOnly = true;
                    callbackData.PointersToRelease = PointersToRelease;
                    callbackData.prov = prov;

                    // write the data to the message in blocks just like the data was streamed from disk
                    WriteToMessage(message, msg, new WriteToMessageCallback(DecryptCallback), callbackData, null);

                    if (!callbackData.HeaderReady)
                    {
                        throw new System.ComponentModel.Win32Exception(unchecked((int)0x80091010)); //  The streamed cryptographic message is not ready to return data.
                    }
                }

                GC.KeepAlive(streamInfo.pfnStreamOutput);
                GC.KeepAlive(PointersToRelease);

                if (null != CMS.TraceMethod) CMS.TraceMethod(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

                return callbackData.recipients;
            }
            /// <summary>
            /// WriteToMessage calls this after each block is fed to the decoder. It returns true to
            /// keep streaming and false to stop. Its real work runs once: on the first call where
            /// the recipient count can be read, it either collects recipients or selects the
            /// matching recipient and turns on decryption.
            /// </summary>
            private bool DecryptCallback(HCRYPTMSG msg, ref object callbackData)
            {
                DecryptCallbackData data = (DecryptCallbackData)callbackData;

                // if we're not ready to decrypt or search for a recipient, look to see if we're ready now
                if (!data.HeaderReady)
                {
                    uint cRecipients = 0;
                    uint cRecipientSize = (uint)Marshal.SizeOf(typeof(uint));

                    // Until enough bytes have arrived to parse the recipient infos, this call
                    // fails with 0x80091010. That code is treated as not ready yet and the
                    // callback returns true to get more input. Any other error is thrown.
                    if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_RECIPIENT_COUNT_PARAM, 0, ref cRecipients, ref cRecipientSize))
                    {
                        // this is a real error
                        if (unchecked((int)0x80091010) != AtlMethods.AtlHresultFromLastError()) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    }
                    else // header is ready
                    {
                        // Set before the loop, so every later callback skips this block and simply
                        // returns true while the decoded content streams out.
                        data.HeaderReady = true;

                        // uint.MaxValue marks that no match has been found. Any real index is
                        // below cRecipients.
                        uint index = uint.MaxValue;
                        uint cbRecipientInfo;
                        X509IssuerSerial recipientInfo;

                        for (uint i = 0; i < cRecipients; i++)
                        {
                            IntPtr pbRecipientInfo = IntPtr.Zero;
                            cbRecipientInfo = 0;
                            // Size query with a null buffer, then allocation and a second call to
                            // fill the recipient-info buffer for index i.
                            if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_RECIPIENT_INFO_PARAM, i, pbRecipientInfo, ref cbRecipientInfo)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                            pbRecipientInfo = AllocHGlobal((int)cbRecipientInfo, data.PointersToRelease);
                            if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_RECIPIENT_INFO_PARAM, i, pbRecipientInfo, ref cbRecipientInfo)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                            if (data.GetRecipientsOnly)
                            {
                                // The recipient-info parameter comes back as a CERT_INFO, of which
                                // only the issuer and serial number are read.
                                CERT_INFO certInfo = (CERT_INFO)Marshal.PtrToStructure(pbRecipientInfo, typeof(CERT_INFO));

                                recipientInfo = new System.Security.Cryptography.Xml.X509IssuerSerial();
                                byte[] issuer = new byte[certInfo.Issuer.cbData];
                                Marshal.Copy(certInfo.Issuer.pbData, issuer, 0, issuer.Length);
                                // The issuer blob is a DER-encoded name, converted here into its
                                // distinguished-name string.
                                recipientInfo.IssuerName = new System.Security.Cryptography.X509Certificates.X500DistinguishedName(issuer).Name;

                                byte[] serialNumber = new byte[certInfo.SerialNumber.cbData];
                                Marshal.Copy(certInfo.SerialNumber.pbData, serialNumber, 0, serialNumber.Length);
                                recipientInfo.SerialNumber = string.Empty;
                                // CryptoAPI integer blobs are little-endian, so the bytes are
                                // written from last to first. For example, a blob of 0x01, 0xA2
                                // becomes the hex string A201.
                                for (int j = 0; j < serialNumber.Length; j++)
                                {
                                    recipientInfo.SerialNumber += serialNumber[serialNumber.Length - j - 1].ToString("X2");
                                }
                                data.recipients.Add(recipientInfo);
                            }
                            else
                            {
                                // Uses the same CERT_INFO pointer-size offsets as Decrypt, applied
                                // to this recipient buffer instead of the certificate.
                                IntPtr pSerialNumber = new IntPtr(pbRecipientInfo.ToInt64() + Marshal.SizeOf(new IntPtr()));
                                IntPtr pIssuer = new IntPtr(pSerialNumber.ToInt64() + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()) + Marshal.SizeOf(new IntPtr()));

                                // Compares against the serial number and issuer of the certificate
                                // passed to Decrypt. The first recipient that matches both is
                                // chosen and the loop stops.
                                if (NativeMethods.CertCompareIntegerBlob(data.pSerialNumber, pSerialNumber) &&
                                    NativeMethods.CertCompareCertificateName(CMS.ENCODING_TYPE_DER, data.pIssuer, pIssuer))
                                {
                                    index = i;
                                    break;
                                }
                            }
                        }

                        // Returning false makes WriteToMessage stop feeding input once the full
                        // recipient list has been gathered.
                        if (data.GetRecipientsOnly) return false;

                        // when the recipient was found, decrypt
                        if (uint.MaxValue == index)
                        {
                            // Every recipient was examined and none was issued to this
                            // certificate, so decryption cannot proceed.
                            throw new System.ComponentModel.Win32Exception(unchecked((int)0x8009100B)); //   The enveloped-data message does not contain the specified recipient.
                        }

                        // turn on decryption
                        CMSG_CTRL_DECRYPT_PARA decryptPara = new CMSG_CTRL_DECRYPT_PARA();
                        // cbSize must match the marshalled size of the struct, because CryptoAPI
                        // checks it.
                        decryptPara.cbSize = (uint)Marshal.SizeOf(decryptPara);

                        // The private key is acquired here only after a match, and Initialize also
                        // reports the key spec. A provider that already holds a handle skips
                        // Initialize, and the key spec is not set here.
                        if (null == data.prov.GetHandle)
                        {
                            ThrowIfFailed(data.prov.Initialize(data.Certificate, 0, out decryptPara.dwKeySpec));
                        }
                        decryptPara.hCryptProv = data.prov.GetHandle;
                        // The recipient index from the loop tells CryptoAPI which encrypted key to
                        // unwrap with this provider.
                        decryptPara.dwRecipientIndex = index;

                        IntPtr pDecryptPara = StructureToPtr(decryptPara, data.PointersToRelease);
                        // Once CMSG_CTRL_DECRYPT succeeds, content decrypted during later
                        // CryptMsgUpdate calls is passed out through the stream output callback.
                        if (!NativeMethods.CryptMsgControl(msg, 0, NativeMethods.CMSG_CTRL_DECRYPT, pDecryptPara))
                        {
                            ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                        }
                    }
                }
                // Also returned on every call before the header is ready and on every call after
                // it has been handled, so streaming goes on to the end of the input.
                return true;
            }
            /// <summary>
            /// Starts the processed byte count at zero, for callers that feed a single stream.
            /// </summary>
            void WriteToMessage(Stream data, HCRYPTMSG msg, WriteToMessageCallback callback, object callbackData, ProgressNotifier progressNotifier)
            {
                long processedBytes = 0;
                WriteToMessage(data, msg, callback, callbackData, progressNotifier, ref processedBytes);
            }
            /// <summary>
            /// Feeds data into msg block by block and keeps one block read ahead, so the last block
            /// can be flagged as final. After each block it reports progress and calls callback. It
            /// adds the number of bytes fed to ProcessedBytes.
            /// </summary>
            void WriteToMessage(Stream data,
                                                HCRYPTMSG msg,
                                                WriteToMessageCallback callback,
                                                object callbackData,
                                                ProgressNotifier progressNotifier,
                                                ref long ProcessedBytes)
            {
                long processedBytes = ProcessedBytes;
                if (null != progressNotifier)
                {
                    // The notifier is called once before any read with the starting count. A false
                    // return raises OperationCanceledException.
                    if (!progressNotifier(processedBytes)) throw new OperationCanceledException();
                }

                byte[] buffer = null;
                byte[] nextBuffer = null;
                while (true)
                {
                    try
                    {
                        // The block read in the previous pass becomes the one to write, and a
                        // fresh block is read ahead. In the first pass buffer is still null, so
                        // nothing is written yet.
                        buffer = nextBuffer;
                        nextBuffer = new byte[bufferSize];
                        int byteCount = data.Read(nextBuffer, 0, nextBuffer.Length);
                        // Read can return fewer bytes than requested, so the block is trimmed to
                        // the actual count. A zero-byte read, like an EndOfStreamException, leaves
                        // an empty array that marks the end of input.
                        Array.Resize(ref nextBuffer, byteCount);
                    }
                    catch (EndOfStreamException)
                    {
                        // we're done
                        Array.Resize(ref nextBuffer, 0);
                    }

                    // Trace for blocks A, B and a short C: pass 1 reads A and writes nothing; pass
                    // 2 reads B and writes A; pass 3 reads C and writes B; pass 4 reads nothing,
                    // writes C with fFinal true, and stops. An empty stream makes one empty final
                    // update in pass 2.
                    if (null != buffer)
                    {
                        // write buffer
                        if (!NativeMethods.CryptMsgUpdate(msg, buffer, (uint)buffer.Length, 0 == nextBuffer.Length)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        // Counts only the bytes actually passed to CryptMsgUpdate, not the block
                        // still held as read-ahead.
                        processedBytes += buffer.Length;

                        if (null != progressNotifier)
                        {
                            if (!progressNotifier(processedBytes)) throw new OperationCanceledException();
                        }

                        if (null != callback)
                        {
                            // A false return stops feeding without a final update. GetRecipients
                            // relies on this to end once the header has been read.
                            if (!callback(msg, ref callbackData)) break;
                        }

                        // The empty read-ahead block means the block just written was the final
                        // one.
                        if (0 == nextBuffer.Length) break;
                    }
                }

                if (null != progressNotifier)
                {
                    // A last progress report with the total is made after the loop, even when the
                    // callback ended it early.
                    if (!progressNotifier(processedBytes)) throw new OperationCanceledException();
                }

                // The total is written back only when the method completes normally. On
                // cancellation or error, ProcessedBytes keeps its incoming value.
                ProcessedBytes = processedBytes;
            }

            /// <summary>
            /// Builds a detached CMS signed message whose single signer signs the caller's
            /// precomputed Hash directly. It first encodes a detached message with empty content,
            /// so the certificates and digest algorithm are in place. It then decodes that message,
            /// deletes the signer CryptoAPI produced, adds a hand-built signer info carrying its
            /// own signature of Hash, and re-encodes the message.
            /// </summary>
            public byte[] SignHash(byte[] Hash, X509Certificate2 Certificate,
                                                                        X509IncludeOption includeOption,
                                                                        string DigestAlgorithmOid,
                                                                        string SignatureAlgorithmOid)
            {
                if (null == Hash) throw new ArgumentNullException("Hash");
                if (null == Certificate) throw new ArgumentNullException("Certificate");

                VerifyCertificate(Certificate);

                Stack<CMS._CMS.PtrToRelease> PointersToRelease = new Stack<CMS._CMS.PtrToRelease>();

                byte[] SignedCms = null;
                IntPtr pHashAlgorithm;
                // A null or empty DigestAlgorithmOid falls back to the hash OID that
                // GetCryptAlgOID derives from the certificate.
                if (!string.IsNullOrEmpty(DigestAlgorithmOid))
                {
                    pHashAlgorithm = StringToHGlobalAnsi(DigestAlgorithmOid, PointersToRelease);
                }
                else
                {
                    pHashAlgorithm = StringToHGlobalAnsi(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID), PointersToRelease);
                }

                IntPtr pSignAlgorithm;
                // A null or empty SignatureAlgorithmOid falls back to the signature OID that
                // GetCryptAlgOID derives from the certificate.
                if (!string.IsNullOrEmpty(SignatureAlgorithmOid))
                {
                    pSignAlgorithm = StringToHGlobalAnsi(SignatureAlgorithmOid, PointersToRelease);
                }
                else
                {
                    pSignAlgorithm = StringToHGlobalAnsi(GetCryptAlgOID(Certificate, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID), PointersToRelease);
                }

                using (CCryptProv Provider = new CCryptProv())
                {
                    CMSG_SIGNER_ENCODE_INFO signerEncodeInfo = new CMSG_SIGNER_ENCODE_INFO();
                    signerEncodeInfo.cbSize = (uint)Marshal.SizeOf(typeof(CMSG_SIGNER_ENCODE_INFO));
                    // pCertInfo is read at three pointer sizes into CERT_CONTEXT, the same offset
                    // Decrypt uses.
                    signerEncodeInfo.pCertInfo = Marshal.ReadIntPtr(Certificate.Handle, IntPtr.Size + IntPtr.Size + IntPtr.Size);
                    // Acquires the certificate's private key. The key spec returned here is reused
                    // when the supplied Hash is signed below.
                    ThrowIfFailed(Provider.Initialize(Certificate, 0, out signerEncodeInfo.dwKeySpec));
                    signerEncodeInfo.hCryptProv = Provider.GetHandle;
                    // A zero dwIdChoice lets CryptoAPI take the signer identifier from the issuer
                    // and serial number in pCertInfo.
                    signerEncodeInfo.SignerId.dwIdChoice = 0;
                    signerEncodeInfo.HashAlgorithm.pszObjId = pHashAlgorithm;

                    IntPtr pSignerEncodeInfo = StructureToPtr(signerEncodeInfo, PointersToRelease);

                    CMSG_SIGNED_ENCODE_INFO signedEncodeInfo = new CMSG_SIGNED_ENCODE_INFO();
                    signedEncodeInfo.cbSize = (uint)Marshal.SizeOf(signedEncodeInfo);
                    signedEncodeInfo.cSigners = 1;
                    signedEncodeInfo.rgSigners = pSignerEncodeInfo;

                    X509Certificate2Collection certCollection = new X509Certificate2Collection(Certificate);
                    X509Chain chain = new X509Chain();
                    // AllFlags ignores chain validation errors and revocation is not checked, so
                    // Build mainly assembles the issuer path that is copied into the message.
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllFlags;
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

                    // The collection already holds Certificate, and Contains keeps it from being
                    // added twice. For a chain of leaf, intermediate and root, WholeChain yields
                    // three certificates and ExcludeRoot skips the last element and yields two.
                    // EndCertOnly, or any other option, keeps only the leaf.
                    switch (includeOption)
                    {
                        case X509IncludeOption.WholeChain:
                            if (!chain.Build(Certificate)) ThrowIfFailed(unchecked((int)0x800B010A)); // A certificate chain could not be built to a trusted root authority
                            for (int i = 0; i < chain.ChainElements.Count; i++)
                            {
                                if (!certCollection.Contains(chain.ChainElements[i].Certificate)) certCollection.Add(chain.ChainElements[i].Certificate);
                            }
                            break;
                        case X509IncludeOption.ExcludeRoot:
                            if (!chain.Build(Certificate)) ThrowIfFailed(unchecked((int)0x800B010A)); // A certificate chain could not be built to a trusted root authority
                            for (int i = 0; i < chain.ChainElements.Count - 1; i++)
                            {
                                if (!certCollection.Contains(chain.ChainElements[i].Certificate)) certCollection.Add(chain.ChainElements[i].Certificate);
                            }
                            break;
                        case X509IncludeOption.EndCertOnly:
                            if (!certCollection.Contains(Certificate)) certCollection.Add(Certificate);
                            break;
                    }

                    // The count must equal the number of encoded certificate entries copied into
                    // rgCertEncoded just below.
                    signedEncodeInfo.cCertEncoded = (uint)certCollection.Count;
                    byte[] allCertBytes = GetArrayOfEncodedCertificate(certCollection, PointersToRelease);
                    // The encoded array is copied into an unmanaged block owned by
                    // PointersToRelease, which the native encoder reads through rgCertEncoded.
                    signedEncodeInfo.rgCertEncoded = AllocHGlobal(allCertBytes.Length, PointersToRelease);
                    Marshal.Copy(allCertBytes, 0, signedEncodeInfo.rgCertEncoded, allCertBytes.Length);

                    IntPtr pSignedEncodeInfo = StructureToPtr(signedEncodeInfo, PointersToRelease);

                    System.UInt32 cbSignedBlob = 0;

                    // Encoding with CMSG_DETACHED_FLAG and no content gives a signer whose
                    // signature covers empty content. Only that signer is replaced below; the rest
                    // of this encoding is kept.
                    using (HCRYPTMSG msg = NativeMethods.CryptMsgOpenToEncode(CMS.ENCODING_TYPE_DER, // dwMsgEncodingType
                                                                                                                        NativeMethods.CMSG_DETACHED_FLAG, // dwFlags
                                                                                                                        NativeMethods.CMSG_SIGNED, // dwMsgType
                                                                                                                        pSignedEncodeInfo, // pvMsgEncodeInfo
                                                                                                                        IntPtr.Zero, // pszInnerContentObjID
                                                                                                                        IntPtr.Zero)) // pStreamInfo
                    {
                        if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        // A single final update with no bytes closes the content, which lets
                        // CryptoAPI complete the signer and the encoding.
                        if (!NativeMethods.CryptMsgUpdate(msg, null, 0, true)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        SignedCms = null;
                        cbSignedBlob = 0;
                        // On an encode handle CMSG_CONTENT_PARAM yields the whole encoded message.
                        // The first call gets its size and the second fills the array.
                        if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_CONTENT_PARAM, 0, SignedCms, ref cbSignedBlob)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                        SignedCms = new byte[(int)cbSignedBlob];
                        if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_CONTENT_PARAM, 0, SignedCms, ref cbSignedBlob)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                    }

                    // Decoded again as detached, because the message carries no content of its
                    // own.
                    using (HCRYPTMSG msg = NativeMethods.CryptMsgOpenToDecode(CMS.ENCODING_TYPE_DER, NativeMethods.CMSG_DETACHED_FLAG, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                    {
                        if (msg.IsInvalid) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        if (!NativeMethods.CryptMsgUpdate(msg, SignedCms, (uint)SignedCms.Length, true)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        // CMSG_CTRL_DEL_SIGNER takes a pointer to the signer index. The zeroed
                        // cell selects index 0, the only signer encoded above.
                        IntPtr co = AllocHGlobal(IntPtr.Size, PointersToRelease);
                        Marshal.WriteIntPtr(co, IntPtr.Zero);

                        if (!NativeMethods.CryptMsgControl(msg, 0, NativeMethods.CMSG_CTRL_DEL_SIGNER, co)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                        using (CCryptUniHash hash = new CCryptUniHash())
                        {
                            // The hash object is set up with the chosen digest OID and given the
                            // caller's Hash. Sign then uses the key spec from Provider.Initialize.
                            ThrowIfFailed(hash.Initialize(Provider, Marshal.PtrToStringAnsi(pHashAlgorithm)));
                            ThrowIfFailed(hash.SetValue(Hash));

                            byte[] arS;
                            ThrowIfFailed(hash.Sign(out arS, 0, signerEncodeInfo.dwKeySpec));

                            Array.Reverse(arS); // reverse the signature

                            byte[] arIssuer = null;
                            byte[] arSerialNumber = null;
                            // Issuer and serial number are read from a CCertContext built from the
                            // raw certificate bytes, and copied into managed arrays before it is
                            // disposed.
                            using (CCertContext cert = new CCertContext())
                            {
                                ThrowIfFailed(cert.Initialize(Certificate.GetRawCertData()));
                                arIssuer = cert.Issuer();
                                arSerialNumber = cert.SerialNumber();
                            }
                            CMSG_CMS_SIGNER_INFO cmsSignerInfo = new CMSG_CMS_SIGNER_INFO();
                            cmsSignerInfo.dwVersion = NativeMethods.CMSG_SIGNED_DATA_V1;
                            // In the native CERT_ID union the key-id blob starts at the same place
                            // as the issuer blob, so under the issuer-and-serial choice the bytes
                            // written through KeyId are read as the issuer name.
                            cmsSignerInfo.SignerId.dwIdChoice = NativeMethods.CERT_ID_ISSUER_SERIAL_NUMBER;
                            cmsSignerInfo.SignerId.KeyId.cbData = (uint)arIssuer.Length;
                            cmsSignerInfo.SignerId.KeyId.pbData = AllocHGlobal(arIssuer.Length, PointersToRelease);
                            Marshal.Copy(arIssuer, 0, cmsSignerInfo.SignerId.KeyId.pbData, arIssuer.Length);
                            cmsSignerInfo.SignerId.SerialNumber.cbData = (uint)arSerialNumber.Length;
                            cmsSignerInfo.SignerId.SerialNumber.pbData = AllocHGlobal(arSerialNumber.Length, PointersToRelease);
                            Marshal.Copy(arSerialNumber, 0, cmsSignerInfo.SignerId.SerialNumber.pbData, arSerialNumber.Length);
                            // Reuses the unmanaged OID strings allocated at the top of the method,
                            // which stay allocated while PointersToRelease is in use.
                            cmsSignerInfo.HashAlgorithm.pszObjId = pHashAlgorithm;
                            cmsSignerInfo.HashEncryptionAlgorithm.pszObjId = pSignAlgorithm;
                            cmsSignerInfo.EncryptedHash.cbData = (uint)arS.Length;
                            cmsSignerInfo.EncryptedHash.pbData = AllocHGlobal(arS.Length, PointersToRelease);
                            Marshal.Copy(arS, 0, cmsSignerInfo.EncryptedHash.pbData, arS.Length);

                            IntPtr pcmsSignerInfo = StructureToPtr(cmsSignerInfo, PointersToRelease);
                            // Adds the hand-built signer info to the decoded message, where the
                            // deleted signer used to be.
                            if (!NativeMethods.CryptMsgControl(msg, 0, NativeMethods.CMSG_CTRL_ADD_CMS_SIGNER_INFO, pcmsSignerInfo)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());

                            SignedCms = null;
                            cbSignedBlob = 0;
                            // CMSG_ENCODED_MESSAGE re-encodes the decoded message with its changed
                            // signer list. Size query first, then the fill into a managed array.
                            if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_ENCODED_MESSAGE, 0, SignedCms, ref cbSignedBlob)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                            SignedCms = new byte[(int)cbSignedBlob];
                            if (!NativeMethods.CryptMsgGetParam(msg, NativeMethods.CMSG_ENCODED_MESSAGE, 0, SignedCms, ref cbSignedBlob)) ThrowIfFailed(AtlMethods.AtlHresultFromLastError());
                        }
                    }
                }

                // SignedCms is a managed copy, so the result does not depend on any unmanaged
                // buffer made during the call.
                return SignedCms;
            }
        }
    }
}
