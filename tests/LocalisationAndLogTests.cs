using System;
using System.Globalization;
using System.IO;
using wpfcoretest;
using Xunit;

namespace ScorpioMediaServer.Tests
{
    public class LocalisationAndLogTests
    {
        static void WriteResw(string folder, string language, params (string Key, string Value)[] entries)
        {
            var dir = Directory.CreateDirectory(Path.Combine(folder, language)).FullName;
            // Values are padded with spaces; the assertions expect them trimmed.
            var data = string.Concat(Array.ConvertAll(entries, e => $"<data name=\"{e.Key}\" xml:space=\"preserve\"><value> {e.Value} </value></data>"));
            File.WriteAllText(Path.Combine(dir, "Resources.resw"), $"<?xml version=\"1.0\" encoding=\"utf-8\"?><root>{data}</root>");
        }

        [Fact]
        public void TranslatesThroughTheRegionalThenTheNeutralLanguage()
        {
            var strings = TestSupport.NewFolder();
            WriteResw(strings, "en-GB", ("Code_Colour", "colour"));
            WriteResw(strings, "en", ("Code_Colour", "color"), ("Code_OK", "OK"));
            ToolLocal.Compile(strings);

            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                // The en-GB value wins; a key missing from en-GB falls back to en, and a key
                // missing everywhere comes back as itself.
                Assert.Equal("colour", "Code_Colour".Translate());
                Assert.Equal("OK", "Code_OK".Translate());
                Assert.Equal("Code_Missing", "Code_Missing".Translate());
                // With an explicit key, the key's translation replaces the text; when the key is
                // missing, the text is kept.
                Assert.Equal("OK", "确定".Translate("Code_OK"));
                Assert.Equal("放弃", "放弃".Translate("Code_Cancel_Missing"));
            }
            finally
            {
                // The culture is restored so later tests see the one they started with.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheLogsTabKeepsTheLastLinesWorthShowing()
        {
            var (hub, _, events) = TestSupport.RegisterServices();
            var logs = new MessageBarControlViewModel(new HostNavigator(), null, new AppSettings(), events, hub) { MaxLines = 3 };
            foreach (var message in new[] { "one", "two", "", "Content root path: /srv", "three", "four" })
                hub.WriteLine("test", message);

            // Empty lines and "Content root path" lines are dropped; of the four kept, MaxLines =
            // 3 pushes out "one".
            Assert.Equal(string.Join(Environment.NewLine, "two", "three", "four"), logs.Message);
        }
    }
}
