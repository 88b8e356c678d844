/*
 * Loads an AssetBundleManifest through the base asset operation and, once its request finishes,
 * stores it on AssetBundleManager.
 */
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
	{
		public AssetBundleLoadManifestOperation(string bundleName, string assetName, System.Type type) : base(bundleName, assetName, type) { }

		public override bool Update()
		{
			base.Update();

            // We need to load the manifest using asynchronous loading utility.
            if (m_Request != null && m_Request.isDone)
            {
                AssetBundleManager.AssetBundleManifestObject = GetAsset<AssetBundleManifest>();
                // Returns true while m_Request is null or still loading, and false once the
                // manifest has been stored.
                return false;
            }
            return true;
        }
    }
}
