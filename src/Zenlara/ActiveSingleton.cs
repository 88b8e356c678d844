/*
 * Holds one static instance of T per closed generic type: each component's Start sets it when no
 * other object holds it, and the instance's OnDestroy clears it. Callers read instance, or check ready first to
 * avoid getting null.
 */
using UnityEngine;

namespace Zenlara {
	/** An active singleton is a singleton that requires the instance-bearing object to always be active. This allows
	 *  offloading of initialization to Start () calls.
	 */
	public class ActiveSingleton<T> : MonoBehaviour where T : MonoBehaviour {
		protected static T _instance = null;

		public static T instance {
			get {
				lock (_lock) {
					return _instance;
				}
			}
		}

		public static bool ready {
			get {
				return (_instance != null);
			}
		}

		private static object _lock = new object();

		protected virtual void Start () {
			lock (_lock) {
				if (_instance != null && _instance.gameObject != gameObject) {
					Debug.LogError ("[ActiveSingleton] Another instance of " + typeof(T) + " is already active!");
				} else {
					// FindObjectsOfType returns only active objects, so the stored instance is
					// whichever active T Unity lists first, not necessarily this component.
					var instances = FindObjectsOfType (typeof(T));

					if (instances.Length > 0) {
						_instance = instances [0] as T;
					}
				}
			}
		}

		protected virtual void OnDestroy () {
			lock (_lock) {
				if (_instance == this) {
					_instance = null;
				}
			}
		}
	}
}
