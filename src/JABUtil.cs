/*
 * Holds shared asset bundle settings: the output folder name, the current target platform, and a
 * streaming assets URL.
 */
using UnityEngine;

namespace Soltemex
{
    public class JABUtil
    {

        public enum JPlatformName
        {
            Android,
            IOS,
        };


        public const string AssetBundlesOutputPath = "AssetBundles"; //输出目录

        public static JPlatformName CurPlatform;

        public static string GetStreamingAssetsPath()
        {
            // The trailing slash lets callers append a bundle name directly to this URL.
            return "file://" + Application.streamingAssetsPath + "/";
        }

        static JABUtil()
        {
        }
    }
}
