/*
 * Holds one language's string table, loaded from a JSON resource into a dictionary, and looks
 * texts up by id, falling back to the id itself. One lazily created instance is shared. Until an
 * Init call succeeds, Get returns ids unchanged. GetTagged applies the {tag} values stored by
 * SetTag on top of Get.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenlara.MiniJSON;

namespace Zenlara
{
	public class LocalisedText
	{
		public delegate void LanguageChangedHandler();

		public static event LanguageChangedHandler LanguageChangedEvent;

		private static LocalisedText m_Instance;

		public string m_CurrentLanguage;

		private Dictionary<string, object> m_Texts;
		private Dictionary<string, string> m_Tags = new Dictionary<string, string>();

		public static LocalisedText Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new LocalisedText();
				}

				return m_Instance;
			}
		}

		public bool IsInitialized()
		{
			return m_Texts != null;
		}

		// Loads Resources/Localisation/<language>; _Notify tells the LanguageChangedEvent listeners.
		public void Init(string _Language, bool _Notify)
		{
			TextAsset Table = Resources.Load<TextAsset>("Localisation/" + _Language);
			// A missing asset, text that isn't JSON, or a JSON root that isn't an object all give
			// null here, and the earlier table and language then stay as they were.
			Dictionary<string, object> Texts = Table != null ? Json.Deserialize(Table.text) as Dictionary<string, object> : null;

			if (Texts == null)
			{
				Debug.LogError("[LocalisedText] No string table for language " + _Language);
				return;
			}

			m_Texts = Texts;
			m_CurrentLanguage = _Language;

			if (_Notify && LanguageChangedEvent != null)
			{
				LanguageChangedEvent();
			}
		}

		// The text of _Id, or _Id itself when there is none.
		public string Get(string _Id)
		{
			object Text = null;

			if (_Id != null && m_Texts != null)
			{
				m_Texts.TryGetValue(_Id, out Text);
			}

			// A stored value that isn't a string, such as a number or a list, also falls back to
			// _Id.
			return Text as string ?? _Id;
		}

		// Get(_Id) with each {tag} replaced by the value given to SetTag.
		public string GetTagged(string _Id)
		{
			string Text = Get(_Id);

			if (Text != null)
			{
				// Tags are applied one after another, so a value that itself contains another
				// {tag} may be replaced again by a later tag, depending on the dictionary's order.
				foreach (KeyValuePair<string, string> Tag in m_Tags)
				{
					Text = Text.Replace("{" + Tag.Key + "}", Tag.Value);
				}
			}

			return Text;
		}

		public void SetTag(string _Tag, string _Value)
		{
			m_Tags[_Tag] = _Value;
		}
	}
}
