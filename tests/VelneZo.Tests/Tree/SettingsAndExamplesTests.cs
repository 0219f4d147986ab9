/*
 * Checks three program-wide behaviours: saved user settings are seen by a new Settings instance,
 * the "Attention" resource differs between English and Russian, and the bundled SFRA examples copy
 * into a working directory with their folder tree.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using VelneZo.Properties;
using Xunit;

namespace VelneZo.Tests.Tree
{
    public class SettingsAndExamplesTests
    {
        [Fact]
        public void SettingSavedIsReadBackAtNextStart()
        {
            Settings.Default.Directories = new StringCollection { "/data/base1" };
            Settings.Default.TreeViewSettings = "{\"T1\":true}";
            Settings.Default.Save();

            // A new Settings object loads the persisted values instead of sharing the in-memory
            // state of Settings.Default.
            var atNextStart = new Settings();

            Assert.Equal("/data/base1", atNextStart.Directories[0]);
            Assert.Equal("{\"T1\":true}", atNextStart.TreeViewSettings);
            // Reset puts the saved settings back to their defaults so other tests do not inherit
            // these values.
            Settings.Default.Reset();
        }

        [Fact]
        public void InterfaceLanguageSwitchesBetweenEnglishAndRussian()
        {
            string en = Resources.ResourceManager.GetString("Attention", new CultureInfo("en"));
            string ru = Resources.ResourceManager.GetString("Attention", new CultureInfo("ru"));

            Assert.False(string.IsNullOrEmpty(en));
            // A different Russian string shows that the Russian resources are found, not just the
            // English fallback.
            Assert.NotEqual(en, ru);
        }

        [Fact]
        public void ImportExamplesCopiesTheExampleTreeIntoTheWorkingDirectory()
        {
            string target = Directory.CreateTempSubdirectory().FullName;
            string source = Path.Combine(AppContext.BaseDirectory, "Examples", "SFRA");

            Assert.True(Utilities.CopyExamplesToOutDir(source, target));

            string trans = Path.Combine(target, "Example T1");
            Assert.True(File.Exists(Path.Combine(trans, "transinfo.xml")));
            // The copied example test folder must hold exactly three files.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(trans, "A-B [OPEN]_20200115103000")).Length);
        }
    }
}
