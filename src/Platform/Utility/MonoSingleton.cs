using UnityEngine;

namespace Platform.Utility
{
    /// <summary>
    /// Base for any class that uses the singleton pattern and requires access to Unity methods (such as InvokeRepeating, or for manager-type logic requiring updates) 
    /// Usage: 
    ///     public class MyClass : MonoSingleton&lt;MyClass&gt;
    ///     {
    ///     }
    /// </summary>
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        /// <summary>
        /// All state lives in Singleton&lt;T&gt;; this component only forwards to it.
        /// </summary>
        public static bool HasInstance
        {
            get { return Singleton<T>.HasInstance; }
        }

        public static bool ShuttingDown
        {
            get { return Singleton<T>.ShuttingDown; }
        }

        /// <summary>
        /// When true, the GameObject is destroyed at once on quit, after the singleton has been
        /// told the application is quitting.
        /// </summary>
        protected abstract bool DestroyGameObjectOnQuit { get; }
        
        public static T Instance
        {
            get
            {
                return Singleton<T>.Instance();
            }
        }

        /// Various areas of code create instances of singletons (GameObjects will lazily instantiate thier singleton objects when then are requested), however, inspector references in the scene may have been created
        /// with the expectation that the object already existed.  To fix this, we need scene loads to check those references and repair them.
        public void VerifyCreate()
        {
            Singleton<T>.VerifyCreate(this as T);
        }

        /// <summary>
        /// Skipped while Singleton&lt;T&gt; is building the instance itself, so construction does
        /// not reenter. A component placed in the scene forces the instance to exist and is then
        /// checked against it.
        /// </summary>
        protected virtual void Awake()
        {
            if (!Singleton<T>.Initializing)
            {
                if (!HasInstance)
                {
                    Singleton<T>.Instance();
                }

                VerifyCreate();
            }
        }

        protected virtual void OnApplicationQuit()
        {
            Singleton<T>.OnApplicationQuit();

            if (DestroyGameObjectOnQuit)
            {
                DestroyImmediate(gameObject);
            }
        }

        /// <summary>
        /// Passes this component in, so Singleton&lt;T&gt; can judge whether the one being
        /// destroyed is the live instance.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Singleton<T>.DestroyInstance(this as T);
        }
    }
}
