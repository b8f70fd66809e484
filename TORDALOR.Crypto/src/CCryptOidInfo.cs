/*
 * Looks up Windows CryptoAPI object-identifier entries and encodes or decodes ASN.1 structures,
 * returning HRESULT-style ints instead of throwing. CCryptOidInfo keeps a pointer to the native
 * entry that a successful Initialize* call returns, and every property reads through that pointer.
 * The static helpers chain several lookups, for example from a signature OID to its first
 * extra-info value, then to the public key ALG_ID, then to that key's OID. The two enumerator
 * subclasses override OnOidInfo to fill ordered dictionaries keyed by OID string, holding the
 * ALG_ID as the value. The encode and decode classes make one native call into a preset buffer,
 * retry once at the size the native call reports on ERROR_MORE_DATA, and then trim the buffer to
 * the length actually written.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Specialized;

namespace TORDALOR.Crypto
{
	using TORDALOR.Crypto;

	/// <summary>
	/// Holds only a native pointer that this class never frees; an Initialize* call must have
	/// returned S_OK before any property or ExtraInfo is read, because those dereference _oidInfo
	/// directly.
	/// </summary>
	public class CCryptOidInfo
	{
		public CCryptOidInfo()
		{
		}

		public uint cbSize
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return p->cbSize;
				}
			}
		}

		public string pszOID
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return Marshal.PtrToStringAnsi(p->pszOID);
				}
			}
		}

		public string pwszName
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return Marshal.PtrToStringUni(p->pwszName);
				}
			}
		}

		public uint dwGroupId
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return p->dwGroupId;
				}
			}
		}

		/// <summary>
		/// dwValue, Algid and dwLength all read the same Value member; which name gives a
		/// meaningful number depends on the entry's group.
		/// </summary>
		public uint dwValue
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return p->Value.dwValue;
				}
			}
		}

		public uint Algid
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return p->Value.Algid;
				}
			}
		}

		public uint dwLength
		{
			get
			{
				unsafe
				{
					CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
					return p->Value.dwLength;
				}
			}
		}

		/// <summary>
		/// Reads the extra-info blob as 32-bit ints: cbData 0 gives null, 8 gives two ints, and a
		/// size that is not a multiple of 4, such as 6, throws.
		/// </summary>
		public int[] ExtraInfo()
		{
			unsafe
			{
				CRYPT_OID_INFO_COidInfo *p = (CRYPT_OID_INFO_COidInfo*)_oidInfo;
				if (0 == p->ExtraInfo.cbData)
				{
					return null;
				}

				if (p->ExtraInfo.cbData % 4 != 0)
				{
					throw new InvalidOperationException("cbExtraInfo");
				}

				uint len = p->ExtraInfo.cbData/4;
				int[] data = new int[len];

				Marshal.Copy(p->ExtraInfo.pbData, data, 0, (int)len);

				return data;
			}
		}

		public IntPtr GetHandle
		{
			get { return _oidInfo; }
		}

		/// <summary>
		/// Replaces the pointer directly without any lookup, so the caller decides which native
		/// entry the properties read.
		/// </summary>
		internal void SetHandle(IntPtr oidInfo)
		{
			_oidInfo = oidInfo;
		}

		private IntPtr _oidInfo;

		/// <summary>
		/// Each short overload passes 0 as the flags; the flags are OR'd into the key type, so the
		/// key type bits are always set.
		/// </summary>
		public int InitializeByOid(string pvOid, uint dwGroupId)
		{
			return InitializeByOid(pvOid, dwGroupId, 0);
		}

		public int InitializeByOid(string pvOid, uint dwGroupId, uint dwFlags)
		{
			// OID keys go through the ANSI entry point, while name and CNG keys go through the
			// wide-character one.
			return CryptFindOIDInfoA(NativeMethods.CRYPT_OID_INFO_OID_KEY | dwFlags, pvOid, dwGroupId, out _oidInfo);
		}

		public int InitializeByName(string pvName, uint dwGroupId)
		{
			return InitializeByName(pvName, dwGroupId, 0);
		}

		public int InitializeByName(string pvName, uint dwGroupId, uint dwFlags)
		{
			return CryptFindOIDInfoW(NativeMethods.CRYPT_OID_INFO_NAME_KEY | dwFlags, pvName, dwGroupId, out _oidInfo);
		}

		public int InitializeByAlgId(uint pvAlgId, uint dwGroupId)
		{
			return InitializeByAlgId(pvAlgId, dwGroupId, 0);
		}

		public int InitializeByAlgId(uint pvAlgId, uint dwGroupId, uint dwFlags)
		{
			return CryptFindOIDInfo(NativeMethods.CRYPT_OID_INFO_ALGID_KEY | dwFlags, pvAlgId, dwGroupId, out _oidInfo);
		}

		public int InitializeBySign(uint algidHash, uint algidPubKey, uint dwGroupId)
		{
			return InitializeBySign(algidHash, algidPubKey, dwGroupId, 0);
		}

		public int InitializeBySign(uint algidHash, uint algidPubKey, uint dwGroupId, uint dwFlags)
		{
			// The sign key is a two-element array with the hash ALG_ID first and the public key
			// ALG_ID second.
			uint[] key = new uint[2] {algidHash, algidPubKey};
			return CryptFindOIDInfo(NativeMethods.CRYPT_OID_INFO_SIGN_KEY | dwFlags, key, dwGroupId, out _oidInfo);
		}

		public int InitializeByCngAlgId(string pvCngAlgId, uint dwGroupId)
		{
			return InitializeByCngAlgId(pvCngAlgId, dwGroupId, 0);
		}

		public int InitializeByCngAlgId(string pvCngAlgId, uint dwGroupId, uint dwFlags)
		{
			return CryptFindOIDInfoW(NativeMethods.CRYPT_OID_INFO_CNG_ALGID_KEY | dwFlags, pvCngAlgId, dwGroupId, out _oidInfo);
		}
	
		public int InitializeByCngSign(string algidHash, string algidPubKey, uint dwGroupId)
		{
			return InitializeByCngSign(algidHash, algidPubKey, dwGroupId, 0);
		}

		public int InitializeByCngSign(string algidHash, string algidPubKey, uint dwGroupId, uint dwFlags)
		{
			string[] key = new string[2] {algidHash, algidPubKey};
			return CryptFindOIDInfo(NativeMethods.CRYPT_OID_INFO_CNG_SIGN_KEY | dwFlags, key, dwGroupId, out _oidInfo);
		}

		/// <summary>
		/// Each helper maps a zero pointer from the native lookup to NTE_NOT_FOUND and anything
		/// else to S_OK; the last Win32 error is not read, and the out pointer is zero on failure.
		/// </summary>
		internal static int CryptFindOIDInfoA(uint dwKeyType, string pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			oidInfo = NativeMethods.CryptFindOIDInfoA(dwKeyType, pvKey, dwGroupId);

			if (oidInfo == IntPtr.Zero)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		internal static int CryptFindOIDInfoW(uint dwKeyType, string pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			oidInfo = NativeMethods.CryptFindOIDInfoW(dwKeyType, pvKey, dwGroupId);

			if (oidInfo == IntPtr.Zero)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		internal static int CryptFindOIDInfo(uint dwKeyType, uint pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			// The uint key is passed by reference so the native side receives a pointer to it.
			oidInfo = NativeMethods.CryptFindOIDInfo(dwKeyType, ref pvKey, dwGroupId);

			if (oidInfo == IntPtr.Zero)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		internal static int CryptFindOIDInfo(uint dwKeyType, uint[] pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			oidInfo = NativeMethods.CryptFindOIDInfo(dwKeyType, pvKey, dwGroupId);

			if (oidInfo == IntPtr.Zero)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		internal static int CryptFindOIDInfo(uint dwKeyType, string[] pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			oidInfo = NativeMethods.CryptFindOIDInfo(dwKeyType, pvKey, dwGroupId);

			if (oidInfo == IntPtr.Zero)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		internal static int CryptFindOIDInfo(uint dwKeyType, IntPtr pvKey, uint dwGroupId, out IntPtr oidInfo)
		{
			if (IntPtr.Zero == (oidInfo = NativeMethods.CryptFindOIDInfo(dwKeyType, pvKey, dwGroupId)))
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		/// <summary>
		/// Returns NTE_NOT_FOUND in two cases: when enumeration fails, leaving oidList null, and
		/// when it finds nothing, leaving oidList set to the empty collection.
		/// </summary>
		public static int GetOidGroup(uint dwGroupId, out OrderedDictionary oidList)
		{
			oidList = null;

			var oidEnum = new CCryptOidInfoFullEnumT();
			if (0 != oidEnum.Enum(dwGroupId))
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			oidList = oidEnum.AlgorithmCollection;
			if (oidList == null || oidList.Count == 0)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		/// <summary>
		/// Resolves the signature OID in the signature group, takes the first extra-info int as a
		/// public key ALG_ID, and returns the OID of that ALG_ID in the public key group.
		/// </summary>
		public static int FindPublicKeyAlgorithmOid(string signatureAlgorithm, out string publicKeyAlgorithm)
		{
			publicKeyAlgorithm = null;			

			var oidInfo = new CCryptOidInfo();
			int hr = oidInfo.InitializeByOid(signatureAlgorithm, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}

			int[] extraInfo = oidInfo.ExtraInfo();
			// A signature entry with no extra info gives NTE_BAD_ALGID rather than NTE_NOT_FOUND.
			if (extraInfo == null || extraInfo.Length < 1)
			{
				return WinError.NTE_BAD_ALGID;
			}

			var algId = (uint)extraInfo[0];
			
			var pkOidInfo = new CCryptOidInfo();
			hr = pkOidInfo.InitializeByAlgId(algId, NativeMethods.CRYPT_PUBKEY_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}

			publicKeyAlgorithm = pkOidInfo.pszOID;

			return WinError.S_OK;
		}

		/// <summary>
		/// Collects every hash algorithm whose sign-key lookup together with the signature's public
		/// key ALG_ID gives back exactly the same signature OID.
		/// </summary>
		public static int FindHashAlgorithmOids(string signatureAlgorithm, out OrderedDictionary hashAlgorithms)
		{
			hashAlgorithms = null;

			var oidInfo = new CCryptOidInfo();
			int hr = oidInfo.InitializeByOid(signatureAlgorithm, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}

			int[] extraInfo = oidInfo.ExtraInfo();
			// As in FindPublicKeyAlgorithmOid, only the first extra-info value is used, and any
			// further values are ignored.
			if (extraInfo == null || extraInfo.Length < 1)
			{
				return WinError.NTE_BAD_ALGID;
			}

			var hashAlgorithmCollector = new CCryptOidInfoFindHashAlgEnumT((uint)extraInfo[0], signatureAlgorithm);
			hr = hashAlgorithmCollector.Enum();

			// Any result other than S_OK from the enumeration, S_FALSE included, is reported as
			// NTE_NOT_FOUND.
			if (hr != TORDALOR.Crypto.WinError.S_OK)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;                
			}

			hashAlgorithms = hashAlgorithmCollector.HashAlgorithmCollection;
			if (hashAlgorithms == null || hashAlgorithms.Count == 0)
			{
				return TORDALOR.Crypto.WinError.NTE_NOT_FOUND;
			}

			return WinError.S_OK;
		}

		/// <summary>
		/// One instance is reused for all three lookups, so each Algid is copied out before the
		/// next Initialize call moves the pointer.
		/// </summary>
		public static int FindSignatureAlgorithmOid(string publicKeyAlgorithm, string hashAlgorithm, out string signtureAlgorithm)
		{
			signtureAlgorithm = null;

			var info = new CCryptOidInfo();

			int hr = info.InitializeByOid(hashAlgorithm, NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}
			uint algidHash = info.Algid;

			hr = info.InitializeByOid(publicKeyAlgorithm, NativeMethods.CRYPT_PUBKEY_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}
			uint algidPubKey = info.Algid;

			// The two ALG_IDs are combined as a sign key in the signature group; the resulting
			// entry's OID is the answer.
			hr = info.InitializeBySign(algidHash, algidPubKey, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID);
			if (WinError.FAILED(hr))
			{
				return hr;
			}

			signtureAlgorithm = info.pszOID;

			return WinError.S_OK;
		}

		/// <summary>
		/// A null or empty OID gives E_INVALIDARG; otherwise hr takes the lookup result, so the
		/// initial S_FALSE is never returned, and AlgId stays 0 on failure.
		/// </summary>
		public static int GetAlgId(out uint AlgId, string OID, uint GroupId)
		{
			int	hr = WinError.S_FALSE;

			AlgId = 0;

			if (string.IsNullOrEmpty(OID))
			{
				hr = WinError.E_INVALIDARG;
			}
			else
			{
				var info = new CCryptOidInfo();

				if (WinError.SUCCEEDED(hr = info.InitializeByOid(OID, GroupId)))
				{
					AlgId = info.Algid;
				}
			}
			return hr;
		}
	}
}

namespace TORDALOR.Crypto
{
	/// <summary>
	/// Records every OID seen in the enumerated group; when an OID repeats, the first entry's
	/// ALG_ID is kept.
	/// </summary>
	internal class CCryptOidInfoFullEnumT:CCryptOidInfoEnumT
	{
		protected override bool OnOidInfo(CCryptOidInfo info)
		{
			string algOID = info.pszOID;

			if (!_algorithms.Contains(algOID))
			{
				_algorithms.Add(algOID, info.Algid);
			}

			// Always returns true, so this override never signals the base enumerator to stop.
			return true;
		}

		private OrderedDictionary _algorithms = new OrderedDictionary();
		public OrderedDictionary AlgorithmCollection
		{
			get { return _algorithms; }
		}
	}

	/// <summary>
	/// Tests each hash entry in the hash group against a fixed public key ALG_ID and signature OID.
	/// </summary>
	internal class CCryptOidInfoFindHashAlgEnumT:CCryptOidInfoEnumT
	{
		public CCryptOidInfoFindHashAlgEnumT(uint algidPubKey, string signatureAlgorithm)
		{
			_algidPubKey = algidPubKey;
			_signatureAlgorithm = signatureAlgorithm;
		}
	
		public int Enum()
		{
			return Enum(NativeMethods.CRYPT_HASH_ALG_OID_GROUP_ID);
		}

		protected override bool OnOidInfo(CCryptOidInfo info)
		{
			uint algidHash = info.Algid;
		
			// Hash algorithms for which no signature entry exists with this public key are
			// skipped.
			if (WinError.FAILED(_infoSignature.InitializeBySign(algidHash, _algidPubKey, NativeMethods.CRYPT_SIGN_ALG_OID_GROUP_ID)))
			{
				return true;
			}

			// The comparison is an exact ordinal string match on the OID text.
			if (_infoSignature.pszOID == _signatureAlgorithm)
			{
				string hashAlgorithm = info.pszOID;
			
				if (!_hashAlgorithms.Contains(hashAlgorithm))
				{
					_hashAlgorithms.Add(hashAlgorithm, info.Algid);
				}
			}

			return true;
		}

		private uint _algidPubKey;
		private string _signatureAlgorithm;
		/// <summary>
		/// This lookup object is reused for every callback, so its pointer reflects only the most
		/// recent sign lookup.
		/// </summary>
		private CCryptOidInfo _infoSignature = new CCryptOidInfo();

		private OrderedDictionary _hashAlgorithms = new OrderedDictionary();        
		public OrderedDictionary HashAlgorithmCollection
		{
			get { return _hashAlgorithms; }
		}
	}
}

namespace TORDALOR.Crypto
{
	//
	// Classes for ASN.1 encoding and decoding.
	//
	public class CCryptEncodeObject
	{
		public CCryptEncodeObject()
		{
			// The default first-try buffer is 8192 bytes; a larger encoding costs a second native
			// call.
			_bufSize = 8192;
		}

		public CCryptEncodeObject(int bufSize)
		{
			_bufSize = bufSize;
		}

		/// <summary>
		/// With a 8192-byte buffer and an encoding that needs 10000 bytes, the first call fails
		/// with ERROR_MORE_DATA and sets pcbEncoded to 10000; the buffer is resized, the call is
		/// retried, and then the buffer is trimmed to the final count.
		/// </summary>
		public int Encode(uint dwCertEncodingType, IntPtr lpszStructType,
					IntPtr pvStructInfo, out byte[] pbEncoded)
		{
			uint pcbEncoded = (uint)_bufSize;

			pbEncoded = new byte[pcbEncoded];

			if (!NativeMethods.CryptEncodeObject(dwCertEncodingType,
					lpszStructType, pvStructInfo, pbEncoded, ref pcbEncoded))
			{
				// Marshal.GetLastWin32Error is meaningful here only if the native declaration sets
				// SetLastError; any other error is converted to an HRESULT and returned at once.
				if (WinError.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
				{
					Array.Resize<byte>(ref pbEncoded, (int)pcbEncoded);
					if (!NativeMethods.CryptEncodeObject(dwCertEncodingType,
						lpszStructType, pvStructInfo, pbEncoded, ref pcbEncoded))
					{
						return AtlMethods.AtlHresultFromLastError();
					}
				}
				else
				{
					return AtlMethods.AtlHresultFromLastError();
				}
			}

			// Runs after success on either attempt, because the native call writes the real length
			// into pcbEncoded.
			Array.Resize<byte>(ref pbEncoded, (int)pcbEncoded);

			return WinError.S_OK;
		}

		private int _bufSize;
	}

	public class CCryptDecodeObject
	{
		public CCryptDecodeObject()
		{
			// Decoding starts with a 16384-byte buffer, which is larger than the encoder's
			// default.
			_bufSize = 16384;
		}

		public CCryptDecodeObject(int bufSize)
		{
			_bufSize = bufSize;
		}

		public int Decode(uint dwCertEncodingType, IntPtr lpszStructType,
			byte[] pbEncoded, uint dwFlags, out byte[] pvStructInfo)
		{
			// The whole pbEncoded array is decoded, and a null array throws before any native call
			// is made.
			uint pcbEncoded = (uint)pbEncoded.Length;
			uint cbStructInfo = (uint)_bufSize;

			pvStructInfo = new byte[cbStructInfo];

			if (!NativeMethods.CryptDecodeObject(dwCertEncodingType,
				lpszStructType, pbEncoded, pcbEncoded, dwFlags, pvStructInfo,
				ref cbStructInfo))
			{
				if (WinError.ERROR_MORE_DATA == Marshal.GetLastWin32Error())
				{
					Array.Resize<byte>(ref pvStructInfo, (int)cbStructInfo);
					if (!NativeMethods.CryptDecodeObject(dwCertEncodingType,
						lpszStructType, pbEncoded, pcbEncoded, dwFlags, pvStructInfo,
						ref cbStructInfo))
					{
						return AtlMethods.AtlHresultFromLastError();
					}
				}
				else
				{
					return AtlMethods.AtlHresultFromLastError();
				}
			}

			// The out array is trimmed to the size the decoder reports, so callers see only the
			// decoded structure bytes.
			Array.Resize<byte>(ref pvStructInfo, (int)cbStructInfo);

			return WinError.S_OK;
		}

		private int _bufSize;
	}

	public static class CCryptDecodeObjectEx
	{
		/// <summary>
		/// No buffer is prepared here; the native call fills pvStructInfo and its size directly,
		/// and the decode parameters are passed as IntPtr.Zero.
		/// </summary>
		public static int Decode(uint dwCertEncodingType, IntPtr lpszStructType, 
			byte[] pbEncoded, uint dwFlags, out HLOCAL pvStructInfo, out uint pcbStructInfo)
		{
			uint cbEncoded = (uint)pbEncoded.Length;

			// The memory buffer pointed to by the pvStructInfo parameter is 
			// allocated by the CryptDecodeObjectEx function.
			// You can free this memory by calling the LocalFree function. 
			if (!NativeMethods.CryptDecodeObjectEx(dwCertEncodingType, lpszStructType,
				pbEncoded, cbEncoded, dwFlags, IntPtr.Zero, out pvStructInfo, out pcbStructInfo))
			{
				return AtlMethods.AtlHresultFromLastError();
			}

			return WinError.S_OK;
		}
	}
}

namespace TORDALOR.Crypto
{
    /// <summary>
    /// Carries an HRESULT or a message in the standard CryptographicException form.
    /// </summary>
    public class CadesDllException : System.Security.Cryptography.CryptographicException
    {
		public CadesDllException() { }

		/// <summary>
		/// The base constructor stores hr as the exception's HResult.
		/// </summary>
		public CadesDllException(int hr) : base(hr) { }

		public CadesDllException(string message) : base(message) { }

		protected CadesDllException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
		  : base(info, context) { }
	
		public CadesDllException(string message,
		  System.Exception inner) : base(message, inner) { }

		/// <summary>
		/// The base class formats the message by inserting the string into the format.
		/// </summary>
		public CadesDllException(string format, string insert) : base(format, insert) { }

        /// <summary>
        /// Prefixes the message with the HRESULT as eight uppercase hex digits, so hr -1 with
        /// "failed" becomes "0xFFFFFFFF failed".
        /// </summary>
        public CadesDllException(int hr, string message)
			: base(string.Format("0x{0:X8} {1}", hr, message))
		{
		}
    }
}
