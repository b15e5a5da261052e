/*
 * Pairs a loaded Unity AssetBundle with a reference count that starts at one for the load that
 * created it.
 */
using UnityEngine;
namespace Soltemex
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }
}
