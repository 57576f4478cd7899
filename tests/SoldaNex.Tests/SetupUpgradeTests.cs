using System;
using System.IO;
using System.Linq;
using System.Text;
using SoldaNex.Models;
using Xunit;

namespace SoldaNex.Tests
{
    public class SetupUpgradeTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A 6306-byte V2.00 block with a few fields set at the offsets WELRATIX2702 reads them.
        /// </summary>
        private static byte[] Block()
        {
            byte[] b = new byte[6306];
            void Put(int at, double v) => BitConverter.GetBytes(v).CopyTo(b, at);
            Put(40, 433.1);            // m1Freq
            Put(48, 434.2);            // m2Freq
            Put(80, 430.0);            // StartFreq
            Put(88, 440.0);            // StopFreq
            Put(96, 435.0);            // CentreFreq
            Put(1336 + 5 * 24 + 16, 868.5); // freqPresets[5].CentreFreq
            Put(1608 + 8, 431.5);      // limit.pattern1Freq[1]
            BitConverter.GetBytes((short)-300).CopyTo(b, 3208 + 2); // limit.pattern1Ampl[1]
            b[3608] = 2;               // limit.pattern1length
            Put(4760 + 8, 432.5);      // offset.compfreq[1]
            BitConverter.GetBytes((short)150).CopyTo(b, 5560 + 2);  // offset.compampl[1]
            b[5760] = 3;               // offset.complength
            return b;
        }

        private string Write(string name, string header, byte[] block)
        {
            string path = Path.Combine(folder, name);
            int sum = block.Sum(x => x);
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(string.Format(header, sum)).Concat(block).ToArray());
            return path;
        }

        [Fact]
        public void UpgradeFile_Writes2703FileAndKeepsOriginalAsBackup()
        {
            string path = Write("a.set", "Setup file: WELRATIX2702 V02.00\r\n{0}\r\n", Block());
            byte[] original = File.ReadAllBytes(path);

            FileUpgrader2702To2703.UpgradeFile(path);

            bool is2703 = false, is1303 = false;
            WELRATIX2703.PARAMS_STRUCT s = new WELRATIX2703().LoadFile(path, ref is2703, ref is1303);
            Assert.True(is2703);
            Assert.Equal(new[] { 430.0, 440.0, 435.0 }, new[] { s.StartFreq, s.StopFreq, s.CentreFreq });
            Assert.Equal(new[] { 433.1, 434.2 }, new[] { s.m1Freq, s.m2Freq });
            Assert.Equal(868.5, s.freqPresets[5].CentreFreq);
            Assert.Equal((431.5, (short)-300, (byte)2), (s.limit.pattern1Freq[1], s.limit.pattern1Ampl[1], s.limit.pattern1length));
            Assert.Equal((432.5, (short)150, (byte)3), (s.offset.compfreq[1], s.offset.compampl[1], s.offset.complength));
            Assert.Equal(-20, s.atten);
            byte[] upgraded = File.ReadAllBytes(path);
            string[] lines = Encoding.ASCII.GetString(upgraded).Split('\n');
            Assert.Equal(SetupBase.CalculateCheckSum(upgraded, lines[0].Length + lines[1].Length + 2), int.Parse(lines[1]));
            Assert.Equal(original, File.ReadAllBytes(path + ".bak"));

            File.WriteAllBytes(path, original);
            FileUpgrader2702To2703.UpgradeFile(path);
            Assert.Equal(original, File.ReadAllBytes(path + ".bak2"));
        }

        [Fact]
        public void Reader_SkipsThePaddingUpToThePackingBoundary()
        {
            byte[] bytes = { 7, 0, 0, 0, 0x34, 0x12, 0, 0, 1, 2, 3, 0, 9 };
            BinaryReaderExtended reader = new BinaryReaderExtended(new MemoryStream(bytes), 4);

            Assert.Equal(7, reader.ReadByte());
            Assert.Equal(0x1234, reader.ReadShort());
            Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadBytes(3));
            Assert.Equal(9, reader.ReadByte());
        }

        [Theory]
        [InlineData("a.txt", "Setup file: WELRATIX2702 V02.00\r\n{0}\r\n", 6306, "settings file")]
        [InlineData("a.set", "Setup file: WELRATIX2702 V02.00\r\n", 6306, "No header")]
        [InlineData("a.set", "Setup file: WELRATIX2703 V02.00\r\n{0}\r\n", 6306, "Not a 2702/1302")]
        [InlineData("a.set", "Setup file: WELRATIX1302 V02.00\r\n7{0}\r\n", 6306, "Checksums")]
        [InlineData("a.set", "Setup file: WELRATIX2702 V01.28\r\n{0}\r\n", 6306, "V1.28")]
        [InlineData("a.set", "Setup file: WELRATIX2702 V01.00\r\n{0}\r\n", 6306, "V1.00")]
        [InlineData("a.set", "Setup file: WELRATIX2702 V02.00\r\n{0}\r\n", 100, "end of the stream")]
        public void UpgradeFile_RejectsFileAndLeavesItUntouched(string name, string header, int length, string message)
        {
            string path = Write(name, header, new byte[length]);
            byte[] original = File.ReadAllBytes(path);

            Assert.Contains(message, Assert.ThrowsAny<Exception>(() => FileUpgrader2702To2703.UpgradeFile(path)).Message);

            Assert.Equal(original, File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".bak"));
        }
    }
}
