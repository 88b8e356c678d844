using UnityEngine;

// The main menu scene's script; the book sets DisplayCreditsOnStart when left from its last page.
public class MainMenu : MonoBehaviour
{
    public static bool DisplayCreditsOnStart;
}
