/*
 * Wraps one HTTP call to the game server as a MonoBehaviour. Setup stores the URL, language and
 * parameters while IDLE. Execute sends them as a JSON POST body, or as a plain GET when there are
 * no parameters, and starts WaitForRequest as a coroutine. The coroutine waits for the WWW, sorts
 * the outcome into SUCCESS or ERROR with a code and message, and fills ResponseDatas or
 * RawResponseDatas. It then raises UserHandler and destroys the GameObject. Nothing returns State
 * to IDLE, so each instance carries out one request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Zenlara.MiniJSON;

namespace Zenlara
{
	public class GameServerRequest : MonoBehaviour
	{
		// ---
		public enum EErrorCode : int
		{
			/// <summary>
			/// Server codes from result.error.code are turned into this enum by a plain int cast,
			/// so a code not listed keeps its number and ToString shows the digits.
			/// SERVICE_UNKNOWN_ERROR, INVALID_RESPONSE and HTTP_ERROR are set by this class itself.
			/// </summary>
			NONE						= 0,
			CLIENT_NOT_AUTHENTICATED	= 1,
			AUTH_NOT_FOUND				= 2,
			GAMESAVE_NOT_FOUND			= 4,
			PROFILE_ID_NOT_FOUND		= 8,
			PROFILE_ALREADY_FRIEND		= 12,
			PROFILE_FRIEND_ID_UNKNOWN	= 13,
			ENTITY_NOT_FOUND			= 15,
			PROFILE_FRIEND_HIMSELF		= 17,
			SERVICE_IN_MAINTENANCE		= 18,
			VERSION_ERROR				= 19,
			FRIEND_CODE_NOT_FOUND		= 21,
			IDENTITY_ALREADY_EXIST		= 27,

			PROFILE_NOT_FOUND			= -1,
			INVALID_PASSWORD			= -3,
			SERVICE_UNKNOWN_ERROR		= -90,
			INVALID_RESPONSE			= -100,
			HTTP_ERROR					= -1337
		}


		// ---
		public enum EState
		{
			IDLE,
			RUNNING,
			SUCCESS,
			ERROR
		}
		
		
		// ---
		public delegate void ResultHandler(GameServerRequest _Sender);
		/// <summary>
		/// Raised once at the end of the coroutine for every outcome, HTTP failure included, so
		/// subscribers must check State.
		/// </summary>
		public event ResultHandler UserHandler;
		
		
		// ---
		protected string m_URL = string.Empty;
		protected string m_Language = string.Empty;
		
		protected Dictionary<string, object> m_Parameters = null;
		public Dictionary<string, object> Parameters { get { return m_Parameters; } }
		
		public string Method
		{
			get
			{
				if (m_Parameters != null  &&  m_Parameters.ContainsKey("method"))
					return (string)m_Parameters["method"];
				return string.Empty;
			}
		}	
		
		
		// ---
		protected Dictionary<string, object> m_ResponseDatas = null;
		public Dictionary<string, object> ResponseDatas { get { return m_ResponseDatas; } }

		protected object m_RawResponseDatas;
		public object RawResponseDatas { get { return m_RawResponseDatas; } }
		
		protected WWW m_Request = null;
		public WWW Request { get { return m_Request; } }
		
		protected string m_ErrorMessage = string.Empty;
		protected EErrorCode m_ErrorCode = EErrorCode.NONE;
		public EErrorCode ErrorCode { get { return m_ErrorCode; } }
		public string ErrorMessage { get { return m_ErrorMessage; } }
		
		protected EState m_State = EState.IDLE;
		public EState State { get { return m_State; } }
		
		
		
		
		
		
		/// <summary>
		/// Has no effect once Execute has run, because the state never returns to IDLE. It clears
		/// ResponseDatas but not RawResponseDatas.
		/// </summary>
		public void		Setup(string _URL, string _Language, Dictionary<string, object> _JSONParameters)
		{
			if (m_State != EState.IDLE)
			{
				Debug.LogError("Request already started");
				return;
			}
			m_URL = _URL;
			m_Language = _Language;
			m_Parameters = _JSONParameters;
			m_ResponseDatas = null;
		}
		
		
		
		
		
		// Start the whole thing
		public GameServerRequest	Execute()
		{
			if (string.IsNullOrEmpty(m_URL))
			{
				Debug.LogError("Missing URL");
				return this;
			}
			if (m_State != EState.IDLE)
			{
				// Request already running, not going to start again
				return this;
			}
			
			m_State = EState.RUNNING;
			
			if (m_Parameters != null)
			{
				// JSON serialize the Parameters
				Dictionary<string, string> Headers = new Dictionary<string, string>();
				if (!string.IsNullOrEmpty(m_Language))
					Headers.Add("Accept-Language", m_Language);
				Headers.Add("Content-Type", "application/json");

				string JSONString = Json.Serialize(m_Parameters, false);
				// Passing a body makes WWW send a POST with the given headers; Content-Type tells
				// the server that the body is JSON.
				m_Request = new WWW(m_URL, Encoding.UTF8.GetBytes(JSONString), Headers);
			}
			else
			{
				m_Request = new WWW(m_URL);
			}
			
			BundleHelper.StartCoroutine(WaitForRequest(m_Request));
			return this;
		}
		
		
		
		
		// The coroutine :D
		private IEnumerator	WaitForRequest(WWW www)
		{
			// Call from the server probably
			yield return www;
			
			if (www.error != null)
			{
				m_State = EState.ERROR;
				m_ErrorCode = EErrorCode.HTTP_ERROR;
				m_ErrorMessage = www.error;
				Debug.LogError("JSONRequest error: " + www.error + " --- " + www.text + " ---- " + www.responseHeaders);
                Debug.LogError("JSONRequest WAS => " + Json.Serialize(m_Parameters, false));
            }
			else
			{
				// --- Result ---
				/*
				{
					result:
					{
						success: (true or false),
						error?: 	<- Only if error
						{
							code: (int)
							message: (string) -> can be null
						},
						data
						{
							<-----
						}
					}
				}
				*/
				// --- Deserialize ---
				var WWWResult = Json.Deserialize(www.text) as Dictionary<string, object>;
				// Covers both text that is not a JSON object and an object with no result member.
				if (WWWResult == null  ||  !WWWResult.ContainsKey("result"))
				{
					m_State = EState.ERROR;
					m_ErrorCode = EErrorCode.INVALID_RESPONSE;
					m_ErrorMessage = m_ErrorCode.ToString();
				}
				else
				{
					m_State = EState.SUCCESS;	// Server request worked, but the result can be an error...
					Dictionary<string, object> deserializedResult = (Dictionary<string, object>)WWWResult["result"];
					
					// --- Data (might not be found) ---
					if(deserializedResult.ContainsKey("data"))
					{
						object data = deserializedResult["data"];
						if(data != null)
						{
							// An exact type check: a JSON array or scalar under data goes to
							// RawResponseDatas instead of ResponseDatas.
							if(data.GetType() == typeof(Dictionary<string, object>))
							{
								//There is a Dictionary within the result of type "object". Let's get it !
                                m_ResponseDatas = (Dictionary<string, object>)data;
							}
							else
							{
								m_RawResponseDatas = data;
							}
						}
					}
					
					// --- Check if we got an error ---
					object success = null;
					// When success is present, its value alone decides the outcome. When it is
					// absent, the reply counts as valid only if data was a dictionary. Example:
					// {"result":{"data":[1,2]}} has no success flag and only raw data, so it ends
					// as INVALID_RESPONSE.
					if (deserializedResult.TryGetValue("success", out success)  &&  success != null)
					{
						if (!Convert.ToBoolean(success))
						{
							m_State = EState.ERROR;
							m_ErrorCode = EErrorCode.SERVICE_UNKNOWN_ERROR;
							m_ErrorMessage = string.Empty;
							
							// -> Request Error, get it
							object error = null;
							if (deserializedResult.TryGetValue("error", out error)  &&  error != null)
							{
								var ErrorDict = (Dictionary<string, object>)error;
								if (ErrorDict.ContainsKey("code"))
								{
									// Example: {"code":18} with no message gives
									// SERVICE_IN_MAINTENANCE, and the fallback below also makes
									// that name the message.
									m_ErrorCode = (EErrorCode)System.Convert.ToInt32(ErrorDict["code"]);
									// Besides being returned as the error, a version mismatch is
									// flagged on the GameServer singleton through
									// CompatibilityIssue.
									if (m_ErrorCode == EErrorCode.VERSION_ERROR )
										GameServer.Instance.CompatibilityIssue = true;
								}
								if (ErrorDict.ContainsKey("message"))
									m_ErrorMessage = Convert.ToString(ErrorDict["message"]);
							}
							if (string.IsNullOrEmpty(m_ErrorMessage))
								m_ErrorMessage = m_ErrorCode.ToString();
						}
					}
					else if (m_ResponseDatas == null)
					{
						m_State = EState.ERROR;
						m_ErrorCode = EErrorCode.INVALID_RESPONSE;
						m_ErrorMessage = m_ErrorCode.ToString();
					}
				}
			}
			
			
			// Ok, got to call the handler now...
			if (UserHandler != null)
				UserHandler(this);
			
			// And destroy... in a few frames when Unity is done reporting errors and completing the actions associated with the web stuff (otherwise it breaks)
			GameObject.Destroy(gameObject, 3.0f);
		}
	}
}
