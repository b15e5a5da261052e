using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// JABMgr is a singleton and its manifest static: the tests take turns on them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Soltemex.Tests
{
    // The bundles and lists that the tests share, and the frames that the engine would run.
    static class Env
    {
        public static readonly string Root = Directory.CreateTempSubdirectory("jabmgr-tests-").FullName;
        public static readonly string ServerUrl = new Uri(Path.Combine(Root, "server")).AbsoluteUri;

        public static JABMgr Mgr { get { return SingletonMono<JABMgr>.Inst; } }

        static Env()
        {
            Application.streamingAssetsPath = Path.Combine(Root, "streaming");
            // "gone" and "lost" have no file on the server; "only" ships in the package alone.
            string manifest = "UnityFS\nbase 1\nhero 2 base\nlevel 3\nbroken 4 gone\ngone 5\nlev1 6\nlost 7\nlev2 8\nonly 9\n";
            Write("server/Android/Android", manifest);
            Write("server/Android/ResVer.txt", "2,0\nbase,1,0\nhero,2b,0\nlevel,3,0\nlev1,6,1\nlost,7,1\nlev2,8,2\n");
            Write("streaming/Android/ResVer.txt", "1,0\nbase,1,0\nhero,2a,0\nlevel,3,0\nonly,9,0\n");
            foreach (string name in new string[] { "base", "hero", "level", "only" })
                Write("streaming/Android/" + name, "UnityFS\n");
            Write("server/Android/hero", "UnityFS\nHero\n");
            Write("server/Android/level", "UnityFS\nMain\n");
            Write("server/Android/broken", "UnityFS\nBroken\n");
            foreach (string name in new string[] { "base", "lev1", "lev2" })
                Write("server/Android/" + name, "UnityFS\n");
            for (int i = 0; i < 12; i++)
                Write("server/Android/b" + i, "UnityFS\n");
        }

        public static void Write(string path, string text)
        {
            path = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static void RunUntil(Func<bool> done)
        {
            for (DateTime end = DateTime.Now.AddSeconds(10); !done(); Thread.Sleep(1))
            {
                Assert.True(DateTime.Now < end, "timed out");
                MonoBehaviour.RunFrame();
            }
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++, Thread.Sleep(5))
                MonoBehaviour.RunFrame();
        }

        // Unloads every bundle but the platform one, then inits with the persistent folder given, or a
        // new one: a first start. Returns the first-package flag.
        public static bool Init(bool onlyUseLocalRes = false, string persistentDataPath = null)
        {
            Mgr.UnloadAssetBundle(new List<string>());
            bool? ok = null;
            bool first = false;
            Mgr.Init("Android", ServerUrl, JABUtil.GetStreamingAssetsPath(), persistentDataPath ?? Directory.CreateTempSubdirectory("jabmgr-save-").FullName, onlyUseLocalRes, (success, isFirst) =>
            {
                ok = success;
                first = isFirst;
            });
            RunUntil(() => ok != null);
            Assert.True(ok);
            return first;
        }

        // Runs a call that ends in a callback until it calls back, and returns what it gave.
        public static T Await<T>(Action<Action<T>> call)
        {
            T result = default(T);
            bool called = false;
            call(x =>
            {
                result = x;
                called = true;
            });
            RunUntil(() => called);
            return result;
        }

        public static bool Await(Action<Action<bool>> call)
        {
            return Await<bool>(call);
        }
    }
}
