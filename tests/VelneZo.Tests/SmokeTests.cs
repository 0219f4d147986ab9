using Xunit;

namespace VelneZo.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void ResourcesLoad() => Assert.Equal("VelneZo", VelneZo.Properties.Resources.AppTitle);
    }
}
