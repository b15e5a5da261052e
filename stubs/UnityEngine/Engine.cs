// Stand-in for the Unity engine, not the engine: Application, Caching, Debug and SceneManager.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Application
    {
        // Folders that the host sets.
        public static string streamingAssetsPath { get; set; }
        public static string persistentDataPath { get; set; }
    }

    public static class Caching
    {
        public static bool ready { get { return true; } }
        public static long maximumAvailableDiskSpace { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public static class SceneManager
    {
        // A scene loads when a loaded bundle, not unloaded since, holds it.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!AssetBundle.AnyLoadedHolds(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no loaded asset bundle holds it.");
                return null;
            }
            Debug.Log("Scene '" + sceneName + "' loaded (" + mode + ").");
            return new AsyncOperation();
        }
    }
}
