/// <summary>
/// Lazily creates one instance of T on first Instance() call; T may be a MonoBehaviour, which is
/// then found in the scene or put on a new GameObject named "_" + type name.
/// </summary>
public class Singleton<T> where T : class
{
    private static T		sm_Instance;
	private static readonly object	sm_Lock = new object();

	// Singleton must be base-constructable by sub-classes
	public Singleton()
	{
		// Ensure that a singleton is only constructed if one doesn't already exist.
		if (Singleton <T>.sm_Instance != null)
		{
			throw new System.Exception("[Singleton] -- Attempting to create multiple instances of " + typeof(T));
		}
	}

	// Proper lock construct for accessing the singleton
	public static T Instance()
	{
		// Double-checked lock: the outer test skips locking once created, the inner test stops two
		// threads that both saw null from creating twice.
		if (Singleton<T>.sm_Instance == null)
		{
			lock(sm_Lock)
			{
				if(Singleton<T>.sm_Instance == null)
				{
					// Reached when CreateInstance (or a constructor or OnCreateInstance it runs)
					// calls Instance() for the same T on the same thread; the lock is re-entrant,
					// so without this it would recurse.
					if(Initializing == true)
					{
						throw new System.Exception("[Singleton] -- Making an Instance call of Type<" + typeof(T) + "> while Initializing the singleton GameObject.");
					}
					
					// After a failed creation, a DestroyInstance-free quit, or OnApplicationQuit,
					// Instance() returns null instead of recreating; Initialized stays true only
					// if the stored instance was later nulled some other way.
					if(Initialized == true || HasError == true || ShuttingDown == true)
					{
						return null;
					}
					
					// Start initializing--if this is wanted at all costs, spin yield in a while loop.
					Initializing = true;

					// A throwing creation sets HasError for good, so every later call returns null
					// rather than retrying; Initializing is cleared either way.
					try
					{
						sm_Instance = CreateInstance();
						Initialized = true;
					}
					catch
					{
						HasError = true;
						throw;
					}
					finally
					{
						Initializing = false;
					}
				}
			}
		}
		
		// May be null here when an earlier branch returned null or creation produced no object.
		return sm_Instance;
	}

	/// <summary>
	/// Throws unless the given object is exactly the stored instance; meant to be called from the
	/// instance itself.
	/// </summary>
	public static void VerifyCreate(T a_instance)
	{
		// Ensure that a singleton is only constructed if one doesn't already exist.
		if (sm_Instance == null)
		{
			throw new System.Exception("[Singleton -- Error Verifying Instance of " + typeof(T) + ". Instance value is null.");
		}
			
		if (sm_Instance != a_instance)
		{
			throw new System.Exception("[Singleton -- Error Verifying Instance of " + typeof(T) + ". Instance of static [" + sm_Instance + "] is not the same as this instance [" + a_instance + "].");
		}
	}

	/// <summary>
	/// Only the current instance can clear the slot; passing any other object is ignored. HasError
	/// and ShuttingDown are not reset.
	/// </summary>
	public static void DestroyInstance(T a_instance)
	{
		if (sm_Instance != null && a_instance == sm_Instance)
		{
			sm_Instance = null;
			Initialized = false;
			Initializing = false;
		}
	}

	public static void OnApplicationQuit()
	{
		ShuttingDown = true;
	}

	#region Properties

	public static bool HasInstance
	{
		get { return sm_Instance != null; }
	}

	protected static bool Initialized
	{
		private set;
		get;
	}

	/// <summary>
	/// Is true in between the call to Instance and the end of the CreateInstance call in Instance().
	/// As long as it's true, the Instance call will only be initializing the singleton, nothing is done afterwards.
	/// If the singleton depends on another singleton, the instance must be stored as a variable or called to Instance() afterwards.
	/// </summary>
	public static bool Initializing
	{
		private set;
		get;
	}

	public static bool ShuttingDown
	{
		private set;
		get;
	}

	protected static bool HasError
	{
		private set;
		get;
	}

	#endregion


	#region Private Functions

	// Locates a TObject in the scene.  Useful for when transitioning between scenes
	// Will return null if we don't find any.
	private static T FindTObjectInScene(System.Type a_pType)
	{
		System.Collections.Generic.List<UnityEngine.MonoBehaviour> pList = new System.Collections.Generic.List<UnityEngine.MonoBehaviour>();

		// FindObjectsOfTypeAll also returns inactive and asset objects, so only those active in
		// the hierarchy count.
		UnityEngine.Object[] pObjList = UnityEngine.Resources.FindObjectsOfTypeAll(a_pType);
		foreach (UnityEngine.MonoBehaviour pMB in pObjList)
		{
			if (pMB.gameObject != null && pMB.gameObject.activeInHierarchy == true)
			{
				pList.Add(pMB);
			}
		}

		// Edge condition: Check if there is a GameObject notated for this singleton that doesn't have the component. If so, destroy it--this could happen if there is a remainder gameobject from a seed prefab
		UnityEngine.GameObject pGameObject = UnityEngine.GameObject.Find("_" + typeof(T).Name);
		// A leftover object with the singleton's name but no component is destroyed so the
		// creation below does not end up with two same-named objects.
		if (pGameObject != null)
		{
			UnityEngine.MonoBehaviour pMonoBehaviour = pGameObject.GetComponent(a_pType) as UnityEngine.MonoBehaviour;
			if (pMonoBehaviour == null)
			{
				UnityEngine.Object.DestroyImmediate(pGameObject);
			}
		}

		// More than one active object of the type is treated as an error, listing each with its
		// instance ID.
		if (pList.Count > 1)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("[Singleton] -- Multiple Singleton Objects Error! " + pList.Count + " objects of type " + typeof(T) + " found loaded.\n");
			foreach (UnityEngine.MonoBehaviour pMB in pList)
			{
				sb.Append(pMB + " instanceID= " + pMB.GetInstanceID() + "\n");
			}
			
			throw new System.Exception(sb.ToString());
		}

		return (pList.Count == 1) ? pList[0] as T : null;
	}

    private static T CreateCustomSingleton(System.Type a_pType)
    {
        T returnValue = null;
        // if the type inherits from singleton, it has its own create function.
        System.Reflection.MethodInfo method = a_pType.FindMethod("CreateSingleton", System.Reflection.BindingFlags.Public
                                                                                    | System.Reflection.BindingFlags.NonPublic
                                                                                    | System.Reflection.BindingFlags.Static);
        if (method != null)
        {
            returnValue = method.Invoke(null, null) as T;
        }
        return returnValue;
    }

    private static T CreateMonoSingleton(System.Type a_pType)
    {
        // An object already in the scene is reused as is and is not passed to
        // ConfigureMonoSingleton, so its hide flags and scene-load behaviour stay untouched.
        T returnValue = FindTObjectInScene(a_pType);
        if (returnValue == null)
        {
            returnValue = CreateCustomSingleton(a_pType);

            // ok, create a default monobehavior singleton
            if (returnValue == null)
            {
                UnityEngine.GameObject pSingleton = new UnityEngine.GameObject("_" + typeof(T).Name);
                returnValue = pSingleton.AddComponent(a_pType) as T;
            }

            ConfigureMonoSingleton(returnValue, a_pType);
        }
        return returnValue;
    }

    private static T CreateTSingleton(System.Type a_pType)
    {
        T returnValue = CreateCustomSingleton(a_pType);
        if (returnValue == null)
        {
            returnValue = System.Activator.CreateInstance(a_pType) as T;
        }
        return returnValue;
    }

    protected static T CreateInstance()
	{
        // The concrete type created may be a type derived from T, not T itself.
        System.Type type = typeof(T).FindDerivedType();
        T returnValue = null;

		if (type.IsSubclassOf(typeof(UnityEngine.MonoBehaviour)))
		{
            returnValue = CreateMonoSingleton(type);
		}
        else
        {
            returnValue = CreateTSingleton(type);
		}

        // call OnCreateInstance, this is an extension method for the singletons of the type
        System.Reflection.MethodInfo pCallback = type.FindMethod("OnCreateInstance", System.Reflection.BindingFlags.Public 
                                                              | System.Reflection.BindingFlags.NonPublic 
                                                              | System.Reflection.BindingFlags.Instance);

        // OnCreateInstance runs after sm_Instance is still null, so calling Instance() from it
        // hits the Initializing check and throws.
        if (pCallback != null)
        {
            pCallback.Invoke(returnValue, null);
        }

        return returnValue;
	}

	private static void ConfigureMonoSingleton(T a_instance, System.Type a_pType)
	{
        UnityEngine.MonoBehaviour instance = a_instance as UnityEngine.MonoBehaviour;
        UnityEngine.GameObject pGameObject = instance.gameObject;
        // Default hides the object and keeps it out of saving; a public GetSingletonHideFlags
        // instance method overrides this.
        UnityEngine.HideFlags hideflags = UnityEngine.HideFlags.HideAndDontSave;

        // see if instance type has hideflag override
        System.Reflection.MethodInfo pMethod = a_pType.FindMethod("GetSingletonHideFlags", System.Reflection.BindingFlags.Public
                                                                                         | System.Reflection.BindingFlags.Instance);
        if (pMethod != null)
        {
            hideflags = (UnityEngine.HideFlags)pMethod.Invoke(a_instance, null);
        }

        pGameObject.hideFlags = hideflags;

        // see if we are don't destroy on load
        bool isDestroyOnLoad = false;

        pMethod = a_pType.FindMethod("GetSingletonDestroyOnLoad", System.Reflection.BindingFlags.Public
                                                                | System.Reflection.BindingFlags.Instance);
        if (pMethod != null)
        {
            isDestroyOnLoad = (bool)pMethod.Invoke(a_instance, null);
        }

        // Kept across scene loads unless GetSingletonDestroyOnLoad returns true.
        if (!isDestroyOnLoad)
        {
            UnityEngine.Object.DontDestroyOnLoad(pGameObject);
        }
	}

    #endregion
}
