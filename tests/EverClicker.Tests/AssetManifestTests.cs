using Xunit;

namespace EverClicker.Tests
{
    public class AssetManifestTests
    {
        [Fact]
        public void TheShippedManifestResolvesAnIdToItsPathAndBack()
        {
            AssetManifest manifest = new AssetManifest();
            manifest.Load();

            AssetPath path = new AssetPath("Strings/Global.en-US.txt");
            int id = AssetManifest.GetAssetHashCode(path);
            Assert.Equal(path, manifest[id]);
            Assert.Equal(id, manifest[new AssetPath("Strings\\Global.en-US.txt")]);
            Assert.Equal(id, manifest.IDOfObjectName("Global.en-US"));
            Assert.Null(manifest[7]);
        }
    }
}
