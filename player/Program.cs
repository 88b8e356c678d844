// The start: does the Unity player's part. It sets the book's mode and language (standing in for the main
// menu, which this code doesn't hold), loads Splash, runs the frames (1/30 s each), turns typed lines into
// input and prints one status line of what is on screen after each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Zenlara;

public static class Program
{
    /// <summary>
    /// These frames run after a command's input is used up. At 1/30 s each, 15 frames give half a
    /// second for reactions to play out.
    /// </summary>
    const int SettleFrames = 15;
    /// <summary>
    /// Counts how many of EngineHost.OpenedURLs Status has already printed, so each URL appears on
    /// one status line only.
    /// </summary>
    static int s_UrlsShown;

    public static int Main(string[] args)
    {
        string mode = "child", lang = "en", resources = null;
        // Arguments are read in pairs, and the i + 1 bound skips a lone last one. So "--mode story
        // --lang" starts story mode in English, while an unknown flag prints the usage and exits
        // with 2.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--mode") mode = args[i + 1];
            else if (args[i] == "--lang") lang = args[i + 1];
            else if (args[i] == "--resources") resources = args[i + 1];
            else
            {
                Console.Error.WriteLine("usage: player [--mode child|parent|story] [--lang CODE] [--resources DIR]");
                return 2;
            }
        }
        Start(mode, lang, resources);
        Console.WriteLine(Status());
        string line;
        // Input stops at end of stream or at a trimmed "quit". Blank lines print nothing.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length == 0)
                continue;
            if (Execute(line))
                Console.WriteLine(Status());
            else
                Console.WriteLine("? cannot read: " + line);
        }
        return 0;
    }

    public static void Start(string mode, string lang, string resources)
    {
        EngineHost.Reset(resources);
        // Cleared along with the host so URL counting starts again at zero.
        s_UrlsShown = 0;
        Scenes.Register();
        // Any mode other than "parent" or "story", unknown ones included, sets up child mode.
        if (mode == "parent")
            Controller.SetupParentMode();
        else if (mode == "story")
            Controller.SetupStoryMode();
        else
            Controller.SetupChildMode();
        LocalisedText.Instance.Init(lang, true);
        SceneManager.LoadScene("Splash");
        // One frame follows the load so the scene change can take effect before the first status
        // line.
        EngineHost.Frame();
    }

    // Runs one typed command and the frames after it; false when the line can't be read.
    public static bool Execute(string line)
    {
        // Splitting on null breaks at any whitespace, and RemoveEmptyEntries drops the gaps left
        // by repeated spaces.
        string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Words that aren't numbers become NaN. "click 100 abc" gives [100, NaN], numbers is
        // false, the click guard fails and Execute returns false.
        float[] values = words.Skip(1).Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN).ToArray();
        bool numbers = values.All(v => !float.IsNaN(v));
        KeyCode key;
        switch (words[0])
        {
            // wait runs its own span of frames and returns at once, without the input and settle
            // frames below.
            case "wait" when values.Length == 1 && numbers:
                EngineHost.Run(values[0]);
                return true;
            case "click" when values.Length == 2 && numbers:
                EngineHost.Click(values[0], values[1]);
                break;
            case "swipe" when values.Length == 4 && numbers:
                EngineHost.Swipe(values[0], values[1], values[2], values[3]);
                break;
            case "press" when words.Length == 2:
                Press(GameObject.Find(words[1]), words[1]);
                break;
            case "thumb" when values.Length == 1 && numbers:
                Controller c = UnityEngine.Object.FindObjectOfType<Controller>();
                // Thumbs count from 1 and the cast truncates: "thumb 1" presses child 0 and "thumb
                // 2.7" presses child 1. "thumb 0", or one past the last child, gives null and is
                // reported as no button.
                int index = (int)values[0] - 1;
                Press(c != null && index >= 0 && index < c.thumbContent.transform.childCount ? c.thumbContent.transform.GetChild(index).gameObject : null, "thumb " + words[1]);
                break;
            // KeyCode names match ignoring case, so "space" and "Space" both work.
            case "key" when words.Length == 2 && Enum.TryParse(words[1], true, out key):
                EngineHost.PressKey(key);
                break;
            case "lang" when words.Length == 2:
                LocalisedText.Instance.Init(words[1], true);
                break;
            case "load" when words.Length == 2:
                SceneManager.LoadScene(words[1]);
                break;
            case "resize" when values.Length == 2 && numbers:
                EngineHost.Resize((int)values[0], (int)values[1]);
                break;
            default:
                return false;
        }
        // Frames run until the host has no queued input, then SettleFrames more.
        while (EngineHost.InputPending)
            EngineHost.Frame();
        for (int i = 0; i < SettleFrames; i++)
            EngineHost.Frame();
        return true;
    }

    // A button is pressed as a touch on it would press it: only when it is shown and usable.
    static void Press(GameObject target, string name)
    {
        // A missing object, one inactive in the hierarchy and one without a Button all count as
        // absent. A Button that isn't interactable is reported and never invoked.
        Button button = target != null && target.activeInHierarchy ? target.GetComponent<Button>() : null;
        if (button == null)
            Console.WriteLine("no button " + name + " on screen");
        else if (!button.interactable)
            Console.WriteLine("button " + name + " is not usable");
        else
            button.onClick.Invoke();
    }

    public static string Status()
    {
        var parts = new List<string> { "[" + EngineHost.ActiveScene + "]" };
        Controller c = UnityEngine.Object.FindObjectOfType<Controller>();
        if (EngineHost.ActiveScene == "MainMenu")
            parts.Add("credits on start: " + MainMenu.DisplayCreditsOnStart);
        if (c != null && c.book != null)
        {
            // DisplayedPageId counts from 0 and is printed from 1, so page 0 of a two-page book
            // reads "page 1/2".
            Page page = c.book.pages[c.DisplayedPageId];
            parts.Add("page " + (c.DisplayedPageId + 1) + "/" + c.book.pages.Count + " " + page.image);
            // Text and avatar are reported only while the panel is active in the hierarchy, and a
            // missing sprite prints "none".
            parts.Add(c.textPanel.activeInHierarchy ? "text \"" + c.textContent.text + "\" avatar " + (c.talkingCharacter.sprite != null ? c.talkingCharacter.sprite.name : "none") : "text none");
            parts.Add("stars " + c.starCount.GetComponent<Text>().text + c.starTotal.text);
            var shown = new Dictionary<string, GameObject>
            {
                { "next", c.nextButton }, { "previous", c.previousButton }, { "pause", c.pauseButton }, { "play", c.playButton },
                { "paywall", c.paywall }, { "the end", c.theEnd }, { "thumbs", c.thumbPanel }, { "tutorial hand", c.tutoHand },
                { "context menu", c.contextMenuController.menuPanel }, { "loading", c.loading }
            };
            // Only entries whose objects are active in the hierarchy are named, and List turns an
            // empty set into "none".
            parts.Add("shown: " + List(shown.Where(s => s.Value.activeInHierarchy).Select(s => s.Key)));
            parts.Add("fx: " + List(c.fxContainer.transform.Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.name)));
        }
        SoundManager sound = UnityEngine.Object.FindObjectOfType<SoundManager>();
        if (sound != null && sound.IsReady)
        {
            parts.Add("playing: " + List(UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name + (a.mute ? " (muted)" : ""))));
            parts.Add("muted: music " + sound.IsMusicMuted() + ", sfx " + sound.IsSFXMuted() + ", voice " + sound.IsVoiceMuted());
        }
        if (EngineHost.GuiDrawn.Count > 0)
            parts.Add("gui: " + string.Join(", ", EngineHost.GuiDrawn));
        // Only URLs opened since the previous call are listed; the count then moves up to the
        // list's length.
        if (EngineHost.OpenedURLs.Count > s_UrlsShown)
            parts.Add("opened: " + string.Join(", ", EngineHost.OpenedURLs.Skip(s_UrlsShown)));
        s_UrlsShown = EngineHost.OpenedURLs.Count;
        return string.Join(" | ", parts);
    }

    static string List(IEnumerable<string> items)
    {
        return items.Any() ? string.Join(", ", items) : "none";
    }
}
