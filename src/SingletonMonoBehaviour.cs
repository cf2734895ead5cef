/*
 * Gives each component type T one shared instance, reached through instance and kept across scene
 * loads. The static fields are separate for each closed generic type, so every T has its own
 * instance, while the quit flag lives in the non-generic SingletonTeardown and is shared by all of
 * them. The K policy decides whether asking for instance may find or create the component;
 * otherwise only an object whose Awake has run registers it. Awake registers the first copy,
 * OnDestroy and DestroySelf clear it, and OnApplicationQuit stops further creation.
 */
using UnityEngine;

//-------------------------
// ICreateOnRequest 
//-------------------------
public interface ICreateOnRequest
{
    bool ShouldCreate();
}

//-------------------------
// CreateOnRequest 
//-------------------------
public class CreateOnRequest : ICreateOnRequest
{
    public bool ShouldCreate()
    {
        return true;
    }
}

//-------------------------
// DontCreateOnRequest 
//-------------------------
public class DontCreateOnRequest : ICreateOnRequest
{
    public bool ShouldCreate()
    {
        return false;
    }
}

//-------------------------
// SingletonMonoBehaviour
//-------------------------
public class SingletonMonoBehaviour<T, K> : MonoBehaviour
    where T : SingletonMonoBehaviour<T, K>
	where K : ICreateOnRequest, new()
{
    protected virtual bool IsDontDestroyOnLoad() { return true; }
    protected virtual bool IsOrganizedInHeriarchy() { return true; }

    //-------------------------
    // Data 
    //-------------------------
    private static T sInstance;
    /// <summary>
    /// Created lazily on the first EnsureExists call, since K only needs a parameterless
    /// constructor.
    /// </summary>
    private static K sCreateOnRequestBehavior;
    //-------------------------
    // Properties 
    //-------------------------
    public static bool exists
    {
        // Never creates anything, which makes it suitable for cleanup code.
        get { return sInstance != null && !SingletonTeardown.sIsApplicationQuitting; }
    }

    public static T instance
    {
        get
        {
            if (SingletonTeardown.sIsApplicationQuitting)
            {
                Debug.LogError("Application is quiting, but something is still calling .instance on a singleton, " +
                               "which is going to return null. Use .exists before .instance on cleanup code");
            }
            else
            {
                EnsureExists();
            }

            return sInstance;
        }
    }

    //-------------------------
    // SingletonMonoBehaviour functions to access the instance 
    //-------------------------
    public static void EnsureExists() 
    {
        // Does nothing after quitting has started, so no new GameObject is spawned during
        // teardown.
        if (sInstance == null && !SingletonTeardown.sIsApplicationQuitting)
        {
            if (sCreateOnRequestBehavior == null)
            {
                sCreateOnRequestBehavior = new K();
            }

            if (sCreateOnRequestBehavior.ShouldCreate())
            {
                // Reuses a T already in the scene before creating a new one.
                sInstance = FindObjectOfType(typeof(T)) as T;
                if (sInstance == null)
                {
                    string behaviorName = typeof(T).ToString();
                    GameObject go = new GameObject(behaviorName);
                    // AddComponent runs Awake right away, which also registers the instance and
                    // sets up persistence and parenting.
                    sInstance = go.AddComponent<T>();
                }
            }
        }
    }

    public void DestroySelf()
    {
        if (SingletonTeardown.sIsApplicationQuitting) return;
        // The static is cleared first so instance cannot return an object that is being destroyed.
        sInstance = null;
        DestroyObject(gameObject);
    }

    public virtual void OnApplicationQuit()
	{
		SingletonTeardown.sIsApplicationQuitting = true;
	}

	// A Singleton's Awake method may get called multiple times if there are multiple
	// versions of the same class in the scene. No singleton should depend on an Awake 
    // method getting called before from another Singleton
    public virtual void Awake()
    {
        // Any singleton waking clears the shared flag, which lets every singleton type be created
        // again.
        SingletonTeardown.sIsApplicationQuitting = false;
        
        if (this.IsDontDestroyOnLoad())
        {
            // Don't let the instance go when we load a new scene
            DontDestroyOnLoad(gameObject);
        }

        if (this.IsOrganizedInHeriarchy() && this.IsDontDestroyOnLoad())
        {
            // Organize singletons in the heirarchy
            GameObject singletonsParent = GameObject.Find("/Singletons");
            if (singletonsParent == null)
            {
                singletonsParent = new GameObject("Singletons");
            }
            // The parent must persist too; otherwise, unloading the scene would destroy it and
            // every singleton reparented under it.
            DontDestroyOnLoad(singletonsParent);

            transform.SetParent(singletonsParent.transform);
        }

        // Take the sInstance if no instance has been set yet
        if (sInstance == null)
        {
            // A later duplicate keeps running but is not registered, so instance keeps returning
            // the first one.
            sInstance = this as T;
        }
    }

    public virtual void OnDestroy()
    {
		// Only the registered copy clears the static, so destroying a duplicate leaves the real
		// instance in place.
		if( sInstance == this )
		{
			sInstance = null;
		}
	}
	
}

public static class SingletonTeardown
{
    /// <summary>
    /// Set true by any singleton's OnApplicationQuit, and read by every singleton type.
    /// </summary>
    public static bool sIsApplicationQuitting = false;
}
