using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The rules the book's jobs rest on, each case on a path no job test takes.
public class BookRuleTests : BookTest
{
    [Fact]
    public void EachActionTypeResolvesOnItsOwnCondition()
    {
        Open();
        Assert.True(c.IsEventConditionResolved(Event("auto")));
        Assert.True(c.IsEventConditionResolved(Event("touchzone")));
        Assert.False(c.IsEventConditionResolved(Event("touch")) || c.IsEventConditionResolved(Event("click")));
        EngineHost.MouseDown(10, 10);
        EngineHost.Frame();
        Assert.True(c.IsEventConditionResolved(Event("touch")) && c.IsEventConditionResolved(Event("click")));
        foreach (string action in new[] { "touchtext", "leftswipe" })
        {
            Assert.False(c.IsEventConditionResolved(Event(action)));
            if (action == "touchtext")
                c.OnPanelTextClick();
            else
                c.NextPageControl();
            Assert.True(c.IsEventConditionResolved(Event(action)));
            Assert.False(c.IsEventConditionResolved(Event(action)));    // one touch or swipe moves one event on
        }
    }

    [Fact]
    public void StoryModeWaitsTheVoicePlusOneSecondElseTheOptionTimeElseThreeSecondsNeverATouch()
    {
        Open(0, "story");
        c.OnPanelTextClick();
        Assert.False(Waited(Event("touchtext"), 0, 0));
        Assert.False(Waited(Event("touchtext", 5), 1.5f, 2.4f));
        Assert.True(Waited(Event("touchtext", 5), 1.5f, 2.6f));
        Assert.False(Waited(Event("touchtext", 5), 0, 4.9f));
        Assert.True(Waited(Event("touchtext", 5), 0, 5.1f));
        Assert.False(Waited(Event("touchtext"), 0, 2.9f));
        Assert.True(Waited(Event("touchtext"), 0, 3.1f));
    }

    [Fact]
    public void PaywallStopsStarTouchesUntilThePageIsLeft()
    {
        Open(2);
        Run("press TextPanel", "click 950 680");            // page 3's candle zone, under the paywall
        Assert.Equal("00", Stars());
        Assert.Null(GameObject.Find("ClickFx(Clone)") ?? GameObject.Find("ClickFxMatch(Clone)"));
        Run("press PreviousButton", "wait 1", "click 1500 580");    // page 2's leaves zone
        Assert.False(c.paywall.activeSelf);
        Assert.Equal("01", Stars());
    }

    [Fact]
    public void StarsCountOnceAndTheirLoopingSoundStopsWithThemOrWithThePage()
    {
        Open(1);
        Run("click 600 380");                               // the fly's zone (image 600, 700), a looping sound
        Assert.NotNull(GameObject.Find("ClickFxMatch(Clone)"));
        Assert.Null(GameObject.Find("ClickFxAlreadyDiscovered(Clone)"));
        Run("click 600 380");
        Assert.Equal(0, Playing("fly"));
        Assert.NotNull(GameObject.Find("ClickFxAlreadyDiscovered(Clone)"));
        Run("click 600 380");
        Assert.Equal(1, Playing("fly"));
        Assert.Equal("01", Stars());
        Run("press PreviousButton", "wait 1");
        Assert.Equal(0, Playing("fly"));
        Assert.Equal("01", Stars());                        // counted over the book
    }

    [Fact]
    public void NextAndPreviousButtonsFollowThePageAndTheMode()
    {
        Open();
        AssertButtons(0, false);                            // first page
        AssertButtons(1, true);                             // middle: next waits for the nextpage event
        AssertButtons(3, true);                             // last page
        Controller.bookMode = Controller.BookMode.Story;
        AssertButtons(2, false);
    }

    [Fact]
    public void BackKeyClosesTheThumbsLeavesFromPageOneOrStoryModeAndWaitsOutATurn()
    {
        Open(1);
        Run("press MenuButton", "press ThumbsButton", "key Escape");
        Assert.False(c.thumbPanel.activeSelf);
        Run("press TextPanel", "press NextButton", "key Escape", "wait 1");
        AssertPage(3, P3a);
        Open();
        Run("key Escape");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
        Open(1, "story");
        Run("key Escape");
        Assert.Equal("MainMenu", EngineHost.ActiveScene);
    }

    // Whether pe resolves in story mode once `seconds` have passed, the voice being `voice` seconds long.
    bool Waited(PageEvent pe, float voice, float seconds)
    {
        c.currentVoiceTime = voice;
        c.eventResolvedCheckTime = Time.realtimeSinceStartup - seconds;
        return c.IsEventConditionResolved(pe);
    }

    // The buttons shown on the page of index pageId: next only once the nextpage event is reached.
    void AssertButtons(int pageId, bool previous)
    {
        c.DisplayedPageId = pageId;
        c.UpdateNextPreviousButton();
        Assert.Equal(previous, c.previousButton.activeSelf);
        Assert.False(c.nextButton.activeSelf);
    }
}
