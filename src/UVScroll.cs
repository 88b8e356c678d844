/*
 * Scrolls the main texture offset of one renderer material at a constant rate, optionally after a
 * delay and for a limited duration. OnEnable arms a countdown of Delay plus Duration. Each
 * LateUpdate advances the offset, holds it at zero while the delay runs, and ends the cycle when
 * the countdown drops below zero.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour {

    public float Delay = 0f;            // Delay in seconds before playing the animation
    public float Duration = -1f;        // Duration in seconds (if relevant)

    public bool Running = true;
    public int materialIndex = 0;
    public bool AutoDisable = false;

    public Vector2 uvAnimationRate = new Vector2( 1.0f, 0.0f );
    public Vector2 uvBaseOffset = Vector2.zero;

    private Vector2 uvOffset = Vector2.zero;
    private float m_Timer = 0f;
     
    // ---------------------------------------------------------------
     
    void OnEnable() 
    {
        m_Timer = Duration + Delay;
    }
     
    // ---------------------------------------------------------------
     
    void LateUpdate() 
    {
        if (Running == true)
        {
            uvOffset += ( uvAnimationRate * Time.deltaTime );

            // Each axis loses or gains at most one unit per frame, which keeps the offset near the
            // range -1 to 1 only while a single frame's step stays under 1.
            if ( uvOffset.x > 1 )  uvOffset.x -= 1;
            if ( uvOffset.y > 1 )  uvOffset.y -= 1;
       
            if ( uvOffset.x < -1 )  uvOffset.x += 1;
            if ( uvOffset.y < -1 )  uvOffset.y += 1;
       
            // Example: Delay 1 and Duration 2 give a 3-second countdown; the offset stays zero
            // while it is above 2, then scrolls for 2 seconds. With both at or below zero the
            // countdown never ticks and the scroll runs without end.
            if ((Duration > 0f) || (Delay > 0f))
            {
                m_Timer -= Time.deltaTime;

                if ((Delay > 0f) && (m_Timer > Duration)) // Do not start while delaying
                {
                    uvOffset = Vector2.zero;
                }

                if ((Duration > 0f) && (m_Timer < 0f))
                {
                    m_Timer = Duration + Delay;
                    // Without AutoDisable, Running becomes false and nothing here sets it back, so
                    // scrolling stops after one cycle.
                    Running = AutoDisable; // an auto-disabled scroll plays again when enabled
                    uvOffset = Vector2.zero;

                    if (AutoDisable == true)
                    {
                        gameObject.SetActive(false);
                    }
                }
            }

            Renderer rend = gameObject.GetComponent<Renderer>();

            if ((rend != null) && rend.enabled)
            {
                // materialIndex must be a valid index into the renderer's materials array.
                rend.materials[materialIndex].mainTextureOffset = uvBaseOffset + uvOffset;
            }
        }
    }
}
