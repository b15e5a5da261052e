/*
 * Loads one named asset of a given type from a bundle once the base class finds that bundle
 * loaded, and hands the result out through GetAsset. GetAssetKey builds the same bundle/asset key
 * that JABMgr looks up in its kept assets.
 */
using UnityEngine;
using System;

namespace Soltemex
{
    /// <summary>
    /// 从bundle中异步加载一个资源
    /// </summary>
    public class JABLoadAssetOperation : JABLoadOperation
    {
        string m_AssetName;
        Type m_Type;

        public JABLoadAssetOperation(string assetBundleName, string assetName, Type type) : base(assetBundleName)
        {
            m_AssetName = assetName;
            m_Type = type;
        }

        //m_LoadedAssets中保存这个资源用的key
        public string AssetKey { get { return GetAssetKey(m_AssetBundleName, m_AssetName); } }

        public static string GetAssetKey(string assetBundleName, string assetName)
        {
            // For example, bundle hero with asset Hero gives the key "hero/Hero".
            return assetBundleName + "/" + assetName;
        }

        protected override AsyncOperation StartRequest(AssetBundle bundle)
        {
            return bundle.LoadAssetAsync(m_AssetName, m_Type);
        }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            AssetBundleRequest request = m_Request as AssetBundleRequest;
            // Gives null while the operation is cancelled, not yet started or still loading. The
            // as cast also gives null when the loaded object is not a T.
            if (m_Cancel || request == null || !request.isDone)
                return null;
            return request.asset as T;
        }
    }
}
