using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Pelroria.RP1210.Communication
{
    public static class Utilities
    {
        /// <summary>
        /// Convert a string of space seperated hex bytes into a byte array
        /// </summary>
        public static byte[] StringToByteArray(string s)
        {
            // Runs of spaces yield no empty parts, so "01  02" gives two bytes; any part that is
            // not hex throws.
            string[] parts = s.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            return parts.Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        /// <summary>
        /// Convert a string array of byte values in hex, and optionaly a start and end offset
        /// </summary>
        public static byte[] StringArrayToByteArray(string[] s, int start, int end)
        {
            // The end index is exclusive, so start 2 and end 5 yield three bytes taken from s[2],
            // s[3] and s[4].
            byte[] output = new byte[end - start];

            var index = 0;
            for (int i = start; i < end; i++)
            {
                output[index++] = Convert.ToByte(s[i], 16);
            }

            return output;
        }

        public static byte[] StringToByteArray(IEnumerable<string> s)
        {
            return s.Select(part => Convert.ToByte(part, 16)).ToArray();
        }

        /// <summary>
        /// Similar to <see cref="StringToByteArray(string)"/>, except the output may
        /// contain null to indicate "don't care" for filter purposes.
        /// </summary>
        public static byte?[] StringToNullableByteArray(string s)
        {
            var values = new List<byte?>();
            // Unlike the byte version, empty parts are kept, so a doubled space adds a wildcard;
            // any part that is not hex, such as "..", also becomes null.
            var parts = s.Split(' ');
            foreach (var part in parts)
            {
                if (byte.TryParse(part, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                {
                    values.Add(b);
                }
                else
                {
                    values.Add(null);
                }
            }

            return values.ToArray();
        }

        public static UInt32 StringToU32(string s)
        {
            // Only text containing an x is read as hex; Convert accepts a leading 0x, so "0x1F"
            // gives 31, while "1F" without it throws here.
            if(!(s.Contains("x")||s.Contains("X")))
            {
                 return UInt32.Parse(s);
            }
            else
                return Convert.ToUInt32(s, 16);
        }

        public static string ByteArrayToString(byte[] ba, int start, int count)
        {
            // The loop stops at start plus count, so count bytes from start are formatted.
            var sb = new StringBuilder(ba.Length * 3);
            for (int i = start; i < start + count; i++)
            {
                sb.AppendFormat("{0:X2} ", ba[i]);
            }
            // Trim removes the trailing space left by the last byte.
            return sb.ToString().Trim();
        }

        public static string ByteArrayToString(byte?[] ba)
        {
            var sb = new StringBuilder();
            foreach (var b in ba)
            {
                if (b.HasValue)
                {
                    sb.AppendFormat("{0:X2} ", b);
                }
                else
                {
                    sb.Append(".. ");
                }
            }
            // Unlike the other overload, this keeps the trailing space after the final entry.
            return sb.ToString();
        }

        /// <summary>
        /// Compares a message against a filter of the same length.  Each value in the filter array
        /// that is not null must match the message array.  Null in either array
        /// is a wildcard that matches anything.
        /// </summary>
        public static bool NullableByteArrayCompare(byte?[] filter, byte?[] message)
        {
            // Lengths must match exactly here, whereas the filter compare alone lets the message
            // be longer.
            if(filter.Count() != message.Count())
            {
                return false;
            }

            return NullableByteArrayFilterCompare(filter, message);
        }

        /// <summary>
        /// Compares a message against a filter.  Each value in the filter array
        /// that is not null must match the message array.  Null in the filter array
        /// is a wildcard that matches anything.
        /// </summary>
        public static bool NullableByteArrayFilterCompare(byte?[] filter, byte[] message)
        {
            // A message shorter than the filter never matches; bytes past the filter's length are
            // ignored.
            if(message.Length < filter.Length)
            {
                return false;
            }

            for (int i = 0; i < filter.Length; i++)
            {
                if (filter[i] != null)
                {
                    if (filter[i] != message[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares a message against a filter.  Each value in the filter array
        /// that is not null must match the message array.  Null in either array
        /// is a wildcard that matches anything.
        /// </summary>
        public static bool NullableByteArrayFilterCompare(byte?[] filter, byte?[] message)
        {
            if (message.Length < filter.Length)
            {
                return false;
            }

            for (int i = 0; i < filter.Length; i++)
            {
                // A null in the message also matches any filter value, so a message made only of
                // nulls passes every filter of equal or shorter length.
                if (filter[i] != null && message[i] != null)
                {
                    if (filter[i] != message[i])
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
