/*
 * Checks how two ad managers pass requests to their providers. AdManager keeps APPODEAL and
 * ADDEALS providers in a dictionary. AdManager_AutoShow keeps a list and holds ads for cooldowns
 * measured in engine time. The real providers here report nothing ready, so tests replace an entry
 * of the private m_Providers with a FakeProvider. It is always ready and records each show, so
 * Shown lists exactly the calls that reached it. Time moves only through EngineHost.Run.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;
using Xunit;
using Zenlara;
using Zenlara.Ads;

public class FrameworkAdsTests : EngineTest
{
    [Fact]
    public void AdManagerRotatesRewardedAdsBetweenItsTwoProviders()
    {
        AdManager ads = Singleton<AdManager>.Instance;
        var answers = new List<object>();
        RewardedCallback record = (ok, id, value, data) => answers.Add(ok + " " + data);
        // The call made before ExplicitStart never answers. After it, with no provider ready,
        // calls 1 and 3 answer false and call 2 gets no answer, matching requests that alternate
        // between two providers of which only one reports a refusal.
        ads.ShowRewarded(record, "early");
        ads.ExplicitStart();

        Assert.IsType<AppodealProvider>(ads.GetProvider(AdManager.AdProvider.APPODEAL));
        Assert.IsType<AdDealsProvider>(ads.GetProvider(AdManager.AdProvider.ADDEALS));
        Assert.False(ads.IsInterstitialReady() || ads.IsRewardedReady() || ads.IsSkippableVideoReady() || ads.IsNonSkippableVideoReady());
        ads.ShowRewarded(record, 1);
        ads.ShowRewarded(record, 2);
        ads.ShowRewarded(record, 3);

        Assert.Equal(new[] { "False 1", "False 3" }, answers);
    }

    [Fact]
    public void AdManagerShowsEachAdTypeFromTheProviderFoundReady()
    {
        AdManager ads = Singleton<AdManager>.Instance;
        ads.ExplicitStart();
        var ready = new FakeProvider();
        Providers<Dictionary<AdManager.AdProvider, IAdProvider>>(ads)[AdManager.AdProvider.ADDEALS] = ready;

        Assert.True(ads.IsInterstitialReady());
        ads.ShowInterstitial();
        Assert.True(ads.IsSkippableVideoReady());
        ads.ShowSkippableVideo();
        Assert.True(ads.IsNonSkippableVideoReady());
        ads.ShowNonSkippableVideo();
        Assert.True(ads.IsRewardedReady());
        ads.ShowRewarded((ok, id, value, data) => { }, null);
        // The interstitial asked again right after the rewarded one does not reach the provider,
        // so Shown ends with rewarded.
        ads.ShowInterstitial();

        Assert.Equal(new[] { "interstitial", "skippable", "non-skippable", "rewarded" }, ready.Shown);
    }

    [Fact]
    public void AutoShowHoldsRewardedAdsForTheirCooldown()
    {
        AdManager_AutoShow ads = Singleton<AdManager_AutoShow>.Instance;
        ads.ExplicitStart(null, null, null, null);
        RewardedCallback record = (ok, id, value, data) => { };

        ads.ShowRewarded(record, null);
        var ready = new FakeProvider();
        Providers<List<IAdProvider>>(ads)[0] = ready;
        // The first call, made with nothing ready, does not start the cooldown, because the next
        // call is shown. The third, made at once, is held, and after 10.5 s a fourth is shown.
        ads.ShowRewarded(record, null);
        ads.ShowRewarded(record, null);
        Assert.Single(ready.Shown);
        EngineHost.Run(10.5f);
        ads.ShowRewarded(record, null);

        Assert.Equal(new[] { "rewarded", "rewarded" }, ready.Shown);
    }

    [Fact]
    public void AutoShowInterstitialsWaitForTheCooldownCountedDownEachFrame()
    {
        AdManager_AutoShow ads = Singleton<AdManager_AutoShow>.Instance;
        ads.ExplicitStart("admob", null, null, null);
        // Starting with an AdMob ID creates AdmobProvider's interstitial even though the error
        // checked at the end is logged.
        Assert.NotNull(typeof(AdmobProvider).GetField("m_Interstitial", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ads.GetProvider(AdManager_AutoShow.AdProvider.ADMOB)));
        ads.minimumSecondsBetweenInterstitial = 5f;
        var ready = new FakeProvider();
        Providers<List<IAdProvider>>(ads)[0] = ready;

        Assert.False(ads.IsInterstitialReady());
        EngineHost.Run(3.5f);
        Assert.True(ads.IsInterstitialReady());
        ads.ShowInterstitial();
        // After a show, 4 s is under the 5 s minimum, so that request is dropped. 1.5 s later, 5.5
        // s after the show, the next one goes through.
        EngineHost.Run(4f);
        Assert.False(ads.IsInterstitialReady());
        ads.ShowInterstitial();
        EngineHost.Run(1.5f);
        ads.ShowInterstitial();

        Assert.Equal(new[] { "interstitial", "interstitial" }, ready.Shown);
        Assert.Contains("Error: An AdMob ID is specified, but _ADMOB not defined!", EngineHost.Logs);
    }

    // Every shipped provider reports no ad ready, so the scans that look for a ready one need one put in place.
    static T Providers<T>(object manager)
    {
        // Reads the private field by name and casts it to T, which must match its type: a
        // dictionary for AdManager and a list for AdManager_AutoShow. The manager's own collection
        // is returned, so writing into it swaps providers.
        return (T)manager.GetType().GetField("m_Providers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
    }

    class FakeProvider : IAdProvider
    {
        public List<string> Shown = new List<string>();

        public void CacheInterstitial() { }
        public void ShowInterstitial() { Shown.Add("interstitial"); }
        public bool IsInterstitialReady() { return true; }
        public void CacheRewarded() { }
        /// <summary>
        /// The handler is ignored, so a rewarded callback passed to this fake is never called.
        /// </summary>
        public void ShowRewarded(RewardedCallback _Handler, object _Data) { Shown.Add("rewarded"); }
        public bool IsRewardedReady() { return true; }
        public void CacheNonSkippableVideo() { }
        public void ShowNonSkippableVideo() { Shown.Add("non-skippable"); }
        public bool IsNonSkippableVideoReady() { return true; }
        public void CacheSkippableVideo() { }
        public void ShowSkippableVideo() { Shown.Add("skippable"); }
        public bool IsSkippableVideoReady() { return true; }
    }
}
