/*
 * Keeps the UI Text and TextMeshPro text on this object set to the localised string for ID. The
 * text is refreshed at Start, on SetID, and on every language change until the object is
 * destroyed.
 */
using Zenlara;
using UnityEngine;

namespace Zenlara
{
	public class TranslateListener : MonoBehaviour
	{
		public string ID;
		// Need Start as does some init!
		void Start ()
		{
			LocalisedText.LanguageChangedEvent += new LocalisedText.LanguageChangedHandler(UpdateText);
			UpdateText ();
		}

		public void SetID(string _ID)
		{
			ID = _ID;
				UpdateText ();
		}
	
	
		private void UpdateText ()
		{
			UnityEngine.UI.Text UIText = gameObject.GetComponent<UnityEngine.UI.Text> ();

			if (null != UIText) {
				UIText.text = LocalisedText.Instance.GetTagged (ID);
			}

			TMPro.TMP_Text Text = gameObject.GetComponent<TMPro.TMP_Text>();

			if (null != Text)
			{
				Text.text = LocalisedText.Instance.GetTagged(ID);
			}
		}

		void OnDestroy()
		{
			// A new delegate removes the handler because delegates for the same method and target
			// compare equal.
			LocalisedText.LanguageChangedEvent -= new LocalisedText.LanguageChangedHandler(UpdateText);
		}
	}
}
