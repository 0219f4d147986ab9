/*
 * Round-trips the correlation bands through FreqSettingsEditor.SaveToFile and LoadFromFile in a
 * temporary working directory. It covers the defaults when no file exists, edited limits and an
 * added band that survive a reload, numbers written under a decimal-comma culture and read under
 * the invariant one, and a version-2 file with no bands. The band list, the working directory
 * setting and the current culture are shared, so the finally block restores all three.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using VelneZo.Properties;

namespace VelneZo.Tests.Analysis
{
    public class FreqSettingsTests
    {
        [Fact]
        public void BandsAreSavedAndLoadedBack()
        {
            // A new empty directory, so the first load finds no settings file and is expected to
            // give the three default bands.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var oldDir = Settings.Default.WorkingDirectory;
            Settings.Default.WorkingDirectory = dir;
            var bands = CorrelationAnalysis.FrequencySettings;
            var culture = CultureInfo.CurrentCulture;
            try
            {
                bands.Clear();
                FreqSettingsEditor.LoadFromFile();
                Assert.Equal(new[] { "LF", "MF", "HF" }, bands.Select(b => b.Abbreviation));

                // Both limits move to 2.5, so LF's Slight and Normal ranges stay adjacent, and 2.2
                // then falls in Slight.
                bands[0].NormalWinding.MinValue = 2.5;
                bands[0].SlightDeformation.MaxValue = 2.5;
                // A band given no criteria reloads with empty criterion text.
                bands.Add(new FrequencySettings { Name = "Test", Abbreviation = "TF", MinFreq = 20, MaxFreq = 2000000 });
                FreqSettingsEditor.SaveToFile();
                bands.Clear();
                FreqSettingsEditor.LoadFromFile();

                Assert.Equal(new[] { "LF", "MF", "HF", "TF" }, bands.Select(b => b.Abbreviation));
                Assert.Equal("1 <= Rxy < 2.5", bands[0].SlightDeformation.Text);
                Assert.Equal(DeformationType.SlightDeformation, bands[0].GetConclusion(2.2));
                Assert.Equal("0.6 <= Rxy < 1", bands[1].SlightDeformation.Text);
                Assert.Equal((20.0, 2e6, ""), (bands[3].MinFreq, bands[3].MaxFreq, bands[3].NormalWinding.Text));

                // Written with a decimal comma, read under a culture with a decimal point.
                bands[3].MinFreq = 0.5;
                CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
                FreqSettingsEditor.SaveToFile();
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                bands.Clear();
                FreqSettingsEditor.LoadFromFile();
                Assert.Equal(("1 <= Rxy < 2.5", 0.5), (bands[0].SlightDeformation.Text, bands[3].MinFreq));

                // Overwrites the saved file with one that has no bands; loading it is expected to
                // give the defaults again.
                File.WriteAllText(dir + @"\VelnezoFreqSettings.xml", "<VelnezoAppData><FreqSettings version=\"2\"/></VelnezoAppData>");
                bands.Clear();
                FreqSettingsEditor.LoadFromFile();
                Assert.Equal(new[] { "LF", "MF", "HF" }, bands.Select(b => b.Abbreviation));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                // The file is deleted first because Directory.Delete without recursion throws on a
                // non-empty directory, so the test relies on SaveToFile writing only this one file
                // here.
                File.Delete(dir + @"\VelnezoFreqSettings.xml");
                Directory.Delete(dir);
                Settings.Default.WorkingDirectory = oldDir;
                // Leaves the default bands in place for the other tests that share the static
                // list.
                CorrelationAnalysis.DefaultFreqSettings();
            }
        }
    }
}
