/*
 * Connects AdColony video zones to the ad provider interface. The constructor registers the result
 * callback and configures the SDK with whichever interstitial and rewarded zones are given, and
 * each zone flag gates the matching show and readiness calls. Rewarded results return through
 * OnV4VCResult, which forwards them with the handler and data saved by the last ShowRewarded. The
 * AdColony class here has empty methods, and its availability checks return false.
 */
using UnityEngine;
using System.Collections.Generic;

internal class AdColony
{
	/// <summary>
	/// A single static slot that receives success, name and amount; assigning it replaces any
	/// earlier listener.
	/// </summary>
	public static System.Action<bool, string, int> OnV4VCResult;

	public static void Configure(string _dummyver, string _dummyappid, string[] _ids)
	{
	}

	public static void ShowVideoAd(string _dummy)
	{
	}

	public static bool IsVideoAvailable(string _dummy)
	{
		return false;
	}

	public static bool IsV4VCAvailable(string _dummy)
	{
		return false;
	}

	public static void ShowV4VC(bool _bool, string _dummy)
	{
	}

	public static int GetV4VCAmount(string _dummy)
	{
		return 0;
	}
}

namespace Zenlara.Ads
{
	public class AdcolonyProvider : IAdProvider
	{
		private const string _TAG = "[AdColony] ";
		private bool m_Intersticial;
		private bool m_Rewarded;
		private RewardedCallback m_RewardedHandler;
		private object m_RewardData;

		private string m_InterZone;
		private string m_RewardZone;

		private bool m_AutoCache = true;

		public AdcolonyProvider(string _AppID, string _InterstitialZone, string _RewardZone)
		{
			// Without an App ID nothing is registered and both zone flags stay false, so this
			// provider never reports ready.
			if (string.IsNullOrEmpty(_AppID))
			{
				Debug.LogWarning(_TAG + "Disabled: no App Id");
				return;
			}
			
			AdColony.OnV4VCResult = OnV4VCResult;

			List<string> IDs = new List<string>();

			if (!string.IsNullOrEmpty(_InterstitialZone))
			{
				IDs.Add(_InterstitialZone);
				m_Intersticial = true;
			}
			m_InterZone = _InterstitialZone;

			if (!string.IsNullOrEmpty(_RewardZone))
			{
				IDs.Add(_RewardZone);
				m_Rewarded = true;
			}
			m_RewardZone = _RewardZone;

			// Configure runs only if at least one zone is set; for example, only a reward zone
			// gives a one-element ID list.
			if (IDs.Count > 0)
			{
				AdColony.Configure(Application.version, _AppID, IDs.ToArray());
			}
		}

		public void CacheInterstitial()
		{
		}

		public void ShowInterstitial()
		{
			if (!m_Intersticial)
				return;

			AdColony.ShowVideoAd(m_InterZone);
		}

		public bool IsInterstitialReady()
		{
			return m_Intersticial && AdColony.IsVideoAvailable(m_InterZone);
		}

		public void CacheRewarded()
		{
		}

		public void ShowRewarded(RewardedCallback _Handler, object _Data)
		{
			if (!m_Rewarded)
				return;

			// Stored before the availability check so OnV4VCResult can answer the right caller;
			// they are kept even if no video shows.
			m_RewardedHandler = _Handler;
			m_RewardData = _Data;

			if (AdColony.IsV4VCAvailable(m_RewardZone))
				AdColony.ShowV4VC(true, m_RewardZone);
		}

		public bool IsRewardedReady()
		{
			return m_Rewarded && AdColony.IsV4VCAvailable(m_RewardZone);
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

		/// <summary>
		/// Calls the handler saved by the last ShowRewarded, which must have been set before any
		/// result arrives.
		/// </summary>
		private void OnV4VCResult(bool success, string name, int amount)
		{
			m_RewardedHandler(success, name, amount, m_RewardData);
		}

		/// <summary>
		/// Fetches the manager's ADCOLONY provider and returns its reward zone's amount, or 0
		/// without a reward zone. ExplicitStart must have run first.
		/// </summary>
		public static int GetRewardedValue()
		{
			AdcolonyProvider provider = Singleton<AdManager_AutoShow>.Instance.GetProvider(AdManager_AutoShow.AdProvider.ADCOLONY) as AdcolonyProvider;
			if (provider.m_Rewarded)
			{
				return AdColony.GetV4VCAmount(provider.m_RewardZone);
			}

			return 0;
		}
	}
}
