/*
 * Checks LocalisedText lookups and tags, TranslateListener relabelling Text and TextMeshPro
 * components when the language changes, and TMPFontSelector picking font, material and maximum
 * size by language. LocalisedText.Instance is shared, so tests that change its language put
 * English back at the end.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;
using Zenlara;

public class FrameworkTextTests : EngineTest
{
    [Fact]
    public void LocalisedTextGivesStringsWithTheirTagsFilledIn()
    {
        LocalisedText text = LocalisedText.Instance;
        text.Init("en", false);
        text.SetTag("page", "4");
        text.SetTag("star", "7");

        Assert.Equal("The End", text.Get("the_end"));
        // An unknown id is returned as it is.
        Assert.Equal("no_such_id", text.Get("no_such_id"));
        Assert.Equal("4 pages, 7 stars to find", text.GetTagged("book_summary"));
    }

    [Fact]
    public void LanguageChangeUpdatesTranslatedLabels()
    {
        LocalisedText.Instance.Init("en", false);
        GameObject label = new GameObject("Label");
        Text ui = label.AddComponent<Text>();
        TextMeshProUGUI tmp = label.AddComponent<TextMeshProUGUI>();
        label.AddComponent<TranslateListener>().ID = "the_end";
        // One frame lets the listener write its first text.
        EngineHost.Frame();
        Assert.Equal("The End", ui.text);

        // Passing true notifies listeners, so both components on the object change at once.
        LocalisedText.Instance.Init("fr", true);

        Assert.Equal("Fin", ui.text);
        Assert.Equal("Fin", tmp.text);
        LocalisedText.Instance.Init("en", false);
    }

    [Fact]
    public void LanguageInitWithoutNoticeOrTableLeavesLabelsAndLanguage()
    {
        LocalisedText.Instance.Init("en", false);
        GameObject label = new GameObject("Label");
        Text ui = label.AddComponent<Text>();
        TranslateListener listener = label.AddComponent<TranslateListener>();
        listener.ID = "the_end";
        EngineHost.Frame();

        // With false nothing is notified, so the label keeps its English text.
        LocalisedText.Instance.Init("fr", false);
        Assert.Equal("The End", ui.text);
        LocalisedText.Instance.Init("xx", true);
        Assert.Equal("The End", ui.text);
        // The missing xx table leaves the language at fr from the earlier call, so SetID then
        // reads the French table and gives Acheter.
        Assert.Equal("fr", LocalisedText.Instance.m_CurrentLanguage);
        Assert.Contains("Error: [LocalisedText] No string table for language xx", EngineHost.Logs);
        listener.SetID("buy");
        Assert.Equal("Acheter", ui.text);
        LocalisedText.Instance.Init("en", false);
    }

    /// <summary>
    /// Turkish and Spanish each get their font, the second material of their pair and a size cap,
    /// 60 being LatinMaxSize; English leaves the font unset and the material as it was. The glow
    /// material is never swapped, and the nested label gets the same font.
    /// </summary>
    [Theory]
    [InlineData("turkish", "DJBHollySerif_SDF", "Turkish_Outline", 48f)]
    [InlineData("es", "Komika_Latin_SDF", "Latin_Outline", 60f)]
    [InlineData("en", null, "Any_Outline", 72f)]
    public void FontSelectorSetsFontMaterialsAndSizeForItsLanguages(string language, string font, string material, float maxSize)
    {
        // Restored in finally so a failing frame cannot leave another language set for later
        // tests.
        string previous = LocalisedText.Instance.m_CurrentLanguage;
        LocalisedText.Instance.m_CurrentLanguage = language;
        GameObject root = new GameObject("Root");
        TMPFontSelector selector = root.AddComponent<TMPFontSelector>();
        selector.LatinMats = new[] { Mat("Latin_Face"), Mat("Latin_Outline") };
        selector.TurkishMats = new[] { Mat("Turkish_Face"), Mat("Turkish_Outline") };
        selector.LatinMaxSize = 60;
        TextMeshProUGUI outlined = Label(root, "Any_Outline");
        TextMeshProUGUI glowing = Label(outlined.gameObject, "Any_Glow");
        try
        {
            EngineHost.Frame();
        }
        finally
        {
            LocalisedText.Instance.m_CurrentLanguage = previous;
        }

        Assert.Equal(font, outlined.font?.name);
        Assert.Equal(font, glowing.font?.name);
        Assert.Equal(material, outlined.fontSharedMaterial.name);
        Assert.Equal("Any_Glow", glowing.fontSharedMaterial.name);
        Assert.Equal(maxSize, outlined.fontSizeMax);
    }

    static Material Mat(string name)
    {
        // Each material is named so the asserts can compare names.
        return new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name };
    }

    static TextMeshProUGUI Label(GameObject parent, string material)
    {
        GameObject label = new GameObject("Text");
        label.transform.SetParent(parent.transform);
        TextMeshProUGUI text = label.AddComponent<TextMeshProUGUI>();
        text.fontSharedMaterial = Mat(material);
        return text;
    }
}
