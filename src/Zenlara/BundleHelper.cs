using System.Collections;
using UnityEngine;

namespace Zenlara
{
	// Runs routines on a hidden object kept across scenes, for code that has no MonoBehaviour of its own.
	public class BundleHelper : MonoBehaviour
	{
		private static BundleHelper m_Runner;

		public static new Coroutine StartCoroutine(IEnumerator _Routine)
		{
			if (m_Runner == null)
			{
				GameObject Holder = new GameObject("BundleHelper");
				DontDestroyOnLoad(Holder);
				m_Runner = Holder.AddComponent<BundleHelper>();
			}

			return ((MonoBehaviour)m_Runner).StartCoroutine(_Routine);
		}
	}
}
