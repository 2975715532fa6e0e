/*
 * Checks the shipped asset manifest's mapping between ids, paths and object names. Also checks
 * that a prefab loaded through AssetFactory stays outside the scene until Instantiate copies it.
 */
using Platform.Utility;
using UnityEngine;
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
            // The id comes from hashing the path, and the manifest's two indexers map that id back
            // to the path and the path to the id.
            int id = AssetManifest.GetAssetHashCode(path);
            Assert.Equal(path, manifest[id]);
            // A backslash-separated path must give the same id as the forward-slash form.
            Assert.Equal(id, manifest[new AssetPath("Strings\\Global.en-US.txt")]);
            Assert.Equal(id, manifest.IDOfObjectName("Global.en-US"));
            // An id the manifest does not hold gives null rather than throwing.
            Assert.Null(manifest[7]);
        }

        /// <summary>A shipped prefab loads through the factory as an asset, which the scene does not hold until Instantiate copies it.</summary>
        [Fact]
        public void AShippedPrefabLoadsThroughTheFactoryAsAnAssetThatInstantiateCopiesIntoTheScene()
        {
            // Records whether a factory already existed, so that at the end only a factory this
            // test created is cleared from the singleton and destroyed.
            bool ownsFactory = !Singleton<AssetFactory>.HasInstance;
            ClientConstants constants = AssetFactory.Instance().LoadAsset<ClientConstants>(new AssetPath("ClientConstants.prefab"));
            Assert.Equal(10, constants.FightsPerLevel);
            Assert.NotNull(constants.MasterItemLists);
            Assert.Null(Object.FindObjectOfType<ClientConstants>());

            ClientConstants copy = Object.Instantiate(constants);
            Assert.Same(copy, Object.FindObjectOfType<ClientConstants>());
            Assert.Equal(7, copy.RecommendedFriendOfflineCutoff);
            Object.DestroyImmediate(copy.gameObject);
            if (ownsFactory)
            {
                AssetFactory factory = AssetFactory.Instance();
                Singleton<AssetFactory>.DestroyInstance(factory);
                Object.DestroyImmediate(factory.gameObject);
            }
        }
    }
}
