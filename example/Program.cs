// The start: does the host's part (its folders, the frames) and a game's usual start-up calls to JABMgr,
// on the sample data in data/. One optional argument gives another server URL.
using System;
using System.IO;
using System.Threading;
using Soltemex;
using UnityEngine;

namespace Soltemex.Example
{
    public static class Program
    {
        /// <summary>
        /// Set only by the last callback in the chain, and read by the frame loop to know when to
        /// stop.
        /// </summary>
        static bool m_Done = false;

        public static int Main(string[] args)
        {
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            // The host sets the folders the library reads. Persistent data goes to a new temp
            // folder each run, so nothing saved by an earlier run is found there.
            Application.streamingAssetsPath = Path.Combine(data, "StreamingAssets");
            Application.persistentDataPath = Directory.CreateTempSubdirectory("jabmgr-").FullName;
            string server = args.Length > 0 ? args[0] : new Uri(Path.Combine(data, "server")).AbsoluteUri;

            // The first access to Inst creates the manager's GameObject and component.
            JABMgr mgr = SingletonMono<JABMgr>.Inst;
            Action<string, float, int, int> progress = (bundleName, bundlePro, loadedCnt, allCnt) =>
            {
                Console.WriteLine("  progress: " + bundleName + " " + bundlePro + ", " + loadedCnt + "/" + allCnt);
            };
            // Each step starts inside the previous step's callback, so the order Init,
            // CheckFirstPackage, CheckResUpdate, SaveResUpdate, asset load, level load always
            // holds.
            mgr.Init("Android", server, JABUtil.GetStreamingAssetsPath(), Application.persistentDataPath, false, (ok, isFirst) =>
            {
                Console.WriteLine("Init: " + ok + ", first package: " + isFirst);
                // After a failed Init, m_Done stays false, so the loop below runs until its
                // 30-second limit.
                if (!ok)
                    return;
                mgr.CheckFirstPackage(isFirst, progress, (loaded) =>
                {
                    Console.WriteLine("CheckFirstPackage: " + loaded);
                    mgr.CheckResUpdate(progress, (updated) =>
                    {
                        Console.WriteLine("CheckResUpdate: " + updated);
                        mgr.SaveResUpdate();
                        mgr.LoadAssetAsync<GameObject>("hero", "Hero", (hero) =>
                        {
                            Console.WriteLine("LoadAssetAsync: " + (hero == null ? "null" : hero.name));
                            mgr.LoadLevelAsync("level", "Main", false, (level) =>
                            {
                                Console.WriteLine("LoadLevelAsync: " + level);
                                // Setting this ends the frame loop below.
                                m_Done = true;
                            });
                        });
                    });
                });
            });

            //引擎的部分：每帧调用一次
            for (DateTime end = DateTime.Now.AddSeconds(30); !m_Done && DateTime.Now < end; Thread.Sleep(10))
                MonoBehaviour.RunFrame();
            // Exit code 0 means the whole chain finished. Exit code 1 means Init failed or the 30
            // seconds ran out.
            return m_Done ? 0 : 1;
        }
    }
}
