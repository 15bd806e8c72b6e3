using System;
using System.Text;

namespace IxbeVio.Common
{
    /// <summary>
    /// Conversions between values and the bytes of the Calrifen wire format. Numbers written with
    /// an explicit width go least significant byte first; ToByteArray(long) and ToLong use the
    /// opposite order and are each other's inverse.
    /// </summary>
    static class Convertion
    {
        #region Strings
        /// <summary>
        /// Decodes the whole array as UTF-8.
        /// </summary>
        public static string ToUTF8String(byte[] data)
        {
            return ToUTF8String(data, 0, data.Length);
        }

        /// <summary>
        /// Decodes the first count bytes as UTF-8.
        /// </summary>
        public static string ToUTF8String(byte[] data, int count)
        {
            return ToUTF8String(data, 0, count);
        }

        /// <summary>
        /// Decodes count bytes from offset as UTF-8.
        /// </summary>
        public static string ToUTF8String(byte[] data, int offset, int count)
        {
            return Encoding.UTF8.GetString(data, offset, count);
        }

        /// <summary>
        /// Decodes the whole array as ASCII.
        /// </summary>
        public static string ToASCIIString(byte[] data)
        {
            return Encoding.ASCII.GetString(data, 0, data.Length);
        }

        /// <summary>
        /// Encodes the text as UTF-8.
        /// </summary>
        public static byte[] ToByteArray(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
        #endregion

        #region Numbers
        /// <summary>
        /// Writes the value in noOfBytes bytes, least significant first; bytes past the value's
        /// width are zero.
        /// </summary>
        public static byte[] ToByteArray(int value, int noOfBytes)
        {
            return ToByteArray((long)(uint)value, noOfBytes);
        }

        /// <summary>
        /// Writes the value in noOfBytes bytes, least significant first.
        /// </summary>
        public static byte[] ToByteArray(long value, int noOfBytes)
        {
            byte[] bytes = new byte[noOfBytes];
            for (int i = 0; i < noOfBytes && i < 8; i++)
            {
                bytes[i] = (byte)(value >> (8 * i));
            }
            return bytes;
        }

        /// <summary>
        /// Writes the value in eight bytes, most significant first, as ToLong reads it.
        /// </summary>
        public static byte[] ToByteArray(long value)
        {
            byte[] bytes = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                bytes[i] = (byte)(value >> (8 * (7 - i)));
            }
            return bytes;
        }

        /// <summary>
        /// Reads eight bytes, most significant first.
        /// </summary>
        public static long ToLong(byte[] data)
        {
            long value = 0;
            for (int i = 0; i < 8; i++)
            {
                value = (value << 8) | data[i];
            }
            return value;
        }

        /// <summary>
        /// Reads the first count bytes (at most four), least significant first.
        /// </summary>
        public static int ToInt(byte[] data, int count)
        {
            int value = 0;
            for (int i = 0; i < count && i < 4 && i < data.Length; i++)
            {
                value |= data[i] << (8 * i);
            }
            return value;
        }

        /// <summary>
        /// Reads the four byte length field at offset, least significant first.
        /// </summary>
        public static int GetSize(byte[] buffer, int offset)
        {
            return buffer[offset] | (buffer[offset + 1] << 8) |
                (buffer[offset + 2] << 16) | (buffer[offset + 3] << 24);
        }
        #endregion
    }
}
