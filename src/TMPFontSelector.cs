/*
 * Swaps the TextMeshPro font on this object and all its descendants when the current language is
 * one of two codes, also picking a matching material and capping the auto-size maximum. Start
 * chooses the font, material set and size cap, then walks the hierarchy breadth-first, using
 * m_ToParse as a queue that Check refills with each object's children. For any other language
 * nothing is changed.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;

public class TMPFontSelector : MonoBehaviour 
{
	public Material[]					LatinMats;
	public Material[]					TurkishMats;
	public int							LatinMaxSize = 72;
	public int							TurkishMaxSize = 48;
	private List<Transform>				m_ToParse = new List<Transform>();
	private bool						m_Done;

	void Start ()
	{
		TMP_FontAsset Font = null;
		Material[] Mats = null;

		int AutoMaxSize = 0;

		Zenlara.LocalisedText ltext = Zenlara.LocalisedText.Instance;
		string LanguageCode = Zenlara.LocalisedText.Instance.m_CurrentLanguage;

		if (LanguageCode == "turkish")
		{
			Font = Resources.Load<TMP_FontAsset>("TMPFonts/DJBHollySerif_SDF");
			Mats = TurkishMats;
			AutoMaxSize = TurkishMaxSize;
		}
			
		
		if (LanguageCode == "es")
		{
			Font = Resources.Load<TMP_FontAsset>("TMPFonts/Komika_Latin_SDF");
			Mats = LatinMats;
			AutoMaxSize = LatinMaxSize;
		}

		if (Font != null)
		{
			m_ToParse.Add (this.transform);

			while (m_ToParse.Count > 0)
			{
				Transform T = m_ToParse[0];
				m_ToParse.RemoveAt(0);				
				Check (T, Font, Mats, AutoMaxSize);
			}                
		}     
	}

	private void Check(Transform _Object, TMP_FontAsset _Font, Material[] _Materials, int _AutoMaxSize = -1)
	{
		TMP_Text TMPTextMesh = _Object.GetComponent<TMP_Text>();

		if (TMPTextMesh != null)
		{
			Material SelectMaterial = null;

			// The material is chosen by the text after the last underscore in its name, ignoring
			// case, so a current material ending "_Outline" matches a candidate ending "_outline".
			// When there is no suffix, no match, or any exception during the lookup,
			// SelectMaterial stays null and the existing material is kept.
			if (_Materials != null && _Materials.Length > 0)
			{
				try
				{
					string CurrentSuffix = string.Empty;
					int LastSeparator = TMPTextMesh.fontSharedMaterial.name.LastIndexOf('_');

					if (LastSeparator > 0)
					{
						CurrentSuffix = TMPTextMesh.fontSharedMaterial.name.Substring(LastSeparator + 1).ToLower();
					}

					if (!string.IsNullOrEmpty(CurrentSuffix))
					{
						for (int i = 0 ; i < _Materials.Length ; i++)
						{
							LastSeparator = _Materials[i].name.LastIndexOf('_');

							if (LastSeparator > 0 && _Materials[i].name.Substring(LastSeparator + 1).ToLower() == CurrentSuffix)
							{
								SelectMaterial = _Materials[i];
								break;
							}
						}
					}
				}
				catch
				{
					
				}
			}

			TMPTextMesh.font = _Font;

			if (SelectMaterial != null)
			{
				TMPTextMesh.fontSharedMaterial = SelectMaterial;
			}

			// A size of zero or less leaves fontSizeMax unchanged.
			if (_AutoMaxSize > 0)
			{
				TMPTextMesh.fontSizeMax = _AutoMaxSize;
			}
		}

		for (int n = 0 ; n < _Object.childCount ; n++)
		{
			m_ToParse.Add (_Object.GetChild(n));
		}
	}
}
