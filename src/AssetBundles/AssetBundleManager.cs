/*
 * Keeps loaded asset bundles by name and ticks their pending load operations. Initialize creates a
 * manager object kept across scene loads if none is found, loads the manifest bundle from
 * BundleFolder unless it is held already, and queues an operation to read the manifest. Operations
 * find their bundle through GetLoadedAssetBundle.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AssetBundles
{
	public class AssetBundleManager : MonoBehaviour
	{
		// The folder the bundles are loaded from.
		public static string BundleFolder = string.Empty;

		public static AssetBundleManifest AssetBundleManifestObject;

		static Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle> ();
		static List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation> ();

		public static LoadedAssetBundle GetLoadedAssetBundle (string assetBundleName)
		{
			LoadedAssetBundle bundle;
			// TryGetValue leaves null for a name that isn't held, so null means not loaded.
			m_LoadedAssetBundles.TryGetValue (assetBundleName, out bundle);
			return bundle;
		}

		// Loads the manifest bundle and returns the operation that reads its manifest.
		public static AssetBundleLoadManifestOperation Initialize (string manifestAssetBundleName)
		{
			if (FindObjectOfType<AssetBundleManager> () == null)
			{
				GameObject go = new GameObject ("AssetBundleManager");
				go.AddComponent<AssetBundleManager> ();
				DontDestroyOnLoad (go);
			}

			// A manifest bundle already held isn't loaded twice. A failed load is only logged, and
			// the operation is still queued and returned.
			if (GetLoadedAssetBundle (manifestAssetBundleName) == null)
			{
				AssetBundle bundle = AssetBundle.LoadFromFile (System.IO.Path.Combine (BundleFolder, manifestAssetBundleName));
				if (bundle != null)
					m_LoadedAssetBundles[manifestAssetBundleName] = new LoadedAssetBundle (bundle);
				else
					Debug.LogError ("[AssetBundleManager] Can't load bundle " + manifestAssetBundleName + " from " + BundleFolder);
			}

			AssetBundleLoadManifestOperation operation = new AssetBundleLoadManifestOperation (manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest));
			m_InProgressOperations.Add (operation);
			return operation;
		}

		// Ticks each operation until its Update says it needs no more.
		void Update ()
		{
			// i moves on only past an operation that is kept. RemoveAt shifts the next operation
			// into slot i, so none is skipped.
			for (int i = 0; i < m_InProgressOperations.Count;)
			{
				if (m_InProgressOperations[i].Update ())
					i++;
				else
					m_InProgressOperations.RemoveAt (i);
			}
		}
	}
}
