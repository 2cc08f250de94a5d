namespace Calveno
{
    /// <summary>
    /// Plain singleton: Instance is made on first use and remembered by CalveNo, whose Dispose
    /// disposes it so that the next Instance is a fresh one.
    /// </summary>
    public abstract class Singleton<T> where T : Singleton<T>, new()
    {
        private static readonly object _lock = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                        CalveNo.Track(_instance.Dispose, () =>
                        {
                            lock (_lock)
                            {
                                _instance = null;
                            }
                        });
                    }
                    return _instance;
                }
            }
        }

        public abstract void Dispose();
    }
}
