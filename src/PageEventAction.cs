using System.Collections.Generic;

// What a page event waits for; no data (or no "type") means "auto", no "option" an empty option.
public class PageEventAction
{
    public PageEventActionType Type;
    public PageEventOption Options;

    public PageEventAction(Dictionary<string, object> _Data)
    {
        object value = null;
        string type = _Data != null && _Data.TryGetValue("type", out value) ? value as string : null;
        Type = type != null ? new PageEventActionType(type) : PageEventActionType.Auto();
        Options = new PageEventOption(_Data != null && _Data.TryGetValue("option", out value) ? value as Dictionary<string, object> : null);
    }
}
