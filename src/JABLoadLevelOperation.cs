/*
 * Waits, through the base class, until the bundle is loaded, then starts loading the named scene
 * through SceneManager in additive or single mode. The bundle itself is not passed to the scene
 * load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Soltemex
{
    /// <summary>
    /// bundle加载好以后异步加载其中的场景
    /// </summary>
    public class JABLoadLevelOperation : JABLoadOperation
    {
        string m_LevelName;
        bool m_IsAdditive;

        public JABLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive) : base(assetBundleName)
        {
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
        }

        protected override AsyncOperation StartRequest(AssetBundle bundle)
        {
            return SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }
    }
}
