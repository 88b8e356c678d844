// Stand-in for Unity's UI (UnityEngine.UI Text, Image, Button; UnityEngine.Events UnityEvent, UnityAction;
// UnityEngine.EventSystems), TextMeshPro (TMP_Text, TMP_FontAsset) and the immediate-mode GUI, which notes
// what was drawn this frame so that the host can show it. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_Listeners.Add(call); }
        public void RemoveListener(UnityAction call) { m_Listeners.Remove(call); }

        public void Invoke()
        {
            foreach (UnityAction call in m_Listeners.ToArray())
                call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    // The UI's event system: the host delivers clicks to buttons itself.
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        // Listeners added at run time are not part of a copy, as in Unity.
        internal override void OnCloned()
        {
            onClick = new UnityEvent();
        }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
    }

    public abstract class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = string.Empty;
        public TMP_FontAsset font;
        public UnityEngine.Material fontSharedMaterial;
        public float fontSizeMax = 72f;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public class GUIStyleState
    {
        public Color textColor = new Color(1, 1, 1);
        public Texture2D background;
    }

    public class GUIStyle
    {
        public string name = string.Empty;
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            alignment = other.alignment;
        }
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle { name = "label" };
        public GUIStyle box = new GUIStyle { name = "box" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle style in customStyles)
                if (style != null && style.name == styleName)
                    return style;
            // Apart from custom styles, only label and box are found here. Unity's skin also holds
            // its other built-in styles, such as button and toggle, which give null in this stub.
            return styleName == "label" ? label : styleName == "box" ? box : null;
        }
    }

    public static class GUI
    {
        internal static List<string> s_Drawn = new List<string>();

        public static GUISkin skin { get; set; }

        public static void Label(Rect position, string text) { s_Drawn.Add("label \"" + text + "\""); }
        public static void Box(Rect position, string text, GUIStyle style) { s_Drawn.Add("box " + (style == null ? "" : style.name)); }
        public static void DrawTexture(Rect position, Texture image) { s_Drawn.Add("texture " + (image == null ? "none" : image.name)); }
    }
}
