/*
 * Plain data with no logic: a queued bundle's name and two flags.
 */
namespace Soltemex
{
    //等待加载队列中的bundle参数
    public class ReadyLoadBundle
    {
        public string bundleName;
        public bool fromLocalPath;
        public bool tryUnload;
    }
}
