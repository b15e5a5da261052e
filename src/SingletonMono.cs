/*
 * Gives each subclass one shared instance. Inst creates a GameObject carrying the component on
 * first use. Awake assigns the static field to the instance that woke last, so a later instance of
 * the same type replaces the earlier one as Inst.
 */
using UnityEngine;

namespace Soltemex
{
    public class SingletonMono<T> : MonoBehaviour where T : SingletonMono<T>, new()
    {
        static T m_Inst;

        //唯一实例，第一次使用时创建
        public static T Inst
        {
            get
            {
                if (m_Inst == null)
                    m_Inst = new GameObject(typeof(T).Name).AddComponent<T>();
                return m_Inst;
            }
        }

        protected virtual void Awake()
        {
            m_Inst = (T)this;
        }
    }
}
