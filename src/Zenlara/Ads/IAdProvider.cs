/*
 * Defines what an ad backend implements for four ad kinds: interstitial, rewarded, non-skippable
 * video and skippable video. Each kind has a cache call to preload, a readiness check and a show
 * call.
 */
using UnityEngine;

namespace Zenlara.Ads
{
    /// <summary>
    /// Handler signature for ShowRewarded: a success flag, a string id, an integer value and an
    /// object.
    /// </summary>
    public delegate void RewardedCallback(bool _Success, string _Id, int _Value, object _Data);

    public interface IAdProvider
    {

        // ---------------------------
        // Interstitials
        // ---------------------------

        void CacheInterstitial();
        void ShowInterstitial();
        bool IsInterstitialReady();

        // ---------------------------
        // Rewarded
        // ---------------------------

        void CacheRewarded();
        /// <summary>
        /// Only the rewarded kind takes a handler and a data object; the other show calls report
        /// nothing back.
        /// </summary>
        void ShowRewarded( RewardedCallback _Handler, object _Data );
        bool IsRewardedReady();

        // ---------------------------
        // Non skippable (skippable after a period of time)
        // ---------------------------

        void CacheNonSkippableVideo();
        void ShowNonSkippableVideo();
        bool IsNonSkippableVideoReady();

        // ---------------------------
        // Skippable
        // ---------------------------

        void CacheSkippableVideo();
        void ShowSkippableVideo();
        bool IsSkippableVideoReady();

    }
}
