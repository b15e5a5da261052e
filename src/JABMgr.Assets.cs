/*
 * Shortcut for asset loads that were already done. When keeping assets is on, the bundle name is
 * variant-remapped and the bundle/asset key is looked up in m_LoadedAssets. A non-null object
 * found there goes straight to the callback, and no load starts.
 */
using UnityEngine;
using System;

namespace Soltemex
{
    public partial class JABMgr
    {
        /// <summary>
        /// 已保存过的资源直接回调，返回true；否则返回false，继续加载
        /// </summary>
        bool CheckSaveAssets<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
        {
            UnityEngine.Object asset = null;
            // A key stored with a null value counts as missing, so the asset is loaded again. The
            // as cast hands the callback null if the kept object is not a T.
            if (m_SaveAssets && m_LoadedAssets.TryGetValue(JABLoadAssetOperation.GetAssetKey(RemapVariantName(assetBundleName), assetName), out asset) && asset != null)
            {
                if (callback != null)
                    callback(asset as T);
                return true;
            }
            return false;
        }
    }
}
