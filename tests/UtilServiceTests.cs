using System;
using System.IO;
using KeyGen.Objects;
using KeyGen.Services;
using Xunit;

namespace KeyGen.Tests
{
    public class UtilServiceTests
    {
        [Fact]
        public void CreatesPreferencesOnFirstLoadAndReturnsWhatWasSaved()
        {
            string parent = Directory.CreateTempSubdirectory().FullName;
            string config = Directory.CreateDirectory(Path.Combine(parent, "config")).FullName;
            string before = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                var util = new UtilService();
                Pref first = util.LoadPreferences();
                Assert.Equal(string.Empty, first.Key);
                Assert.Equal("Salt", first.Salt);

                util.SavePreferences(new Pref { Key = "KEY-123", Salt = "s4lt" });
                Pref next = util.LoadPreferences();
                Assert.Equal("KEY-123", next.Key);
                Assert.Equal("s4lt", next.Salt);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", before);
                Directory.Delete(parent, true);
            }
        }

        [Fact]
        public void ReadsPublishedVersionAndOwnVersion()
        {
            string file = Path.GetTempFileName();
            try
            {
                var util = new UtilService();
                File.WriteAllText(file, "<AppInfo><Version>2.5</Version></AppInfo>");
                Assert.Equal(2.5m, util.ParseVersion(file));
                File.WriteAllText(file, "<Other />");
                Assert.Equal(0m, util.ParseVersion(file));
                Assert.Equal(1.0m, UtilService.GetAppVersion());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
