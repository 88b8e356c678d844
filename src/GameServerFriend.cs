/*
 * Holds one friend entry read from a server dictionary. Deserialize copies whichever known keys
 * are present into protected fields, which the read-only properties expose. It reports whether the
 * entry carried a user id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameServerFriend
{
	// Server Score
	protected int m_Score = 0;
	public int Score { get { return m_Score; } }

	// Server Social Score
	protected int m_SocialScore = 0;
	public int SocialScore { get { return m_SocialScore; } }

	// Player info
	protected string m_Nickname = string.Empty;
	public string Nickname { get { return m_Nickname; } }
	
	protected string m_UserId = string.Empty;
	public string UserId { get { return m_UserId; } }

	protected string m_FriendCode = string.Empty;
	public string FriendCode { get { return m_FriendCode; } }

	protected string m_FacebookId = string.Empty;
	public string FacebookId { get { return m_FacebookId; } }

	protected string m_FacebookTFB = string.Empty;

	protected Dictionary<string, object> m_Meta = new Dictionary<string, object>();
	public Dictionary<string, object> Meta { get { return m_Meta; } }




	/// <summary>
	/// Missing keys leave the earlier value in place, so a second call merges into the current
	/// fields instead of resetting them. Scores go through Convert.ToInt32, so a JSON number parsed
	/// as long or double still fits; the strings and meta are cast directly.
	/// </summary>
	public bool Deserialize(Dictionary<string, object> _Friend)
	{
		if (_Friend == null)
			return false;

		object obj;
		if (_Friend.TryGetValue("id", out obj))
			m_UserId = (string)obj;
		if (_Friend.TryGetValue("friendCode", out obj))
			m_FriendCode = (string)obj;
		if (_Friend.TryGetValue("name", out obj))
			m_Nickname = (string)obj;
		if (_Friend.TryGetValue("score", out obj))
			m_Score = Convert.ToInt32(obj);
		if (_Friend.TryGetValue("socialScore", out obj))
			m_SocialScore = Convert.ToInt32(obj);
		if (_Friend.TryGetValue("facebookId", out obj))
			m_FacebookId = (string)obj;
		if (_Friend.TryGetValue("facebookTFB", out obj))
			m_FacebookTFB = (string)obj;
		if (_Friend.TryGetValue("meta", out obj))
			m_Meta = (Dictionary<string, object>)obj;

		// Success depends only on the id: an entry with no "id", or an empty one, yields false
		// even if other fields were filled.
		return !string.IsNullOrEmpty( m_UserId );
	}
}
