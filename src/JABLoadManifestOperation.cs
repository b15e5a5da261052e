/*
 * Loads the manifest like any other asset. The first time IsDone sees the load finished, it stores
 * the manifest in the static JABMgr.AssetBundleManifestObject, so code waiting on this operation
 * resumes with the manifest already set. A manifest that is already set is never replaced here.
 */
using UnityEngine;
using System;

namespace Soltemex
{
    /// <summary>
    /// 加载平台包中的AssetBundleManifest
    /// </summary>
    public class JABLoadManifestOperation : JABLoadAssetOperation
    {
        public JABLoadManifestOperation(string assetBundleName, string assetName, Type type) : base(assetBundleName, assetName, type)
        {
        }

        //完成时先设置Manifest，等待它的协程才继续
        public override bool IsDone()
        {
            if (!base.IsDone())
                return false;
            if (JABMgr.AssetBundleManifestObject == null)
                JABMgr.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
            return true;
        }
    }
}
