using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using KeyGen.Services;
using Newtonsoft.Json;
using Xunit;

namespace KeyGen.Tests
{
    public class StoreServiceTests : IDisposable
    {
        private static readonly string[] Keys = { "1234-5678", "ABCD-EFGH", "a1B2-c3D4" };
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
        private readonly List<string> _stored = new List<string>();
        private readonly List<StoreFinishedArgs> _finished = new List<StoreFinishedArgs>();

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private StoreService NewService()
        {
            var ss = new StoreService();
            ss.OnStore += (o, a) => _stored.Add(a.Message);
            ss.OnFinishedStoring += (o, a) => _finished.Add(a);
            return ss;
        }

        private static ConcurrentDictionary<string, string> NewKeys()
        {
            return new ConcurrentDictionary<string, string>(Keys.ToDictionary(k => k, k => (string)null));
        }

        private static void AssertSameKeys(IEnumerable<string> expected, IEnumerable<string> actual)
        {
            Assert.Equal(expected.OrderBy(k => k), actual.OrderBy(k => k));
        }

        [Theory]
        [InlineData("txt")]
        [InlineData("xml")]
        [InlineData("csv")]
        [InlineData("json")]
        public void SavesKeysInEachPlainFormat(string format)
        {
            string file = Path.Combine(_folder, "keys." + format);
            StoreService ss = NewService();

            switch (format)
            {
                case "txt": ss.SaveKeyToPlainTextFormat(file, NewKeys()); break;
                case "xml": ss.SaveKeyToXMLFormat(file, NewKeys()); break;
                case "csv": ss.SaveKeyToCSVFormat(file, NewKeys()); break;
                default: ss.SaveKeyToJSONFormat(file, NewKeys()); break;
            }

            string text = File.ReadAllText(file);
            IEnumerable<string> saved;
            switch (format)
            {
                case "txt": saved = File.ReadAllLines(file); break;
                case "xml": saved = XDocument.Parse(text).Root.Elements("Key").Select(e => e.Value); break;
                case "csv": saved = File.ReadAllLines(file).Select(l => l.Substring(1, l.Length - 3)); break;
                default: saved = JsonConvert.DeserializeObject<List<string>>(text); break;
            }
            AssertSameKeys(Keys, saved);
            Assert.Equal(new[] { "Writing keys..." }, _stored);
            Assert.True(Assert.Single(_finished).Success);
        }

        [Fact]
        public void SavesCustomFormatAsEncryptedSaltedHashesBesideAPlainCopy()
        {
            string file = Path.Combine(_folder, "keys.dat");

            NewService().SaveKeyToCustomFormat("pepper", file, NewKeys());

            var des = DES.Create();
            des.Key = new byte[] { 0x48, 0x2A, 0xF0, 0xC5, 0x45, 0x4C, 0xBC, 0xB0 };
            des.IV = new byte[] { 0x01, 0x12, 0x23, 0x34, 0x45, 0x56, 0x67, 0x78 };
            string plain = Encoding.ASCII.GetString(des.DecryptCbc(File.ReadAllBytes(file), des.IV));
            var hashes = Keys.Select(k => Convert.ToBase64String(MD5.HashData(Encoding.ASCII.GetBytes("pepper" + k))));
            AssertSameKeys(hashes, plain.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            AssertSameKeys(Keys, File.ReadAllLines(file + ".txt"));
            Assert.Equal(new[] { "Encrypting keys...", "Validating encrypted keys...", "Writing keys...", "Writing keys..." }, _stored);
            Assert.True(Assert.Single(_finished).Success);
        }
    }
}
