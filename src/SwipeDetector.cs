/*
 * Turns a press and release into one of four swipe events or a click, all raised as static events.
 * Start converts a fraction of the screen into pixel thresholds. Each frame, Update polls the left
 * mouse button: it records the press position and, on release, the displacement, which CheckSwipe
 * tests against those thresholds.
 */
using UnityEngine;

public class SwipeDetector : MonoBehaviour
{
    private Vector2 firstPressPos;
    private Vector2 secondPressPos;
    private Vector2 currentSwipe;

    private float pixelToSwipeVertical = 100f;
    private float pixelToSwipeHorizontal = 100f;

    private float screenPercentToTrigger = 0.2f;

    public delegate void Up();
    public delegate void Down();
    public delegate void Right();
    public delegate void Left();
    public delegate void Click(Vector2 position);

    /// <summary>
    /// The events are static, so listeners subscribe without a detector reference, and every
    /// instance raises the same events.
    /// </summary>
    public static event Up UpSwipe;
    public static event Down DownSwipe;
    public static event Right RightSwipe;
    public static event Left LeftSwipe;
    public static event Click Clicked;

    void Start () { 

           // With screenPercentToTrigger at 0.2 and a main camera covering a 1920x1080 screen, the
           // thresholds become 384 pixels horizontally and 216 vertically, replacing the 100-pixel
           // defaults.
           Vector3 swipeTriggerPixelValue = Camera.main.ViewportToScreenPoint(new Vector3(screenPercentToTrigger,screenPercentToTrigger,0));
           pixelToSwipeHorizontal = swipeTriggerPixelValue.x;
           pixelToSwipeVertical = swipeTriggerPixelValue.y;
    }

    void Update ()
    {
           MouseSwipe();
    }

    public void TouchSwipe()
    {
        if(Input.touches.Length > 0)
        {
            // Only the first touch is tracked; an Ended phase is measured against whatever press
            // position was last stored.
            Touch t = Input.GetTouch(0);
            if(t.phase == TouchPhase.Began)
            {
                firstPressPos = new Vector2(t.position.x,t.position.y);
            }

            if(t.phase == TouchPhase.Ended)
            {
                secondPressPos = new Vector2(t.position.x,t.position.y);
                currentSwipe = new Vector2(secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

                CheckSwipe(currentSwipe);
            }
       }
    }

    public void MouseSwipe()
    {

        if(Input.GetMouseButtonDown(0))
        {
            firstPressPos = new Vector2(Input.mousePosition.x ,Input.mousePosition.y);
        }

        if(Input.GetMouseButtonUp(0))
        {
                secondPressPos = new Vector2(Input.mousePosition.x ,Input.mousePosition.y);
                currentSwipe = new Vector2(secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

                CheckSwipe(currentSwipe);
        }
    }

    void CheckSwipe(Vector2 swipe)
    {
        // Horizontal tests come first, so a diagonal drag past both thresholds counts as left or
        // right. A direction with no subscriber falls through to the later tests, and anything
        // unmatched raises Clicked with the release position.
        if (currentSwipe.x < -pixelToSwipeHorizontal && LeftSwipe != null)
        {
            LeftSwipe();
        }
        else if (currentSwipe.x > pixelToSwipeHorizontal && RightSwipe != null)
        {
            RightSwipe();
        }
        else if (currentSwipe.y > pixelToSwipeVertical && UpSwipe != null)
        {
            UpSwipe();
        }
        else if (currentSwipe.y < -pixelToSwipeVertical && DownSwipe != null)
        {
            DownSwipe();
        }
        else
        {
            if (Clicked != null)
                Clicked(secondPressPos);
        }
    }
}
