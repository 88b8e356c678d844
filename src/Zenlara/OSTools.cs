/*
 * Opens a store's rating page for an app. OpenRater splits "<app id>|<store>", looks the store up
 * in a lazily filled table of URL templates, and hands the formatted URL to the platform. Only
 * "googleplay" is known.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenlara
{
	public class OSTools
	{
		private const string _TAG = "[OSTools] ";

		private static OSTools m_Instance;

		// Rating page of each store, {0} being the app id.
		private Dictionary<string, string> m_RaterURLs;

		public static OSTools Instance
		{
			get
			{
				if (m_Instance == null)
				{
					m_Instance = new OSTools();
				}

				return m_Instance;
			}
		}

		public void Start()
		{
			if (m_RaterURLs != null)
			{
				return;
			}

			m_RaterURLs = new Dictionary<string, string>();
			m_RaterURLs["googleplay"] = "https://play.google.com/store/apps/details?id={0}";
		}

		// _AppAndStore is "<app id>|<store>".
		public void OpenRater(string _AppAndStore)
		{
			Start();

			// For example, "app|GooglePlay" gives the parts ["app", "GooglePlay"]. The store part
			// is lowercased before the lookup, and {0} becomes "app". Input without exactly one
			// '|' is rejected.
			string[] Parts = (_AppAndStore ?? string.Empty).Split('|');
			string URL;

			if (Parts.Length != 2 || !m_RaterURLs.TryGetValue(Parts[1].ToLower(), out URL))
			{
				Debug.LogError(_TAG + "Unknown store in " + _AppAndStore);
				return;
			}

			Application.OpenURL(string.Format(URL, Parts[0]));
		}
	}
}
