/*
 * Implements the ad provider interface with no effect: each readiness check returns false, caching
 * and showing do nothing, and ShowRewarded immediately calls the handler with failure, an empty
 * name and zero amount.
 */
using UnityEngine;

namespace Zenlara.Ads
{
	public class AppodealProvider : IAdProvider
	{
		/// <summary>
		/// The app key is not used.
		/// </summary>
		public AppodealProvider(string _AppKey)
		{
		}
		
		public void CacheInterstitial()
		{
		}
		
		public void CacheNonSkippableVideo()
		{
		}
		
		public void CacheRewarded()
		{
		}
		
		public void CacheSkippableVideo()
		{
		}
		
		public bool IsInterstitialReady()
		{
			return false;
		}
		
		public bool IsNonSkippableVideoReady()
		{
			return false;
		}
		
		public bool IsRewardedReady()
		{
			return false;
		}
		
		public bool IsSkippableVideoReady()
		{
			return false;
		}
		
		public void ShowInterstitial()
		{
		}
		
		public void ShowNonSkippableVideo()
		{
		}
		
		public void ShowRewarded(RewardedCallback _Handler, object _Data)
		{
				_Handler(false, string.Empty, 0, _Data);
		}

		public void ShowSkippableVideo()
		{
		}
	}
}
