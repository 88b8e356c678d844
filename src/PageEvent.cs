using System.Collections.Generic;

// One event of a page: what it does (type and option) once its action is resolved.
public class PageEvent
{
    public PageEventType EventType;
    public PageEventAction Action;
    public PageEventOption Options;
    public bool Unlock;

    public PageEvent(Dictionary<string, object> _Data)
    {
        object value = null;
        EventType = new PageEventType(_Data != null && _Data.TryGetValue("type", out value) ? value as string : null);
        Options = new PageEventOption(_Data != null && _Data.TryGetValue("option", out value) ? value as Dictionary<string, object> : null);
        // No action: the event waits for nothing ("auto" with an empty option).
        Action = new PageEventAction(_Data != null && _Data.TryGetValue("action", out value) ? value as Dictionary<string, object> : null);
    }

    // A star: an fx revealed by touching its zone.
    public bool IsStar()
    {
        return EventType.Value == PageEventType.Fx().Value
            && Options.action != null
            && Options.action.Type.Value == PageEventActionType.Touchzone().Value;
    }
}
