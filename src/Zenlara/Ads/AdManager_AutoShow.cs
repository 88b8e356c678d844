/*
 * Chooses among three ad providers for interstitial and rewarded ads, with a cooldown after each
 * ad shown. ExplicitStart builds the provider list in AdProvider enum order, marks the manager
 * ready and asks each provider to cache. Until then, the show and readiness calls do nothing or
 * return false. Show calls prefer the current provider and fall back to the first ready one. After
 * a show, the next preferred provider is picked at random from the others, and Update counts both
 * cooldowns down by frame time.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenlara;

namespace Zenlara.Ads
{
	public class AdManager_AutoShow : Singleton<AdManager_AutoShow>
	{
		/// <summary>
		/// Indexed by casting an AdProvider to int, so the order built in ExplicitStart must match
		/// the enum order.
		/// </summary>
		private List<IAdProvider> m_Providers;
		/// <summary>
		/// Seconds of cooldown set after an interstitial is shown; exposed through
		/// minimumSecondsBetweenInterstitial.
		/// </summary>
		private float m_MiniumSecondsBetweenInterstitial = 90.0f;
		/// <summary>
		/// Seconds left before the next ad of each kind; Update lowers them every frame, and any
		/// value at or below zero means allowed.
		/// </summary>
		private float m_InterstitialCD;
		private float m_RewardedCD;

		private float m_MinimumSecondsBetweenRewarded = 10.0f;

		public enum AdProvider
		{
			CHARTBOOST,
			ADMOB,
			ADCOLONY,
			COUNT
		}
		/// <summary>
		/// Scratch lists reused to hold the candidates when the next preferred provider is picked.
		/// </summary>
		private List<AdProvider> m_ProviderInterRandomizer = new List<AdProvider>();
		private List<AdProvider> m_ProviderRewardRandomizer = new List<AdProvider>();
		/// <summary>
		/// Preferred provider for the next ad; the readiness checks may switch it to another ready
		/// provider.
		/// </summary>
		private AdProvider m_CurrentInterProvider;
		private AdProvider m_CurrentRewardProvider;

		private bool m_Ready;

		public float minimumSecondsBetweenInterstitial
		{
			set
			{
				m_MiniumSecondsBetweenInterstitial = value;
			}
			get
			{
				return m_MiniumSecondsBetweenInterstitial;
			}
		}

		/// <summary>
		/// Each non-empty AdMob or AdColony ID only logs an error; initialization still goes on.
		/// </summary>
		public void ExplicitStart(string _AdmobInterID, string _AdColonyAppID, string _AdColonyInterZone, string _AdColonyRewardZone)
		{
			{
				if(!string.IsNullOrEmpty(_AdmobInterID)){
					Debug.LogError("An AdMob ID is specified, but _ADMOB not defined!");
				}
			}
			{
				if(!string.IsNullOrEmpty(_AdColonyAppID)){
					Debug.LogError("An AdColony ID is specified, but _ADCOLONY not defined!");
				}
			}

			// Guarded so that repeated calls keep the first provider list and IDs.
			if (!m_Ready)
			{
				m_Providers = new List<IAdProvider>()
				{
					new ChartboostProvider()
					,new AdmobProvider(_AdmobInterID)
					,new AdcolonyProvider(_AdColonyAppID, _AdColonyInterZone, _AdColonyRewardZone)
				};


				m_CurrentInterProvider = AdProvider.CHARTBOOST;
				// The first interstitial is held back 3 seconds after start, while rewarded ads
				// may show at once.
				m_InterstitialCD = 3.0f;
				m_CurrentRewardProvider = AdProvider.ADCOLONY;
				m_RewardedCD = 0.0f;
				m_Ready = true;
				CacheInterstitial();
				CacheRewarded();
			}
		}

		public void CacheInterstitial()
		{
			if (m_Ready)
			{
				foreach(IAdProvider provider in m_Providers)
				{
					if (!provider.IsInterstitialReady())
						provider.CacheInterstitial();
				}
			}
		}

		public void ShowInterstitial()
		{
			if (m_Ready && m_InterstitialCD <= 0)
			{
				IAdProvider provider = null;
				// The bounds check keeps COUNT, or any value past the list, from indexing out of
				// range.
				if ((int)m_CurrentInterProvider < m_Providers.Count && m_Providers[(int)m_CurrentInterProvider].IsInterstitialReady())
				{
					provider = m_Providers[(int)m_CurrentInterProvider];
				}

				if (provider == null)
				{
					for (int i = 0; i < m_Providers.Count; ++i)
					{
						if (m_Providers[i].IsInterstitialReady())
						{
							m_CurrentInterProvider = (AdProvider)i;
							provider = m_Providers[i];
							break;
						}
					}
				}

				if (provider != null)
				{
					provider.ShowInterstitial();

					m_ProviderInterRandomizer.Clear();
					// Candidates are every enum value below COUNT except the one just used, so
					// with three values the next preference is one of the other two with equal
					// odds. Random.Range with int arguments excludes the upper bound.
					for (int i = 0; i < (int)AdProvider.COUNT; ++i)
					{
						if (i != (int)m_CurrentInterProvider)
							m_ProviderInterRandomizer.Add((AdProvider)i);
					}

					m_CurrentInterProvider = m_ProviderInterRandomizer[Random.Range(0, m_ProviderInterRandomizer.Count)];
					// The cooldown starts only after an ad was shown; with no ready provider, the
					// next call simply tries again.
					m_InterstitialCD = m_MiniumSecondsBetweenInterstitial;
				}
			}
		}

		void Update()
		{
			m_InterstitialCD -= Time.deltaTime;
			m_RewardedCD -= Time.deltaTime;
		}

		/// <summary>
		/// Besides answering, this may switch the current provider to the first ready one, so a
		/// following ShowInterstitial uses it directly.
		/// </summary>
		public bool IsInterstitialReady()
		{
			if (!m_Ready || m_InterstitialCD > 0)
				return false;

			IAdProvider provider = null;
			if ((int)m_CurrentInterProvider < m_Providers.Count)
			{
				provider = m_Providers[(int)m_CurrentInterProvider];
			}

			if (provider == null)
				return false;
				
			if (!provider.IsInterstitialReady()){
				for (int i = 0; i < m_Providers.Count; ++i)
				{
					if (m_Providers[i].IsInterstitialReady())
					{
						m_CurrentInterProvider = (AdProvider)i;
						return true;
					}
				}

				return false;
			}
			else
			{
				return true;
			}
		}

		public bool IsRewardedReady()
		{
			if (!m_Ready || m_RewardedCD > 0)
				return false;

			IAdProvider provider = null;
			if ((int)m_CurrentRewardProvider < m_Providers.Count)
			{
				provider = m_Providers[(int)m_CurrentRewardProvider];
			}

			if (provider == null)
				return false;
					
			if (!provider.IsRewardedReady())
			{
				for (int i = 0; i < m_Providers.Count; ++i)
				{
					if (m_Providers[i].IsRewardedReady())
					{
						m_CurrentRewardProvider = (AdProvider)i;
						return true;
					}
				}

				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Unlike CacheInterstitial there is no ready check, so ExplicitStart must already have
		/// built the provider list.
		/// </summary>
		public void CacheRewarded()
		{
			foreach(IAdProvider provider in m_Providers)
			{
				if (!provider.IsRewardedReady())
					provider.CacheRewarded();
			}
		}

		/// <summary>
		/// The handler and data go to the chosen provider, which calls the handler itself. When the
		/// cooldown or readiness blocks the show, the handler is never called.
		/// </summary>
		public void ShowRewarded(RewardedCallback _Handler, object _Data)
		{
			if (!m_Ready || m_RewardedCD > 0)
				return;
					
			IAdProvider provider = null;
			if ((int)m_CurrentRewardProvider < m_Providers.Count && m_Providers[(int)m_CurrentRewardProvider].IsRewardedReady())
			{
				provider = m_Providers[(int)m_CurrentRewardProvider];
			}

			if (provider == null)
			{
				for (int i = 0; i < m_Providers.Count; ++i)
				{
					if (m_Providers[i].IsRewardedReady())
					{
						m_CurrentRewardProvider = (AdProvider)i;
						provider = m_Providers[i];
						break;
					}
				}
			}

			if (provider != null)
			{
				provider.ShowRewarded(_Handler, _Data);

				m_ProviderRewardRandomizer.Clear();
				for (int i = 0; i < (int)AdProvider.COUNT; ++i)
				{
					if (i != (int)m_CurrentRewardProvider)
						m_ProviderRewardRandomizer.Add((AdProvider)i);
				}

				m_CurrentRewardProvider = m_ProviderRewardRandomizer[Random.Range(0, m_ProviderRewardRandomizer.Count)];
				m_RewardedCD = m_MinimumSecondsBetweenRewarded;
			}
		}

		/// <summary>
		/// Returns the provider at the enum's index, or null for COUNT or any value past the list.
		/// </summary>
		public IAdProvider GetProvider(AdProvider _Provider)
		{
			for (int i = 0; i < m_Providers.Count; ++i)
			{
				if ((int)_Provider == i)
				return m_Providers[i];
			}

			return null;
		}
	}
}
