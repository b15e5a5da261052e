/*
 * Keeps a bundle version list in memory and moves it between text and file. A manager made with a
 * save path reads its saved file at once. A manager made with an empty path, the server list, is
 * filled only by LoadInfoListFromPath, which downloads the text on a coroutine of the JABMgr
 * singleton. Each parse replaces the whole list. ChangeOrAddData edits one entry by name and can
 * write the list back through SaveData, in the same format Parse reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Soltemex
{
    /// <summary>
    /// bundle版本列表，读写ResVer.txt：
    /// 第一行 版本号,包等级；之后每行 bundle名,hash,包等级
    /// </summary>
    public class BundleInfoMgr
    {
        const string FileName = "ResVer.txt";

        /// <summary>
        /// Both m_Version and m_CurPackageLev stay at these defaults until a list with a first line
        /// is parsed.
        /// </summary>
        public string m_Version = "";
        public int m_CurPackageLev = 0;
        List<BundleInfo> m_InfoList = new List<BundleInfo>();
        public List<BundleInfo> InfoList { get { return m_InfoList; } set { m_InfoList = value; } }

        //本地存储地址，为空时(服务器列表)不读也不存
        string m_SavePath;
        string SaveFile { get { return Path.Combine(m_SavePath, FileName); } }

        public BundleInfoMgr(string savePath)
        {
            m_SavePath = savePath;
            // A save path with no file yet leaves the list empty, because ParseFile reads only an
            // existing file.
            if (!string.IsNullOrEmpty(m_SavePath))
                ParseFile(SaveFile);
        }

        /// <summary>
        /// 首次启动(本地还没有存储列表)时，用包内StreamingAssets的列表作为本地列表
        /// </summary>
        public bool CheckFirstPackage()
        {
            // Returns true and reads the packaged list only when nothing has been saved yet. The
            // list is not written here, so it stays unsaved until SaveData runs.
            if (File.Exists(SaveFile))
                return false;
            // With the Android platform this reads <streamingAssetsPath>/Android/ResVer.txt.
            ParseFile(Path.Combine(Application.streamingAssetsPath, JABUtil.CurPlatform.ToString(), FileName));
            return true;
        }

        /// <summary>
        /// 下载版本列表，成功回调true，失败回调false
        /// </summary>
        public void LoadInfoListFromPath(string url, Action<bool> callback)
        {
            SingletonMono<JABMgr>.Inst.StartCoroutine(IE_LoadInfoList(url, callback));
        }

        IEnumerator IE_LoadInfoList(string url, Action<bool> callback)
        {
            WWW www = new WWW(url);
            yield return www;
            // A null error means the download succeeded. On failure the previous list is kept
            // unchanged, and the callback below still runs, with false.
            bool success = www.error == null;
            if (success)
                Parse(www.text);
            else
                Debug.LogError("版本列表下载失败：" + url + "," + www.error);
            www.Dispose();
            if (callback != null)
                callback(success);
        }

        void ParseFile(string path)
        {
            if (File.Exists(path))
                Parse(File.ReadAllText(path));
        }

        void Parse(string text)
        {
            // Every parse starts a new list. On empty text the list ends up empty while m_Version
            // and m_CurPackageLev keep their old values.
            m_InfoList = new List<BundleInfo>();
            // TrimEntries also strips a '\r' from CRLF files. RemoveEmptyEntries drops blank
            // lines, so the trailing '\n' that SaveData writes adds no entry.
            string[] lines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                // Worked example: the first line "2,0" gives version "2" and level 0, and
                // "hero,2b,0" gives bundle hero with hash 2b at level 0. A line with too few
                // fields throws IndexOutOfRangeException, and a level that is not a number makes
                // int.Parse throw.
                string[] parts = lines[i].Split(',');
                if (i == 0)
                {
                    m_Version = parts[0];
                    m_CurPackageLev = int.Parse(parts[1]);
                    continue;
                }
                BundleInfo info = new BundleInfo();
                info.bundleName = parts[0];
                info.hash = parts[1];
                info.packageLev = int.Parse(parts[2]);
                m_InfoList.Add(info);
            }
        }

        /// <summary>
        /// 替换同名bundle的信息，没有则添加；save为true时立即保存
        /// </summary>
        public void ChangeOrAddData(BundleInfo info, bool save)
        {
            //服务器列表中没有的bundle(如平台包)不记录
            if (info == null)
                return;
            // Entries match by name only. A match is replaced in place, keeping its position, and
            // a new name is appended at the end.
            int index = m_InfoList.FindIndex(x => { return x.bundleName == info.bundleName; });
            if (index >= 0)
                m_InfoList[index] = info;
            else
                m_InfoList.Add(info);
            if (save)
                SaveData(false);
        }

        /// <summary>
        /// 保存列表，log为true时打出保存的路径
        /// </summary>
        public void SaveData(bool log)
        {
            // A list with no save path, such as the server list, is never written.
            if (string.IsNullOrEmpty(m_SavePath))
                return;
            StringBuilder sb = new StringBuilder();
            sb.Append(m_Version).Append(',').Append(m_CurPackageLev).Append('\n');
            foreach (BundleInfo info in m_InfoList)
                sb.Append(info.bundleName).Append(',').Append(info.hash).Append(',').Append(info.packageLev).Append('\n');
            File.WriteAllText(SaveFile, sb.ToString());
            if (log)
                Debug.Log("版本列表已保存：" + SaveFile);
        }
    }
}
