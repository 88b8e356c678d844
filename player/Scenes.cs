// Builds in code what the game's scenes and prefabs hold in Unity (scenes are not written as engine files):
// Splash, BookEngine and an empty MainMenu (this code doesn't hold the main menu), and the prefabs that the
// scripts load by path. Blank meshes and materials, no art.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;
using Zenlara;

public static class Scenes
{
    /// <summary>
    /// Registers each scene builder by name and each prefab by the resource path it is loaded from.
    /// Start calls this after EngineHost.Reset and before loading Splash. BuildBookEngine relies on
    /// the FX prefabs being registered when it calls Resources.Load.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Splash", BuildSplash);
        EngineHost.RegisterScene("BookEngine", BuildBookEngine);
        // MainMenu builds nothing, so loading it gives an empty scene that Status recognises only
        // by its name.
        EngineHost.RegisterScene("MainMenu", () => { });

        // The thumb prefab has an Image and a Button, so a copy can be pressed like any other
        // button.
        EngineHost.RegisterPrefab("Book/Prefabs/PageThumb", Prefab("PageThumb", typeof(Image), typeof(Button)));
        EngineHost.RegisterPrefab("book/Prefabs/Page", MeshObject("Page"));
        // These effects are bare objects with a MeshRenderer and no mesh.
        foreach (string fx in new[] { "CFXM3_FallingLeaves", "SoapBubbles", "CFXM3_SmokeColumn_Black", "CFXM3_SmokeColumn_White", "Fly", "ButterFly", "Bourdon" })
            EngineHost.RegisterPrefab("book/Prefabs/FX/" + fx, Prefab(fx, typeof(MeshRenderer)));
        EngineHost.RegisterPrefab("book/Prefabs/FX/LightTexture", MeshObject("LightTexture"));
        // Overflow is a page-sized mesh that also carries UVScroll.
        GameObject overflow = MeshObject("Overflow");
        overflow.AddComponent<UVScroll>();
        EngineHost.RegisterPrefab("book/Prefabs/FX/Overflow", overflow);
        // RotateTexture is an empty parent; its mesh sits one level down on a child named Texture,
        // at the parent's local origin.
        GameObject rotate = new GameObject("RotateTexture");
        MeshObject("Texture").transform.SetParent(rotate.transform, false);
        EngineHost.RegisterPrefab("book/Prefabs/FX/RotateTexture", rotate);
        // The click and hidden effects also get BillboardPlane on top of the MeshRenderer.
        foreach (string fx in new[] { "HiddenFx", "ClickFx", "ClickFxMatch", "ClickFxAlreadyDiscovered" })
            EngineHost.RegisterPrefab("book/Prefabs/FX/" + fx, Prefab(fx, typeof(MeshRenderer), typeof(BillboardPlane)));
    }

    /// <summary>
    /// Adds the given components in order; with none, the object has only its Transform.
    /// </summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        var go = new GameObject(name);
        foreach (Type t in components)
            go.AddComponent(t);
        return go;
    }

    // A flat 1920 x 1080 page (in hundredths) in the XZ plane, its origin at the bottom-left corner.
    static GameObject MeshObject(string name)
    {
        // Triangles 0, 2, 1 and 1, 2, 3 run clockwise seen from +Y, where the BookEngine camera
        // looks down from, so the quad faces it. PageCurl later bends these same four vertices.
        GameObject go = Prefab(name, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = new Mesh
        {
            name = "Plane",
            vertices = new[] { new Vector3(0, 0, 0), new Vector3(19.2f, 0, 0), new Vector3(0, 0, 10.8f), new Vector3(19.2f, 0, 10.8f) },
            triangles = new[] { 0, 2, 1, 1, 2, 3 }
        };
        // Each object gets its own material, named after the object.
        go.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = name };
        return go;
    }

    static Texture2D Blank(string name)
    {
        return new Texture2D(1, 1) { name = name };
    }

    static void BuildSplash()
    {
        // Splash is given two blank logos, moves on to BookEngine and may be skipped.
        Splash splash = new GameObject("Splash").AddComponent<Splash>();
        splash.Logos = new[] { Blank("logo1"), Blank("logo2") };
        splash.NextScene = "BookEngine";
        splash.AllowSkip = true;
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the child's local values. Passing active false
    /// hides the object until something activates it.
    /// </summary>
    static GameObject Child(GameObject parent, string name, bool active = true, params Type[] components)
    {
        GameObject go = Prefab(name, components);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static GameObject Button(GameObject parent, string name, UnityAction onClick, bool active = true)
    {
        GameObject go = Child(parent, name, active, typeof(Image), typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(onClick);
        return go;
    }

    /// <summary>
    /// Makes a Text object whose TranslateListener is given the text id.
    /// </summary>
    static GameObject Label(GameObject parent, string name, string id, bool active = true)
    {
        GameObject go = Child(parent, name, active, typeof(Text));
        go.AddComponent<TranslateListener>().ID = id;
        return go;
    }

    static Sprite Icon(string name)
    {
        // A sprite that carries only a name, so which icon is set can be read from it.
        return new Sprite { name = name };
    }

    static void BuildBookEngine()
    {
        // The camera sits 20 units up and, turned 90 degrees about X, looks straight down -Y with
        // +X to the right and +Z up on screen. A page's origin corner is therefore at the bottom
        // left of the view.
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 20, 0);
        camera.transform.rotation = Quaternion.Euler(90, 0, 0);
        camera.AddComponent<Camera>();

        var pageContainer = new GameObject("pageContainer");
        // page1 at y 2 lies above page2 at y 1, nearer the camera, so it is drawn over page2 where
        // they overlap.
        GameObject page1 = Page("page1", pageContainer, 2f);
        GameObject page2 = Page("page2", pageContainer, 1f);
        var fxContainer = new GameObject("fxContainer");

        var canvas = new GameObject("Canvas");
        // The Controller must exist before any button is made, because the click delegates below
        // are created from its instance methods and need the instance.
        var controller = new GameObject("Controller").AddComponent<Controller>();
        new GameObject("SwipeDetector").AddComponent<SwipeDetector>();

        // The text panel is itself a hidden button, so clicking anywhere on it calls
        // OnPanelTextClick.
        GameObject textPanel = Button(canvas, "TextPanel", controller.OnPanelTextClick, false);
        GameObject textContent = Child(textPanel, "TextContent", true, typeof(TextMeshProUGUI));
        textContent.GetComponent<TMP_Text>().fontSharedMaterial = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "Default_SDF_Outline" };
        GameObject avatar = Child(textPanel, "TalkingCharacter", true, typeof(Image));
        GameObject moreText = Child(textPanel, "MoreTextIcon", false, typeof(Image));
        GameObject closeText = Child(textPanel, "CloseTextIcon", false, typeof(Image));
        // The font selector sits on the canvas with one Latin and one Turkish outline material.
        TMPFontSelector fonts = canvas.AddComponent<TMPFontSelector>();
        fonts.LatinMats = new[] { new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "Komika_Latin_SDF_Outline" } };
        fonts.TurkishMats = new[] { new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "DJBHollySerif_SDF_Outline" } };

        GameObject starCounter = Child(canvas, "StarCounter", true, typeof(Animator));
        GameObject starCount = Child(starCounter, "StarCount", true, typeof(Text));
        GameObject starTotal = Child(starCounter, "StarTotal", true, typeof(Text));

        // ThumbContent is the parent whose children Program's "thumb N" command presses by index.
        GameObject thumbPanel = Child(canvas, "ThumbPanel", false);
        Label(thumbPanel, "BookSummary", "book_summary");
        GameObject thumbContent = Child(thumbPanel, "ThumbContent");

        GameObject paywall = Child(canvas, "Paywall", false);
        Label(paywall, "PaywallText", "paywall_text");
        Label(Button(paywall, "BuyButton", controller.UnlockPaywall), "BuyLabel", "buy");
        Label(Button(paywall, "RestoreButton", controller.RestorePurchase), "RestoreLabel", "restore");

        GameObject tutoHand = Child(canvas, "TutoHand", false, typeof(Image));
        GameObject theEnd = Child(canvas, "TheEnd", false);
        Label(theEnd, "TheEndLabel", "the_end");
        GameObject loading = Child(canvas, "Loading", false);
        Label(loading, "LoadingLabel", "loading");

        // The navigation buttons start hidden, and pause and play both call PauseStoryMode.
        GameObject previous = Button(canvas, "PreviousButton", controller.PreviousPageControl, false);
        GameObject next = Button(canvas, "NextButton", controller.NextPageControl, false);
        GameObject pause = Button(canvas, "PauseButton", controller.PauseStoryMode, false);
        GameObject play = Button(canvas, "PlayButton", controller.PauseStoryMode, false);

        // MenuButton stays visible and opens the panel.
        ContextMenuController menu = canvas.AddComponent<ContextMenuController>();
        Button(canvas, "MenuButton", menu.ShowMenu);
        // menuPanel must be set before the toggles and buttons below, because they are parented to
        // it.
        menu.menuPanel = Child(canvas, "ContextMenu", false);
        // Each toggle flips its channel through the SoundManager found at click time, then
        // refreshes all three icons.
        menu.musicImage = Button(menu.menuPanel, "MusicToggle", () => { Singleton<SoundManager>.Instance.MusicSwitchOnOff(); menu.UpdateButtonsImage(); }).GetComponent<Image>();
        menu.sfxImage = Button(menu.menuPanel, "SfxToggle", () => { Singleton<SoundManager>.Instance.SfxSwitchOnOff(); menu.UpdateButtonsImage(); }).GetComponent<Image>();
        menu.voiceImage = Button(menu.menuPanel, "VoiceToggle", () => { Singleton<SoundManager>.Instance.VoiceSwitchOnOff(); menu.UpdateButtonsImage(); }).GetComponent<Image>();
        menu.musicOnSprite = Icon("music_on");
        menu.musicOffSprite = Icon("music_off");
        menu.sfxOnSprite = Icon("sfx_on");
        menu.sfxOffSprite = Icon("sfx_off");
        menu.voiceOnSprite = Icon("voice_on");
        menu.voiceOffSprite = Icon("voice_off");
        Button(menu.menuPanel, "ThumbsButton", controller.DisplayThumbScroll);
        Button(menu.menuPanel, "HomeButton", controller.GoToMainMenu);
        Button(menu.menuPanel, "MoreGamesButton", controller.OnMoreAppsClicked);
        Button(menu.menuPanel, "RateButton", () => Singleton<SocialManager>.Instance.RateApp());
        Button(menu.menuPanel, "CloseMenuButton", menu.HideMenu);

        // The parental gate is built hidden and is only handed to the Controller.
        GameObject gate = Child(canvas, "ParentalGate", false, typeof(ParentalGate));

        // These fields are filled after AddComponent, so Controller's Awake has already run
        // without them. Start, which Unity runs before the first Update, sees them set.
        controller.mainCam = camera.GetComponent<Camera>();
        controller.page1 = page1;
        controller.page2 = page2;
        controller.pageContainer = pageContainer;
        controller.fxContainer = fxContainer;
        controller.textPanel = textPanel;
        controller.textContent = textContent.GetComponent<TMP_Text>();
        controller.talkingCharacter = avatar.GetComponent<Image>();
        controller.moreTextIcon = moreText;
        controller.closeTextIcon = closeText;
        controller.tutoHand = tutoHand;
        controller.theEnd = theEnd;
        controller.thumbPanel = thumbPanel;
        controller.thumbContent = thumbContent;
        controller.paywall = paywall;
        controller.parentalGate = gate.GetComponent<ParentalGate>();
        controller.loading = loading;
        controller.starCount = starCount;
        controller.starTotal = starTotal.GetComponent<Text>();
        controller.previousButton = previous;
        controller.nextButton = next;
        controller.pauseButton = pause;
        controller.playButton = play;
        controller.contextMenuController = menu;
        // These loads find the prefabs that Register stored under the same paths.
        controller.hiddenFx = Resources.Load<GameObject>("book/Prefabs/FX/HiddenFx");
        controller.clickFx = Resources.Load<GameObject>("book/Prefabs/FX/ClickFx");
        controller.clickFxMatch = Resources.Load<GameObject>("book/Prefabs/FX/ClickFxMatch");
        controller.clickFxAlreadyDiscovered = Resources.Load<GameObject>("book/Prefabs/FX/ClickFxAlreadyDiscovered");
    }

    /// <summary>
    /// Builds a page mesh under the container at height y, with a PageCurl to bend it.
    /// </summary>
    static GameObject Page(string name, GameObject container, float y)
    {
        GameObject page = MeshObject(name);
        page.transform.SetParent(container.transform, false);
        page.transform.localPosition = new Vector3(0, y, 0);
        page.AddComponent<PageCurl>();
        return page;
    }
}
