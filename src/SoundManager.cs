/*
 * Plays music, ambient loops, sound effects and localised voice clips, loading each from Resources
 * under one base folder with a subfolder per category. Start creates the music, voice and ambient
 * AudioSources on this object, and the play methods assume they exist. Mute choices for music, sfx
 * and voice persist in PlayerPrefs as 0/1 ints and are saved whenever they change. Effect sources
 * are pooled: an idle one is reused, otherwise a new component is added. Changing music fades the
 * old clip out, driven by Update, before the new one starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Zenlara;

public class SoundManager : Singleton<SoundManager>
{
		private AudioSource		musicSource;				// playing music
		private bool			fadeOutMusic = false;
		
		private AudioSource		ambientSource;				// playing ambient sound
		
		private List<AudioSource>	sfxSources = null;			// playing sfx
		
		private AudioSource		voiceSource;				// playing voice
		private string			soundPath;			

		public bool				IsReady;

		private float 			musicVolume = 0.1f;
		
		/// <summary>
		/// When the key is absent, the getter writes 0 and saves, so the first read creates the
		/// unmuted default. Any stored value other than 1 reads as unmuted.
		/// </summary>
		private bool musicSourceMuted
		{
				get
				{
						if (PlayerPrefs.HasKey ("musicSourceMuted")) {
								if (PlayerPrefs.GetInt ("musicSourceMuted") == 1) {
										return true;
								}
								
								return false;
						}

						
						PlayerPrefs.SetInt ("musicSourceMuted", 0);
						PlayerPrefs.Save ();
				
						return false;
				}
				set
				{

						
						if (value) {
								PlayerPrefs.SetInt ("musicSourceMuted", 1);
								PlayerPrefs.Save ();
						} else {
								PlayerPrefs.SetInt ("musicSourceMuted", 0);
								PlayerPrefs.Save ();
						}
				}
		}
		
		/// <summary>
		/// Same storage rule as musicSourceMuted, under its own key.
		/// </summary>
		private bool sfxSourcesMuted
		{
				get
				{
						if (PlayerPrefs.HasKey ("sfxSourcesMuted")) {
								if (PlayerPrefs.GetInt ("sfxSourcesMuted") == 1) {
										return true;
								}
								
								return false;
						}

						PlayerPrefs.SetInt ("sfxSourcesMuted", 0);
						PlayerPrefs.Save ();
				
						return false;
				}
				set
				{

						
						if (value) {
								PlayerPrefs.SetInt ("sfxSourcesMuted", 1);
								PlayerPrefs.Save ();
						} else {
								PlayerPrefs.SetInt ("sfxSourcesMuted", 0);
								PlayerPrefs.Save ();
						}
				}
		}
		
		/// <summary>
		/// Same storage rule as musicSourceMuted, under its own key.
		/// </summary>
		private bool voiceSourceMuted
		{
				get
				{
						if (PlayerPrefs.HasKey ("voiceSourceMuted")) {
								if (PlayerPrefs.GetInt ("voiceSourceMuted") == 1) {
										return true;
								}
								
								return false;
						}

						PlayerPrefs.SetInt ("voiceSourceMuted", 0);
						PlayerPrefs.Save ();
				
						return false;
				}
				set
				{
						if (value) {
								PlayerPrefs.SetInt ("voiceSourceMuted", 1);
								PlayerPrefs.Save ();
						} else {
								PlayerPrefs.SetInt ("voiceSourceMuted", 0);
								PlayerPrefs.Save ();
						}
				}
		}

		// Use this for initialization
		void Start ()
		{
				// Every clip path is resolved below this Resources folder, e.g. PlaySFX("click")
				// loads Book/Sounds/SFX/click.
				soundPath = "Book/Sounds/";
				
				musicSource = gameObject.AddComponent<AudioSource> ();
				musicSource.loop = true;
				musicSource.volume = musicVolume;
				musicSource.mute = IsMusicMuted ();
		
				sfxSources = new List<AudioSource> ();
				SfxUpdateMuteAllSources ();
				
				voiceSource = gameObject.AddComponent<AudioSource> ();
        		voiceSource.volume = 1.0f;
        		voiceSource.mute = IsVoiceMuted();
        
				ambientSource = gameObject.AddComponent<AudioSource> ();
				ambientSource.loop = true;
				ambientSource.volume = 0.7f;
				
				// Set last, so IsReady only becomes true after all three sources exist.
				IsReady = true;
		}
		
		public AudioSource PlaySFX (string _Id, bool _Loop = false)
		{
				AudioClip Clip = LoadAudioClip ("SFX/" + _Id);
				
				AudioSource NewSource = SelectSFXSource ();
				NewSource.clip = Clip;
				NewSource.loop = _Loop;
				// Mute is applied again on each play, so a reused source follows the current
				// setting. Volume is set to 0.4 in place of the 1.0 the source was created with.
				NewSource.mute = sfxSourcesMuted;
				NewSource.volume = 0.4f;
				NewSource.Play ();
		
				return NewSource;
		}

		public void StopAllSFX ()
		{
				foreach (var EachSource in sfxSources) {		
						EachSource.Stop ();
				}
		}
		
		public bool IsSFXMuted ()
		{
				return sfxSourcesMuted;
		}
		
		public void SfxSwitchOnOff ()
		{
				if (sfxSourcesMuted) {
						sfxSourcesMuted = false;
				} else {
						sfxSourcesMuted = true;
				}
				
				SfxUpdateMuteAllSources ();
		}
		
		public void SfxUpdateMuteAllSources ()
		{
				foreach (var EachSource in sfxSources) {		
						EachSource.mute = sfxSourcesMuted;
				}
		}

		/// <summary>
		/// Returns the first pooled source that is not playing. Only when every source is busy does
		/// it add a new AudioSource, so the pool grows to the largest number of overlapping effects
		/// and never shrinks. A looping effect keeps its source out of reuse until it is stopped.
		/// </summary>
		public AudioSource SelectSFXSource ()
		{
				foreach (var EachSource in sfxSources) {		
						if (!EachSource.isPlaying) {
								return EachSource;
						}
				}
		
				AudioSource NewSource = gameObject.AddComponent<AudioSource> ();
				NewSource.volume = 1.0f;
				sfxSources.Add (NewSource);
				
				return NewSource;
		}
		public AudioSource PlayVoice(string _Id)
		{
			// Voice clips are stored per language: with m_CurrentLanguage "es" and id "p1" the
			// path becomes Book/Sounds/Voice/es/p1.
			AudioClip Clip = LoadAudioClip("Voice/" + LocalisedText.Instance.m_CurrentLanguage + "/" + _Id);
			
			voiceSource.clip = Clip;	
			voiceSource.Play();

			return voiceSource;
		}

		/// <summary>
		/// Logs the full path and returns null when no clip is found. Callers assign the result
		/// without checking it.
		/// </summary>
		private AudioClip LoadAudioClip (string _Path)
		{
				var		Clip = Resources.Load<AudioClip> (soundPath + _Path);
				
				if (Clip == null) {
						Debug.Log ("SoundManager AudioClip Not Found !! " + soundPath + _Path);
				}
		
				return Clip;
		}
		
		public bool IsMusicMuted ()
		{
				return musicSourceMuted;
		}
		
		
		public void MusicSwitchOnOff ()
		{
				// Changes both the saved flag and the live source, so the change is heard at once
				// and kept for the next launch.
				if (musicSourceMuted) {
						musicSourceMuted = false;
						musicSource.mute = false;
			
				} else {
						musicSourceMuted = true;
						musicSource.mute = true;
				}
		}
		
		public void VoiceSwitchOnOff ()
		{
				if (voiceSourceMuted) {
						voiceSourceMuted = false;
						voiceSource.mute = false;
				} else {
						voiceSourceMuted = true;
						voiceSource.mute = true;
				}
		}

		public void VoicePause ()
		{
				voiceSource.Pause ();
		}

		public void VoiceUnPause ()
		{
				voiceSource.UnPause ();
		}

		public void VoiceOff ()
		{
				// Mutes without stopping, so the current clip keeps advancing silently.
				voiceSourceMuted = true;
				voiceSource.mute = true;
		}

		public void VoiceOn ()
		{
				voiceSourceMuted = false;
				voiceSource.mute = false;
		}
		
		public void StopVoice ()
		{
				voiceSource.Stop ();
		}
		
		public bool IsVoiceMuted ()
		{
				return voiceSourceMuted;
		}
	
		
		/// <summary>
		/// If a different clip is playing, the switch goes through the fade coroutine. If the
		/// playing clip's name equals the id, playback is left alone, so repeated calls with the
		/// current song do not restart it.
		/// </summary>
		public void PlayGameMusic (string _Id)
		{
				if (musicSource.isPlaying) {
						if (musicSource.clip.name != _Id) {

								StartCoroutine(MusicFadeOutAndPlay(_Id));
						}
				} else {

						musicSource.clip = LoadAudioClip ("Music/" + _Id);
						musicSource.loop = true;
						musicSource.Play();
				}
		}
		
		public void StopGameMusic ()
		{
				musicSource.Stop ();
		}
		
		public void PlayAmbientSound (string _Id)
		{
				ambientSource.Stop();
				ambientSource.clip = LoadAudioClip ("Ambient/" + _Id);
				ambientSource.Play();
		}
		
		public void StopAmbient ()
		{
				ambientSource.Stop ();
		}
        
        public void PauseMusic()
        {
            musicSource.Pause();
        }
        
        public void ResumeMusic()
        {
            musicSource.Play();
        }
		
		/// <summary>
		/// Sets the flag that makes Update lower the volume, waits frame by frame until the volume
		/// reaches 0, then swaps in the new clip and restores musicVolume. At 0.2 volume per
		/// second, the default 0.1 fades out in about half a second.
		/// </summary>
		public IEnumerator MusicFadeOutAndPlay(string _Song)
		{
			fadeOutMusic = true;
			
			while(musicSource.volume > 0)
				yield return null;
			
			
			fadeOutMusic = false;
			musicSource.clip = LoadAudioClip ("Music/" + _Song);
			musicSource.loop = true;
			musicSource.Play();
			musicSource.volume = musicVolume;
		}
		
		void Update()
		{
			if (fadeOutMusic) {
				// Runs every frame but only changes volume during a fade. The coroutine, not this
				// method, clears fadeOutMusic.
				musicSource.volume -= Time.deltaTime / 5;
			}
		}
}
