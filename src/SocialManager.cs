/*
 * Opens store and more-games pages. Start initialises OSTools, RateApp passes the Google Play app
 * id joined with a platform suffix by '|' to OpenRater, and GetMoreGames opens MoreAppsURL through
 * Application.OpenURL without needing an instance.
 */
using UnityEngine;
using Zenlara;

public class SocialManager : Singleton<SocialManager>
{
	#region app.store.link
	static string GOOGLE_APP_ID = "YOUR_GOOGLE_APP_ID";
	static string AMAZON_APP_ID = "YOUR_AMAZON_APP_ID";
	static string IOS_APP_ID = "YOUR_IOS_APP_ID";
	static string WP8_APP_ID = "YOUR_WP8_APP_ID";
	static string WSA_APP_ID = "YOUR_WSA_APP_ID";
	static string MAC_APP_ID = "YOUR_MAC_APP_ID";
	public static string MoreAppsURL = "http://gameserver.example/index/get-more-games/appid/YOUR_APP_ID";
	#endregion

	public GameObject profileEvents = null;

	void Start()
	{
		OSTools.Instance.Start ();
	}

    public void RateApp()
	{
		OSTools.Instance.OpenRater(GOOGLE_APP_ID + "|googleplay");
	}

    public static void GetMoreGames()
    {
        string url = MoreAppsURL;
        Application.OpenURL(url);
	}
}
