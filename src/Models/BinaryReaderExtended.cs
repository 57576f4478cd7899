using System.IO;

namespace SoldaNex.Models
{
    /// <summary>
    /// Extends the C# library classes responsible for reading binary data.
    /// 
    /// This allows us to specify the "packing" or the number of bytes to round 
    /// up to after requesting a read of X number of bytes. Since our program doesn't 
    /// need to write binary data but does need to support packing on reads that aren't x8 aligned
    /// this class only supports it for reading.
    /// </summary>
    public class BinaryReaderExtended : BinaryReader
    {
        /// <summary>
        /// Packing of 1 means no padding bytes are read after a value.
        /// </summary>
        private int packing = 1;

        /// <summary>
        /// Packing is the boundary, in bytes, that each read is padded up to.
        /// </summary>
        public BinaryReaderExtended(Stream stream, int packing = 1)
                : base(stream)
        {
            this.packing = packing;
        }

        // Properties

        public int Packing
        {
            get { return packing; }
            private set { packing = value; }
        }

        // Overriden functions to read the packing bytes if packing exists (packing greater than 1)

        public override byte ReadByte()
        {
            byte value = base.ReadByte();
            ReadPackingBytes(1);
            return value;
        }

        public override char ReadChar()
        {
            char value = base.ReadChar();
            ReadPackingBytes(1);
            return value;
        }

        public override bool ReadBoolean()
        {
            bool value = base.ReadBoolean();
            ReadPackingBytes(1);
            return value;
        }

        public override byte[] ReadBytes(int count)
        {
            byte[] value = base.ReadBytes(count);
            ReadPackingBytes(count);
            return value;
        }

        public override char[] ReadChars(int count)
        {
            char[] value = base.ReadChars(count);
            ReadPackingBytes(count);
            return value;
        }

        /// <summary>
        /// If bits are packed in the file to align them x8 we will read the amount required 
        /// to make the next read start at the beginning of the proper byte.
        /// </summary>
        /// <param name="count">The number of bytes requested by the read function.</param>
        private void ReadPackingBytes(int count)
        {
            // With Packing of 1 or less no extra bytes are consumed. Otherwise the bytes up to the
            // next multiple of Packing are skipped; for example, a 3-byte read with Packing 4
            // skips 1 more byte.
            if (Packing > 1)
            {
                // Figure out if more bytes need read.
                var packingBytesCount = (Packing - count % Packing) % Packing;

                // Read the bytes to the next boundary
                base.ReadBytes(packingBytesCount);
            }
        }

        /// <summary>
        /// Shorts are 16-bit, so the ReadShort function reads 2 bytes followed by any packing bytes.
        /// </summary>
        public short ReadShort()
        {
            // Reads a 16-bit value and then applies packing for a 2-byte read.
            var value = base.ReadInt16();
            ReadPackingBytes(2);
            return value;
        }

        /// <summary>
        /// Reads count shorts back to back through the base reader, with no packing bytes between
        /// them.
        /// </summary>
        public short[] ReadShorts(int count)
        {
            var shorts = new short[count];
            for (var i = 0; i < shorts.Length; ++i)
            {
                shorts[i] = base.ReadInt16();
            }
            return shorts;
        }

        /// <summary>
        /// Reads count doubles back to back, with no packing applied.
        /// </summary>
        public double[] ReadDoubles(int count)
        {
            var doubles = new double[count];
            for (var i = 0; i < doubles.Length; ++i)
            {
                doubles[i] = base.ReadDouble();
            }
            return doubles;
        }
    }
}
