using System.Globalization;
using Xunit;

namespace VelneZo.Tests.MainWindow
{
    public class LanguageTests
    {
        [Fact]
        public void LanguageMenuCultureSwitchesTheTexts()
        {
            var rm = VelneZo.Properties.Resources.ResourceManager;
            Assert.NotEqual(rm.GetString("Attention", new CultureInfo("en")), rm.GetString("Attention", new CultureInfo("ru")));
        }
    }
}
