using UnityEngine;

namespace Calveno
{
    /// <summary>
    /// Component singleton: Instance finds or creates a GameObject named after T that holds the
    /// component, keeps it across scene loads and calls Init once.
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = GameObject.Find(typeof(T).Name);
                    if (go == null)
                    {
                        go = new GameObject(typeof(T).Name);
                    }
                    T instance = go.GetComponent<T>();
                    if (instance == null)
                    {
                        instance = go.AddComponent<T>();
                    }
                    DontDestroyOnLoad(go);
                    _instance = instance;
                    CalveNo.Track(() => Destroy(go), () => _instance = null);
                    instance.Init();
                }
                return _instance;
            }
        }

        protected abstract void Init();

        public virtual bool Startup(params object[] values)
        {
            return true;
        }
    }
}
