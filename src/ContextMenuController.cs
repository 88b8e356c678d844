/*
 * Shows and hides a menu panel and sets each sound toggle's image from SoundManager: a muted
 * channel shows its off sprite. ShowMenu refreshes the images every time the panel opens, and the
 * toggles built with this menu call UpdateButtonsImage after flipping a channel so the icons
 * follow.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenlara;

// The book's context menu: a panel whose three toggles show whether music, sfx and voice are on.
public class ContextMenuController : MonoBehaviour
{
    public GameObject menuPanel;

    public Image musicImage;
    public Image sfxImage;
    public Image voiceImage;

    public Sprite musicOnSprite;
    public Sprite musicOffSprite;
    public Sprite sfxOnSprite;
    public Sprite sfxOffSprite;
    public Sprite voiceOnSprite;
    public Sprite voiceOffSprite;

    public void ShowMenu()
    {
        menuPanel.SetActive(true);
        UpdateButtonsImage();
    }

    public void HideMenu()
    {
        menuPanel.SetActive(false);
    }

    public void UpdateButtonsImage()
    {
        SoundManager soundManager = Singleton<SoundManager>.Instance;
        musicImage.sprite = soundManager.IsMusicMuted() ? musicOffSprite : musicOnSprite;
        sfxImage.sprite = soundManager.IsSFXMuted() ? sfxOffSprite : sfxOnSprite;
        voiceImage.sprite = soundManager.IsVoiceMuted() ? voiceOffSprite : voiceOnSprite;
    }
}
