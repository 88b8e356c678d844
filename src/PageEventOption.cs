/*
 * Reads an event's option dictionary into typed fields through three helpers, all converting with
 * the invariant culture, so a number 1.5 reads as 1.5 whatever the machine's locale. A nested
 * "action" dictionary becomes a PageEventAction, which may hold an option of its own. A null
 * dictionary leaves every field at its default.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

// The option of a page event or action; a key the book leaves out keeps its default (null, 0, false).
public class PageEventOption
{
    public string textid;
    public string character;
    public string type;
    public float x;
    public float y;
    public string texture;
    public string backtexture;
    public float pivotx;
    public float pivoty;
    public string song;
    public string sfx;
    public bool sfxLoop;
    public float time;
    public float top;
    public float bottom;
    public float left;
    public float right;
    public bool paywall;
    public PageEventAction action;

    // The source playing sfx, once played.
    public AudioSource sfxSource;

    public PageEventOption(Dictionary<string, object> _Data)
    {
        if (_Data == null)
        {
            return;
        }

        textid = GetString(_Data, "textid");
        character = GetString(_Data, "character");
        type = GetString(_Data, "type");
        x = GetFloat(_Data, "x");
        y = GetFloat(_Data, "y");
        texture = GetString(_Data, "texture");
        backtexture = GetString(_Data, "backtexture");
        pivotx = GetFloat(_Data, "pivotx");
        pivoty = GetFloat(_Data, "pivoty");
        song = GetString(_Data, "song");
        sfx = GetString(_Data, "sfx");
        sfxLoop = GetBool(_Data, "sfxLoop");
        time = GetFloat(_Data, "time");
        top = GetFloat(_Data, "top");
        bottom = GetFloat(_Data, "bottom");
        left = GetFloat(_Data, "left");
        right = GetFloat(_Data, "right");
        paywall = GetBool(_Data, "paywall");

        object value;
        // Only a dictionary becomes an action; any other value leaves action null.
        if (_Data.TryGetValue("action", out value) && value is Dictionary<string, object>)
        {
            action = new PageEventAction((Dictionary<string, object>)value);
        }
    }

    private static string GetString(Dictionary<string, object> _Data, string _Key)
    {
        object value;
        // A present null stays null rather than becoming text, and a number becomes its invariant
        // text, so 2 gives "2".
        return _Data.TryGetValue(_Key, out value) && value != null ? System.Convert.ToString(value, CultureInfo.InvariantCulture) : null;
    }

    private static float GetFloat(Dictionary<string, object> _Data, string _Key)
    {
        object value;
        // A value that can't convert, such as a non-numeric string, makes Convert.ToSingle throw,
        // and the exception leaves the constructor.
        return _Data.TryGetValue(_Key, out value) && value != null ? System.Convert.ToSingle(value, CultureInfo.InvariantCulture) : 0f;
    }

    private static bool GetBool(Dictionary<string, object> _Data, string _Key)
    {
        object value;
        // The && short-circuits, so a missing or null value is false. A string must read "true" or
        // "false", and a nonzero number is true.
        return _Data.TryGetValue(_Key, out value) && value != null && System.Convert.ToBoolean(value, CultureInfo.InvariantCulture);
    }
}
