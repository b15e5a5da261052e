/*
 * Tests JABMgr against the sample server and package that Env writes. Most tests first call
 * Env.Init, which inits again on a fresh save folder. The tests share the manager singleton and
 * its static manifest, and each test runs the frames itself until the awaited callback arrives.
 * The sample data sets up the dependencies, missing files and package levels that the assertions
 * rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Soltemex.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Env.Mgr is the singleton, so every test instance drives the same manager.
        /// </summary>
        JABMgr mgr = Env.Mgr;

        GameObject LoadAsset(string bundleName, string assetName)
        {
            return Env.Await<GameObject>(x => mgr.LoadAssetAsync(bundleName, assetName, x));
        }

        [Fact]
        public void InitCallsBackWhetherTheManifestLoaded()
        {
            // The manifest is cleared first, to show that the failed init below does not set it.
            // Env writes no IOS folder on the server, so the manifest load fails and Init calls
            // back false.
            JABMgr.AssetBundleManifestObject = null;
            bool? ok = null;
            mgr.Init("IOS", Env.ServerUrl, JABUtil.GetStreamingAssetsPath(), Env.Root, false, (success, isFirst) => ok = success);
            Env.RunUntil(() => ok != null);
            Assert.False(ok);
            Assert.Null(JABMgr.AssetBundleManifestObject);

            // An Android init afterwards does set the manifest.
            Env.Init();
            Assert.NotNull(JABMgr.AssetBundleManifestObject);
        }

        [Fact]
        public void LoadAssetAsyncLoadsTheDependencyThenKeepsTheAsset()
        {
            Env.Init();
            GameObject hero = LoadAsset("hero", "Hero");
            Assert.Equal("Hero", hero.name);
            Assert.True(mgr.IsBundleLoaded("base"));

            GameObject kept = null;
            mgr.LoadAssetAsync<GameObject>("hero", "Hero", x => kept = x);
            // No frame runs between the call and the assertion, so the test expects a kept asset
            // to be handed back synchronously, as the same object.
            Assert.Same(hero, kept);

            // An asset name that the bundle does not hold still calls back, with null.
            Assert.Null(LoadAsset("hero", "Nothing"));

            bool called = false;
            // An empty asset name is expected never to call back; ten frames are run to give it
            // the chance.
            mgr.LoadAssetAsync<GameObject>("hero", "", x => called = true);
            Env.RunFrames(10);
            Assert.False(called);
        }

        [Fact]
        public void LoadAssetAsyncIECallsBackOnTheCallersCoroutine()
        {
            Env.Init();
            GameObject hero = null;
            // The coroutine form runs on a coroutine started by the caller, and the callback fires
            // inside it.
            mgr.StartCoroutine(mgr.LoadAssetAsync_IE<GameObject>("hero", "Hero", x => hero = x));
            Env.RunUntil(() => hero != null);
            Assert.Equal("Hero", hero.name);
        }

        [Fact]
        public void LoadLevelAsyncLoadsTheSceneFromItsBundle()
        {
            Env.Init();
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Console output is captured because the scene load reports its mode only in its log
            // line. The finally block restores the console even if the assertion throws.
            Console.SetOut(log);
            try
            {
                Assert.True(Env.Await(x => mgr.LoadLevelAsync("level", "Main", true, x)));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Scene 'Main' loaded (Additive)", log.ToString());
        }

        [Fact]
        public void UnloadAssetBundleCancelsLoadsAndKeepsTheNamedBundlesWithTheirDependencies()
        {
            Env.Init();
            LoadAsset("hero", "Hero");
            LoadAsset("level", "Main");
            bool cancelled = false;
            // "broken" depends on "gone", which has no file on the server, so this load is still
            // pending when the unload below cancels it. A cancelled load calls back with null.
            mgr.LoadAssetAsync<GameObject>("broken", "Broken", x => cancelled = x == null);
            mgr.UnloadAssetBundle(new List<string> { "hero" });
            Env.RunUntil(() => cancelled);
            // The named bundle survives together with its dependency base and the platform bundle
            // Android, while level, which was not named, is unloaded.
            Assert.True(mgr.IsBundleLoaded("hero"));
            Assert.True(mgr.IsBundleLoaded("base"));
            Assert.True(mgr.IsBundleLoaded("Android"));
            Assert.False(mgr.IsBundleLoaded("level"));
        }

        [Fact]
        public void NoLoadStartsWhilePausedAndAPausedBatchFinishesOnResume()
        {
            Env.Init();
            bool? batch = null;
            mgr.SetPauseLoading = true;
            try
            {
                // While loading is paused, a single asset load calls back with null, and the batch
                // load makes no progress over ten frames.
                Assert.Null(LoadAsset("level", "Main"));
                mgr.LoadBundles(new List<string> { "level" }, null, x => batch = x);
                Env.RunFrames(10);
                Assert.False(mgr.IsBundleLoaded("level"));
            }
            finally
            {
                // The pause is cleared in finally, so a failed assertion does not leave the shared
                // singleton paused for later tests.
                mgr.SetPauseLoading = false;
            }
            Env.RunUntil(() => batch != null);
            Assert.True(batch);
            Assert.True(mgr.IsBundleLoaded("level"));
        }

        [Fact]
        public void AFailedDependencyStillLetsTheAssetCallBack()
        {
            Env.Init();
            Assert.Equal("Broken", LoadAsset("broken", "Broken").name);
            // A dependency with no file still counts as loaded, and the asset of the bundle that
            // depends on it loads normally.
            Assert.True(mgr.IsBundleLoaded("gone"));
        }
    }
}
