/*
 * Base class that gives each MonoBehaviour subclass T one lazily found instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
	private static T _mInstance;
	protected static Singleton<T> mInstance
	{
		get
		{
			// On first access the scene is searched. A single match is adopted and renamed after
			// T. Several matches are all destroyed and an error is logged. With none left, a new
			// GameObject holding T is created and kept across scene loads.
			if(!_mInstance) {
				T[] managers = FindObjectsOfType(typeof(T)) as T[];
				if(managers.Length > 0)
				{
					if(managers.Length == 1)
					{
						_mInstance = managers[0];
							_mInstance.gameObject.name = typeof(T).Name;
						return _mInstance;
					}
					Debug.LogError("You have more than one " + typeof(T).Name + " in the scene. You only need 1, it's a singleton!");
					foreach(T manager in managers)
						Destroy(manager.gameObject); //delete all
				}
				GameObject singleton = new GameObject(typeof(T).Name, typeof(T));
				_mInstance = singleton.GetComponent<T>();
				DontDestroyOnLoad(singleton);
			}
			return _mInstance;
		}
		set{ _mInstance = (T)value; }
    } 
} 
