/*
 * Load operations that can be yielded from a coroutine: MoveNext keeps the coroutine waiting until
 * IsDone reports true, and Current is always null. The simulation variant is complete from the
 * start and returns the object it was given.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace AssetBundles
{
	public abstract class AssetBundleLoadOperation : IEnumerator
	{
		public abstract bool Update ();
		public abstract bool IsDone ();

		#region IEnumerator implementation

		public object Current {
			get {
				return null;
			}
		}

		public bool MoveNext ()
		{
			return !IsDone ();
		}

		public void Reset ()
		{
		}
		#endregion
	}
	
	public abstract class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
	{
		public abstract T GetAsset<T> () where T : UnityEngine.Object;
	}

	public class AssetBundleLoadAssetOperationSimulation : AssetBundleLoadAssetOperation
	{
		UnityEngine.Object	m_SimulatedObject;

		public AssetBundleLoadAssetOperationSimulation(UnityEngine.Object simulatedObject)
		{
			m_SimulatedObject = simulatedObject;
		}

		public override T GetAsset<T> ()
		{
			// Returns null when the stored object is not a T.
			return m_SimulatedObject as T;
		}

		public override bool Update ()
		{
			return false;
		}

		public override bool IsDone ()
		{
			return true;
		}
	}
}
