using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

// The book's tests' shared start: a fresh book, the player started as its Main starts it, the splash
// skipped by a key, and a few readers of what the player shows.
public abstract class BookTest : EngineTest
{
    protected const string P1a = "Take this cake to your grandmother, and stay on the path.";
    protected const string P1b = "Yes, Mother! I will go straight through the wood.";
    protected const string P2a = "Good day, little one. Where are you going?";
    protected const string P3a = "Grandmother, what big teeth you have!";
    protected const string LeftSwipe = "swipe 1500 500 200 500";
    protected const string RightSwipe = "swipe 200 500 1500 500";

    protected Controller c;

    protected static void StartPlayer(string mode = "child", int page = 0)
    {
        Book.Instance.LoadJSONFile("Book/ChaperonRouge");
        Book.lastPageUnlocked = page;
        Program.Start(mode, "en", null);
    }

    protected Controller Open(int page = 0, string mode = "child")
    {
        StartPlayer(mode, page);
        Program.Execute("key Escape");
        return c = Object.FindObjectOfType<Controller>();
    }

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines)
            Assert.True(Program.Execute(line), line);
    }

    // The test-only paid path: the store's listener told that the paywall was bought.
    protected static void Pay()
    {
        new StoreManager.StoreListener().ProcessPurchase(new PurchaseEventArgs(new Product(
            new ProductDefinition("paywall", "com.zenlara.lpcr.paywall", ProductType.NonConsumable), new ProductMetadata(""))));
    }

    protected static int Playing(string clip)
    {
        return Object.FindObjectsOfType<AudioSource>().Count(a => a.isPlaying && a.clip.name == clip);
    }

    protected string Stars()
    {
        return c.starCount.GetComponent<Text>().text;
    }

    protected void AssertPage(int page, string text)
    {
        Assert.Equal(page - 1, c.DisplayedPageId);
        Assert.Equal(text, c.textContent.text);
    }

    // A text event waiting for `action`; `time` is the event's option time (0: none).
    protected static PageEvent Event(string action, float time = 0)
    {
        var data = new Dictionary<string, object> { { "type", "text" }, { "action", new Dictionary<string, object> { { "type", action } } } };
        if (time != 0)
            data["option"] = new Dictionary<string, object> { { "time", (double)time } };
        return new PageEvent(data);
    }
}
