using System;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading;
using KeyGen.Objects;
using KeyGen.Services;
using Xunit;

namespace KeyGen.Tests
{
    public class GenServiceTests
    {
        private static Settings NewSettings(Settings.KeyType type, int length, int count)
        {
            return new Settings
            {
                TypeOfKey = type, KeyLength = length, KeysToGenerate = count,
                TypeOfDelimiter = Settings.DelimiterType.Hyphen, DelimiterCount = 0,
                OtherDelimiter = string.Empty, Prefix = string.Empty, Suffix = string.Empty
            };
        }

        private static KeyArgs Generate(Settings settings)
        {
            KeyArgs result = null;
            var gs = new GenService(settings);
            gs.OnGenerate += (o, a) => { };
            gs.OnFinished += (o, a) => result = a;
            switch (settings.TypeOfKey)
            {
                case Settings.KeyType.Numeric: gs.GenerateNumeric(); break;
                case Settings.KeyType.Alphabetic: gs.GenerateAlphabetic(); break;
                case Settings.KeyType.AlphaNumeric: gs.GenerateAlphaNumeric(); break;
                default: gs.GenerateMixedCaseAlphaNumeric(); break;
            }
            return result;
        }

        [Theory]
        [InlineData(Settings.KeyType.Numeric, "0123456789")]
        [InlineData(Settings.KeyType.Alphabetic, "ABCDEFGHIJKLMNOPQRSTUVWXYZ")]
        [InlineData(Settings.KeyType.AlphaNumeric, "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789")]
        [InlineData(Settings.KeyType.MixedCaseAlphaNumeric, "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789")]
        public void GeneratesRequestedUniqueKeysFromTheTypesCharacters(Settings.KeyType type, string characters)
        {
            KeyArgs result = Generate(NewSettings(type, 20, 200));

            Assert.Equal("Keys generated successfully.", result.Message);
            Assert.Equal(200, result.Keys.Count);
            Assert.All(result.Keys.Keys, key =>
            {
                Assert.Equal(20, key.Length);
                Assert.All(key, c => Assert.Contains(c, characters));
            });
            string drawn = string.Concat(result.Keys.Keys);
            Assert.All(characters, c => Assert.Contains(c, drawn));
        }

        [Fact]
        public void ParallelIterationsAddNoMoreThanTheRequestedKeys()
        {
            // Many worker threads, as on a machine with many cores, reach the count check together.
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(64, ports);
            try
            {
                for (int run = 0; run < 100; run++)
                    Assert.Equal(200, Generate(NewSettings(Settings.KeyType.Numeric, 20, 200)).Keys.Count);
            }
            finally
            {
                ThreadPool.SetMinThreads(workers, ports);
            }
        }

        [Fact]
        public async Task CancelledRunFinishesWithTheAbortMessage()
        {
            KeyArgs result = null;
            var gs = new GenService(NewSettings(Settings.KeyType.Numeric, 12, 1000000));
            gs.OnGenerate += (o, a) => { };
            gs.OnFinished += (o, a) => result = a;
            Task run = Task.Run(() => gs.GenerateNumeric());
            await Task.Delay(300);
            gs.CancelGenerate();

            await run.WaitAsync(TimeSpan.FromSeconds(60));
            Assert.Equal("Key generation aborted.", result.Message);
            Assert.True(result.Keys.Count < 1000000);
        }

        [Theory]
        [InlineData(Settings.DelimiterType.Hyphen, 4, "", "", "", @"^\d{4}-\d{4}$")]
        [InlineData(Settings.DelimiterType.Comma, 3, "", "", "", @"^\d{3},\d{3},\d{2}$")]
        [InlineData(Settings.DelimiterType.Other, 2, "::", "", "", @"^\d{2}::\d{2}::\d{2}::\d{2}$")]
        [InlineData(Settings.DelimiterType.Hyphen, 0, "", "", "", @"^\d{8}$")]
        [InlineData(Settings.DelimiterType.Hyphen, 4, "", "PRE", "SUF", @"^PRE\d{4}-\d{4}SUF$")]
        public void PlacesDelimitersPrefixAndSuffix(Settings.DelimiterType delimiter, int every, string other,
                                                    string prefix, string suffix, string pattern)
        {
            Settings settings = NewSettings(Settings.KeyType.Numeric, 8, 20);
            settings.TypeOfDelimiter = delimiter;
            settings.DelimiterCount = every;
            settings.OtherDelimiter = other;
            settings.Prefix = prefix;
            settings.Suffix = suffix;

            KeyArgs result = Generate(settings);

            Assert.Equal(20, result.Keys.Count);
            Assert.All(result.Keys.Keys, key => Assert.Matches(pattern, key));
        }
    }
}
