/*
 * Implements IAdProvider with no behaviour: the constructor ignores its arguments, the cache and
 * show calls do nothing, and every readiness check returns false.
 */
namespace Zenlara.Ads {
	public class AdDealsProvider : IAdProvider {
		public static int RewardedVideoValue = 10;

		public AdDealsProvider(string _AppId, string _AppSecret) {
		}

		public void CacheInterstitial() {
		}

		public void CacheNonSkippableVideo() {
		}

		public void CacheRewarded() {
		}

		public void CacheSkippableVideo() {
		}

		/// <summary>
		/// Because every readiness check here returns false, AdManager's fallback scans never pick
		/// this provider, though AdManager still calls its Show methods when it is the current key
		/// for that ad type.
		/// </summary>
		public bool IsInterstitialReady() {
			return false;
		}

		public bool IsNonSkippableVideoReady() {
			return false;
		}

		public bool IsRewardedReady() {
			return false;
		}

		public bool IsSkippableVideoReady() {
			return false;
		}

		public void ShowInterstitial() {
		}

		public void ShowNonSkippableVideo() {
		}

		public void ShowRewarded(RewardedCallback _Handler, object _Data) {
		}

		public void ShowSkippableVideo() {
		}
	}
}
