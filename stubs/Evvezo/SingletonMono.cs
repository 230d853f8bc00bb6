// Evvezo utilities stand-in: a MonoBehaviour singleton base of our own.
using UnityEngine;

namespace Evvezo.Utils
{
    /// <summary>instance is the live one (null until one wakes); Instance finds one in the scene or creates it.</summary>
    public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>();
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null) instance = this as T;
        }
    }
}
