/*
 * Drives the book player from start to finish through BookTest's helpers. Open loads the book,
 * sets the last unlocked page, starts the player in a mode and skips the splash with Escape. Run
 * passes command lines (press, click, swipe, key, wait, thumb, lang) to Program.Execute and fails
 * on any that is rejected. The asserts then read the Controller kept in c, objects looked up by
 * name, and EngineHost's record of scenes, audio sources, opened URLs and GUI drawing. Simulated
 * time moves only through wait lines or EngineHost.Run, RunUntil and Frame, so each assert sees a
 * known moment.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Zenlara;

// One test for each thing a reader does with the book, each run from the player's start as a user runs it.
public class BookJobTests : BookTest
{
    [Fact]
    public void OpensAtTheLastUnlockedPageWithThumbsStarsAndTags()
    {
        // Open(2) sets Book.lastPageUnlocked to index 2, and the status shows it as page 3/4,
        // because shown numbers are the index plus one, as AssertPage also assumes.
        Open(2);
        Assert.StartsWith("[BookEngine] | page 3/4 page03", Program.Status());
        // The star counter and the total label are joined, so "00/6" means no star found yet out
        // of six.
        Assert.Equal("00/6", Stars() + c.starTotal.text);
        Run("press MenuButton", "press ThumbsButton");
        Transform[] thumbs = c.thumbContent.transform.Cast<Transform>().ToArray();
        Assert.Equal(new[] { "page01", "page02", "page03", "page04" }, thumbs.Select(t => t.name));
        // In this state only page03's thumbnail accepts presses, including none of the earlier
        // unlocked pages.
        Assert.Equal(new[] { false, false, true, false }, thumbs.Select(t => t.GetComponent<Button>().interactable));
        Assert.Equal("4 pages, 6 stars to find", GameObject.Find("BookSummary").GetComponent<Text>().text);
    }

    [Fact]
    public void TextEventsShowTextAvatarAndVoiceAndTheTouchedPanelGoesOn()
    {
        Open();
        AssertPage(1, P1a);
        // The avatar sprite and voice clip follow the current text event. One tap on the text
        // panel moves to the second event, which changes both the speaker and the voice.
        Assert.Equal("mother", c.talkingCharacter.sprite.name);
        Assert.Equal(1, Playing("page01_1"));
        Run("press TextPanel");
        AssertPage(1, P1b);
        Assert.Equal("redhood", c.talkingCharacter.sprite.name);
        Assert.Equal(1, Playing("page01_2"));
    }

    [Fact]
    public void StarsShowFxAndSoundAreCountedHintedAndEndInTheTutorialHand()
    {
        Open();
        GameObject butterfly = c.fxContainer.transform.Find("ButterFly(Clone)").gameObject;
        Run("click 400 780");                               // the butterfly's zone (image 400, 300)
        // The first click on a star zone shows its fx, plays its sound, counts the star and puts
        // the counter's animator in its Star state. A second click on the same zone hides the fx
        // again.
        Assert.True(butterfly.activeSelf);
        Assert.Equal(1, Playing("butterfly"));
        Assert.Equal("01", Stars());
        Assert.Equal("Star", EngineHost.AnimatorState(c.starCount.transform.parent.GetComponent<Animator>()));
        Run("click 400 780");
        Assert.False(butterfly.activeSelf);
        Run("click 1550 830");                              // the sfxonly zone, again while its sound plays
        // A raw click and 0.1 s of frames touch the zone again while the bird sound still plays;
        // neither a second bird source nor a second count follows.
        EngineHost.Click(1550, 830);
        EngineHost.Run(0.1f);
        Assert.Equal(1, Playing("bird"));
        Assert.Equal("02", Stars());
        Run("click 100 100");                               // a miss
        Assert.NotNull(GameObject.Find("ClickFx(Clone)"));
        Assert.False(c.tutoHand.activeSelf);                // all found, but not before the next button
        Run("press TextPanel");
        Assert.True(c.nextButton.activeSelf && c.tutoHand.activeSelf);

        var hints = new System.Collections.Generic.List<float>();    // a hidden-fx hint every 5 to 10 s
        EngineHost.RunUntil(() =>
        {
            // Hints are counted as HiddenFx clones under fxContainer, so a time is recorded each
            // frame their number grows. Two that appear in the same frame would give only one
            // time.
            if (c.fxContainer.transform.Cast<Transform>().Count(t => t.name == "HiddenFx(Clone)") > hints.Count)
                hints.Add(Time.time);
            return hints.Count == 3;
        }, 40);
        Assert.Equal(3, hints.Count);
        // Zipping each time with the next gives the two gaps between three hints. The margin above
        // 10 s allows for a hint being seen only when the predicate next runs.
        Assert.All(hints.Zip(hints.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 5f, 10.05f));
    }

    [Fact]
    public void NextPageTurnsWithTheCurlByButtonOrSwipeUpToTheEnd()
    {
        Open();
        Run("press TextPanel", "press NextButton");
        PageCurl curl = c.page1.GetComponent<PageCurl>();
        float top = 0;
        // Keeps the curl's highest t until the text panel comes back, within 2 s of simulated
        // time. The curl then rests at 0 again.
        Assert.True(EngineHost.RunUntil(() => { top = Mathf.Max(top, curl.t); return c.textPanel.activeSelf; }, 2));
        Assert.True(top > 0.95f);
        Assert.Equal(0f, curl.t);
        AssertPage(2, P2a);
        // Paying first, because without it the paywall holds the book at index 2 when it tries to
        // leave that page (see the paywall test).
        Pay();
        // Each left swipe turns one page, and the waits let a turn finish before the next text
        // tap. Two swipes from index 1 end on the last page with theEnd shown.
        Run("wait 0.5", "press TextPanel", LeftSwipe, "wait 1", "press TextPanel", LeftSwipe, "wait 1");
        Assert.Equal(3, c.DisplayedPageId);
        Assert.True(c.theEnd.activeInHierarchy);
    }

    [Fact]
    public void PreviousPageByButtonRightSwipeAndBackKey()
    {
        Open(3);
        Run("press PreviousButton", "wait 1");
        AssertPage(3, P3a);
        Run(RightSwipe, "wait 1");
        AssertPage(2, P2a);
        Run("key Escape", "wait 1");
        AssertPage(1, P1a);
    }

    [Fact]
    public void ThumbnailsOpenFromTheMenuAndJumpToUnlockedPagesOnly()
    {
        Open();
        Run("press TextPanel", LeftSwipe, "wait 1", "press MenuButton", "press ThumbsButton");
        Assert.True(c.thumbPanel.activeSelf);
        Assert.False(c.contextMenuController.menuPanel.activeSelf);
        var said = new System.IO.StringWriter();
        System.IO.TextWriter console = System.Console.Out;
        // The console is captured to read the player's message, and it is put back in finally so
        // that later output still reaches the real console if Run throws.
        System.Console.SetOut(said);
        try
        {
            Run("thumb 3");
        }
        finally
        {
            System.Console.SetOut(console);
        }
        // Run still asserted true for this line, so an unusable thumbnail is reported as console
        // text and not as a failed command.
        Assert.Contains("button thumb 3 is not usable", said.ToString());
        Assert.True(c.thumbPanel.activeSelf);
        AssertPage(2, P2a);
        Run("thumb 1");
        Assert.False(c.thumbPanel.activeSelf);
        AssertPage(1, P1a);
    }

    [Fact]
    public void StoryModeGoesOnByItselfPausesAndResumesAndParentModeMutesTheVoice()
    {
        Open(0, "story");
        Assert.False(c.nextButton.activeSelf || c.previousButton.activeSelf);
        float start = c.eventResolvedCheckTime;
        Assert.True(EngineHost.RunUntil(() => c.textContent.text == P1b, 4));
        // Measured from eventResolvedCheckTime, the time the first event began to wait.
        Assert.InRange(Time.time - start, 2.5f, 2.55f);    // page01_1's voice (1.5 s) + 1 s
        Run("wait 0.5", "press PauseButton");
        Assert.True(c.playButton.activeSelf && !c.pauseButton.activeSelf);
        // Pausing stops the second event's voice, and ten paused seconds leave the page unchanged.
        // Play restarts that voice, and 2.5 s later the page has turned.
        Assert.Equal(0, Playing("page01_2"));
        Run("wait 10");
        Assert.Equal(0, c.DisplayedPageId);
        Run("press PlayButton");
        Assert.True(c.pauseButton.activeSelf && !c.playButton.activeSelf);
        Assert.Equal(1, Playing("page01_2"));
        Run("wait 2.5");
        Assert.Equal(1, c.DisplayedPageId);

        Open(0, "parent");
        Assert.True(Singleton<SoundManager>.Instance.IsVoiceMuted());

        StartPlayer();
        // The restart in the default child mode, with LocalisedText's static m_Instance set to
        // null by reflection first, ends with the voice unmuted, so the parent-mode mute does not
        // carry over.
        typeof(LocalisedText).GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Run("key Escape");
        Assert.False(Singleton<SoundManager>.Instance.IsVoiceMuted());
    }

    [Fact]
    public void PaywallHoldsTheBookDeclinesBuyingLeavesHomeAndLetsThroughOncePaid()
    {
        Open(2);
        // Neither Buy nor Restore closes the paywall in this setup. The book stays on index 2
        // until Pay reports the purchase.
        Run("press TextPanel", LeftSwipe, "press BuyButton", "press RestoreButton");
        Assert.True(c.paywall.activeSelf);
        Assert.Equal(2, c.DisplayedPageId);
        Assert.Equal("Unlock the rest of the story for --", GameObject.Find("PaywallText").GetComponent<Text>().text);
        Pay();
        Assert.False(c.paywall.activeSelf);
        Run(LeftSwipe, "wait 1");
        Assert.Equal(3, c.DisplayedPageId);

        Open(2);
        // On a fresh Open of the same page, the back key leaves for the MainMenu scene.
        Run("press TextPanel", "key Escape");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
    }

    [Fact]
    public void SoundTogglesAreKeptAndShownAndMusicEventsPlayAndStop()
    {
        Open(3);
        Assert.Equal(1, Playing("forest"));                // page 4's musicplay
        Run("press MenuButton");
        ContextMenuController menu = c.contextMenuController;
        Assert.Equal("music_on sfx_on voice_on", menu.musicImage.sprite.name + " " + menu.sfxImage.sprite.name + " " + menu.voiceImage.sprite.name);
        Run("press MusicToggle", "press SfxToggle", "press VoiceToggle");
        Assert.Equal("music_off sfx_off voice_off", menu.musicImage.sprite.name + " " + menu.sfxImage.sprite.name + " " + menu.voiceImage.sprite.name);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { "musicSourceMuted", "sfxSourcesMuted", "voiceSourceMuted" }.Select(k => PlayerPrefs.GetInt(k)));
        // Muting keeps the music source playing but sets its mute flag, and the three PlayerPrefs
        // keys above store 1 for each muted channel.
        Assert.True(Object.FindObjectsOfType<AudioSource>().Single(a => a.isPlaying && a.clip.name == "forest").mute);
        Run("press PreviousButton", "wait 1");             // page 3's musicstop
        Assert.Equal(0, Playing("forest"));
    }

    [Fact]
    public void LanguageChangeUpdatesTheOpenTextAndTaggedLabels()
    {
        Open();
        Run("press MenuButton", "press ThumbsButton", "lang fr");
        Assert.Equal("Porte cette galette à ta grand-mère, et reste sur le chemin.", c.textContent.text);
        Assert.Equal("4 pages, 6 étoiles à trouver", GameObject.Find("BookSummary").GetComponent<Text>().text);
    }

    [Fact]
    public void HomeGoesToTheMainMenuWithCreditsFromTheLastPageAndResizeReloads()
    {
        Open(3);
        // The flag is cleared before each Home press, so the assert sees only what Home set: true
        // from the last page and false from the first.
        MainMenu.DisplayCreditsOnStart = false;
        Run("press MenuButton", "press HomeButton");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
        Assert.True(MainMenu.DisplayCreditsOnStart);
        Open();
        MainMenu.DisplayCreditsOnStart = false;
        Run("press MenuButton", "press HomeButton");
        Assert.False(MainMenu.DisplayCreditsOnStart);

        Controller first = Open();
        // The frame right after a resize shows the old controller's loading screen. After one
        // second a new Controller has replaced it, so c is looked up again. The book reopens on
        // page 1.
        EngineHost.Resize(1024, 768);
        EngineHost.Frame();
        Assert.True(first.loading.activeSelf);
        Run("wait 1");
        c = Object.FindObjectOfType<Controller>();
        Assert.NotSame(first, c);
        AssertPage(1, P1a);
    }

    [Fact]
    public void MoreGamesAndRateOpenTheirPages()
    {
        Open();
        Run("press MenuButton", "press MoreGamesButton", "press RateButton");
        Assert.Equal(new[] { SocialManager.MoreAppsURL, "https://play.google.com/store/apps/details?id=YOUR_GOOGLE_APP_ID" }, EngineHost.OpenedURLs);
    }

    [Fact]
    public void SplashShowsItsLogosInTurnThenTheBookAndIsSkippable()
    {
        StartPlayer();
        // Simulated times: logo1 is drawn at 2.3 s, logo2 at 2.7 s, the scene is still Splash at
        // 4.8 s and is BookEngine by 5.2 s. GuiDrawn holds only the current frame's draws.
        Run("wait 2.3");
        Assert.Contains("texture logo1", EngineHost.GuiDrawn);
        Run("wait 0.4");
        Assert.Contains("texture logo2", EngineHost.GuiDrawn);
        Run("wait 2.1");
        Assert.Equal("Splash", EngineHost.ActiveScene);
        Run("wait 0.4");
        Assert.Equal("BookEngine", EngineHost.ActiveScene);
        StartPlayer();
        Run("key Space");
        Assert.Equal("BookEngine", EngineHost.ActiveScene);
    }
}
