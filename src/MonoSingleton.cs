using UnityEngine;

/// <summary>
/// A MonoBehaviour of which one instance serves the app: Instance finds it in the loaded scenes or
/// creates it on a new GameObject that lives across scene loads. Once the app is quitting
/// (applicationIsQuitting) no new instance is made and Instance is null.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static bool applicationIsQuitting = false;

    private static T _instance;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }

            // Unity's overloaded == makes a destroyed instance compare equal to null, so the
            // instance is looked up again or recreated here.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    _instance = go.AddComponent<T>();
                    // Only a GameObject created here is kept across scene loads; an instance found
                    // in a scene is not marked.
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }
}
