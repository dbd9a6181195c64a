using UnityEngine;

/// <summary>
/// A MonoBehaviour made on first use and kept across scene loads.
/// </summary>
public class UnitySingleton<T> : MonoBehaviour where T : UnitySingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                instance = go.AddComponent<T>();
                instance.SingletonInit();
            }
            return instance;
        }
    }

    public virtual void SingletonInit()
    {
    }
}
