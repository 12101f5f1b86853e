/*
 * Tests that LicenseHash gives one fixed authorization code whether its key comes from text or
 * from a file, and that bad arguments, a short key and a missing or empty key file throw. Each
 * test gets its own temporary folder, which Dispose deletes with everything in it.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.Dalvinor.MfgTools.PsgUtils;
using Xunit;

namespace PsgUtils.Tests
{
    public class LicenseHashTests : IDisposable
    {
        // Made-up key text of 212 characters; it is no key of any product.
        private static readonly string KeyText = string.Concat(Enumerable.Repeat("07ELSZ5CJQX3AHOV18FMT-6DKRY4BIPW29GNU", 6)).Substring(0, 212);
        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void GenerateAuthCode_FromKeyText()
        {
            LicenseHash hash = new LicenseHash();
            hash.InitLicenseKey(KeyText);

            // The same expected code appears in the file test below, so both ways of loading the
            // key have to give the same key.
            Assert.Equal(1153450174u, hash.GenerateAuthCode("AB123C", "XY12345678", 12345));
        }

        [Fact]
        public void GenerateAuthCode_FromFirstLineOfKeyFile()
        {
            string path = Path.Combine(_dir, "key.txt");
            // The second line has no effect on the code, so InitKeyFile uses only the first line.
            File.WriteAllLines(path, new[] { KeyText, "second line" });
            LicenseHash hash = new LicenseHash();
            hash.InitKeyFile(path);

            Assert.Equal(1153450174u, hash.GenerateAuthCode("AB123C", "XY12345678", 12345));
        }

        /// <summary>
        /// Each row breaks one rule: a five-character model, an eleven-character serial number, or
        /// a zero challenge.
        /// </summary>
        [Theory]
        [InlineData("AB123", "XY12345678", 12345u)]
        [InlineData("AB123C", "XY123456789", 12345u)]
        [InlineData("AB123C", "XY12345678", 0u)]
        public void GenerateAuthCode_RejectsBadArguments(string model, string serial, uint challenge)
        {
            LicenseHash hash = new LicenseHash();
            hash.InitLicenseKey(KeyText);

            Assert.Throws<ArgumentException>(() => hash.GenerateAuthCode(model, serial, challenge));
        }

        [Fact]
        public void InitLicenseKey_RejectsShortKeyText()
        {
            // The key text is one character short at 211, and it is refused as soon as it is
            // given, before any code is generated.
            Assert.Throws<ArgumentException>(() => new LicenseHash().InitLicenseKey(KeyText.Substring(1)));
        }

        [Fact]
        public void GenerateAuthCode_MissingOrEmptyKeyFileThrows()
        {
            string path = Path.Combine(_dir, "key.txt");
            LicenseHash hash = new LicenseHash();
            // Pointing at a file that does not exist does not throw here. The file is read only
            // when a code is generated, so the error comes one call later.
            hash.InitKeyFile(path);
            Assert.Throws<FileNotFoundException>(() => hash.GenerateAuthCode("AB123C", "XY12345678", 12345));

            File.WriteAllText(path, "");
            // The same object reads the file again on this call, so an empty file now gives
            // ArgumentNullException rather than the earlier FileNotFoundException.
            Assert.Throws<ArgumentNullException>(() => hash.GenerateAuthCode("AB123C", "XY12345678", 12345));
        }
    }
}
