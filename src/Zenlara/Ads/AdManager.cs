/*
 * Routes interstitial, skippable, non-skippable and rewarded ad requests across a dictionary of
 * IAdProvider instances keyed by the AdProvider enum. ExplicitStart must run first: until m_Ready
 * is set, every cache call returns early, every query returns false and every show does nothing.
 * Each ad type keeps its own current-provider key. A readiness query may move that key to the
 * first ready provider, and each show moves it to a random other registered provider for next
 * time. m_ProviderRandomizer is one scratch list reused by all four show methods.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenlara.Ads {
	public class AdManager : Singleton<AdManager> {
		/// <summary>
		/// APPODEAL and ADDEALS are given explicit values 0 and 1, so they share keys with
		/// CHARTBOOST and ADMOB, ADCOLONY is 2, and COUNT becomes 2. The rotation loops therefore
		/// only try keys 0 and 1.
		/// </summary>
		public enum AdProvider {
			CHARTBOOST,
			ADMOB,
			ADCOLONY,
			APPODEAL = 0,
			ADDEALS = 1,
			COUNT
		}

		public string AppodealAppKey;
		public string AdDealsAppId;
		public string AdDealsAppSecret;

		/// <summary>
		/// Stays null until ExplicitStart creates it; a provider can only be used once it is stored
		/// under its enum key here.
		/// </summary>
		private Dictionary<AdManager.AdProvider, IAdProvider> m_Providers;

		/// <summary>
		/// These keys default to enum value 0, so before any query or show each ad type starts with
		/// the provider registered under key 0.
		/// </summary>
		private AdProvider m_CurrentInterProvider;
		private AdProvider m_CurrentSkippableVideoProvider;
		private AdProvider m_CurrentNonSkippableVideoProvider;
		private AdProvider m_CurrentRewardProvider;
		private bool m_Ready;

		private List<AdManager.AdProvider> m_ProviderRandomizer = new List<AdManager.AdProvider>();

		/// <summary>
		/// Repeat calls return at once, so the dictionary and any providers in it are not replaced
		/// after the first successful start.
		/// </summary>
		public void ExplicitStart() {
			if (m_Ready) {
				return;
			}

			m_Providers = new Dictionary<AdProvider, IAdProvider> ();
			m_Providers.Add (AdProvider.APPODEAL, new AppodealProvider (AppodealAppKey));
			m_Providers.Add (AdProvider.ADDEALS, new AdDealsProvider (AdDealsAppId, AdDealsAppSecret));
			m_Ready = true;

			CacheInterstitial ();
			CacheRewarded ();
			CacheNonSkippablevideo ();
			CacheSkippablevideo ();
		}

		/// <summary>
		/// Asks every registered provider, not just the current one, to cache an interstitial if it
		/// has none ready. This gives the fallback scans in IsInterstitialReady and
		/// ShowInterstitial something to find.
		/// </summary>
		public void CacheInterstitial () {
			if(!m_Ready) {
				return;
			}

			foreach (var provider in m_Providers.Values) {
				if (!provider.IsInterstitialReady ()) {
					provider.CacheInterstitial ();
				}
			}
		}

		/// <summary>
		/// Same pattern as CacheInterstitial, for non-skippable video.
		/// </summary>
		public void CacheNonSkippablevideo () {
			if(!m_Ready) {
				return;
			}

			foreach (var provider in m_Providers.Values) {
				if (!provider.IsNonSkippableVideoReady ()) {
					provider.CacheNonSkippableVideo ();
				}
			}
		}

		public void CacheSkippablevideo () {
			if(!m_Ready) {
				return;
			}

			foreach (var provider in m_Providers.Values) {
				if (!provider.IsSkippableVideoReady ()) {
					provider.CacheSkippableVideo ();
				}
			}
		}

		public void CacheRewarded() {
			if(!m_Ready) {
				return;
			}

			foreach (var provider in m_Providers.Values) {
				if (!provider.IsRewardedReady ()) {
					provider.CacheRewarded ();
				}
			}
		}

		/******************QUIRY******************/

		public bool IsInterstitialReady() {
			// Checks the current provider first. If it is not ready, the method scans all
			// providers in dictionary order and moves m_CurrentInterProvider to the first ready
			// one, so a true result means ShowInterstitial will use a ready provider.
			if(!m_Ready) {
				return false;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentInterProvider)) {
				provider = m_Providers [m_CurrentInterProvider];
			}

			// When the current key is not registered, the method returns false without scanning,
			// unlike ShowInterstitial, which scans in that case.
			if (provider == null) {
				return false;
			}

			if (!provider.IsInterstitialReady ()) {
				foreach (var p in m_Providers) {
					if (p.Value.IsInterstitialReady ()) {
						m_CurrentInterProvider = p.Key;
						return true;
					}
				}
			} else {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same logic as IsInterstitialReady, but it reads and updates
		/// m_CurrentNonSkippableVideoProvider.
		/// </summary>
		public bool IsNonSkippableVideoReady() {
			if(!m_Ready) {
				return false;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentNonSkippableVideoProvider)) {
				provider = m_Providers [m_CurrentNonSkippableVideoProvider];
			}

			if (provider == null) {
				return false;
			}

			if (!provider.IsNonSkippableVideoReady ()) {
				foreach (var p in m_Providers) {
					if (p.Value.IsNonSkippableVideoReady ()) {
						m_CurrentNonSkippableVideoProvider = p.Key;
						return true;
					}
				}
			} else {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same logic as IsInterstitialReady, but it reads and updates
		/// m_CurrentSkippableVideoProvider.
		/// </summary>
		public bool IsSkippableVideoReady() {
			if(!m_Ready) {
				return false;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentSkippableVideoProvider)) {
				provider = m_Providers [m_CurrentSkippableVideoProvider];
			}

			if (provider == null) {
				return false;
			}

			if (!provider.IsSkippableVideoReady ()) {
				foreach (var p in m_Providers) {
					if (p.Value.IsSkippableVideoReady ()) {
						m_CurrentSkippableVideoProvider = p.Key;
						return true;
					}
				}
			} else {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same logic as IsInterstitialReady, but it reads and updates m_CurrentRewardProvider.
		/// </summary>
		public bool IsRewardedReady() {
			if(!m_Ready) {
				return false;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentRewardProvider)) {
				provider = m_Providers [m_CurrentRewardProvider];
			}

			if (provider == null) {
				return false;
			}

			if (!provider.IsRewardedReady ()) {
				foreach (var p in m_Providers) {
					if (p.Value.IsRewardedReady ()) {
						m_CurrentRewardProvider = p.Key;
						return true;
					}
				}
			} else {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the current provider whenever it is registered and does not check that it is ready.
		/// Call IsInterstitialReady first so the current key points at a ready provider. The
		/// ready-scan below runs only when the key is unregistered.
		/// </summary>
		public void ShowInterstitial() {
			if(!m_Ready) {
				return;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentInterProvider)) {
				provider = m_Providers [m_CurrentInterProvider];
			}

			if (provider == null) {
				foreach (var p in m_Providers) {
					if (p.Value.IsInterstitialReady ()) {
						m_CurrentInterProvider = p.Key;
						provider = p.Value;
						break;
					}
				}
			}

			if (provider != null) {
				provider.ShowInterstitial ();

				// For example, with providers under keys 0 and 1 and current key 0, the loop over
				// i < 2 adds only 1, so the next interstitial uses key 1. With a single registered
				// provider the list stays empty and the key is unchanged.
				m_ProviderRandomizer.Clear ();

				int count = (int)AdProvider.COUNT;
				for(int i = 0; i < count; i++) {
					if(i != (int)m_CurrentInterProvider) {
						if(m_Providers.ContainsKey((AdProvider)i)) {
							m_ProviderRandomizer.Add ((AdProvider)i);
						}
					}
				}

				if(m_ProviderRandomizer.Count > 0) {
					// Random.Range with int arguments excludes its maximum, so the index always
					// falls inside the list.
					m_CurrentInterProvider = m_ProviderRandomizer [Random.Range (0, m_ProviderRandomizer.Count)];
				}
			}
		}

		/// <summary>
		/// Same selection and rotation as ShowInterstitial, for non-skippable video.
		/// </summary>
		public void ShowNonSkippableVideo() {
			if(!m_Ready) {
				return;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentNonSkippableVideoProvider)) {
				provider = m_Providers [m_CurrentNonSkippableVideoProvider];
			}

			if (provider == null) {
				foreach (var p in m_Providers) {
					if (p.Value.IsNonSkippableVideoReady ()) {
						m_CurrentNonSkippableVideoProvider = p.Key;
						provider = p.Value;
						break;
					}
				}
			}

			if (provider != null) {
				provider.ShowNonSkippableVideo ();

				m_ProviderRandomizer.Clear ();

				int count = (int)AdProvider.COUNT;
				for(int i = 0; i < count; i++) {
					if(i != (int)m_CurrentNonSkippableVideoProvider) {
						if(m_Providers.ContainsKey((AdProvider)i)) {
							m_ProviderRandomizer.Add ((AdProvider)i);
						}
					}
				}

				if(m_ProviderRandomizer.Count > 0) {
					m_CurrentNonSkippableVideoProvider = m_ProviderRandomizer [Random.Range (0, m_ProviderRandomizer.Count)];
				}
			}
		}

		/// <summary>
		/// Same selection and rotation as ShowInterstitial, for skippable video.
		/// </summary>
		public void ShowSkippableVideo() {
			if(!m_Ready) {
				return;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentSkippableVideoProvider)) {
				provider = m_Providers [m_CurrentSkippableVideoProvider];
			}

			if (provider == null) {
				foreach (var p in m_Providers) {
					if (p.Value.IsSkippableVideoReady ()) {
						m_CurrentSkippableVideoProvider = p.Key;
						provider = p.Value;
						break;
					}
				}
			}

			if (provider != null) {
				provider.ShowSkippableVideo ();

				m_ProviderRandomizer.Clear ();

				int count = (int)AdProvider.COUNT;
				for(int i = 0; i < count; i++) {
					if(i != (int)m_CurrentSkippableVideoProvider) {
						if(m_Providers.ContainsKey((AdProvider)i)) {
							m_ProviderRandomizer.Add ((AdProvider)i);
						}
					}
				}

				if(m_ProviderRandomizer.Count > 0) {
					m_CurrentSkippableVideoProvider = m_ProviderRandomizer [Random.Range (0, m_ProviderRandomizer.Count)];
				}
			}
		}

		/// <summary>
		/// Same selection and rotation as ShowInterstitial. The handler and data are passed to the
		/// chosen provider unchanged.
		/// </summary>
		public void ShowRewarded(RewardedCallback _Handler, object _Data) {
			if(!m_Ready) {
				return;
			}

			IAdProvider provider = null;

			if(m_Providers.ContainsKey(m_CurrentRewardProvider)) {
				provider = m_Providers [m_CurrentRewardProvider];
			}

			if (provider == null) {
				foreach (var p in m_Providers) {
					if (p.Value.IsRewardedReady ()) {
						m_CurrentRewardProvider = p.Key;
						provider = p.Value;
						break;
					}
				}
			}

			if (provider != null) {
				provider.ShowRewarded (_Handler, _Data);

				// Rotation runs as soon as the provider's ShowRewarded call returns and does not
				// wait for the callback.
				m_ProviderRandomizer.Clear ();

				int count = (int)AdProvider.COUNT;
				for(int i = 0; i < count; i++) {
					if(i != (int)m_CurrentRewardProvider) {
						if(m_Providers.ContainsKey((AdProvider)i)) {
							m_ProviderRandomizer.Add ((AdProvider)i);
						}
					}
				}

				if(m_ProviderRandomizer.Count > 0) {
					m_CurrentRewardProvider = m_ProviderRandomizer [Random.Range (0, m_ProviderRandomizer.Count)];
				}
			}
		}

		/// <summary>
		/// Returns null for an unregistered key. It reads m_Providers without checking m_Ready, so
		/// it needs ExplicitStart to have run first.
		/// </summary>
		public IAdProvider GetProvider(AdProvider _Provider) {
			if(!m_Providers.ContainsKey(_Provider)) {
				return null;
			}

			return m_Providers [_Provider];
		}
	}
}
