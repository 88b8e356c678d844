using System;
using UnityEngine;

namespace Zenlara
{
	public static class GUITools
	{
		// Adds what the skin's users draw with and the skin asset may lack: the "Grey75" box style.
		public static void PrepareSkin(ref GUISkin _Skin)
		{
			if (_Skin.FindStyle("Grey75") == null)
			{
				Texture2D Background = new Texture2D(1, 1);
				Background.SetPixel(0, 0, new Color(0.75f, 0.75f, 0.75f, 1.0f));
				Background.Apply();

				GUIStyle Grey75 = _Skin.box != null ? new GUIStyle(_Skin.box) : new GUIStyle();
				Grey75.name = "Grey75";
				Grey75.normal.background = Background;

				GUIStyle[] Styles = _Skin.customStyles ?? new GUIStyle[0];
				Array.Resize(ref Styles, Styles.Length + 1);
				Styles[Styles.Length - 1] = Grey75;
				_Skin.customStyles = Styles;
			}
		}
	}
}
