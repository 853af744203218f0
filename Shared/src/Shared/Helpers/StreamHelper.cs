/*
 * Reads and writes fixed-width, zero-padded byte fields on a stream, one byte per character. The
 * writers pad up to a fixed end index, and ReadString consumes a fixed width and cuts at the first
 * zero.
 */
using System;
using System.IO;

namespace Shared.Helpers
{
    public static class StreamHelper
    {
        public static string ReadString(Stream stream, int count)
        {
            char[] chars = new char[count];
            int length = -1;
            int ii = 0;

            // All count bytes are consumed even after a zero, so the stream stays aligned to the
            // next field.
            for (; ii < count; ii++)
            {
                chars[ii] = (char)stream.ReadByte();

                if (chars[ii] == 0 && length == -1)
                {
                    length = ii;
                }
            }

            if (ii == count && length == -1)
            {
                length = count;
            }
            else if (length == -1)
            {
                return null;
            }

            return new string(chars, 0, length);
        }

        public static void WriteString(Stream stream, string str, int offset, int count)
        {
            if (str == null)
            {
                str = String.Empty;
            }

            int length = str.Length;
            int ii = offset;

            // count is an end index, not a byte count: offset 2, count 5 and "abcdef" write c, d,
            // e, each char as its low byte.
            for (; ii < length && ii < count; ii++)
            {
                stream.WriteByte((byte)str[ii]);
            }

            // Zero padding up to index count, so null or short strings still fill the field.
            for (; ii < count; ii++)
            {
                stream.WriteByte(0);
            }
        }

        public static void WriteBytes(Stream stream, byte[] bytes, int offset, int count)
        {
            int length = bytes.Length;
            int ii = offset;

            // Same bounds and padding as WriteString.
            for (; ii < length && ii < count; ii++)
            {
                stream.WriteByte(bytes[ii]);
            }

            for (; ii < count; ii++)
            {
                stream.WriteByte(0);
            }
        }
    }
}
