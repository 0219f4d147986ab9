using System;
using System.Collections.Specialized;
using System.IO;
using VelneZo.Properties;
using Xunit;

namespace VelneZo.Tests.Tree
{
    public class SettingsAndExamplesTests
    {
        [Fact]
        public void SettingSavedIsReadBackAfterReload()
        {
            Settings.Default.Directories = new StringCollection { "/data/base1" };
            Settings.Default.SFRA_DvcPD = 77;
            Settings.Default.Save();
            Settings.Default.SFRA_DvcPD = 5;
            Settings.Default.Directories = null;

            Settings.Default.Reload();

            Assert.Equal(77, Settings.Default.SFRA_DvcPD);
            Assert.Equal("/data/base1", Settings.Default.Directories[0]);
        }

        [Fact]
        public void ImportExamplesCopiesTheExampleTreeIntoTheWorkingDirectory()
        {
            string target = Directory.CreateTempSubdirectory().FullName;
            string source = Path.Combine(AppContext.BaseDirectory, "Examples", "SFRA");

            Assert.True(Utilities.CopyExamplesToOutDir(source, target));

            string trans = Path.Combine(target, "Example T1");
            Assert.True(File.Exists(Path.Combine(trans, "transinfo.xml")));
            Assert.Equal(3, Directory.GetFiles(Path.Combine(trans, "A-B [OPEN]_20200115103000")).Length);
        }
    }
}
