/*
 * Loads a list of scenes additively, skipping any scene whose paired object name is already found
 * in the hierarchy, and draws a full-screen percentage with OnGUI meanwhile. The first Update
 * starts the Load coroutine through BundleHelper. When every scene is handled, LoadingDone
 * destroys the listed objects, marks the state DONE and invokes the method named in Callback, and
 * Update then deactivates this object. LoadSync does the same work without yielding.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenlara
{
	public class AsyncLoader : MonoBehaviour
	{
		public enum ELoadState
		{
			INVALID,
			LOADING,
			DONE
		}

		public string[] Scenes;
		/// <summary>
		/// Object names paired with Scenes by index; an empty entry or a shorter array means that
		/// scene always loads.
		/// </summary>
		public string[] DontLoadIfObject;
		/// <summary>
		/// Expected as GameObject::Script::Method; any parts past the third are ignored.
		/// </summary>
		public string Callback;
		public GameObject[] DestroyOnComplete;
		public string LoadingTextUID = "loading";
		public bool UseOnGUI = true;

		private int m_SceneIndex;
		private float m_Percent;
		private ELoadState m_LoadingState;
		private GUISkin m_Skin;

		public float percent
		{
			get
			{
				return m_Percent;
			}
		}

		public ELoadState state
		{
			get
			{
				return m_LoadingState;
			}
		}

		void Start()
		{
			if (UseOnGUI)
			{
				try
				{
					// Falls back to the default skin if loading or casting the game skin throws.
					m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinGame"));
				}
				catch
				{
					m_Skin = (GUISkin)Instantiate(Resources.Load("UISkinDefault"));
				}

				GUITools.PrepareSkin(ref m_Skin);
				m_Skin.label.normal.textColor = new Color(1.0f, 1.0f, 1.0f);
				m_Skin.label.alignment = TextAnchor.MiddleCenter;
			}

			if (Scenes == null || Scenes.Length == 0)
			{
				Debug.LogError("Please specify a few scenes to load");
			}

			// A length mismatch is only logged; NeedLoad still reads only indices inside the
			// array.
			if (Scenes != null && DontLoadIfObject != null && DontLoadIfObject.Length != 0 && DontLoadIfObject.Length != Scenes.Length)
			{
				Debug.LogError("When using DontLoadIfObject, please specify an array as large as the Scenes one");
			}
		}

		void Update()
		{
			// The state moves to LOADING before the coroutine starts, so later frames don't start
			// it again.
			if (m_LoadingState == ELoadState.INVALID)
			{
				m_LoadingState = ELoadState.LOADING;
				BundleHelper.StartCoroutine(Load());
			}

			if (m_LoadingState == ELoadState.DONE)
			{
				gameObject.SetActive(false);
			}
		}

		void OnGUI()
		{
			if (!UseOnGUI || m_LoadingState != ELoadState.LOADING)
				return;

			GUI.skin = m_Skin;
			Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
			GUI.Box(screenRect, string.Empty, m_Skin.FindStyle("Grey75"));
			GUI.Label(screenRect, LocalisedText.Instance.Get(LoadingTextUID) + (int)(m_Percent * 100.0f) + "%");
		}

		private bool NeedLoad(int _Id)
		{
			if (DontLoadIfObject != null && _Id < DontLoadIfObject.Length)
			{
				string objectName = DontLoadIfObject[_Id];
				if (!string.IsNullOrEmpty(objectName) && GameObject.Find(objectName) != null)
					return false;
			}

			return true;
		}

		private IEnumerator Load()
		{
			while (Scenes != null && Scenes.Length > 0 && m_SceneIndex < Scenes.Length)
			{
				if (NeedLoad(m_SceneIndex))
				{
					AsyncOperation operation = SceneManager.LoadSceneAsync(Scenes[m_SceneIndex], LoadSceneMode.Additive);
					while (!operation.isDone)
					{
						// Blends the current scene's progress into the whole: with 4 scenes, index
						// 1 at progress 0.5 gives (0.5 + 1) / 4 = 0.375.
						m_Percent = (operation.progress + m_SceneIndex) / Scenes.Length;
						yield return operation;
					}
				}

				++m_SceneIndex;
				// Skipped scenes count as done too, so the percentage still reaches 1 at the end.
				m_Percent = (float)m_SceneIndex / Scenes.Length;
			}

			LoadingDone();
		}

		private void LoadSync()
		{
			if (Scenes != null && Scenes.Length > 0)
			{
				for (int i = 0; i < Scenes.Length; ++i)
				{
					if (NeedLoad(i))
						SceneManager.LoadScene(Scenes[i], LoadSceneMode.Additive);
				}
			}

			LoadingDone();
		}

		private void LoadingDone()
		{
			if (DestroyOnComplete != null)
			{
				foreach (GameObject toDestroy in DestroyOnComplete)
				{
					Destroy(toDestroy);
				}
			}

			m_LoadingState = ELoadState.DONE;

			if (string.IsNullOrEmpty(Callback))
				return;

			// Empty segments are dropped, so "A::::B::C" still yields three parts.
			string[] path = Callback.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
			if (path.Length < 3)
			{
				Debug.LogError("Please specify full path to method: GameObject::Script::Method");
				return;
			}

			GameObject target = GameObject.Find(path[0]);
			if (target == null)
			{
				Debug.LogError("Could not find GameObject " + path[0]);
				return;
			}

			// Finds the component by its type name; if it is absent, an error is logged.
			MonoBehaviour script = (MonoBehaviour)target.GetComponent(path[1]);
			if (script == null)
			{
				Debug.LogError("Could not find Script " + path[1] + " on GameObject " + path[0]);
				return;
			}

			// Calls the named method on that component with no delay, looked up by name.
			script.Invoke(path[2], 0.0f);
		}
	}
}
