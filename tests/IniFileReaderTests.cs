/*
 * Checks IniFileReader against a temporary file: each test writes the file's text, then reads
 * strings, booleans and numbers back through the reader, and the first test also writes with
 * SetString and reads again.
 */
using System;
using System.IO;
using MptoolAddon;
using Xunit;

namespace FendaLix.Tests
{
    public class IniFileReaderTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own empty temporary
        /// file, deleted in Dispose.
        /// </summary>
        readonly string path = Path.GetTempFileName();
        readonly IniFileReader ini;

        public IniFileReaderTests()
        {
            ini = new IniFileReader(path);
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        [Fact]
        public void ReadsWhatTheFileHoldsAndWhatSetStringWrote()
        {
            // The value carries a trailing space that GetString must trim, and the same key in
            // [Other] must stay separate from the one in [SP Setting].
            File.WriteAllText(path, "[SP Setting]\r\nhttp = http://127.0.0.1:8765 \r\n\r\n[Other]\r\nhttp=other\r\n");

            Assert.Equal("http://127.0.0.1:8765", ini.GetString("SP Setting", "http"));
            Assert.Equal("", ini.GetString("SP Setting", "missing"));

            ini.SetString("SP Setting", "http", "http://127.0.0.1:9000");
            // SetString must add a key to an existing section here and, on the next line, create a
            // section that did not exist.
            ini.SetString("SP Setting", "600ABBF0", @"C:\tool\FWUpdate.exe");
            ini.SetString("New", "key", "value");

            Assert.Equal("http://127.0.0.1:9000", ini.GetString("SP Setting", "http"));
            Assert.Equal(@"C:\tool\FWUpdate.exe", ini.GetString("SP Setting", "600ABBF0"));
            Assert.Equal("other", ini.GetString("Other", "http"));
            Assert.Equal("value", ini.GetString("New", "key"));
        }

        [Fact]
        public void GetBoolTakesOnlyItsSpellingsOfTrue()
        {
            File.WriteAllText(path, "[B]\r\na=1\r\nb=true\r\nc=TRUE\r\nd=True\r\ne=yes\r\nf=0\r\n");

            foreach (string key in new[] { "a", "b", "c", "d" })
                Assert.True(ini.GetBool("B", key), key);
            foreach (string key in new[] { "e", "f", "missing" })
                Assert.False(ini.GetBool("B", key), key);
        }

        [Fact]
        public void NumbersTakeTheHexSuffixAndEmptyValuesGiveTheirDefaults()
        {
            // A trailing h marks hex: 7Fh gives 127, FFFFFFFFh gives uint.MaxValue, and in
            // "10,Ah,,3" the empty item gives 0, making 10, 10, 0, 3.
            File.WriteAllText(path, "[N]\r\nu8=7Fh\r\nd8=12\r\nu32=FFFFFFFFh\r\ni32=10h\r\nneg=-5\r\nu32s=10,Ah,,3\r\nu8s=1,FFh\r\nempty=\r\n");

            Assert.Equal(0x7F, ini.GetUInt8("N", "u8"));
            Assert.Equal(12, ini.GetUInt8("N", "d8"));
            Assert.Equal(uint.MaxValue, ini.GetUInt32("N", "u32"));
            Assert.Equal(16, ini.GetInt32("N", "i32"));
            Assert.Equal(-5, ini.GetInt32("N", "neg"));
            Assert.Equal(new uint[] { 10, 10, 0, 3 }, ini.GetUInt32Array("N", "u32s"));
            Assert.Equal(new byte[] { 1, 255 }, ini.GetUInt8Array("N", "u8s"));

            // An empty value gives 0 for scalars but null for arrays, while a missing key gives -1
            // from GetInt32.
            Assert.Equal(0, ini.GetUInt8("N", "empty"));
            Assert.Equal(0u, ini.GetUInt32("N", "empty"));
            Assert.Null(ini.GetUInt32Array("N", "empty"));
            Assert.Null(ini.GetUInt8Array("N", "missing"));
            Assert.Equal(-1, ini.GetInt32("N", "missing"));
        }
    }
}
