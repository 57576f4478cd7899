using System;
using System.Collections.Generic;

namespace SoldaNex.Models
{
    /// <summary>
    /// Base of every block of a 2703/1303 settings file. Holds the helpers that pack values into
    /// the file's byte image, little-endian as BinaryReader reads them back, and the checksum
    /// shared by the 2702 reader and the 2703 writer.
    /// </summary>
    public abstract class SetupBase
    {
        /// <summary>
        /// The checksum of a settings file: the plain sum of the bytes after its text header.
        /// Trailing zero padding does not change it.
        /// </summary>
        public static int CalculateCheckSum(byte[] file, int headerLength)
        {
            int sum = 0;
            for (int i = headerLength; i < file.Length; i++)
                sum += file[i];
            return sum;
        }

        /// <summary>
        /// The checksum of a packed block without its header; the same number as
        /// CalculateCheckSum(byte[], int) gives for that block in a file.
        /// </summary>
        public static int CalculateCheckSum(List<byte> data)
        {
            int sum = 0;
            foreach (byte b in data)
                sum += b;
            return sum;
        }

        /// <summary>
        /// Adds one byte.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, byte value)
        {
            bytes.Add(value);
        }

        /// <summary>
        /// Adds one signed byte.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, sbyte value)
        {
            bytes.Add((byte)value);
        }

        /// <summary>
        /// Adds a 16-bit value as 2 bytes.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, short value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Adds an unsigned 32-bit value as 4 bytes.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, uint value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Adds a double as 8 bytes.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, double value)
        {
            bytes.AddRange(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Adds the array at its own length.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, byte[] value)
        {
            bytes.AddRange(value);
        }

        /// <summary>
        /// Adds every entry of the array, 2 bytes each.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, short[] value)
        {
            foreach (short s in value)
                AddBytes(ref bytes, s);
        }

        /// <summary>
        /// Adds every entry of the array, 8 bytes each.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, double[] value)
        {
            foreach (double d in value)
                AddBytes(ref bytes, d);
        }

        /// <summary>
        /// Adds exactly length bytes of the array: cut when longer, padded with zeros when
        /// shorter.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, byte[] value, int length)
        {
            for (int i = 0; i < length; i++)
                bytes.Add(i < value.Length ? value[i] : (byte)0);
        }

        /// <summary>
        /// Adds the lowest byteCount bytes of the value, low byte first unless bigEndian.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, int value, int byteCount, bool bigEndian)
        {
            byte[] b = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
                b[bigEndian ? byteCount - 1 - i : i] = (byte)(value >> (8 * i));
            bytes.AddRange(b);
        }

        /// <summary>
        /// Adds exactly length bytes, one per character of the text, padded with zeros when the
        /// text is shorter.
        /// </summary>
        public static void AddBytes(ref List<byte> bytes, string value, int length)
        {
            for (int i = 0; i < length; i++)
                bytes.Add(i < value.Length ? (byte)value[i] : (byte)0);
        }

        /// <summary>
        /// Adds count zero bytes.
        /// </summary>
        public static void AddPackingBytes(ref List<byte> bytes, int count)
        {
            for (int i = 0; i < count; i++)
                bytes.Add(0);
        }
    }
}
