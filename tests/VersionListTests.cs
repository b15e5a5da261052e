/*
 * These xUnit tests run the manager from Env through six flows: first-package install, resource
 * update, saving the version list, level packages, background download and bulk loading. Each test
 * re-runs Env.Init. Callback-style calls go through Env.Await, whose bool result the assertions
 * check. Results are read back through IsBundleLoaded and LocalBundleInfoMgr.InfoList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Soltemex.Tests
{
    public class VersionListTests
    {
        JABMgr mgr = Env.Mgr;

        [Fact]
        public void FirstPackageLoadsTheShippedBundlesFromStreamingAssets()
        {
            // A fresh temporary save folder keeps saved bundle data from leaking between tests.
            string save = Directory.CreateTempSubdirectory("jabmgr-save-").FullName;
            Assert.True(Env.Init(false, save));
            Assert.True(Env.Await(x => mgr.CheckFirstPackage(true, null, x)));
            Assert.True(mgr.IsBundleLoaded("only"));

            // Once local info is saved, re-initialising with the same folder is expected to fail,
            // and the first-package step is expected to report false.
            mgr.LocalBundleInfoMgr.SaveData(false);
            Assert.False(Env.Init(false, save));
            Assert.False(Env.Await(x => mgr.CheckFirstPackage(false, null, x)));
        }

        [Fact]
        public void CheckResUpdateDownloadsOnlyTheChangedBundles()
        {
            Env.Init();
            List<string> progress = new List<string>();
            // The callback gets loaded and total counts, so "1/1" shows that only one bundle,
            // hero, was fetched, while unchanged base stays unloaded.
            Assert.True(Env.Await(x => mgr.CheckResUpdate((name, pro, loaded, all) => progress.Add(loaded + "/" + all), x)));
            Assert.Contains("1/1", progress);
            Assert.True(mgr.IsBundleLoaded("hero"));
            Assert.False(mgr.IsBundleLoaded("base"));
            Assert.Equal("2b", mgr.LocalBundleInfoMgr.InfoList.Find(x => x.bundleName == "hero").hash);

            // A second check with nothing left to update is expected to return false.
            Assert.False(Env.Await(x => mgr.CheckResUpdate(null, x)));
        }

        [Fact]
        public void SaveResUpdateSavesTheServersVersionAndEntries()
        {
            string save = Directory.CreateTempSubdirectory("jabmgr-save-").FullName;
            Env.Init(false, save);
            // An unreachable server list leaves the shipped list and its version as they were.
            string list = Path.Combine(Env.Root, "server/Android/ResVer.txt");
            // The list is restored in finally, so the server data stays intact even if the
            // assertion throws.
            File.Move(list, list + ".off");
            try
            {
                Assert.False(Env.Await(x => mgr.CheckResUpdate(null, x)));
            }
            finally
            {
                File.Move(list + ".off", list);
            }
            mgr.SaveResUpdate();
            // The first line holds the version, and each later line holds name and hash; the
            // shipped list still includes "only".
            Assert.Equal("1,0\nbase,1,0\nhero,2a,0\nlevel,3,0\nonly,9,0\n", File.ReadAllText(Path.Combine(save, "ResVer.txt")));

            Env.Await(x => mgr.CheckResUpdate(null, x));
            mgr.SaveResUpdate();

            // After the update the version is 2, hero is 2b, and "only" is gone because the server
            // list lacks it.
            Assert.Equal("2,0\nbase,1,0\nhero,2b,0\nlevel,3,0\n", File.ReadAllText(Path.Combine(save, "ResVer.txt")));
            // Reloading from disk checks that the saved text parses back to the same version and
            // order.
            BundleInfoMgr saved = new BundleInfoMgr(save);
            Assert.Equal("2", saved.m_Version);
            Assert.Equal(new[] { "base", "hero", "level" }, saved.InfoList.ConvertAll(x => x.bundleName));
            Assert.Equal("2b", saved.InfoList[1].hash);
        }

        [Fact]
        public void CheckPackageLevOKDownloadsTheLevelAndRecordsOnlyWhatLoaded()
        {
            Env.Init();
            Env.Await(x => mgr.CheckResUpdate(null, x));
            Assert.True(Env.Await(x => mgr.CheckPackageLevOK(1, null, x)));
            Assert.True(mgr.IsBundleLoaded("lev1"));
            Assert.Contains(mgr.LocalBundleInfoMgr.InfoList, x => x.bundleName == "lev1");
            Assert.DoesNotContain(mgr.LocalBundleInfoMgr.InfoList, x => x.bundleName == "lost");
            // "lost" never loaded, so the level is still not complete.
            Assert.True(Env.Await(x => mgr.CheckPackageLevOK(1, null, x)));

            Env.Init(true);
            Assert.False(Env.Await(x => mgr.CheckPackageLevOK(1, null, x)));
        }

        [Fact]
        public void BackgroundDownloadLoadsHigherLevelsOnlyOnceStarted()
        {
            Env.Init();
            Env.Await(x => mgr.CheckResUpdate(null, x));
            mgr.CheckBackgroundDownload();
            // Ten frames without starting the download must leave lev2 unloaded.
            Env.RunFrames(10);
            Assert.False(mgr.IsBundleLoaded("lev2"));

            mgr.StartOrPauseBackgroundDownload(true);
            Env.RunUntil(() => mgr.IsBundleLoaded("lev1") && mgr.IsBundleLoaded("lev2"));
        }

        [Fact]
        public void LoadBundlesDrainsTheQueuePastTenDownloads()
        {
            Env.Init();
            List<string> bundles = new List<string>();
            // Twelve bundles exceed ten, so the queue must keep draining after the first batch.
            for (int i = 0; i < 12; i++)
                bundles.Add("b" + i);
            // Passing a copy keeps the list checked afterwards unchanged by the manager.
            Assert.True(Env.Await(x => mgr.LoadBundles(new List<string>(bundles), null, x)));
            Assert.True(bundles.TrueForAll(mgr.IsBundleLoaded));
        }
    }
}
