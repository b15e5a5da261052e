/*
 * Joins an array's elements with a single separator; for example, {1,2,3} with ',' gives "1,2,3".
 */
namespace Soltemex
{
    public class SoltemexUtil
    {
        //用分隔符把数组连成字符串
        public static string TArray2String<T>(T[] array, char separator)
        {
            return string.Join(separator, array);
        }
    }
}
