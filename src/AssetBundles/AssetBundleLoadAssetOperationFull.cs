/*
 * Loads one named asset of a given type from a bundle once AssetBundleManager holds that bundle.
 * Update polls the manager each tick until the bundle appears, then starts an async load. IsDone
 * and GetAsset then report that request, and GetAsset gives null before it completes or when the
 * asset isn't a T.
 */
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
	{
		string				m_AssetBundleName;
		string				m_AssetName;
		System.Type			m_Type;
		protected AssetBundleRequest	m_Request = null;

		public AssetBundleLoadAssetOperationFull (string bundleName, string assetName, System.Type type)
		{
			m_AssetBundleName = bundleName;
			m_AssetName = assetName;
			m_Type = type;
		}

		public override T GetAsset<T> ()
		{
			if (m_Request != null && m_Request.isDone)
				return m_Request.asset as T;
			return null;
		}

		// Returns true while the bundle isn't loaded yet, false once the asset is requested.
		public override bool Update ()
		{
			if (m_Request != null)
				return false;

			LoadedAssetBundle bundle = AssetBundleManager.GetLoadedAssetBundle (m_AssetBundleName);
			if (bundle == null)
				return true;

			m_Request = bundle.m_AssetBundle.LoadAssetAsync (m_AssetName, m_Type);
			return false;
		}

		public override bool IsDone ()
		{
			return m_Request != null && m_Request.isDone;
		}
	}
}
