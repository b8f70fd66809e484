/*
 * A Stream wrapper that converts between Base64 text and binary data in the inner stream. When
 * writing in ToBase64 mode, input is cut into 3-byte groups, each encoded as 4 characters, with
 * CRLF after every 80 characters; 1–2 leftover bytes wait in m_buffer until the next Write, or
 * until Dispose or Close(false) flushes them as a final padded group. On the first Read the format
 * of the inner stream is detected from its first meaningful byte. In ToBinary mode, Base64 text is
 * then decoded, or binary data is passed through; in ToBase64 mode, Base64 text is passed through.
 * m_buffer is shared by both directions, so switching between Read and Write clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace TORDALOR.Crypto.CryptoRoutines20
{
    public class Base64BinaryStream : Stream
    {
        /// <summary>
        /// Inner stream; set to null by Dispose, after which every member that uses it throws.
        /// </summary>
        private Stream m_Stream;

        public enum ConvertType { ToBinary, ToBase64 }
        private enum StreamType { Binary, Base64, Unknown }

        /// <summary>
        /// Format found by the first Read; Unknown until then, and reset by Seek or by setting
        /// Position to 0.
        /// </summary>
        private StreamType m_StreamType;
        private ConvertType m_ConvertType;

        /// <summary>
        /// Byte counters; m_OutputBytes == 0 marks the first Read chunk, into which the detection
        /// byte consumed from the inner stream must be put back.
        /// </summary>
        private long m_InputBytes;
        private long m_OutputBytes;

        //символы Base64
        private byte[] Base64Chars = new byte[65];
        //PEM конец строки
        private byte[] CRLFChars = new byte[2];
        //буффер данных
        private List<byte> m_buffer = new List<byte>(2);

        //флаг последней операции чтения
        private bool LastOperationIsRead;

        //флаг конца данных Base64 при чтении
        private bool m_Base64End;

        // Set by Dispose and Close(false): only then does Flush emit the pending bytes as the final
        // padded quad, so a Flush between writes leaves them for the next Write.
        private bool m_Closing;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        public Base64BinaryStream
            (
                Stream stream,
                ConvertType convertType
            )
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream == null");
            }

            // Starts in read state, so the first Write clears m_buffer, which is still empty at
            // that point.
            LastOperationIsRead = true;

            // The alphabet is filled as digits, upper case, lower case, '+', '/', '=' (65 bytes);
            // the order does not matter because the table is only used for membership tests with
            // Array.IndexOf.
            int cntr = 0;

            for (byte b = (byte)'0'; b <= (byte)'9'; b++)
            {
                Base64Chars[cntr++] = b;
            }
            for (byte b = (byte)'A'; b <= (byte)'Z'; b++)
            {
                Base64Chars[cntr++] = b;
            }
            for (byte b = (byte)'a'; b <= (byte)'z'; b++)
            {
                Base64Chars[cntr++] = b;
            }

            Base64Chars[cntr++] = (byte)'+';
            Base64Chars[cntr++] = (byte)'/';
            Base64Chars[cntr++] = (byte)'=';

            CRLFChars[0] = 13;
            CRLFChars[1] = 10;

            m_Stream = stream;
            m_StreamType = StreamType.Unknown;
            m_ConvertType = convertType;

            m_InputBytes = 0;
            m_OutputBytes = 0;
        }

        /// <summary>
        /// Marks the stream as closing before Flush, so the pending 1–2 bytes are written as a
        /// padded final group; setting m_Stream to null makes a second Dispose do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_Stream != null)
            {
                m_Closing = true;
                Flush();
                m_Stream.Close();
                m_Stream = null;
            }
        }

        #region implementation of the Stream members
        public override bool CanRead
        {
            get
            {
                return m_Stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return m_Stream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return m_Stream.CanWrite;
            }
        }

        /// <summary>
        /// Length and Position report the inner stream, not the converted data, so they do not
        /// match the number of bytes Read returns.
        /// </summary>
        public override long Length
        {
            get
            {
                return m_Stream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return m_Stream.Position;
            }
            set
            {
                // The only allowed position is 0, which rewinds the inner stream and restarts
                // format detection, as Seek does.
                if (value != 0)
                {
                    throw new NotSupportedException();
                }
                m_Stream.Position = value;
                m_StreamType = StreamType.Unknown;
                m_Base64End = false;
                m_InputBytes = m_OutputBytes = 0;
                m_buffer.Clear();
            }
        }

        public override void Close()
        {
            Close(true);
        }

        /// <summary>
        /// Close(true) goes through Stream.Close, which calls Dispose(true); Close(false) writes
        /// the final group but leaves the inner stream open, for example so it can be rewound and
        /// read back.
        /// </summary>
        public void Close(bool CloseInnerStream)
        {
            if (CloseInnerStream)
            {
                base.Close();
            }
            else
            {
                m_Closing = true;
                Flush();
            }
        }

        public override void Flush()
        {
            // The final encoding only happens after a write and while closing; any other Flush
            // just flushes the inner stream and keeps the partial group for later.
            if (!LastOperationIsRead && m_Closing)
            {
                if (m_buffer.Count > 0)
                {
                    // Write never leaves more than two bytes in m_buffer, so a larger count means
                    // the buffer was filled some other way.
                    if (m_buffer.Count > 3)
                    {
                        throw new Exception("m_buffer.Count > 3");
                    }
                    byte[] buf;
                    byte[] trn_buf = new byte[m_buffer.Count];

                    for (int cntr = 0; cntr < m_buffer.Count; cntr++)
                    {
                        trn_buf[cntr] = m_buffer[cntr];
                    }
                    m_buffer.Clear();

                    ToBase64Transform toBase64Transform = new ToBase64Transform();
                    // TransformFinalBlock pads a short group to four characters: 1 byte gives 2
                    // characters plus "==", 2 bytes give 3 characters plus "=". These characters
                    // are not added to m_OutputBytes, and no CRLF follows them.
                    buf = toBase64Transform.TransformFinalBlock(trn_buf, 0, trn_buf.Length);
                    toBase64Transform.Clear();
                    m_Stream.Write(buf,0,buf.Length);
                }
            }

            m_Stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if
                (
                    buffer == null
                    || offset < 0
                    || count < 0
                    || buffer.Length < offset + count
                )
            {
                throw new ArgumentException();
            }

            // Returning early keeps a zero-length read from starting format detection or changing
            // the read/write state.
            if (count == 0)
            {
                return 0;
            }

            // Switching from write to read discards bytes still waiting to be encoded, so
            // Close(false) must be called before reading back.
            if (!LastOperationIsRead)
            {
                m_buffer.Clear();
                LastOperationIsRead = true;
            }

            int readenCount;
            byte b;

            //определяем формат потока
            if (m_StreamType == StreamType.Unknown)
            {
                // Leading CR and LF bytes are skipped; reaching end of stream before any other
                // byte counts as a bad format.
                do
                {
                    int i = m_Stream.ReadByte();
                    if (i < 0)
                    {
                        throw new InvalidDataException("Некорректный формат");
                    }
                    b = (byte)i;
                    m_InputBytes++;
                } while (Array.IndexOf(CRLFChars, b) >= 0);

                // A leading '0' (byte 0x30, the first byte of DER data) means binary. This is
                // tested before the Base64 check because '0' is also in the Base64 alphabet.
                if (m_StreamType == StreamType.Unknown && b == (byte)'0')
                {
                    m_StreamType = StreamType.Binary;
                }
                else if
                    (
                        Array.IndexOf(Base64Chars, b) < 0)
                {
                    // A first byte outside the Base64 alphabet is taken as a header line: the rest
                    // of that line is skipped, then the line break, and the first data character
                    // must be 'M'.
                    while (Array.IndexOf(CRLFChars, b) < 0)
                    {
                        int i = m_Stream.ReadByte();
                        if (i < 0)
                        {
                            throw new InvalidDataException("Некорректный формат");
                        }
                        b = (byte)i;
                        m_InputBytes++;
                    }

                    while (Array.IndexOf(CRLFChars, b) >= 0)
                    {
                        int i = m_Stream.ReadByte();
                        if (i < 0)
                        {
                            throw new InvalidDataException("Некорректный формат");
                        }
                        b = (byte)i;
                        m_InputBytes++;
                    }

                    if (b == (byte)'M')
                    {
                        m_StreamType = StreamType.Base64;
                    }
                    else
                    {
                        throw new InvalidDataException("Некорректный формат");
                    }
                }
                else if (b == (byte)'M')
                {
                    // Base64 text of data that starts with 0x30 begins with 'M' (0x30 >> 2 = 12),
                    // so any other Base64 first character is rejected.
                    m_StreamType = StreamType.Base64;
                }
                else
                {
                    throw new InvalidDataException("Некорректный формат");
                }
            }
            readenCount = 0;

            switch (m_StreamType)
            {
                case StreamType.Binary:
                    {
                        switch (m_ConvertType)
                        {
                            case ConvertType.ToBinary:
                                {
                                    // On the first chunk the consumed '0' is written back at the
                                    // start of the caller's buffer and one less byte is requested;
                                    // readenCount then counts it. For example, count 10 on a long
                                    // stream returns 1 + 9 = 10.
                                    if (m_OutputBytes == 0)
                                    {
                                        buffer[offset] = (byte)'0';
                                        offset++;
                                        count--;
                                    }
                                    readenCount = m_Stream.Read(buffer, offset, count);
                                    m_InputBytes += readenCount;
                                    if (m_OutputBytes == 0)
                                    {
                                        readenCount++;
                                    }
                                    m_OutputBytes += readenCount;
                                    break;
                                }
                            default:
                                {
                                    throw new NotSupportedException();
                                }
                        }
                        break;
                    }
                case StreamType.Base64:
                    {
                        switch (m_ConvertType)
                        {
                            case ConvertType.ToBinary:
                                {
                                    int i;
                                    // Decoded bytes left over from the previous Read are handed
                                    // out first, and the loop removes them from the front of the
                                    // list.
                                    for (i = 0; m_buffer.Count > 0 && i < count; i++)
                                    {
                                        buffer[offset++] = m_buffer[0];
                                        readenCount++;
                                        m_buffer.RemoveAt(0);
                                    }

                                    count -= i;
                                    if (count < 1)
                                    {
                                        break;
                                    }

                                    // Enough characters are fetched for whole groups covering the
                                    // remaining request: count 10 needs 4 groups, so 16
                                    // characters.
                                    i = (count % 3) == 0 ? (count / 3) << 2 : ((count / 3) + 1) << 2;

                                    byte[] ch = new byte[i];

                                    // On the first chunk, the 'M' already consumed during
                                    // detection is put back as the first character, so only i - 1
                                    // more are read.
                                    int j = (m_OutputBytes == 0) ? 1 : 0;
                                    if (j > 0)
                                    {
                                        ch[0] = (byte)'M';
                                    }
                                    // CR and LF are skipped without filling a slot; the loop stops
                                    // early at end of stream or at the first byte outside the
                                    // alphabet, leaving j below i.
                                    while (j < i)
                                    {
                                        int _i = m_Stream.ReadByte();
                                        if (_i < 0)
                                        {
                                            break;
                                        }
                                        m_InputBytes++;
                                        if (_i == 13 || _i == 10)
                                        {
                                            continue;
                                        }
                                        byte bb = (byte)_i;
                                        if (Array.IndexOf(Base64Chars, bb) < 0)
                                        {
                                            break;
                                        }
                                        ch[j++] = bb;
                                    }

                                    // dl is how many decoded bytes would go beyond the request:
                                    // count 10 with j = 16 gives 4 * 3 - 10 = 2.
                                    int dl = (j >> 2) * 3 - count;
                                    if (dl > 0)
                                    {
                                        byte[] oob = new byte[3];
                                        byte[] lb = new byte[4];

                                        // The last group is split off and decoded into a separate
                                        // 3-byte array, so the caller's buffer is never written
                                        // past offset + count.
                                        Array.Copy(ch, j - 4, lb, 0, 4);
                                        FromBase64Transform fromBase64Transform = new FromBase64Transform();
                                        int cnt = fromBase64Transform.TransformBlock(ch, 0, j-4, buffer, offset);
                                        readenCount += cnt;
                                        j = fromBase64Transform.TransformBlock(lb, 0, 4, oob, 0);
                                        fromBase64Transform.Clear();
                                        offset += cnt;

                                        // Of the last group's decoded bytes, the first 3 - dl go
                                        // to the caller and the rest wait in m_buffer. In the
                                        // example, 1 byte is returned and 2 are kept, so the total
                                        // returned is 9 + 1 = 10.
                                        for (int cntr = 0; cntr < j; cntr++)
                                        {
                                            if (cntr < (3 - dl))
                                            {
                                                buffer[offset++] = oob[cntr];
                                                readenCount++;
                                            }
                                            else
                                            {
                                                m_buffer.Add(oob[cntr]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // No overflow: the characters read decode to at most count
                                        // bytes, which happens when the text ends early, so
                                        // everything goes straight to the caller.
                                        FromBase64Transform fromBase64Transform = new FromBase64Transform();
                                        readenCount += fromBase64Transform.TransformBlock(ch, 0, j, buffer, offset);
                                        fromBase64Transform.Clear();
                                    }
                                    m_OutputBytes += readenCount;
                                    break;
                                }
                            case ConvertType.ToBase64:
                                {
                                    // Once a non-text byte has ended the Base64 data, every later
                                    // Read returns 0 until a rewind.
                                    if (m_Base64End)
                                    {
                                        break;
                                    }
                                    // The consumed 'M' is put back first, as in the binary case.
                                    if (m_OutputBytes == 0)
                                    {
                                        buffer[offset] = (byte)'M';
                                        offset++;
                                        count--;
                                    }
                                    readenCount = m_Stream.Read(buffer, offset, count);
                                    m_InputBytes += readenCount;
                                    // Bytes are passed through unchanged, CR and LF included. At
                                    // the first byte that is neither a Base64 character nor CRLF,
                                    // the count is cut there and the end flag is set, so that byte
                                    // and anything after it are not reported.
                                    for (int t = 0; t < readenCount; t++)
                                    {
                                        if
                                            (
                                                Array.IndexOf(Base64Chars, buffer[offset + t]) < 0
                                                && Array.IndexOf(CRLFChars, buffer[offset + t]) < 0
                                            )
                                        {
                                            readenCount = t;
                                            m_Base64End = true;
                                            break;
                                        }
                                    }
                                    if (m_OutputBytes == 0)
                                    {
                                        readenCount++;
                                    }
                                    m_OutputBytes += readenCount;
                                    break;
                                }
                            default:
                                {
                                    throw new NotSupportedException();
                                }
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException();
                    }
            }

            return readenCount;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Only a rewind to the start is supported; it clears detection state and buffered
            // bytes so the next Read detects the format again.
            if (origin != SeekOrigin.Begin || offset != 0)
            {
                throw new NotSupportedException();
            }
            m_StreamType = StreamType.Unknown;
            m_InputBytes = m_OutputBytes = 0;
            m_buffer.Clear();
            m_Base64End = false;
            return m_Stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (
                    buffer == null
                    || offset < 0
                    || count < 0
                    || buffer.Length < offset + count
                )
            {
                throw new ArgumentException();
            }

            // Switching from read to write drops decoded bytes that Read had kept in m_buffer, so
            // they are not mistaken for a partial group waiting to be encoded.
            if (LastOperationIsRead)
            {
                m_buffer.Clear();
                LastOperationIsRead = false;
            }

            switch (m_ConvertType)
            {
                case ConvertType.ToBinary:
                    {
                        m_Stream.Write(buffer, offset, count);
                        break;
                    }
                case ConvertType.ToBase64:
                    {
                        int cnt = 0;

                        byte[] b = new byte[3];
                        byte[] bb = new byte[4];

                        // The 0–2 bytes left from the previous Write start the first group.
                        for (; cnt < m_buffer.Count; cnt++)
                        {
                            b[cnt] = m_buffer[cnt];
                        }

                        m_buffer.Clear();

                        ToBase64Transform toBase64Transform = new ToBase64Transform();

                        int i;

                        // Each pass first writes a full group if one is ready, and only then
                        // checks whether input is used up. Because of this order, a group
                        // completed by the last input bytes is written before the loop exits, so
                        // at most 2 bytes remain.
                        while (true)
                        {
                            if (cnt == b.Length)
                            {
                                i = toBase64Transform.TransformBlock(b, 0, b.Length, bb, 0);
                                if (i != bb.Length)
                                {
                                    throw new Exception("toBase64Transform.TransformBlock()");
                                }
                                m_OutputBytes += bb.Length;
                                m_Stream.Write(bb, 0, bb.Length);
                                // m_OutputBytes counts only encoded characters, so CRLF comes
                                // after every 20 groups (80 characters), for example after
                                // characters 80, 160 and 240.
                                if (m_OutputBytes % 80 == 0)
                                {
                                    m_Stream.WriteByte(13);
                                    m_Stream.WriteByte(10);
                                }
                                cnt = 0;
                            }

                            if (count == 0)
                            {
                                break;
                            }

                            // Copies only as many bytes as the group still needs, or fewer when
                            // the input runs out.
                            i = (b.Length - cnt) < count ? (b.Length - cnt) : count;
                            Array.Copy(buffer, offset, b, cnt, i);
                            cnt += i;
                            offset += i;
                            count -= i;
                        }

                        toBase64Transform.Clear();

                        // The incomplete group is kept for the next Write, or for Flush when the
                        // stream closes.
                        for (i = 0; i < cnt; i++)
                        {
                            m_buffer.Add(b[i]);
                        }
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("Unknown ConvertType");
                    }
            }
        }
        #endregion
    }
}
