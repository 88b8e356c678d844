/*
 * Tests small framework components, each in a scene built by hand: SwipeDetector's static gesture
 * events, BillboardPlane's orientation modes and following, UVScroll's texture offset animation
 * with delay, duration and auto-disable, ActiveSingleton's rule of one active instance, and
 * DuplicateKeyComparer in a SortedList. The engine is stepped with Frame, Swipe, Click or Run so
 * the components update before the asserts. Billboard and Scroller build the shared camera and
 * plane and the textured quad.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenlara;

public class FrameworkComponentTests : EngineTest
{
    [Fact]
    public void SwipeDetectorTellsSwipesFromClicks()
    {
        GameObject view = new GameObject("Camera") { tag = "MainCamera" };
        view.AddComponent<Camera>().orthographic = true;
        new GameObject("Swipe").AddComponent<SwipeDetector>();
        var seen = new List<string>();
        SwipeDetector.Left left = () => seen.Add("left");
        SwipeDetector.Right right = () => seen.Add("right");
        SwipeDetector.Click click = p => seen.Add("click " + p.x + "," + p.y);
        SwipeDetector.Up up = () => seen.Add("up");
        SwipeDetector.Down down = () => seen.Add("down");
        SwipeDetector.LeftSwipe += left;
        SwipeDetector.RightSwipe += right;
        SwipeDetector.Clicked += click;
        SwipeDetector.UpSwipe += up;
        SwipeDetector.DownSwipe += down;
        try
        {
            // Expected events: 500 px drags count as left, right, up (y 200 to 900) or down, while
            // the 300 px drag from 1000 to 1300 counts as a click at its end point.
            EngineHost.Frame();
            EngineHost.Swipe(1500, 500, 1000, 500);
            EngineHost.Swipe(500, 500, 1000, 500);
            EngineHost.Swipe(1000, 500, 1300, 500);
            EngineHost.Click(300, 400);
            EngineHost.Swipe(500, 200, 500, 900);
            EngineHost.Swipe(500, 900, 500, 200);
            EngineHost.Run(1f);
        }
        finally
        {
            // The events are static, so handlers not removed here would stay subscribed after the
            // test.
            SwipeDetector.LeftSwipe -= left;
            SwipeDetector.RightSwipe -= right;
            SwipeDetector.Clicked -= click;
            SwipeDetector.UpSwipe -= up;
            SwipeDetector.DownSwipe -= down;
        }

        Assert.Equal(new[] { "left", "right", "click 1300,500", "click 300,400", "up", "down" }, seen);
    }

    /// <summary>
    /// Camera at (0, 10, -10), plane at (10, 0, 0). FACE_CAMERA points forward to the camera, (-10,
    /// 10, -10) normalised. LOCK_X drops y, giving (-10, 0, -10) normalised. FACE_VIEWPORT opposes
    /// the camera's +z and Invert flips it. CUSTOM_VECTOR (3, 0, 0) normalises to (1, 0, 0).
    /// </summary>
    [Theory]
    [InlineData(BillboardPlane.EMode.FACE_CAMERA, false, -0.577f, 0.577f, -0.577f)]
    [InlineData(BillboardPlane.EMode.LOCK_X, false, -0.707f, 0f, -0.707f)]
    [InlineData(BillboardPlane.EMode.FACE_VIEWPORT, false, 0f, 0f, -1f)]
    [InlineData(BillboardPlane.EMode.CUSTOM_VECTOR, false, 1f, 0f, 0f)]
    [InlineData(BillboardPlane.EMode.FACE_VIEWPORT, true, 0f, 0f, 1f)]
    public void BillboardPlaneTurnsByItsMode(BillboardPlane.EMode mode, bool invert, float x, float y, float z)
    {
        BillboardPlane plane = Billboard(mode);
        plane.Invert = invert;
        plane.CustomVector = new Vector3(3, 0, 0);

        EngineHost.Frame();

        Assert.Equal(0f, Vector3.Distance(new Vector3(x, y, z), plane.transform.forward), 2);
    }

    [Fact]
    public void BillboardPlaneKeepsItsSelfRotationAndFollowsItsObject()
    {
        BillboardPlane plane = Billboard(BillboardPlane.EMode.FACE_VIEWPORT);
        plane.SelfRotation = new Vector3(0, 0, 30);
        plane.FollowObject = new GameObject("Target");
        plane.FollowObject.transform.position = new Vector3(1, 2, 3);
        plane.FollowDistance = new Vector3(0, 0, -1);

        EngineHost.Run(0.1f);

        // A roll about z keeps forward unchanged, and the position is the target (1, 2, 3) plus
        // FollowDistance, giving (1, 2, 2).
        Assert.Equal(30f, plane.transform.localEulerAngles.z, 2);
        Assert.Equal(0f, Vector3.Distance(new Vector3(0, 0, -1), plane.transform.forward), 2);
        Assert.Equal(0f, Vector3.Distance(new Vector3(1, 2, 2), plane.transform.position), 2);
    }

    [Fact]
    public void UVScrollMovesTheTextureOffsetAndWraps()
    {
        UVScroll scroll = Scroller(new Vector2(0.75f, -0.6f));

        EngineHost.Run(2f);

        Vector2 offset = scroll.GetComponent<MeshRenderer>().material.mainTextureOffset;
        // Over 2 s, x goes to 0.1 + 1.5 = 1.6 and y to -1.2. Each keeps only its fractional part
        // with its sign, giving 0.6 and -0.2.
        Assert.Equal(0.5f + 0.1f, offset.x, 2);
        Assert.Equal(-0.2f, offset.y, 2);
    }

    [Fact]
    public void UVScrollWaitsItsDelayRunsItsDurationThenDisables()
    {
        UVScroll scroll = Scroller(new Vector2(0.5f, 0f), 1f, 1f);
        MeshRenderer surface = scroll.GetComponent<MeshRenderer>();

        // At 0.5 s the delay still holds the base 0.1. At 1.5 s it has run 0.5 s, so 0.1 + 0.25.
        // At 2.5 s, past delay plus duration, it has disabled itself and gone back to the base.
        EngineHost.Run(0.5f);
        Assert.Equal(0.1f, surface.material.mainTextureOffset.x, 2);
        EngineHost.Run(1f);
        Assert.InRange(surface.material.mainTextureOffset.x, 0.3f, 0.4f);
        EngineHost.Run(1f);

        Assert.False(scroll.gameObject.activeSelf);
        Assert.Equal(0.1f, surface.material.mainTextureOffset.x, 2);

        scroll.gameObject.SetActive(true);
        EngineHost.Run(1.5f);
        // After re-enabling, the same reading as the first run shows that the delay counts again
        // from the new enable.
        Assert.InRange(surface.material.mainTextureOffset.x, 0.3f, 0.4f);

        UVScroll delayed = Scroller(new Vector2(0.5f, 0f), 1f);
        EngineHost.Run(1.5f);
        Assert.True(delayed.Running);
        Assert.InRange(delayed.GetComponent<MeshRenderer>().material.mainTextureOffset.x, 0.3f, 0.4f);
    }

    [Fact]
    public void ActiveSingletonKeepsTheFirstActiveInstance()
    {
        Panel first = new GameObject("First").AddComponent<Panel>();
        EngineHost.Frame();
        Assert.Same(first, Panel.instance);

        new GameObject("Second").AddComponent<Panel>();
        EngineHost.Frame();
        Assert.Same(first, Panel.instance);
        Assert.Contains(EngineHost.Logs, l => l.Contains("Another instance of " + typeof(Panel) + " is already active"));

        Object.Destroy(first.gameObject);
        EngineHost.Frame();
        // Destroying the kept instance leaves ready false. It is not handed over to the second,
        // still-living instance.
        Assert.False(Panel.ready);
    }

    [Fact]
    public void DuplicateKeyComparerKeepsEqualKeysInASortedList()
    {
        var list = new SortedList<int, string>(new DuplicateKeyComparer<int>());
        list.Add(2, "b");
        list.Add(1, "a");
        list.Add(2, "c");

        Assert.Equal(new[] { 1, 2, 2 }, list.Keys);
        // The values are sorted before comparing, so the order of b and c under the two equal keys
        // is not checked.
        Assert.Equal(new[] { "a", "b", "c" }, list.Values.OrderBy(v => v));
    }

    // The camera stands above and behind the plane, looking along +z.
    static BillboardPlane Billboard(BillboardPlane.EMode mode)
    {
        GameObject view = new GameObject("Camera") { tag = "MainCamera" };
        view.AddComponent<Camera>();
        view.transform.position = new Vector3(0, 10, -10);
        BillboardPlane plane = new GameObject("Plane").AddComponent<BillboardPlane>();
        plane.transform.position = new Vector3(10, 0, 0);
        plane.Mode = mode;
        return plane;
    }

    static UVScroll Scroller(Vector2 rate, float delay = 0f, float duration = -1f)
    {
        GameObject quad = new GameObject("Quad");
        // The quad stays inactive while its fields are set, so UVScroll is first enabled only once
        // they are in place.
        quad.SetActive(false);
        quad.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
        UVScroll scroll = quad.AddComponent<UVScroll>();
        scroll.uvAnimationRate = rate;
        scroll.uvBaseOffset = new Vector2(0.1f, 0f);
        scroll.Delay = delay;
        scroll.Duration = duration;
        scroll.AutoDisable = true;
        quad.SetActive(true);
        return scroll;
    }

    /// <summary>
    /// An empty subclass gives ActiveSingleton its own type argument, and with it its own static
    /// instance.
    /// </summary>
    class Panel : ActiveSingleton<Panel>
    {
    }
}
