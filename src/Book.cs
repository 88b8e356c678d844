using UnityEngine;
using System.Collections.Generic;
using Zenlara.MiniJSON;

// The book read from its JSON file: its pages, in order. One instance for the whole run, so the
// pages keep what was unlocked when the book scene is loaded again.
public class Book
{
    public delegate void PageThumbClickHandler(int _Index);

    private static Book m_Instance;

    public static int lastPageUnlocked;

    public List<Page> pages;

    public event PageThumbClickHandler OnClickPageThumb;

    public static Book Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new Book();
            }
            return m_Instance;
        }
    }

    private Book()
    {
    }

    public bool IsInitialized()
    {
        return pages != null;
    }

    public void LoadJSONFile(string _Path)
    {
        TextAsset asset = Resources.Load<TextAsset>(_Path);
        if (asset == null)
        {
            Debug.LogError("Book not found: " + _Path);
            return;
        }

        Dictionary<string, object> data = Json.Deserialize(asset.text) as Dictionary<string, object>;
        object value = null;
        if (data == null || !data.TryGetValue("pages", out value) || !(value is List<object>))
        {
            Debug.LogError("Book has no pages: " + _Path);
            return;
        }

        pages = new List<Page>();
        foreach (object page in (List<object>)value)
        {
            pages.Add(new Page(page as Dictionary<string, object>));
        }
    }

    public int StarsToDiscover()
    {
        return CountStars(false);
    }

    public int StarsDiscovered()
    {
        return CountStars(true);
    }

    private int CountStars(bool _DiscoveredOnly)
    {
        int count = 0;
        foreach (Page page in pages)
        {
            foreach (PageEvent pageEvent in page.events)
            {
                if (pageEvent.IsStar() && (pageEvent.Unlock || !_DiscoveredOnly))
                {
                    count++;
                }
            }
        }
        return count;
    }

    // Raised for Page.OnClickThumb (an event can only be raised by its own class).
    public void ClickPageThumb(int _Index)
    {
        if (OnClickPageThumb != null)
        {
            OnClickPageThumb(_Index);
        }
    }
}
