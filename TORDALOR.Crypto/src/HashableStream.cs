/*
 * Write-only stream that forwards each Write to a wrapped stream and feeds the same bytes into a
 * hash object (cHash). Reading, seeking and setting the length or position all throw. The
 * constructor initializes the hash with the thread's verify provider. HashValue finalizes and
 * caches the hash once. Dispose releases the hash and provider and closes the wrapped stream
 * unless the stream was built as non-closeable.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace TORDALOR.Crypto
{
    public class HashableStream : Stream
    {
        private Stream wrappedStream;

        /// <summary>
        /// Turns a failing HRESULT into a Win32Exception carrying that code; success codes return
        /// quietly.
        /// </summary>
        public static void ThrowIfFailed(int hr)
        {
            if (WinError.FAILED(hr))
            {
                throw new Win32Exception(hr);
            }
        }
        /// <summary>
        /// Set once HashValue has been read; any later read throws.
        /// </summary>
        public bool _hashclosed = false;
        public bool _closeble = true;
        
        public HashableStream(Stream stream)
        {
            wrappedStream = stream;

            // The provider is disposed in Dispose, so this stream ends that provider's use.
            provider = ThreadVerifyProvider.Provider;

            ThrowIfFailed(cHash.Initialize(provider));            
        }

        public HashableStream(Stream stream, bool closeble) : this(stream)
        {
            _closeble = closeble;
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return wrappedStream.CanWrite; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { return wrappedStream.Length; }
        }

        public override long Position
        {
            get
            {
                return wrappedStream.Position;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Flush()
        {
            wrappedStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the caller's array itself when count equals its length. Otherwise it copies the
        /// slice: for an 8-byte buffer with offset 2 and count 4, it returns a new 4-byte array of
        /// bytes 2 to 5.
        /// </summary>
        public static byte[] GetWriteBuffer(byte[] buffer, int count, int offset)
        {
            if (buffer.Length == count)
                return buffer;

            byte[] r = new byte[count];
            Buffer.BlockCopy(buffer, offset, r, 0, count);
            return r;
        }
        
        private CCryptGOST3411Hash cHash = new CCryptGOST3411Hash();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The wrapped stream is written first, so if it throws, the hash does not take in
            // bytes that were never written.
            wrappedStream.Write(buffer, offset, count);

            byte[] b = GetWriteBuffer(buffer, count, offset);
                        
            ThrowIfFailed(cHash.AddData(b, (UInt32)count, 0));
        }

        public byte[] HashValue
        {
            get
            {
                if (_hashclosed)
                {
                    throw new ApplicationException("Hash already closed");
                }

                // GetValue runs only while no value is cached, and the result is stored in hash.
                if (cHash != null && hash == null)
                {
                    cHash.GetValue(out hash);
                }

                _hashclosed = true;

                return hash;
            }
        }
                
        public Stream WrappedStream
        {
            get { return wrappedStream; }
        }
        
        private CCryptProv provider;

        private byte[] hash;

        public bool Closeable
        {
            get
            {
                return _closeble;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // If HashValue was never read, the hash is still finalized into the hash field before
            // the hash object is released.
            if (!_hashclosed && cHash != null)
            {
                cHash.GetValue(out hash);
            }

            if(cHash != null)
            {
                cHash.Dispose();
                cHash = null;
            }

            if (provider != null)
            {
                provider.Dispose();
                provider = null;
            }

            // The wrapped stream is closed only on an explicit dispose, and only when the stream
            // was built closeable.
            if (disposing && _closeble)
            {
                wrappedStream.Close();                
            }
        }
    }
}
