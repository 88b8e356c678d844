/*
 * Connects AdMob interstitials to the ad provider interface. CacheInterstitial replaces any
 * previous ad object with a new one and loads it with a request carrying three test-device
 * entries, and showing and readiness depend on that object reporting loaded. Rewarded calls answer
 * the handler at once with failure, and the other video kinds report not ready. In the
 * InterstitialAd and AdRequest classes here, the methods have empty bodies, IsLoaded returns false
 * and Build returns null.
 */
using UnityEngine;

namespace Zenlara.Ads
{
	internal class InterstitialAd
	{
		public InterstitialAd(string _dummy)
		{
		}

		public void Destroy()
		{
		}

		public void LoadAd(AdRequest.Builder _dummy)
		{
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}
	}

	internal class AdRequest
	{
		public static readonly string TestDeviceSimulator = string.Empty;

		public class Builder
		{
			public void AddTestDevice(string _dummy)
			{
			}

			public AdRequest.Builder Build()
			{
				return null;
			}
		}
	}

	public class AdmobProvider : IAdProvider
	{
		private const string _TAG = "[Admob] ";

		private InterstitialAd m_Interstitial;

		private string m_InterstitialID;

		public AdmobProvider(string _InterstitialID)
		{
			// A missing ID only warns; CacheInterstitial then returns early, so no ad object is
			// ever created.
			if (string.IsNullOrEmpty(_InterstitialID))
			{
				Debug.LogWarning(_TAG + "No intersticial ID");
			}
			m_InterstitialID = _InterstitialID;
		}

		public void CacheInterstitial()
        {
			if (string.IsNullOrEmpty(m_InterstitialID))
				return;

			// Create an interstitial.
			if (m_Interstitial != null)
				m_Interstitial.Destroy();

			// The previous object is destroyed first, so repeated cache calls keep only one
			// InterstitialAd alive.
			m_Interstitial = new InterstitialAd(m_InterstitialID);
			// Create an empty ad request.
			AdRequest.Builder request = new AdRequest.Builder();
			request.AddTestDevice(AdRequest.TestDeviceSimulator);
			request.AddTestDevice("TEST_DEVICE_ID_1");
			request.AddTestDevice("TEST_DEVICE_ID_2");

			// Load the interstitial with the request.
			m_Interstitial.LoadAd(request.Build());
		}

		public void ShowInterstitial()
		{
			// Shows only a loaded ad; otherwise the call does nothing.
			if (m_Interstitial != null && m_Interstitial.IsLoaded())
				m_Interstitial.Show();
		}

		public bool IsInterstitialReady()
		{
			if (m_Interstitial == null)
				return false;

			return m_Interstitial.IsLoaded();
		}

		public void CacheRewarded()
		{
		}

		public void ShowRewarded(RewardedCallback _Handler, object _Data)
		{
			// Answers at once with success false, an empty name and amount 0, passing the caller's
			// data back.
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
