/*
 * Downloads, caches and tracks Unity asset bundles, keeps a local version list in step with a
 * server list, and serves assets and scenes out of the loaded bundles. Init builds the server and
 * local base URLs and loads the platform-named manifest bundle; most other bundle requests return
 * early until that manifest exists. A bundle request either starts a WWW right away or waits in
 * m_ReadyLoadBundles. Update polls every WWW, moves finished ones into the loaded or error
 * dictionaries, raises m_BundleLoadedCallback, drains the wait queue, feeds background downloads
 * and ticks the pending load operations. The batch fields used by IE_LoadBundles, BundleLoaded and
 * RefreshTip hold one batch at a time, so starting another batch replaces them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SoltemexCoroutine;

namespace Soltemex
{
    public partial class JABMgr : SingletonMono<JABMgr>
    {
        //加载过的资源用这个来保存起来
        Dictionary<string, UnityEngine.Object> m_LoadedAssets = new Dictionary<string, UnityEngine.Object>();
        //加载过的ab用这个保存起来
        Dictionary<string, AssetBundle> m_LoadedAssetBundles = new Dictionary<string, AssetBundle>();
        //下载中的ab用这个来保存起来
        Dictionary<string, WWW> m_DownloadingWWWs = new Dictionary<string, WWW>();
        //按顺序加载下载中要加载的bundle的参数
        List<ReadyLoadBundle> m_ReadyLoadBundles = new List<ReadyLoadBundle>();
        //允许多少个bundle同时加载
        int m_SameLoadBundleCnt = 10;
        //后台允许多少个bundle同时加载
        int m_BackgroundSameLoadBundleCnt = 2;
        //下载错误的ab放这里来吧
        Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        //进行中的加载操作
        List<JABLoadOperation> m_InProgressOperations = new List<JABLoadOperation>();
        //每个bundle里面的依赖，Key是bundle名字
        Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();
        //服务器上AB包的下载URL
        string BaseServerDownloadingURL = "";
        //本地AB包存放URL
        string BaseLocalDownloadingURL = "";
        //平台名称
        string CurPlatformName = "UnKnow";
        //真正的manifast文件
        static AssetBundleManifest m_AssetBundleManifest = null;
        const bool m_SaveAssets = true;
        //变体数组
        string[] m_ActiveVariants = new string[0];
        //是否可以后台加载
        bool m_CanBackgroundLoading = false;
        //后台加载的列表
        List<BundleInfo> m_BundleInfosToBackgroundLoad = new List<BundleInfo>();
        //要加载的bundleInfo列表
        List<string> m_BundleNamesToLoad = new List<string>();
        /// <summary>
        /// Bundle name passed to the progress callback; IE_LoadBundles sets it while it polls.
        /// </summary>
        string m_CurBundleName = "";
        /// <summary>
        /// True when no batch is running. BundleLoaded and RefreshTip do batch bookkeeping only
        /// while it is false.
        /// </summary>
        bool m_LoadFinish = true;

        /// <summary>
        /// Built from the persistent data path. BundleLoaded updates it for each bundle that loads,
        /// and CheckResUpdate replaces its list.
        /// </summary>
        BundleInfoMgr localBundleInfoMgr;
        public BundleInfoMgr LocalBundleInfoMgr { get { return localBundleInfoMgr; } }
        /// <summary>
        /// Stays null until CheckResUpdate runs. CheckBackgroundDownload returns early while it is
        /// null, but IsPackageLevOK, GetPackageLevUpdate and SaveResUpdate read it without a check,
        /// so CheckResUpdate has to run before any of them.
        /// </summary>
        BundleInfoMgr serverBundleInfoMgr;

        /// <summary>
        /// Update raises it through DispatchBundleLoaded once per finished download, success or
        /// failure. Init subscribes BundleLoaded to it.
        /// </summary>
        Action<string, bool> m_BundleLoadedCallback;

        /// <summary>
        /// When set, every download uses the local streaming-assets URL and CheckPackageLevOK
        /// reports that nothing was loaded.
        /// </summary>
        bool m_OnlyUseLocalRes = false;

        /// <summary>
        /// DontDestroyOnLoad keeps the manager, its loaded bundles and its running coroutines alive
        /// across scene loads.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>
        /// Static, so every access sees the same manifest. Bundle loads other than the platform
        /// manifest bundle return early while it is null.
        /// </summary>
        public static AssetBundleManifest AssetBundleManifestObject
        {
            get { return m_AssetBundleManifest; }
            set { m_AssetBundleManifest = value; }
        }

        /// <summary>
        /// Order matters: RemapVariantName prefers variants with a lower index in this array.
        /// </summary>
        string[] ActiveVariants
        {
            get { return m_ActiveVariants; }
            set { m_ActiveVariants = value; }
        }

        /// <summary>
        /// While true, no new WWW starts. Bundle requests are queued, the manifest load is refused,
        /// the queue is not drained, operations are not ticked and new asset or level requests
        /// return null.
        /// </summary>
        bool m_PauseLoading = false;
        public bool SetPauseLoading { set { m_PauseLoading = value; } }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init(string platformName, string serverABUrl, string streamingAssetsPath, string persistentDataPath, bool onlyUseLocalRes,Action<bool, bool> afterJABMgrInit)
        {
            m_OnlyUseLocalRes = onlyUseLocalRes;
            CurPlatformName = platformName;
            m_CanBackgroundLoading = false;
            // Removing the handler before adding it leaves BundleLoaded subscribed only once, even
            // when Init runs more than once.
            SingletonMono<JABMgr>.Inst.m_BundleLoadedCallback -= BundleLoaded;
            SingletonMono<JABMgr>.Inst.m_BundleLoadedCallback += BundleLoaded;
            // Both bases end with the platform folder and a slash, and bundle names are appended
            // directly. For example, server "S" and platform "iOS" give "S/iOS/", so bundle "ui"
            // is fetched from "S/iOS/ui".
            BaseServerDownloadingURL = serverABUrl + "/" + CurPlatformName +"/";
            BaseLocalDownloadingURL = streamingAssetsPath + "/" + CurPlatformName + "/";
            localBundleInfoMgr = new BundleInfoMgr(persistentDataPath);
            // The first-package result is taken now and handed to afterJABMgrInit as its second
            // argument once the manifest attempt ends.
            SingletonMono<JABMgr>.Inst.StartCoroutine(IE_LoadManifest(afterJABMgrInit, localBundleInfoMgr.CheckFirstPackage()));
        }

        /// <summary>
        /// 校验首包
        /// </summary>
        public void CheckFirstPackage(bool isFirst, Action<string, float, int, int> refreshPro, Action<bool> afterCheckFirstPackage = null)
        {
            //非首包直接退出
            if (!isFirst)
            {
                if (afterCheckFirstPackage != null)
                    afterCheckFirstPackage(false);
                return;
            }
            //首包
            List<BundleInfo> bis = localBundleInfoMgr.InfoList;
            //本地版本列表无数据直接退出
            if (bis.Count <= 0)
            {
                if (afterCheckFirstPackage != null)
                    afterCheckFirstPackage(false);
                return;
            }
            // On a first package, every bundle in the local list is loaded from the local
            // streaming path (fromLocalPath true). The callback learns whether any download was
            // started.
            List<string> bns = new List<string>();
            foreach (BundleInfo item in bis)
            {
                bns.Add(item.bundleName);
            }
            StartCoroutine(IE_LoadBundles(bns, refreshPro, (bool hasLoadSomething) =>
            {
                if (afterCheckFirstPackage != null)
                    afterCheckFirstPackage(hasLoadSomething);
            }, true, false));
        }

        /// <summary>
        /// 检测后台下载
        /// </summary>
        public void CheckBackgroundDownload()
        {
            if (serverBundleInfoMgr == null)
                return;
            // Background feeding stops while the list is rebuilt. The method never turns it back
            // on; StartOrPauseBackgroundDownload(true) has to be called for these bundles to
            // start.
            StartOrPauseBackgroundDownload(false);
            m_BundleInfosToBackgroundLoad.Clear();

            BundleInfo localInfo = null;
            foreach (BundleInfo info in serverBundleInfoMgr.InfoList)
            {
                // Only bundles above the current local package level are picked, and only when the
                // local entry is missing or its hash differs. Example: with local level 1, a
                // level-2 server entry whose hash differs from the local one is queued, and any
                // level-1 entry is skipped.
                if (info.packageLev > localBundleInfoMgr.m_CurPackageLev)
                {
                    localInfo = localBundleInfoMgr.InfoList.Find(x => { return x.bundleName == info.bundleName; });
                    if (localInfo == null || !localInfo.hash.Equals(info.hash))
                    {
                        m_BundleInfosToBackgroundLoad.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// 开始或者暂停后台下载
        /// </summary>
        public void StartOrPauseBackgroundDownload(bool start)
        {
            // This flag only gates the background block in Update. Foreground loads ignore it.
            m_CanBackgroundLoading = start;
        }

        /// <summary>
        /// 校验指定level的ab,返回是否level内所有下载项都OK了
        /// </summary>
        bool IsPackageLevOK(int packageLev)
        {
            // A negative level means nothing is required, so it counts as complete.
            if (packageLev < 0)
                return true;
            BundleInfo localInfo = null;
            foreach (BundleInfo info in serverBundleInfoMgr.InfoList)
            {
                // Every level up to and including packageLev is checked, not only the level
                // itself. The method returns false at the first missing or hash-mismatched bundle.
                if (info.packageLev <= packageLev)
                {
                    localInfo = localBundleInfoMgr.InfoList.Find(x => { return x.bundleName == info.bundleName; });
                    if (localInfo == null || !localInfo.hash.Equals(info.hash))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 获取指定level的ab.返回此level确实资源的列表
        /// </summary>
        List<BundleInfo> GetPackageLevUpdate(int packageLev)
        {
            List<BundleInfo> infos = new List<BundleInfo>();
            BundleInfo localInfo = null;
            foreach (BundleInfo info in serverBundleInfoMgr.InfoList)
            {
                // Same filter as IsPackageLevOK, but every outdated bundle is collected instead of
                // stopping at the first one.
                if (info.packageLev <= packageLev)
                {
                    localInfo = localBundleInfoMgr.InfoList.Find(x => { return x.bundleName == info.bundleName; });
                    if (localInfo == null || !localInfo.hash.Equals(info.hash))
                    {
                        infos.Add(info);
                    }
                }
            }
            return infos;
        }

        /// <summary>
        /// 校验指定包内所有资源已更新完成
        /// </summary>
        public void CheckPackageLevOK(int lev, Action<string, float, int, int> refreshPro, Action<bool> afterCheckPackageLevOK = null)
        {
            // In local-only mode no server comparison is made, and the callback gets false.
            if (m_OnlyUseLocalRes)
            {
                if (afterCheckPackageLevOK != null)
                    afterCheckPackageLevOK(false);
                return;
            }
            if (IsPackageLevOK(lev))
            {
                if (afterCheckPackageLevOK != null)
                    afterCheckPackageLevOK(false);
                return; //已OK
            }
            List<BundleInfo> infos = GetPackageLevUpdate(lev);
            if (infos.Count <= 0)
            {
                if (afterCheckPackageLevOK != null)
                    afterCheckPackageLevOK(false);
            }
            else
            {
                // Background loading is paused so this batch is not sharing slots with it. This
                // method does not resume it.
                StartOrPauseBackgroundDownload(false);
                List<string> updateBundles = new List<string>();
                foreach (BundleInfo item in infos)
                {
                    updateBundles.Add(item.bundleName);
                }
                StartCoroutine(IE_LoadBundles(updateBundles, refreshPro, (bool hasLoadSomething) =>
                {
                    if (afterCheckPackageLevOK != null)
                        afterCheckPackageLevOK(hasLoadSomething);
                }, false, false));
            }
        }

        /// <summary>
        /// 按照bundles列表按顺序加载，记录加载失败的次数
        /// </summary>
        public void LoadBundles(List<string> bundles, Action<string, float, int, int> refreshPro, Action<bool> callback, bool fromLocalPath = false, bool tryUnload = false)
        {
            StartCoroutine(IE_LoadBundles(bundles, refreshPro, callback, fromLocalPath, tryUnload));
        }

        IEnumerator IE_LoadBundles(List<string> bundles, Action<string, float, int, int> refreshPro, Action<bool> callback, bool fromLocalPath, bool tryUnload)
        {
            // These shared fields are overwritten, so a batch started while another is running
            // takes over its callback and progress state.
            m_LoadBundlesFinishCallback = callback;
            m_RefreshPro = refreshPro;
            m_HasLoadSomething = false;
            m_LoadFinish = false;
            m_BundleNamesToLoad.Clear();
            m_BundleNamesToLoad.AddRange(bundles);
            // The total includes every requested name. Names that need no download are subtracted
            // below. Example: 5 names with 2 already loaded leave a count of 3 and 3 names to wait
            // for.
            m_BundleNamesToLoadCnt = m_BundleNamesToLoad.Count;

            // LoadSingleBundle returns true when the bundle is already loaded, downloading or
            // queued. Those bundles count as done at once and are dropped from the wait list. A
            // false return means a download was started or queued (while paused, queued).
            for (int i = 0, iMax = bundles.Count; i < iMax; i++)
            {
                if (SingletonMono<JABMgr>.Inst.LoadSingleBundle(bundles[i], fromLocalPath, tryUnload))
                {
                    if (m_BundleNamesToLoad.Contains(bundles[i]))
                        m_BundleNamesToLoad.Remove(bundles[i]);
                    // Entries are nulled and then removed after the loop, because removing inside
                    // the index loop would skip items. The caller's list is changed by this.
                    bundles[i] = null;
                    m_BundleNamesToLoadCnt -= 1;
                }
                else
                {
                    m_HasLoadSomething = true;
                }
            }
            bundles.RemoveAll(x => string.IsNullOrEmpty(x));
            if (m_BundleNamesToLoadCnt < 0)
                m_BundleNamesToLoadCnt = 0;
            //监听加载进度
            for (int i = 0, iMax = bundles.Count; i < iMax; i++)
            {
                if (string.IsNullOrEmpty(bundles[i]))
                    continue;
                // IsBundleLoaded is also true for failed bundles, so a failed download does not
                // stall the wait.
                while (!SingletonMono<JABMgr>.Inst.IsBundleLoaded(bundles[i]))
                {
                    m_CurBundleName = bundles[i];
                    m_CurBundlePro = SingletonMono<JABMgr>.Inst.GetBundleLoadProgress(bundles[i]);
                    RefreshTip();
                    // Progress is polled every 0.1 seconds. BundleLoaded also refreshes it on each
                    // completion.
                    yield return Yielders.GetWaitForSeconds(0.1f);
                }
            }
            // Only this call may finish the batch, so the completion callback runs after every
            // waited bundle has ended and never sooner, from inside BundleLoaded.
            RefreshTip(true);
            yield break;
        }


        Action<bool> m_LoadBundlesFinishCallback;
        Action<string, float, int, int> m_RefreshPro;
        int m_BundleNamesToLoadCnt = 0;
        float m_CurBundlePro = 0;
        bool m_HasLoadSomething = false;
        //刷新加载bundle的进度
        //bundle加载完一个通知一个
        void BundleLoaded(string bundleName, bool success)
        {
            // A bundle that is not part of the current batch, such as a dependency or background
            // bundle, changes no batch count.
            if (!m_LoadFinish)
            {
                if (m_BundleNamesToLoad.Contains(bundleName))
                {
                    m_BundleNamesToLoad.Remove(bundleName);
                    RefreshTip();
                }
            }
            // The server entry for this bundle is written into the local version list only when it
            // loaded, so a failed download is not recorded as current.
            if (success && serverBundleInfoMgr != null)
                localBundleInfoMgr.ChangeOrAddData(serverBundleInfoMgr.InfoList.Find((x) => { return x.bundleName.Equals(bundleName); }), true);
        }
        void RefreshTip(bool checkFinish = false)
        {
            // Outside a batch there is no progress to report, so this returns at once.
            if (m_LoadFinish)
                return;
            // Loaded count is the total minus the names still waited for. Example: total 3 with 1
            // name left gives a progress of 2 of 3.
            int hasLoadedCnt = m_BundleNamesToLoadCnt - m_BundleNamesToLoad.Count;
            int allCnt = m_BundleNamesToLoadCnt;
            if (m_RefreshPro != null)
                m_RefreshPro(m_CurBundleName, m_CurBundlePro, hasLoadedCnt, allCnt);
            if (hasLoadedCnt >= allCnt)
            {
                if (checkFinish)
                {
                    m_LoadFinish = true;
                    // Clearing the progress callback and the wait list stops later bundle
                    // notifications from reporting against a batch that has ended.
                    m_RefreshPro = null;
                    m_BundleNamesToLoad.Clear();
                    LoadFinish();
                }
            }
        }
        void LoadFinish()
        {
            // The callback is cleared after it runs, so each batch reports completion once.
            if (m_LoadBundlesFinishCallback != null)
            {
                m_LoadBundlesFinishCallback(m_HasLoadSomething);
                m_LoadBundlesFinishCallback = null;
            }
        }


        /// <summary>
        /// The manifest bundle loads alone. Any other bundle first has its own request issued and
        /// then its dependencies.
        /// </summary>
        void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
        {
            if (!isLoadingAssetBundleManifest && m_AssetBundleManifest == null)
            {
                Debug.LogError("请先加载Manifest文件");
                return;
            }
            //发出加载AssetBundle请求
            LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest);

            if(!isLoadingAssetBundleManifest)
                LoadDependencies(assetBundleName);
        }

        /// <summary>
        /// 加载单个资源bundle
        /// </summary>
        public bool LoadSingleBundle(string assetBundleName, bool fromLocalPath, bool tryUnload)
        {
            // An empty name returns false without starting anything.
            if (string.IsNullOrEmpty(assetBundleName))
                return false;
            return LoadAssetBundleInternal(assetBundleName, false, fromLocalPath, tryUnload, false);
        }

        //注意<参数jumpReady表示是否略过检查是否存在等待加载的队列中(主动触发，应对场景切换)>
        bool LoadAssetBundleInternal(string assetBundleName, bool isLoadingAssetBundleManifest, bool fromLocalPath = false, bool tryUnload = false, bool jumpReady = false)
        {
            // While paused the manifest is not started and false is returned. Other bundles are
            // queued below and start when loading resumes.
            if (m_PauseLoading && isLoadingAssetBundleManifest)
                return false;
            //判断已加载
            if (string.IsNullOrEmpty(assetBundleName) || (!isLoadingAssetBundleManifest && m_AssetBundleManifest == null))
                return false;

            AssetBundle currentBundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out currentBundle);
            if (currentBundle != null)
            {
                // tryUnload drops a loaded copy so it is fetched again. CheckResUpdate uses this
                // to replace outdated bundles. UnloadAssetBundle skips the platform bundle, so
                // that one stays loaded.
                if (tryUnload)
                {
                    UnloadAssetBundle(assetBundleName);
                }
                else
                {
                    return true;
                }
            }

            //判断正在加载中
            if (m_DownloadingWWWs.ContainsKey(assetBundleName))
                return true;
            // Update drains the queue with jumpReady true because the entry is still in
            // m_ReadyLoadBundles during the call. Without it, the bundle would find its own entry,
            // return true and never start.
            if (!jumpReady)
            {
                ReadyLoadBundle rlb = m_ReadyLoadBundles.Find((x) => { return x.bundleName.Equals(assetBundleName); });
                if (rlb != null)
                    return true;
            }

            // A retried bundle drops its earlier error, so IsBundleLoaded waits for this attempt.
            m_DownloadingErrors.Remove(assetBundleName);

            //超过最大下载数
            //如果超过的话，或暂停加载时，就把下载数据保存到readyLoadBundle队列中
            if (!isLoadingAssetBundleManifest && (m_PauseLoading || m_DownloadingWWWs.Count >= m_SameLoadBundleCnt))
            {
                ReadyLoadBundle rlb = new ReadyLoadBundle();
                rlb.bundleName = assetBundleName;
                rlb.fromLocalPath = fromLocalPath;
                rlb.tryUnload = tryUnload;
                m_ReadyLoadBundles.Add(rlb);
            }
            else
            {
                //开始加载
                string tUrl = BaseServerDownloadingURL + assetBundleName;
                if (m_OnlyUseLocalRes)
                    tUrl = BaseLocalDownloadingURL + assetBundleName;
                WWW download = null;
                //如果是加载清单文件，那么直接根据地址去下载
                if (isLoadingAssetBundleManifest)
                {
                    // The manifest bundle uses a plain WWW with no cache, so each load fetches it
                    // again.
                    download = new WWW(tUrl);
                }
                else
                {
                    //判断要加载的文件从哪里加载(服务器地址/本地存储缓存地址)
                    if (fromLocalPath)
                    {
                        tUrl = BaseLocalDownloadingURL + assetBundleName;
                    }
                    //----------使用WWW加载AB包---------- 
                    //如果不是Manifest文件，那么就去Cache或地址中加载
                    download = WWW.LoadFromCacheOrDownload(tUrl, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
                }
                // Update polls this entry each frame until it finishes or fails.
                m_DownloadingWWWs.Add(assetBundleName, download);
            }
            return false;
        }

        //加载依赖资源
        void LoadDependencies(string assetBundleName)
        {
            if (m_AssetBundleManifest == null)
            {
                Debug.LogError("请先加载Manifest文件");
                return;
            }
            // Get dependecies from the AssetBundleManifest object..
            //得到依赖资源列表
            string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            if (dependencies.Length == 0)
            {
                return;
            }

            //替换变体中的依赖
            for (int i = 0; i < dependencies.Length; i++)
                dependencies[i] = RemapVariantName(dependencies[i]);

            // Record and load all dependencies.
            if (m_Dependencies.ContainsKey(assetBundleName))
            {
                m_Dependencies[assetBundleName] = dependencies;
            }
            else
            {
                m_Dependencies.Add(assetBundleName, dependencies);
            }
            for (int i = 0; i < dependencies.Length; i++)
                LoadSingleBundle(dependencies[i], false, false);
        }


        /// <summary>
        /// Finished keys are collected and removed after the loop, because a dictionary cannot be
        /// changed while it is enumerated. The list is reused each frame.
        /// </summary>
        List<string> keysToRemove = new List<string>();
        WWW downloadUpdate = null;
        void Update()
        {
            keysToRemove.Clear();
            foreach (var keyValue in m_DownloadingWWWs)
            {
                downloadUpdate = keyValue.Value;

                // If there is an error, add it to the dictionary of errors..
                //弹出下载或读取错误信息
                if (downloadUpdate.error != null)
                {
                    Debug.LogError(string.Format("Failed download 【{0}】 from {1}: {2}", keyValue.Key, downloadUpdate.url, downloadUpdate.error));
                    if (m_DownloadingErrors.ContainsKey(keyValue.Key))
                    {
                        m_DownloadingErrors[keyValue.Key] = "error";
                    }
                    else
                    {
                        m_DownloadingErrors.Add(keyValue.Key, "error");
                    }
                    keysToRemove.Add(keyValue.Key);
                    DispatchBundleLoaded(keyValue.Key, false);
                    continue;
                }

                // If downloading succeds..
                //如果加载成功
                if (downloadUpdate.isDone)
                {
                    AssetBundle bundle = downloadUpdate.assetBundle;

                    // May fail if the computer is running low in memory..
                    //如果加载失败，那么再进行一次失败判断(可能由于内存不足导致)
                    if (bundle == null)
                    {
                        if (m_DownloadingErrors.ContainsKey(keyValue.Key))
                        {
                            m_DownloadingErrors[keyValue.Key] = string.Format("{0} is not a valid asset bundle.", keyValue.Key);
                        }
                        else
                        {
                            m_DownloadingErrors.Add(keyValue.Key, string.Format("{0} is not a valid asset bundle.", keyValue.Key));
                        }
                        keysToRemove.Add(keyValue.Key);
                        DispatchBundleLoaded(keyValue.Key, false);
                        continue;
                    }

                    //加载完成后，发布一下加载完成通知，然后中保存这个bundle
                    m_LoadedAssetBundles.Add(keyValue.Key, bundle);
                    keysToRemove.Add(keyValue.Key);
                    DispatchBundleLoaded(keyValue.Key, true);
                }
            }

            //如果已下载完成的项目key列表大于0，或有等待加载的bundle(如暂停时排队的)
            if (keysToRemove.Count > 0 || m_ReadyLoadBundles.Count > 0)
            {
                WWW download = null;
                //对已下载的key列表进行遍历
                foreach (string key in keysToRemove)
                {
                    //通过这个列表的key来在已下载的列表中来找，并找到和key对应的的WWW对象
                    download = m_DownloadingWWWs[key];
                    //把WWW对象从已下载的列表中移除
                    m_DownloadingWWWs.Remove(key);
                    //释放www对象
                    download.Dispose();
                    download = null;
                }

                //如果等待队列列表的元素大于0，并且 正在下载的WWW对象列表中WWW的个数小于允许同时下载的WWW资源的个数
                while (!m_PauseLoading && m_ReadyLoadBundles.Count > 0 && m_DownloadingWWWs.Count < m_SameLoadBundleCnt)
                {
                    //从等待加载队列中取出一个资源进行操作
                    LoadAssetBundleInternal(m_ReadyLoadBundles[0].bundleName, false, m_ReadyLoadBundles[0].fromLocalPath, m_ReadyLoadBundles[0].tryUnload, true);
                    //拿到资源之后，及时讲资源从等待队列中移除
                    m_ReadyLoadBundles.RemoveAt(0);
                }
            }

            // Background bundles start only while downloading plus queued stays below 2, so
            // background work never takes more than two slots and waits while foreground work
            // fills them. Example: 1 downloading and 0 queued lets one more start.
            if (!m_PauseLoading && m_CanBackgroundLoading && m_BundleInfosToBackgroundLoad.Count > 0 && m_DownloadingWWWs.Count + m_ReadyLoadBundles.Count < m_BackgroundSameLoadBundleCnt)
            {
                while (m_BundleInfosToBackgroundLoad.Count > 0 && m_DownloadingWWWs.Count + m_ReadyLoadBundles.Count < m_BackgroundSameLoadBundleCnt)
                {
                    LoadSingleBundle(m_BundleInfosToBackgroundLoad[0].bundleName, false, false);
                    // The entry is removed whatever LoadSingleBundle returns, so each background
                    // bundle is attempted once per CheckBackgroundDownload.
                    m_BundleInfosToBackgroundLoad.RemoveAt(0);
                }
            }

            //更新进行中的加载操作
            if (!m_PauseLoading)
                for (int i = 0; i < m_InProgressOperations.Count;)
                {
                    //如果操作已结束，则从进度队列中拿走加载操作
                    if (!m_InProgressOperations[i].Update())
                    {
                        //从进度队列中移走加载操作
                        m_InProgressOperations.RemoveAt(i);
                    }
                    else
                        i++;
                }
        }

        void DispatchBundleLoaded(string bundleName, bool success)
        {
            if (m_BundleLoadedCallback != null)
                m_BundleLoadedCallback(bundleName, success);
        }

        /// <summary>
        /// 异步加载，带回调
        /// </summary>
        public void LoadAssetAsync<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
        {
            if (!CheckLoadArgsAndManifest(assetBundleName, assetName))
                return;

            if (CheckSaveAssets(assetBundleName, assetName, callback))
                return;

            // While paused the request is null, and IE_LoadAssetAsync then passes null to the
            // callback.
            JABLoadAssetOperation request = LoadAssetAsync<T>(assetBundleName, assetName);
            SingletonMono<JABMgr>.Inst.StartCoroutine(IE_LoadAssetAsync(request, callback));
        }

        public IEnumerator LoadAssetAsync_IE<T>(string assetBundleName, string assetName, Action<T> callback) where T : UnityEngine.Object
        {
            // When a check stops the request, null is returned instead of an enumerator, and the
            // callback is not called here, so callers must handle null.
            if (!CheckLoadArgsAndManifest(assetBundleName, assetName))
                return null;

            if (CheckSaveAssets(assetBundleName, assetName, callback))
                return null;

            JABLoadAssetOperation request = LoadAssetAsync<T>(assetBundleName, assetName);
            return IE_LoadAssetAsync(request, callback);
        }

        JABLoadAssetOperation LoadAssetAsync<T>(string assetBundleName, string assetName)
        where T : UnityEngine.Object
        {
            // No request is created while paused; callers treat null as failure.
            if (m_PauseLoading)
                return null;

            //先加载Manifest文件（如果还没加载）
            LoadManifest();
            //这里解决了变体问题
            assetBundleName = RemapVariantName(assetBundleName);
            //加载其它的AB包
            LoadAssetBundle(assetBundleName);
            JABLoadAssetOperation request = new JABLoadAssetOperation(assetBundleName, assetName, typeof(T));
            //把请求添加到进度列表中
            m_InProgressOperations.Add(request);
            return request;
        }


        /// <summary>
        /// 异步加载场景
        /// </summary>
        public void LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive, Action<bool> callback)
        {
            JABLoadOperation request = LoadLevelAsync(assetBundleName, levelName, isAdditive);
            // GameObject only fills the generic argument here; no asset callback is passed, so
            // only the level callback runs.
            SingletonMono<JABMgr>.Inst.StartCoroutine(IE_LoadAssetAsync<GameObject>(request, null, callback));
        }


        public JABLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            // Unlike asset loading, this path does not call LoadManifest, so the manifest must
            // already be loaded.
            if (m_PauseLoading)
                return null;

            if (!CheckLoadArgsAndManifest(assetBundleName, levelName))
                return null;

            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            JABLoadOperation request = new JABLoadLevelOperation(assetBundleName, levelName, isAdditive);

            m_InProgressOperations.Add(request);

            return request;
        }

        bool CheckLoadArgsAndManifest(string assetBundleName,string assetName)
        {
            //检查参数，看一下Manifest文件是否加载OK了
            if (m_AssetBundleManifest == null || string.IsNullOrEmpty(assetBundleName) || string.IsNullOrEmpty(assetName))
            {
                Debug.LogError("加载资源错误：bundle=" + assetBundleName + ",prefab=" + assetName + ",manifestIsNull=" + (m_AssetBundleManifest == null));
                return false;
            }
            return true;
        }

        IEnumerator IE_LoadAssetAsync<T>(JABLoadOperation request, Action<T> assetCallback = null, Action<bool> levelCallBack = null) where T : UnityEngine.Object
        {
            //请求为空则直接回调失败
            if (request == null)
            {
                // A missing request reports failure through whichever callback was given.
                if (assetCallback != null)
                    assetCallback(null);
                if (levelCallBack != null)
                    levelCallBack(false);
                yield break;
            }

            //等待加载操作完成
            yield return SingletonMono<JABMgr>.Inst.StartCoroutine(request);

            if (assetCallback != null)
            {
                // Only asset loads pass assetCallback, so the cast applies only to asset
                // operations.
                JABLoadAssetOperation r = request as JABLoadAssetOperation;
                //用于保存加载过的资源,这里添加和替换操作是为了更新option里面的assetName
                if (m_LoadedAssets.ContainsKey(r.AssetKey))
                {
                    m_LoadedAssets[r.AssetKey] = r.GetAsset<T>();
                }
                else
                {
                    m_LoadedAssets.Add(r.AssetKey, r.GetAsset<T>());
                }
                assetCallback(r.GetAsset<T>());
            }
            // The level callback gets true once the operation has ended.
            if (levelCallBack != null)
                levelCallBack(true);
        }


        /// <summary>
        /// 检查服务器资源列表
        /// 校验本地存储是否有更新
        /// </summary>
        public void CheckResUpdate(Action<string, float, int, int> refreshPro = null, Action<bool> afterCheckResUpdate = null)
        {
            //加载服务器端的版本信息
            serverBundleInfoMgr = new BundleInfoMgr("");//没有传入存储地址
            // The server list is read from ResVer.txt under the server platform URL. This manager
            // gets no storage path, so it is only held in memory.
            serverBundleInfoMgr.LoadInfoListFromPath(BaseServerDownloadingURL + "ResVer.txt", (bool success) =>
            {
                //服务器列表下载失败：本地列表和版本号都不变
                if (!success)
                {
                    // Copying the local version onto the server manager means a later
                    // SaveResUpdate keeps the local version unchanged.
                    serverBundleInfoMgr.m_Version = localBundleInfoMgr.m_Version;
                    if (afterCheckResUpdate != null)
                        afterCheckResUpdate(false);
                    return;
                }
                //对比本地的旧的版本信息和服务器的新版本信息
                List<string> bundles = new List<string>();//记录要更新的bundle
                List<BundleInfo> nowInfos = new List<BundleInfo>();//记录在用的新bundle

                //遍历服务器端的资源列表信息
                BundleInfo localInfo = null;
                //对比本地资源列表
                foreach (BundleInfo info in serverBundleInfoMgr.InfoList)
                {
                    //根据服务器端的资源列表在本地资源列表中找对比项
                    localInfo = localBundleInfoMgr.InfoList.Find(x => { return x.bundleName == info.bundleName; });
                    //如果资源包等级小于等于本地的包等级
                    if (info.packageLev <= localBundleInfoMgr.m_CurPackageLev)
                    {
                        //往现有列表中添加本次找到的服务器端的资源
                        nowInfos.Add(info);
                        //判断，如果在本地资源列表中没有找到服务器端的资源，或者hash或包等级不一致，则记录要更新
                        //注意这里添加的是bundleName
                        if (localInfo == null || !localInfo.hash.Equals(info.hash) || localInfo.packageLev != info.packageLev)
                        {
                            bundles.Add(info.bundleName);
                        }
                    }
                    else if (localInfo != null && localInfo.hash.Equals(info.hash))
                    {
                        nowInfos.Add(info);
                    }
                }



                //更新本地列表
                localBundleInfoMgr.InfoList = nowInfos;

                //如果本次要更新的资源的个数小于1
                if (bundles.Count <= 0)
                {
                    if (afterCheckResUpdate != null)
                        afterCheckResUpdate(false);
                    return;//已是最新
                }

                //启动下载
                //加载资源
                StartCoroutine(IE_LoadBundles(bundles, refreshPro, (bool hasLoadSomething) =>
                {
                    if (afterCheckResUpdate != null)
                        afterCheckResUpdate(hasLoadSomething);
                }, false, true));
            });
        }

        /// <summary>
        /// 资源更新完成，保存资源路径
        /// </summary>
        public void SaveResUpdate()
        {
            // The server version is copied and saved, so CheckResUpdate must have created
            // serverBundleInfoMgr first.
            localBundleInfoMgr.m_Version = serverBundleInfoMgr.m_Version;
            localBundleInfoMgr.SaveData(true);
        }


        IEnumerator IE_LoadManifest(Action<bool, bool> callback, bool isFirst)
        {
            // This caps Unity's bundle cache at 500 * 1024 * 1024 = 524,288,000 bytes.
            Caching.maximumAvailableDiskSpace = 500 * 1024 * 1024;
            //等待缓存可用
            yield return new WaitUntil(() => { return Caching.ready; });
            //加载manifest
            JABLoadManifestOperation o = LoadManifest();
            // Null means the manifest was already present, so there is nothing to wait for.
            if (o != null)
                yield return SingletonMono<JABMgr>.Inst.StartCoroutine(o);

            if (callback != null)
            {
                // The first argument tells the caller whether a manifest is now available. The
                // second passes through the first-package flag from Init.
                if (m_AssetBundleManifest != null)
                {
                    callback(true, isFirst);
                }
                else
                {
                    callback(false, isFirst);
                }
            }
        }


        JABLoadManifestOperation LoadManifest()
        {
            //如果Manifest文件已经有值了，那么什么检查都不做了
            if (m_AssetBundleManifest != null)
                return null;

            //这里加载平台包，也就是ios这个包
            //LoadAssetBundle这里必须要是平台名字的AB，因为别的都不知道bundle的名字
            LoadAssetBundle(CurPlatformName, true);
            // The operation is added even when the bundle request was refused during a pause.
            JABLoadManifestOperation request = new JABLoadManifestOperation(CurPlatformName, "AssetBundleManifest", typeof(AssetBundleManifest));
            m_InProgressOperations.Add(request);
            return request;
        }


        /// <summary>
        /// 切换场景的时候，转出bundle包
        /// </summary>
        public void UnloadAssetBundle(List<string> remainBundleNames)
        {
            StartOrPauseBackgroundDownload(false);
            m_BundleInfosToBackgroundLoad.Clear();
            // Every pending operation is cancelled and the queue and asset cache are cleared. WWWs
            // already downloading are not touched and keep running.
            for (int i = 0, iMax = m_InProgressOperations.Count; i < iMax; i++)
            {
                if (m_InProgressOperations[i] != null)
                    m_InProgressOperations[i].SetCancel();
            }
            m_InProgressOperations.Clear();
            m_ReadyLoadBundles.Clear();
            m_LoadedAssets.Clear();
            if (m_LoadedAssetBundles.Count <= 0)
                return;

            // The keep list is extended with each kept bundle's dependencies, variant-resolved, so
            // the bundles they need survive. The caller's list is changed by this.
            if (remainBundleNames != null)
            {
                string[] dependencies = null;
                for (int i = 0, iMax = remainBundleNames.Count; i < iMax; i++)
                {
                    dependencies = m_AssetBundleManifest.GetAllDependencies(remainBundleNames[i]);
                    if (dependencies != null && dependencies.Length > 0)
                    {
                        for (int j = 0, jMax = dependencies.Length; j < jMax; j++)
                        {
                            dependencies[j] = RemapVariantName(dependencies[j]);
                            if (!remainBundleNames.Contains(dependencies[j]))
                                remainBundleNames.Add(dependencies[j]);
                        }
                    }
                }
            }



            List<string> loadedKeys = new List<string>(m_LoadedAssetBundles.Keys);
            for (int i = 0, iMax = loadedKeys.Count; i < iMax; i++)
            {
                // With a null keep list nothing is unloaded, so null means keep every bundle.
                if (remainBundleNames != null && !remainBundleNames.Contains(loadedKeys[i]))
                    UnloadAssetBundle(loadedKeys[i]);
            }
        }

        /// <summary>
        /// 转出assetBundle包
        /// </summary>
        public void UnloadAssetBundle(string assetBundleName)
        {
            //不转出当前AssetBundle和还未加载完成的AssetBundle
            if (CurPlatformName.Equals(assetBundleName) || m_DownloadingWWWs.ContainsKey(assetBundleName) || !m_LoadedAssetBundles.ContainsKey(assetBundleName))
                return;
            // Unload(false) frees the bundle but leaves assets already loaded from it alive.
            AssetBundle bundle = null;
            if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle) && bundle != null)
            {
                bundle.Unload(false);
                bundle = null;
            }
            m_LoadedAssetBundles.Remove(assetBundleName);

        }

        public void DebugInfo()
        {
            Debug.Log("加载好的bundle数目:" + m_LoadedAssetBundles.Count);
            List<string> keys = new List<string>(m_LoadedAssetBundles.Keys);
            Debug.Log(SoltemexUtil.TArray2String(keys.ToArray(), ','));
        }




        /// <summary>
        /// 检查 兼容问题，hotfix中的接口
        /// </summary>
        /// <param name="assetBundleName"></param>
        /// <returns></returns>
        public bool IsBundleLoaded(string assetBundleName)
        {
            // True means the bundle has finished loading, either successfully or with an error.
            // Batch waiting depends on this meaning.
            if (m_DownloadingErrors.ContainsKey(assetBundleName) ||
                m_LoadedAssetBundles.ContainsKey(assetBundleName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取bundle加载进度
        /// </summary>
        public float GetBundleLoadProgress(string assetBundleName)
        {
            // 0 is returned for any bundle not downloading, including loaded or queued ones. A
            // finished or null WWW reports 1.
            if (!m_DownloadingWWWs.ContainsKey(assetBundleName))
                return 0;
            WWW w = m_DownloadingWWWs[assetBundleName];
            if (w == null || w.isDone)
                return 1;
            else
                return w.progress;
        }

        /// <summary>
        /// 获取下载好的ab包
        /// </summary>
        public AssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            // A recorded error ends the lookup with null and passes the error back to the caller.
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error))
                return null;

            AssetBundle bundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle == null)
                return null;

            // No dependencies are recorded, only the bundle itself is required.
            string[] dependencies = null;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return bundle;

            // Make sure all dependencies are loaded
            foreach (var dependency in dependencies)
            {
                AssetBundle dependencyBundle;
                // When a dependency has failed, the bundle is returned with error set to that
                // dependency's error, instead of waiting forever.
                if (m_DownloadingErrors.TryGetValue(dependency, out error))
                    return bundle;

                // Wait all the dependent assetBundles being loaded.
                m_LoadedAssetBundles.TryGetValue(dependency, out dependencyBundle);
                // Null means a dependency is still loading. Callers poll again later.
                if (dependencyBundle == null)
                    return null;
            }

            return bundle;
        }

        /// <summary>
        /// 重命名变体..替换assetBundleName
        /// </summary>
        string RemapVariantName(string assetBundleName)
        {
            // Without a manifest there are no variants to check, so the name is returned as it is.
            if (m_AssetBundleManifest == null)
                return assetBundleName;

            //拿到所有带变体的AssetBundle名字
            string[] bundlesWithVariant = m_AssetBundleManifest.GetAllAssetBundlesWithVariant();

            // Get base bundle name
            string baseName = assetBundleName.Split('.')[0];

            int bestFit = int.MaxValue;
            int bestFitIndex = -1;
            // Loop all the assetBundles with variant to find the best variant assetBundle.
            for (int i = 0; i < bundlesWithVariant.Length; i++)
            {
                string[] curSplit = bundlesWithVariant[i].Split('.');
                string curBaseName = curSplit[0];
                string curVariant = curSplit[1];

                //查找name匹配的变体，如果name不一致则不处理
                if (curBaseName != baseName)
                    continue;

                //取索引最小的变体进行匹配
                int found = System.Array.IndexOf(m_ActiveVariants, curVariant);

                // If there is no active variant found. We still want to use the first
                if (found == -1)
                    found = int.MaxValue - 1;

                if (found < bestFit)
                {
                    bestFit = found;
                    bestFitIndex = i;
                }
            }

            if (bestFit == int.MaxValue - 1)
            {
                Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " + bundlesWithVariant[bestFitIndex]);
            }


            //判断找到的变体索引号是否不等于-1,若果不等于-1，则返回处理后的变体名字
            if (bestFitIndex != -1)
                return bundlesWithVariant[bestFitIndex];

            // A name that has no variant bundles comes back unchanged.
            return assetBundleName;
        }
    }
}
