/*
 * Returns one cached WaitForSeconds per duration, so repeated waits of the same length reuse a
 * single object. The cache is keyed by the exact float value and is never emptied.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SoltemexCoroutine
{
    public static class Yielders
    {
        //每个时长只缓存一个WaitForSeconds
        static Dictionary<float, WaitForSeconds> m_WaitForSeconds = new Dictionary<float, WaitForSeconds>();

        public static WaitForSeconds GetWaitForSeconds(float seconds)
        {
            WaitForSeconds wait = null;
            if (!m_WaitForSeconds.TryGetValue(seconds, out wait))
            {
                wait = new WaitForSeconds(seconds);
                m_WaitForSeconds.Add(seconds, wait);
            }
            return wait;
        }
    }
}
