/*
 * One bundle's entry in the version list: its name, hash and package level.
 */
namespace Soltemex
{
    //版本列表中一个bundle的信息
    public class BundleInfo
    {
        public string bundleName;
        public string hash;
        //bundle所属的包等级
        public int packageLev;
    }
}
