using UnityEngine;

namespace Zenlara
{
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T m_Instance;

		// The T already in the scene, else a new object holding a T, kept across scenes.
		public static T Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = FindObjectOfType<T>();

					if (m_Instance == null)
					{
						GameObject Holder = new GameObject(typeof(T).Name);
						m_Instance = Holder.AddComponent<T>();
						DontDestroyOnLoad(Holder);
					}
				}

				return m_Instance;
			}
		}
	}
}
