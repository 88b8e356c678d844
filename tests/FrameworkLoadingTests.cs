/*
 * Runs AsyncLoader, a simulated asset load and AssetBundleManager's manifest load frame by frame
 * through EngineHost, then checks what was drawn, built, logged or destroyed. Loader puts a new
 * AsyncLoader on its own object with a scene list and a callback path. LoadProbe is the component
 * that path names, and it also waits on an asset operation in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssetBundles;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenlara;

public class FrameworkLoadingTests : EngineTest
{
    [Fact]
    public void AsyncLoaderLoadsItsScenesShowingProgressThenCallsBack()
    {
        // English is set first because the drawn label is compared with English text.
        LocalisedText.Instance.Init("en", false);
        EngineHost.RegisterScene("Part1", () => new GameObject("FromPart1"));
        EngineHost.RegisterScene("Part2", () => new GameObject("FromPart2"));
        GameObject splash = new GameObject("Splash");
        LoadProbe probe = new GameObject("Target").AddComponent<LoadProbe>();
        AsyncLoader loader = Loader("Target::LoadProbe::Done", "Part1", "Part2");
        loader.DestroyOnComplete = new[] { splash };
        var drawn = new List<string>();

        // Each polled frame's draws are appended, so labels from every frame can be checked;
        // polling stops once Done has been called, or at the 5f limit.
        EngineHost.RunUntil(() => { drawn.AddRange(EngineHost.GuiDrawn); return probe.Calls > 0; }, 5f);

        Assert.Contains("box Grey75", drawn);
        Assert.Equal("label \"Loading 0%\"", drawn.First(d => d.StartsWith("label")));
        // With two scenes, 50% is shown once the first of the two has loaded.
        Assert.Contains("label \"Loading 50%\"", drawn);
        Assert.NotNull(GameObject.Find("FromPart1"));
        Assert.NotNull(GameObject.Find("FromPart2"));
        // Unity's == is true for a destroyed object, which Assert.Null would miss because the
        // reference itself remains.
        Assert.True(splash == null);
        // The loader switches its own object off after finishing.
        Assert.False(loader.gameObject.activeSelf);
        Assert.Equal(1, probe.Calls);
    }

    [Fact]
    public void AsyncLoaderSkipsASceneWhoseObjectIsAlreadyThere()
    {
        int builds = 0;
        EngineHost.RegisterScene("Part1", () => builds++);
        new GameObject("Part1Root");
        AsyncLoader loader = Loader(null, "Part1");
        // Part1Root already exists and is listed here, so the Part1 builder must never run while
        // the loader still reaches DONE.
        loader.DontLoadIfObject = new[] { "Part1Root" };

        EngineHost.Run(1f);

        Assert.Equal(0, builds);
        Assert.Equal(AsyncLoader.ELoadState.DONE, loader.state);
    }

    /// <summary>
    /// A path needs all three GameObject::Script::Method parts, an existing object and that script
    /// on it; each failure logs its own error and calls nothing.
    /// </summary>
    [Theory]
    [InlineData("Target::Done", "Error: Please specify full path to method: GameObject::Script::Method")]
    [InlineData("Nobody::LoadProbe::Done", "Error: Could not find GameObject Nobody")]
    [InlineData("Target::Missing::Done", "Error: Could not find Script Missing on GameObject Target")]
    public void AsyncLoaderReportsABadCallbackPath(string callback, string error)
    {
        EngineHost.RegisterScene("Part1", () => { });
        LoadProbe probe = new GameObject("Target").AddComponent<LoadProbe>();
        Loader(callback, "Part1");

        EngineHost.Run(1f);

        Assert.Contains(error, EngineHost.Logs);
        Assert.Equal(0, probe.Calls);
    }

    [Fact]
    public void SimulatedAssetLoadHandsBackItsObjectAlsoWhenYielded()
    {
        Texture2D texture = new Texture2D(2, 2);
        var operation = new AssetBundleLoadAssetOperationSimulation(texture);
        LoadProbe probe = new GameObject("Target").AddComponent<LoadProbe>();

        probe.StartCoroutine(probe.Fetch(operation));
        // One frame resumes the coroutine after its yield on the operation.
        EngineHost.Frame();

        Assert.Same(texture, probe.Asset);
        // Asking for a type the held object is not gives null.
        Assert.Null(operation.GetAsset<AudioClip>());
    }

    [Fact]
    public void AssetBundleManagerReadsTheManifestOfItsBundleFolder()
    {
        // A fresh name keeps the folder from clashing with earlier runs.
        string name = "bundle-" + Guid.NewGuid().ToString("N");
        string folder = Path.Combine(Path.GetTempPath(), name);
        // The manifest bundle sits at folder/name/AssetBundleManifest, a bundle named after its
        // own folder, and its contents are left empty.
        Directory.CreateDirectory(Path.Combine(folder, name));
        File.WriteAllText(Path.Combine(folder, name, "AssetBundleManifest"), string.Empty);
        AssetBundleManager.BundleFolder = folder;
        // Cleared so the wait below sees only the manifest this Initialize loads.
        AssetBundleManager.AssetBundleManifestObject = null;
        try
        {
            AssetBundleLoadManifestOperation operation = AssetBundleManager.Initialize(name);

            Assert.True(EngineHost.RunUntil(() => AssetBundleManager.AssetBundleManifestObject != null, 0.1f));
            Assert.True(operation.IsDone());
            Assert.Same(AssetBundleManager.AssetBundleManifestObject, operation.GetAsset<AssetBundleManifest>());
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AssetBundleManagerReportsAMissingBundle()
    {
        // The folder does not exist, so the named bundle cannot be found.
        AssetBundleManager.BundleFolder = Path.Combine(Path.GetTempPath(), "no-bundles-here");
        AssetBundleManager.AssetBundleManifestObject = null;

        AssetBundleManager.Initialize("missing");
        EngineHost.Run(0.5f);

        Assert.Contains(EngineHost.Logs, l => l.StartsWith("Error: [AssetBundleManager] Can't load bundle missing"));
        Assert.Null(AssetBundleManager.AssetBundleManifestObject);
    }

    static AsyncLoader Loader(string callback, params string[] scenes)
    {
        AsyncLoader loader = new GameObject("Loader").AddComponent<AsyncLoader>();
        loader.Scenes = scenes;
        loader.Callback = callback;
        return loader;
    }

    class LoadProbe : MonoBehaviour
    {
        public int Calls;
        public UnityEngine.Object Asset;

        /// <summary>
        /// Private, and reached only through the callback path naming Target, LoadProbe and Done.
        /// </summary>
        void Done()
        {
            Calls++;
        }

        public IEnumerator Fetch(AssetBundleLoadAssetOperation operation)
        {
            yield return operation;
            Asset = operation.GetAsset<Texture2D>();
        }
    }
}
