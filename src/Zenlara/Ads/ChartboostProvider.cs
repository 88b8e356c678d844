/// <summary>
/// Connects Chartboost interstitials to the ad provider interface, caching, showing and checking
/// them at the default location. The Chartboost class here has empty methods, and hasInterstitial
/// returns false. The provider constructor passes m_AutoCache, which is never assigned here and so
/// is false, before creating the SDK. Rewarded calls answer the handler at once with failure, and
/// the other video kinds report not ready.
/// </summary>
internal class Chartboost
{
	public static void setAutoCacheAds(bool _dummy)
	{
	}

	public static void Create()
	{
	}

	public static void cacheInterstitial(string _dummy)
	{
	}

	public static void showInterstitial(string _dummy)
	{
	}

	public static bool hasInterstitial(string _dummy)
	{
		return false;
	}
}

internal class CBLocation
{
	public static readonly string Default = string.Empty;
}

namespace Zenlara.Ads
{
	public class ChartboostProvider : IAdProvider
	{
		private bool m_AutoCache;
		

		public ChartboostProvider()
		{
			Chartboost.setAutoCacheAds(m_AutoCache);
			Chartboost.Create();
		}
		
		public void CacheInterstitial()
		{
			if (m_AutoCache)
				return;

			Chartboost.cacheInterstitial(CBLocation.Default);
		}
		
		public void ShowInterstitial()
		{
			Chartboost.showInterstitial(CBLocation.Default);
		}

		public bool IsInterstitialReady()
		{
			return Chartboost.hasInterstitial(CBLocation.Default);
		}

		public void CacheRewarded()
		{

		}
		
		public void ShowRewarded(RewardedCallback _Handler, object _Data)
		{
			_Handler(false, string.Empty, 0, _Data);
		}
		
		public bool IsRewardedReady()
		{			
			return false;
		}

		public void CacheNonSkippableVideo()
		{
		}
		
		public void ShowNonSkippableVideo()
		{
		}

		public bool IsNonSkippableVideoReady()
		{
			return false;
		}

		public void CacheSkippableVideo()
		{
		}

		public void ShowSkippableVideo()
		{
		}

		public bool IsSkippableVideoReady()
		{
			return false;
		}
	}
}
