namespace Fox
{
    /// <summary>
    /// A scene component with one instance. Instance is looked up lazily, since subclasses declare
    /// their own Awake.
    /// </summary>
    public class Singleton<T> : FoxBase where T : FoxBase
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }
    }
}
