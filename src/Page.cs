/*
 * Holds one page read from its JSON dictionary: its id and image strings and its events in book
 * order, and a null dictionary leaves an empty page. A thumbnail click hands the page's index in
 * Book.Instance.pages to Book, which raises the thumb-click event. HasRemainingStarsToUnlock
 * reports whether any star event here is still locked.
 */
using UnityEngine;
using System.Collections.Generic;

// A page of the book: its image and the events run in order while it is shown.
public class Page
{
    public string id;
    public string image;
    public List<PageEvent> events = new List<PageEvent>();
    public bool Unlock;
    public GameObject thumbnail;

    public Page(Dictionary<string, object> _Data)
    {
        if (_Data == null)
        {
            return;
        }

        object value;
        id = _Data.TryGetValue("id", out value) ? value as string : null;
        image = _Data.TryGetValue("image", out value) ? value as string : null;

        if (_Data.TryGetValue("events", out value) && value is List<object>)
        {
            foreach (object pageEvent in (List<object>)value)
            {
                events.Add(new PageEvent(pageEvent as Dictionary<string, object>));
            }
        }
    }

    public void OnClickThumb()
    {
        Book.Instance.ClickPageThumb(Book.Instance.pages.IndexOf(this));
    }

    public bool HasRemainingStarsToUnlock()
    {
        foreach (PageEvent pageEvent in events)
        {
            if (pageEvent.IsStar() && !pageEvent.Unlock)
            {
                return true;
            }
        }
        return false;
    }
}
