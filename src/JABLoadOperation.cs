/*
 * Base class for loads that depend on a bundle. Update is called each frame and keeps returning
 * true while the bundle is still downloading. On the first frame the bundle is available, it
 * starts the subclass's request once. IsDone counts a cancelled operation, a download error or a
 * finished or absent request as done. MoveNext returns the inverse of IsDone, so a coroutine that
 * yields the operation waits until then.
 */
using UnityEngine;
using System.Collections;

namespace Soltemex
{
    /// <summary>
    /// 加载操作：等bundle(连同依赖)加载好后发出请求，协程可以等待它完成
    /// </summary>
    public abstract class JABLoadOperation : IEnumerator
    {
        protected string m_AssetBundleName;
        protected AsyncOperation m_Request;
        protected bool m_Cancel = false;
        string m_DownloadingError;
        bool m_Started = false;

        protected JABLoadOperation(string assetBundleName)
        {
            m_AssetBundleName = assetBundleName;
        }

        /// <summary>
        /// Current is always null, so whoever runs this enumerator only polls MoveNext.
        /// </summary>
        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        //取消的操作算作已完成，不给出资源
        public void SetCancel()
        {
            m_Cancel = true;
        }

        /// <summary>
        /// 每帧调用，返回false表示不再需要调用
        /// </summary>
        public bool Update()
        {
            // Once the request is started or the operation is cancelled, Update has nothing left
            // to do.
            if (m_Started || m_Cancel)
                return false;
            AssetBundle bundle = SingletonMono<JABMgr>.Inst.GetLoadedAssetBundle(m_AssetBundleName, out m_DownloadingError);
            if (bundle == null)
            {
                // No bundle and no error means the download is still in progress, so Update must
                // be called again next frame.
                if (m_DownloadingError == null)
                    return true;
                Debug.LogError("加载失败：bundle=" + m_AssetBundleName + "," + m_DownloadingError);
                // The error stays stored and m_Started stays false, so IsDone reports done without
                // any request having been made.
                return false;
            }
            m_Started = true;
            m_Request = StartRequest(bundle);
            return false;
        }

        //bundle加载好以后发出的请求，可以为null
        protected abstract AsyncOperation StartRequest(AssetBundle bundle);

        public virtual bool IsDone()
        {
            if (m_Cancel || (!m_Started && m_DownloadingError != null))
                return true;
            // StartRequest may return null, and a null request counts as finished as soon as it is
            // started.
            return m_Started && (m_Request == null || m_Request.isDone);
        }
    }
}
