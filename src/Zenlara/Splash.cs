/*
 * Shows a timed sequence of logos, each over an optional background, then moves to NextScene.
 * Start checks the settings and substitutes a Resources texture named white when no backgrounds
 * are given. It also keeps the screen awake and, when AsyncLoader is set, begins loading the next
 * scene with activation held back. Update advances the shared m_Timer and, at timeout or on
 * allowed input, releases the held load or loads synchronously. OnGUI reads the same timer to pick
 * and draw the current logo.
 */
namespace Zenlara
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class Splash : MonoBehaviour
    {
        public float TotalDuration = 5f;                    // Duration in seconds
        public Texture2D[] Logos;                           // Textures used for logos
        public Texture2D[] Backgrounds;                     // Optional textures used for backgrounds in synch with logos

        public string NextScene = string.Empty;             // Scene to play once splash is over
        public bool AsyncLoader = true;                     // Warmup next scene while playing splash

        public bool AllowSkip = false;                      // Any user input will skip the splash screen

        protected float m_Timer;
        protected AsyncOperation m_Loader;

        // --------------------------------------------------------------

        private void Start()
        {
            m_Timer = 0;

            if ((Logos == null) || (Logos.Length == 0))
            {
                Debug.LogError("Splash: Missing logos parameters");
            }

            if ((Backgrounds == null) || (Backgrounds.Length == 0))
            {
                Backgrounds = new Texture2D[1];
                Backgrounds[0] = (Texture2D)Resources.Load("white");
            }

            if (NextScene.Length == 0)
            {
                Debug.LogError("Splash: Missing next scene name");
            }

            if ((NextScene.Length > 0) && AsyncLoader)
            {
                m_Loader = SceneManager.LoadSceneAsync(NextScene, LoadSceneMode.Single);
                // Holding activation lets the scene load in the background while the splash plays;
                // Update releases it once the splash ends.
                m_Loader.allowSceneActivation = false;
            }

            // Keeps the device from sleeping during the splash; Update restores the system setting
            // when leaving.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // --------------------------------------------------------------

        private void Update()
        {
            bool inputReceived = false;

            if (AllowSkip == true)
            {
                inputReceived = (Input.anyKey == true) || (Input.touchCount > 0);
            }

            m_Timer += Time.deltaTime;

            // With an empty NextScene nothing happens here, so the splash stays on its last logo.
            if (inputReceived == true || m_Timer > TotalDuration)
            {
                if (NextScene.Length > 0)
                {
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;

                    if (AsyncLoader && (m_Loader != null))
                    {
                        m_Loader.allowSceneActivation = true;
                    }
                    else
                    {
                        SceneManager.LoadScene(NextScene);
                    }
                }
            }
        }

        // --------------------------------------------------------------

        private void OnGUI()
        {
            if ((Logos != null) && (Logos.Length > 0))
            {
                // Splits TotalDuration evenly across logos: with 3 logos over 5 seconds, at 2
                // seconds 2*3/5 = 1.2 truncates to logo 1. After timeout, the clamp keeps the last
                // logo.
                int stepId = (int)(m_Timer * Logos.Length / TotalDuration);
                if (stepId >= Logos.Length)
                {
                    stepId = Logos.Length - 1;
                }

                // A null logo at the current step leaves that frame blank, background included.
                if (Logos[stepId] == null)
                {
                    return;
                }

                // Backgrounds
                if (Backgrounds != null)
                {
                    Texture2D background = null;
                    // Picks the last non-null background at or before the current step. A shorter
                    // Backgrounds array, such as the single default, therefore keeps showing its
                    // last entry for later logos.
                    for (int i = 0; (i < Backgrounds.Length) && (i <= stepId); i++)
                    {
                        if (Backgrounds[i] != null)
                        {
                            background = Backgrounds[i];
                        }
                    }

                    if (background != null)
                    {
                        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), background);
                    }
                }

                Texture2D logo = Logos[stepId];
                int lw = logo.width;
                int lh = logo.height;

                if ((lw > 0) && (lh > 0))
                {
                    float ratio = (float)lw / (float)lh;

                    // Fits the logo to the screen while keeping its aspect ratio: wide logos take
                    // the full width, others the full height, and the checks below shrink
                    // whichever side overflows. Example: a 1000x900 logo on a 1280x720 screen
                    // first becomes 1280x1152; the height overflows, so it is set to 720 and the
                    // width to 720/0.9 = 800.
                    if (ratio > 1f)
                    {
                        lw = Screen.width;
                        lh = (int)(lw / ratio);
                    }
                    else
                    {
                        lh = Screen.height;
                        lw = (int)(lh * ratio);
                    }

                    if (lw > Screen.width)
                    {
                        ratio = (float)lw / (float)lh;
                        lw = Screen.width;
                        lh = (int)(lw / ratio);
                    }

                    if (lh > Screen.height)
                    {
                        ratio = (float)lh / (float)lw;
                        lh = Screen.height;
                        lw = (int)(lh / ratio);
                    }

                    // Centers the logo; integer division can leave it one pixel off center.
                    GUI.DrawTexture(new Rect((Screen.width - lw) / 2, (Screen.height - lh) / 2, lw, lh), logo);
                }
            }
        }
    }
}
