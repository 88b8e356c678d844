/*
 * Acts as a client for a JSON-RPC game service and keeps the player's account identity between
 * sessions. Initialize loads the configuration and the saved identity from PlayerPrefs, and it
 * must run first: Request throws and Ping reports false until it has. Each API method builds its
 * parameters, wraps them with PrepareParameters in an envelope carrying platform, app and
 * credentials, and passes them to Request, which creates a GameServerRequest component and
 * executes it. For calls that change local state, a handler in this class is attached ahead of the
 * caller's handler. On success it updates the cached identity, friends, rewards or notifications,
 * and writes identity fields back to PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Zenlara;
using System.Security.Cryptography;

namespace Zenlara
{
    /// <summary>
    /// Holds all session state for the client. Request parents every request object under this
    /// component's own GameObject, so the request objects appear as its children in the hierarchy.
    /// </summary>
    public class GameServer : Singleton< GameServer >
    {
        #region const fields

        /// <summary>
        /// Prefix for this class's log messages and for the exception thrown by Request.
        /// </summary>
        private const string			_TAG										= "[GameServer] ";

		private const string			_PPTAG										= "SHIGS";
		/// <summary>
		/// These are the PlayerPrefs keys for the persisted identity. Initialize reads each key,
		/// the auth, secure and save-game handlers write them, and DeleteProfile deletes them. A
		/// new persisted field needs handling in all of those places, and renaming a key leaves
		/// values saved under the old name unread.
		/// </summary>
		private const string			_NICKNAME									= "SHIGSNick";
		private const string			_USERID										= "SHIGSId";
		private const string			_SERVERTOKEN								= "SHIGSToken";
		private const string			_FRIENDCODE									= "SHIGSFriendCode";
        private const string			_FACEBOOKID									= "SHIGSFBId";
        private const string            _GOOGLEID                                   = "SHIGSGGId";
        private const string            _EMAIL                                      = "SHIGSEmail";
        private const string            _AUTHMETHOD                                 = "SHIGSAuthMethod";
        
        /// <summary>
        /// Sent as the "jsonrpc" member of every envelope built by PrepareParameters.
        /// </summary>
        protected const string          m_RPCClientVersion                          = "2.0";
        #endregion

        #region protected fields

        /// <summary>
        /// Set only at the very end of a successful Initialize. While it is false, Request throws
        /// and Ping reports false. Once it is true, further Initialize calls return immediately.
        /// </summary>
        protected bool                  m_Ready                                     = false;

        /// <summary>
        /// Counter incremented by PrepareParameters for each envelope, so the first request carries
        /// id "1". Request also uses it to name the request's GameObject.
        /// </summary>
        protected int					m_RequestId                                 = 0;

        protected string				m_GameServerAppId							= string.Empty;
        protected string				m_RPCAddress                                = string.Empty;
        protected string				m_RPCRemoveVersion							= string.Empty;
        
        public bool						CompatibilityIssue;

        /// <summary>
        /// Server IP cached by the first successful DNS lookup in CheckConnectionToServer. Later
        /// pings reuse it and skip resolution.
        /// </summary>
        protected string				m_ResolvedAddress							= string.Empty;
        /// <summary>
        /// Language code passed to each request's Setup. Initialize fills it from the system
        /// language only while it is still empty.
        /// </summary>
        protected string				m_Language									= string.Empty;
		protected string				m_Os										= string.Empty;
		protected string				m_AppVersion								= string.Empty;
		
		protected string				m_Nickname									= string.Empty;
        /// <summary>
        /// The user id and the server token together decide HasServerAccount. PrepareParameters
        /// adds each one to the request context only when it is non-empty.
        /// </summary>
        protected string				m_UserId									= string.Empty;
        protected string				m_ServerToken								= string.Empty;

		protected string				m_FriendCode								= string.Empty;
        protected string				m_FacebookId								= string.Empty;
        protected string                m_GoogleId                                  = string.Empty;
        protected string                m_Email                                     = string.Empty;

        /// <summary>
        /// Persisted with PlayerPrefs.SetInt as an integer, so the declaration order of EAuthMethod
        /// decides how saved values are read back.
        /// </summary>
        protected EAuthMethod           m_LastAuthMethod                            = EAuthMethod.NONE;

        /// <summary>
        /// The cached lists stay null until their first successful fetch, and become null again
        /// after DeleteProfile. Callers of the list properties must handle null.
        /// </summary>
        protected List< GameServerFriend >      m_Friends;
        protected List< GameServerReward >      m_Rewards;
        protected List< GameServerNotification >    m_Notifications;
        #endregion

        #region constructors

        protected GameServer( )
        {
        }

        #endregion
        
        #region properties

        public string		Nickname
        {
            get
            {
                return m_Nickname;
            }
        }
        public string		UserId
        {
            get
            {
                return m_UserId;
            }
        }
        public string		FriendCode
        {
            get
            {
                return m_FriendCode;
            }
        }

        /// <summary>
        /// True only when both a user id and a server token are present. A saved id without a token
        /// counts as no account.
        /// </summary>
        public bool			HasServerAccount
        {
            get
            {
                return !string.IsNullOrEmpty( m_UserId ) && !string.IsNullOrEmpty( m_ServerToken );
            }
        }
        
        public string		FacebookId
        {
            get
            {
                return m_FacebookId;
            }
        }

        public string       GoogleId
        {
            get
            {
                return m_GoogleId;
            }
        }
        
        public string		Email
        {
            get
            {
                return m_Email;
            }
        }
        
        public EAuthMethod	AuthMethod
        {
            get
            {
                return m_LastAuthMethod;
            }
        }
        
        public List< GameServerFriend >           Friends
        {
            get
            {
                return m_Friends;
            }
        }
        /// <summary>
        /// Linear search that returns the first friend whose UserId matches by string equality. It
        /// returns null when the list has not been fetched or nothing matches.
        /// OnRemoveFriendHandler relies on it to find the entry to drop.
        /// </summary>
        public GameServerFriend     GetFriend( string _UserId )
        {
            if ( m_Friends == null )
            {
                return null;
            }
            foreach ( var friend in m_Friends )
            {
                if ( friend.UserId == _UserId )
                {
                    return friend;
                }
            }

            return null;
        }
        
        public List< GameServerReward >             Rewards
        {
            get
            {
                return m_Rewards;
            }
        }
        /// <summary>
        /// Same first-match search over the cached rewards by id. OnAckRewardHandler uses it to
        /// locate the reward to remove.
        /// </summary>
        public GameServerReward     GetReward( string _RewardId )
        {
            if ( m_Rewards != null )
            {
                foreach ( var reward in m_Rewards )
                {
                    if ( reward.id == _RewardId )
                    {
                        return reward;
                    }
                }
            }
            return null;
        }
        
        public List< GameServerNotification >       Notifications
        {
            get
            {
                return m_Notifications;
            }
        }
        /// <summary>
        /// Same first-match search over the cached notifications. OnAckNotificationHandler uses it
        /// before removing an entry.
        /// </summary>
        public GameServerNotification     GetNotification( string _Id )
        {
            if ( m_Notifications != null )
            {
                foreach ( var notification in m_Notifications )
                {
                    if ( notification.id == _Id )
                    {
                        return notification;
                    }
                }
            }

            return null;
        }
        
        #endregion
		
		#region public API
        
        /// <summary>
        /// Configures the endpoint, app version, platform and language, restores the saved
        /// identity, and marks the client ready. Nothing goes to the network here.
        /// </summary>
        public void  Initialize( string _AppId, string _AppVersion = "", string _RPCAddress = "" )
        {
            if ( m_Ready )
            {
                return;
            }
            
            m_GameServerAppId = _AppId;
            // Returning without setting m_Ready leaves the client unusable: every later Request
            // throws until Initialize succeeds with an app id.
            if ( string.IsNullOrEmpty( m_GameServerAppId ) )
            {
                Debug.LogError( _TAG + "Please specify GameServer App Id" );
                return ;
            }
            // An empty address selects the built-in default endpoint.
            if ( string.IsNullOrEmpty( _RPCAddress ) )
            {
                m_RPCAddress = "https://gameserver.example/service/json";
            }
            else
            {
                m_RPCAddress = _RPCAddress;
            }

            if ( !string.IsNullOrEmpty( _AppVersion ) )
            {
                m_AppVersion = _AppVersion;
            }
            else
            {
                m_AppVersion = Application.version;
                var splits = m_AppVersion.Split( '.' );
                while ( splits.Length > 3 )
                {
                    m_AppVersion = m_AppVersion.Remove( m_AppVersion.LastIndexOf( '.' ) );
                    splits = m_AppVersion.Split( '.' );
                }
            }


            m_Os = GetOSForServer();
            
            m_Nickname = PlayerPrefs.GetString( _NICKNAME , string.Empty);
            m_UserId = PlayerPrefs.GetString( _USERID , string.Empty);
            m_ServerToken = PlayerPrefs.GetString( _SERVERTOKEN , string.Empty);
            m_FriendCode = PlayerPrefs.GetString( _FRIENDCODE , string.Empty);
            m_FacebookId = PlayerPrefs.GetString( _FACEBOOKID , string.Empty);
            m_GoogleId = PlayerPrefs.GetString( _GOOGLEID , string.Empty);
            m_Email = PlayerPrefs.GetString( _EMAIL , string.Empty);
            // The stored integer is cast straight back to the enum, with NONE as the default when
            // no value was ever saved.
            m_LastAuthMethod = (EAuthMethod)PlayerPrefs.GetInt( _AUTHMETHOD , (int)EAuthMethod.NONE);
            
            if ( string.IsNullOrEmpty( m_Language )  )
            {
                m_Language = GetServerLanguageCode( Application.systemLanguage );
            }

            // Set last, so an early return above never leaves a half-configured client marked
            // ready.
            m_Ready = true;
        }

        /// <summary>
        /// Forgets the local identity: it deletes every persisted key, clears the in-memory fields
        /// and drops the cached lists. m_Ready and the request counter are kept, so requests can
        /// still be made and the next one is sent without id or token.
        /// </summary>
        public void     DeleteProfile()
        {
            PlayerPrefs.DeleteKey( _NICKNAME );
            PlayerPrefs.DeleteKey( _USERID );
            PlayerPrefs.DeleteKey( _SERVERTOKEN );
            PlayerPrefs.DeleteKey( _FRIENDCODE );
            PlayerPrefs.DeleteKey( _FACEBOOKID );
            PlayerPrefs.DeleteKey( _GOOGLEID );
            PlayerPrefs.DeleteKey( _EMAIL );
            PlayerPrefs.DeleteKey( _AUTHMETHOD );
            m_Nickname = string.Empty;
            m_UserId = string.Empty;
            m_ServerToken = string.Empty;
            m_FriendCode = string.Empty;
            m_FacebookId = string.Empty;
            m_GoogleId = string.Empty;
            m_Email = string.Empty;
            m_LastAuthMethod = EAuthMethod.NONE;

            // With the lists nulled, Friends, Rewards and Notifications return null until they are
            // fetched again.
            m_Friends = null;
            m_Notifications = null;
            m_Rewards = null;
        }
        /// <summary>
        /// Builds the JSON-RPC envelope. It holds jsonrpc, the method and a fresh id, a "custom"
        /// context with os, appId, appver and, when known, the user id and token, plus "params"
        /// when given. Handlers later read "params" back through the request's Parameters.
        /// </summary>
        protected Dictionary< string, object >   PrepareParameters( string _Method, Dictionary< string, object > _MethodParams )
        {
            var parameters = new Dictionary< string, object >( );
            var context = new Dictionary< string, string >( );

            parameters[ "jsonrpc" ] = m_RPCClientVersion;
            // An empty method name leaves the "method" member out altogether.
            if ( !string.IsNullOrEmpty( _Method ) )
            {
                parameters[ "method" ] = _Method;
            }
            // Pre-increment, so ids start at "1" and every envelope gets a new id, including
            // envelopes whose Request later throws.
            ++m_RequestId;
            parameters[ "id" ] = m_RequestId.ToString( );

            context[ "os" ] = m_Os;
            context[ "appId" ] = m_GameServerAppId;
            context[ "appver" ] = m_AppVersion;
            // The id and token go in only when non-empty. This is why CreateProfile, which clears
            // them first, sends a request with no credentials.
            if ( !string.IsNullOrEmpty( m_UserId ) )
            {
                context[ "id" ] = m_UserId;
            }
            if ( !string.IsNullOrEmpty( m_ServerToken ) )
            {
                context[ "token" ] = m_ServerToken;
            }

            parameters[ "custom" ] = context;

            if ( _MethodParams != null )
            {
                // The caller's dictionary is stored in the envelope as is, not copied.
                parameters[ "params" ] = _MethodParams;
            }

            return parameters;
        }
        /// <summary>
        /// Creates one GameServerRequest per call on a new child GameObject and configures it with
        /// the endpoint, language and envelope. Callers execute it afterwards. It throws before
        /// creating anything when Initialize has not succeeded.
        /// </summary>
        protected GameServerRequest     Request( Dictionary< string, object > _JSONParams, GameServerRequest.ResultHandler _Handler )
		{
			if ( !m_Ready )
			{
                throw new Exception( _TAG + "Please call Initialize first" );
			}

            var gameObject = new GameObject( );
            // The envelope is built as an argument before this body runs, so the name carries the
            // same id as the envelope, for example "GameServerRequest_5" for id "5".
            gameObject.name = "GameServerRequest_" + m_RequestId;
            gameObject.transform.parent = this.gameObject.transform;
            var request = gameObject.AddComponent< GameServerRequest >( );

            if ( _Handler != null )
            {
                // The handler given here is attached before any handler the API methods add
                // afterwards. Multicast delegates run in the order they were added, so the
                // internal handler runs first and caller handlers see the updated state.
                request.UserHandler += _Handler;
            }
            request.Setup( m_RPCAddress, m_Language, _JSONParams );

            return request;
        }

        /// <summary>
        /// Reports through the callback whether the server host answers an ICMP ping within the
        /// timeout. Not being ready and having no network both report false at once, without a DNS
        /// lookup.
        /// </summary>
        public void     Ping( Action< bool > _Callback, float _Timeout = 4.0f )
        {
            if (!m_Ready)
            {
                Debug.LogError ("[GameServer] Please call Initialize first");
                _Callback(false);
                return;
            }

            if ( Application.internetReachability == NetworkReachability.NotReachable )
            {
                _Callback( false );
                return ;
            }

            // The check runs as a coroutine, so the callback usually fires on a later frame.
            BundleHelper.StartCoroutine( CheckConnectionToServer( _Callback, _Timeout ) );
        }

        /// <summary>
        /// Resolves the host once, then pings it and polls until the ping finishes or the deadline
        /// passes. The callback is invoked exactly once on every path.
        /// </summary>
        protected IEnumerator     CheckConnectionToServer( Action< bool > _Callback, float _Timeout )
        {
            if ( string.IsNullOrEmpty( m_ResolvedAddress ) )
            {
                try
                {
                    var _host = m_RPCAddress.Replace( "http://", string.Empty );
                    _host = _host.Replace( "https://", string.Empty );
                    _host = _host.Split( '/' )[ 0 ].Split( ':' )[ 0 ];
                    // Dns.GetHostAddresses runs synchronously before the coroutine first yields,
                    // and only the first returned address is kept.
                    var addrs = Dns.GetHostAddresses( _host );
                    if ( addrs.Length > 0 )
                    {
                        m_ResolvedAddress = addrs[ 0 ].ToString( );
                    }
                }
                catch ( Exception _e )
                {
                    // A resolution failure is only logged. The address stays empty, so the branch
                    // below reports false, and the next Ping tries resolving again.
                    Debug.LogError( "[GameServer] Error resolving server address: " + _e.Message );
                }
            }
            
            if ( string.IsNullOrEmpty( m_ResolvedAddress ) )
            {
                _Callback( false );
            }
            else
            {
                var _ping = new Ping( m_ResolvedAddress );
                // The deadline uses Time.time, which is scaled game time, so a changed timeScale
                // stretches or shrinks the real wait.
                var _timeout = Time.time + _Timeout;
                while ( !_ping.isDone && ( Time.time < _timeout ) )
                {
                    // Polls every 0.1 seconds. With the default 4-second timeout that is about 40
                    // checks.
                    yield return new WaitForSeconds( 0.1f );
                }
                // True only when the ping completed before the deadline. A ping still running at
                // the deadline reports false.
                _Callback( _ping.isDone );
            }
        }
        
        /// <summary>
        /// Maps the system language to the server's language code. French, German, English, Spanish
        /// and Italian have their own codes, and every other language falls back to "en".
        /// </summary>
        protected string			GetServerLanguageCode( SystemLanguage _Language )
        {
            switch ( _Language )
            {
                case SystemLanguage.French:
                    return "fr";
                case SystemLanguage.German:
                    return "de";
            }
            
            switch ( _Language )
            {
                case SystemLanguage.English:
                    return "en";
                case SystemLanguage.Spanish:
                    return "sp";
                case SystemLanguage.Italian:
                    return "it";
            }
            
            return "en";
        }
        
        /// <summary>
        /// Parses a server timestamp of the form yyyy-MM-ddTHH:mm:ss followed by '+' and an offset.
        /// Everything from the '+' on is discarded instead of applied, and the returned DateTime
        /// has an unspecified Kind.
        /// </summary>
        public static DateTime DecodeDateFromServer( string _Date )
        {
            var index = _Date.IndexOf( '+' );
            // The input must contain '+': with none, IndexOf yields -1 and Remove throws.
            _Date = _Date.Remove( index );

            var dateSplit = _Date.Split( 'T' );
            var day = dateSplit[ 0 ].Split( '-' );
            var hour = dateSplit[ 1 ].Split( ':' );
            // Each part goes through Convert.ToInt32, so a non-numeric field throws
            // FormatException, and out-of-range values make the DateTime constructor throw.
            var year = Convert.ToInt32( day[ 0 ] );
            var month = Convert.ToInt32( day[ 1 ] );
            var dayInMonth = Convert.ToInt32( day[ 2 ] );
            var hourInDay = Convert.ToInt32( hour[ 0 ] );
            var minuteInHour = Convert.ToInt32( hour[ 1 ] );
            var secondInMinute = Convert.ToInt32( hour[ 2 ] );

            return new DateTime( year, month, dayInMonth, hourInDay, minuteInHour, secondInMinute );
        }
        #endregion

        #region API Method

        /// <summary>
        /// Creates a new server profile under the given name. It first clears the local identity so
        /// the envelope carries no id or token.
        /// </summary>
        public GameServerRequest     CreateProfile( string _PlayerName, GameServerRequest.ResultHandler _Handler = null )
        {
            m_UserId = string.Empty;
            m_ServerToken = string.Empty;
            m_FriendCode = string.Empty;
            m_FacebookId = string.Empty;
            m_GoogleId = string.Empty;
            m_Email = string.Empty;
            m_LastAuthMethod = EAuthMethod.NONE;
            // The nickname is set locally before any response arrives. OnAuthHandler overwrites it
            // only when the response contains a "name".
            m_Nickname = _PlayerName;

            var _params = new Dictionary< string, object >( );
            _params[ "name" ] = _PlayerName;

            // OnAuthHandler stores the returned id and token. Because req.Method is
            // "createProfile", it leaves m_LastAuthMethod at the NONE set above.
            var req = Request( PrepareParameters( "createProfile", _params ), OnAuthHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Sends the nickname every time and each optional detail only when it is non-empty. An
        /// empty string therefore cannot clear a detail on the server.
        /// </summary>
        public GameServerRequest     SetProfileDetails( string _Nickname, GameServerRequest.ResultHandler _Handler = null,
                                                        string _Firstname = "", string _Gender = "", string _Birthdate = "", string _Single = "", string _FavoriteColor = "" )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "name" ] = _Nickname;
            if ( !string.IsNullOrEmpty( _Firstname ) )
            {
                _params[ "firstName" ] = _Firstname;
            }
            if ( !string.IsNullOrEmpty( _Gender ) )
            {
                _params[ "gender" ] = _Gender;
            }
            if ( !string.IsNullOrEmpty( _Birthdate ) )
            {
                _params[ "birthdate" ] = _Birthdate;
            }
            if ( !string.IsNullOrEmpty( _Single ) )
            {
                _params[ "single" ] = _Single;
            }
            if ( !string.IsNullOrEmpty( _FavoriteColor ) )
            {
                _params[ "favoriteColor" ] = _FavoriteColor;
            }

            // OnSetProfileDetailsHandler updates and persists the nickname only if the response
            // echoes a "name".
            var req = Request( PrepareParameters( "setProfileDetails", _params ), OnSetProfileDetailsHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Logs in with email and password. Any id and token already held still travel in the
        /// context. On success, OnAuthHandler replaces them with the ones returned.
        /// </summary>
        public GameServerRequest     AuthEmail( string _Email, string _Password, GameServerRequest.ResultHandler _Handler = null )
        {
            // Set before the response arrives, so AuthMethod reports EMAIL even while the request
            // is pending or after it fails. OnAuthHandler sets it again from the method name on
            // success.
            m_LastAuthMethod = EAuthMethod.EMAIL;

            var _params = new Dictionary< string, object >( );
            _params[ "email" ] = _Email;
            _params[ "password" ] = _Password;

            var req = Request( PrepareParameters( "auth", _params ), OnAuthHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }
            return req.Execute( );
        }
        
        /// <summary>
        /// Logs in with a Facebook token through the same OnAuthHandler path. The response's
        /// facebookId is stored when present.
        /// </summary>
        public GameServerRequest     AuthFacebook( string _FBToken, GameServerRequest.ResultHandler _Handler = null )
        {
            m_LastAuthMethod = EAuthMethod.FACEBOOK;

            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _FBToken;

            var req = Request( PrepareParameters( "fbAuth", _params ), OnAuthHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }
            return req.Execute( );
        }

        public GameServerRequest     AuthGoogle( string _GoogleToken, GameServerRequest.ResultHandler _Handler = null )
        {
            Debug.LogWarning( "TO TEST" );
            m_LastAuthMethod = EAuthMethod.GOOGLE;

            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _GoogleToken;

            var req = Request( PrepareParameters( "googleAuth", _params ), OnAuthHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }
            return req.Execute( );
        }

        /// <summary>
        /// Links an email and password to the current account, which the server knows from the id
        /// and token in the context. OnSecureHandler then records the email and the auth method.
        /// </summary>
        public GameServerRequest     SecureProfileEmail( string _Email, string _Password, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "email" ] = _Email;
            _params[ "password" ] = _Password;

            // OnSecureHandler reads the email back from this request's own "params" rather than
            // from the response, so the key must stay "email".
            var req = Request( PrepareParameters( "secureProfile", _params ), OnSecureHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }
        
        /// <summary>
        /// Links a Facebook token to the current account. OnSecureHandler expects the response to
        /// contain "facebookId" and casts it to string.
        /// </summary>
        public GameServerRequest     SecureProfileFacebook( string _FBToken, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _FBToken;

            var req = Request( PrepareParameters( "secureProfileByFb", _params ), OnSecureHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// No internal handler is attached, so local state is untouched and only the caller's
        /// handler sees the result.
        /// </summary>
        public GameServerRequest ProcessFBAppRequest( string _FBToken, string _RequestId, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _FBToken;
            _params[ "reqid" ] = _RequestId;

            var req = Request( PrepareParameters( "processFBAppRequest", _params ), _Handler );

            return req.Execute( );
        }
        
        public GameServerRequest     SecureProfileGoogle( string _GoogleToken, GameServerRequest.ResultHandler _Handler = null )
        {
            Debug.LogWarning( "TO TEST" );
            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _GoogleToken;

            var req = Request( PrepareParameters( "secureProfileByGoogle", _params ), OnSecureHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }
        
        /// <summary>
        /// Registers a push token with the server, along with the platform string from Initialize
        /// and the OS description.
        /// </summary>
        public GameServerRequest    SetPushToken( string _Token, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "token" ] = _Token;
            _params[ "os" ] = m_Os;
            _params[ "version" ] = SystemInfo.operatingSystem;

            return Request( PrepareParameters( "setPushToken", _params ), _Handler ).Execute( );
        }

        /// <summary>
        /// Uploads save data as raw text together with its SHA-1 digest. The result goes only to
        /// the caller's handler.
        /// </summary>
        public GameServerRequest    SaveGame( string _SaveData, Dictionary<string, object> _Meta = null, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary<string, object>();
            _params[ "rawData" ] = _SaveData;

            using( var _hash = new SHA1Managed() )
            {
                // The digest is taken over the UTF-8 bytes and written as uppercase hex with two
                // characters per byte, for example 0x0A as "0A". That gives a 40-character string
                // for SHA-1's 20 bytes.
                var _hashResult = _hash.ComputeHash(Encoding.UTF8.GetBytes(_SaveData));
                StringBuilder _stb = new StringBuilder(_hashResult.Length * 2);
                foreach(byte b in _hashResult)
                    _stb.Append(b.ToString("X2"));
                _params[ "hash" ] = _stb.ToString();
            }

            // Always sent as 1.
            _params[ "saveCounter" ] = 1;

            if ( _Meta != null )
            {
                _params[ "meta" ] = _Meta;
            }

            return Request( PrepareParameters( "saveGame", _params ), _Handler ).Execute();
        }

        /// <summary>
        /// The flag goes out as 1 or 0 rather than a bool. Whatever it is set to,
        /// OnGetMySaveGameHandler refreshes the local identity from the response's "profile" entry
        /// when it is present.
        /// </summary>
        public GameServerRequest     GetMySaveGame( bool _Download, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "sendRawData" ] = _Download ? 1 : 0;

            var req = Request( PrepareParameters( "getMySaveGame", _params ), OnGetMySaveGameHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Adds a friend by friend code. On success, OnAddFriendHandler appends the friend built
        /// from the response to the cached list.
        /// </summary>
        public GameServerRequest     AddFriend( string _FriendCode, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "friendCode" ] = _FriendCode;

            var req = Request( PrepareParameters( "addFriend", _params ), OnAddFriendHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Removes a friend by user id. OnRemoveFriendHandler takes the id from this request's
        /// "profileId" parameter, so the key name is shared with it.
        /// </summary>
        public GameServerRequest     RemoveFriend( string _FriendUserId, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "profileId" ] = _FriendUserId;

            var req = Request( PrepareParameters( "removeFriend", _params ), OnRemoveFriendHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Fetches the whole friend list. OnGetFriendsHandler replaces the cached list with the
        /// result.
        /// </summary>
        public GameServerRequest     GetFriends( GameServerRequest.ResultHandler _Handler = null )
        {
            var req = Request( PrepareParameters( "getFriends", null ), OnGetFriendsHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        /// <summary>
        /// Friend-game, random-game, social-point and money calls attach no internal handler and
        /// leave local state unchanged.
        /// </summary>
        public GameServerRequest GetFriendGame( string _FriendUserId, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary<string, object>();
            _params["friendId"] = _FriendUserId;
            
            return Request(PrepareParameters("getFriendGame", _params), _Handler).Execute();
        }

        public GameServerRequest GetFriendGameByCode(string _FriendCode, GameServerRequest.ResultHandler _Handler = null)
        {
            var _params = new Dictionary<string, object>();
            _params["friendCode"] = _FriendCode;

            return Request(PrepareParameters("getFriendGameByFriendCode", _params), _Handler).Execute();
        }

        public GameServerRequest GetRandomGame( GameServerRequest.ResultHandler _Handler = null )
        {
            return Request( PrepareParameters( "getRandomGame", null ), _Handler ).Execute();
        }

        public GameServerRequest SendSocialPoint( string _ToUserId, GameServerRequest.ResultHandler _Handler = null )
        {
            Debug.LogWarning("TO TEST");
            var _params = new Dictionary< string, object >();
            _params["to"] = _ToUserId;

            return Request ( PrepareParameters( "sendSocialPoint", _params ), _Handler ).Execute();
        }

        public GameServerRequest SendWeakMoney( string _ToUserId, int _Amount, GameServerRequest.ResultHandler _Handler = null )
        {
            Debug.LogWarning("TO TEST");
            var _params = new Dictionary< string, object >();
            _params["to"] = _ToUserId;
            _params["amount"] = _Amount;

            return Request ( PrepareParameters( "sendCash", _params ), _Handler ).Execute();
        }

        /// <summary>
        /// Sends a message dictionary to another user as JSON that is then Base64-encoded from its
        /// UTF-8 bytes.
        /// </summary>
        public GameServerRequest SendGameMessage(string _ToUserId, Dictionary<string,object> _Message , GameServerRequest.ResultHandler _Handler = null)
        {
            var _params = new Dictionary<string,object>();
            _params["to"] = _ToUserId;

            if (_Message != null && _Message.Count > 0)
            {
                var _msgAsJson = MiniJSON.Json.Serialize(_Message,false);
                _params["message"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(_msgAsJson));
            }
            else
            {
                // A null or empty dictionary is sent as an explicit null "message" member rather
                // than leaving the key out.
                _params["message"] = null;
            }

            var req = Request( PrepareParameters( "sendGameMessage", _params ), _Handler );

            return req.Execute();
        }
        
        // REWARDS -------------------------------------------------------------
        
        public GameServerRequest     GetRewards( GameServerRequest.ResultHandler _Handler = null )
        {
            // OnGetRewardsHandler rebuilds the cached rewards, keeping only rewards not yet
            // acknowledged.
            var request = Request( PrepareParameters( "getMyRewards", null ), OnGetRewardsHandler );
            if ( _Handler != null )
            {
                request.UserHandler += _Handler;
            }

            return request.Execute( );
        }
        
        /// <summary>
        /// Acknowledges a reward. OnAckRewardHandler removes it locally using the id the response
        /// returns, not the id sent.
        /// </summary>
        public GameServerRequest     AckReward( string _RewardId, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "id" ] = _RewardId;

            var req = Request( PrepareParameters( "ackReward", _params ), OnAckRewardHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        // NOTIFICATIONS --------------------------------------------------------

        public GameServerRequest     GetNotifications( GameServerRequest.ResultHandler _Handler = null )
        {
            // OnGetNotificationsHandler replaces the cached notifications only when the response
            // has data.
            var request = Request( PrepareParameters( "getNotifications", null ), OnGetNotificationsHandler );
            if ( _Handler != null )
            {
                request.UserHandler += _Handler;
            }

            return request.Execute();
        }
        
        /// <summary>
        /// The bool is sent as is under "responseData". On success, the notification whose id comes
        /// back in the response is removed from the cache.
        /// </summary>
        public GameServerRequest     AckNotification( string _NotificationId, bool _ResponseData = false, GameServerRequest.ResultHandler _Handler = null )
        {
            var _params = new Dictionary< string, object >( );
            _params[ "id" ] = _NotificationId;
            _params[ "responseData" ] = _ResponseData;

            var req = Request( PrepareParameters( "ackNotification", _params ), OnAckNotificationHandler );
            if ( _Handler != null )
            {
                req.UserHandler += _Handler;
            }

            return req.Execute( );
        }

        // Promotions ----------------------------------

        public GameServerRequest GetPromotions( GameServerRequest.ResultHandler _Handler = null )
        {
            return Request( PrepareParameters( "getActivPromotions", null ), _Handler ).Execute();
        }

        // TIMER -----------------------------------------------------------

        public GameServerRequest    CreateTimer(long _StartTime = 0, object _Data = null, GameServerRequest.ResultHandler _Handler = null)
        {
            var _params = new Dictionary<string, object>();
            // A start time of 0 means the "timestamp" member is left out, so 0 itself can never be
            // sent. The same goes for null data.
            if (_StartTime != 0)
            {
                _params["timestamp"] = _StartTime;
            }
            if (_Data != null)
            {
                _params["data"] = _Data;
            }

            return Request(PrepareParameters("createTimer",_params), _Handler).Execute();
        }

		/// <summary>
		/// Checking and deleting a timer both identify it only by the id passed in, and the result
		/// reaches only the caller's handler.
		/// </summary>
		public GameServerRequest    CheckTimer(string _Id, GameServerRequest.ResultHandler _Handler = null)
		{
			var _params = new Dictionary<string, object>();
			_params["id"] = _Id;

			return Request(PrepareParameters("checkTimer",_params), _Handler).Execute();
		}

		public GameServerRequest    DeleteTimer(string _Id, GameServerRequest.ResultHandler _Handler = null)
		{
			var _params = new Dictionary<string, object>();
			_params["id"] = _Id;

			return Request(PrepareParameters("deleteTimer",_params), _Handler).Execute();
		}
        #endregion
        
        #region handlers

        /// <summary>
        /// Handles createProfile and every auth call. On success it adopts the returned identity,
        /// sets the auth method from the RPC method name, and persists all identity fields. Failed
        /// requests change nothing.
        /// </summary>
        protected void OnAuthHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;
            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                // The "id" and "token" entries are required: a missing key or a non-string value
                // throws inside the handler.
                m_UserId = (string)req.ResponseDatas[ "id" ];
                m_ServerToken = (string)req.ResponseDatas[ "token" ];
                // Optional fields are updated only when present, so values missing from the
                // response keep whatever is in memory. Fields cleared by CreateProfile stay empty.
                if ( req.ResponseDatas.ContainsKey( "name" ) )
                {
                    m_Nickname = (string)req.ResponseDatas[ "name" ];
                }
                if( req.ResponseDatas.ContainsKey("email" ))
                {
                    m_Email = (string)req.ResponseDatas[ "email" ];
                }
                if ( req.ResponseDatas.ContainsKey( "friendCode" ) )
                {
                    m_FriendCode = (string)req.ResponseDatas[ "friendCode" ];
                }
                if( req.ResponseDatas.ContainsKey("facebookId" ))
                {
                    m_FacebookId = (string)req.ResponseDatas[ "facebookId" ];
                }
                if ( req.ResponseDatas.ContainsKey( "googleId" ) )
                {
                    m_GoogleId = (string)req.ResponseDatas[ "googleId" ];
                }
                
                // createProfile keeps the method it already had, which is NONE after
                // CreateProfile. An unknown method name is logged and also keeps the current
                // method.
                switch ( req.Method )
                {
                    case "createProfile":
                    break;
                    case "auth":
                    m_LastAuthMethod = EAuthMethod.EMAIL;
                    break;
                    case "fbAuth":
                    m_LastAuthMethod = EAuthMethod.FACEBOOK;
                    break;
                    case "googleAuth":
                        m_LastAuthMethod = EAuthMethod.GOOGLE;
                    break;
                    default:
                    Debug.LogError( "[GameServer] Unkown auth method: " + req.Method );
                    break;
                }
                
                // All identity fields are written back together and then flushed with Save, so
                // PlayerPrefs mirrors memory after every successful auth.
                PlayerPrefs.SetString( _NICKNAME, m_Nickname );

                PlayerPrefs.SetString( _USERID, m_UserId );
                PlayerPrefs.SetString( _SERVERTOKEN, m_ServerToken );
                PlayerPrefs.SetString( _FRIENDCODE, m_FriendCode );
                PlayerPrefs.SetString( _FACEBOOKID, m_FacebookId );
                PlayerPrefs.SetString( _GOOGLEID, m_GoogleId );
                PlayerPrefs.SetString(_EMAIL,m_Email );
                PlayerPrefs.SetInt( _AUTHMETHOD, (int)m_LastAuthMethod );
                PlayerPrefs.Save( );
            }
        }
        
        /// <summary>
        /// Handles the three secure-profile calls. On success it records which credential was
        /// linked, stores the matching email or external id, and persists the auth method.
        /// </summary>
        protected void     OnSecureHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;
            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                switch ( req.Method )
                {
                    case "secureProfile":
                    m_LastAuthMethod = EAuthMethod.EMAIL;
                    // The email comes from the request's own params dictionary, which
                    // PrepareParameters stored without copying.
                    m_Email = (string)( (Dictionary< string, object >)req.Parameters[ "params" ] )[ "email" ];
                    PlayerPrefs.SetString( _EMAIL, m_Email );
                    break;
                    case "secureProfileByFb":
                    m_LastAuthMethod = EAuthMethod.FACEBOOK;
                    m_FacebookId = (string)req.ResponseDatas[ "facebookId" ];
                    PlayerPrefs.SetString( _FACEBOOKID, m_FacebookId );
                    break;
                    case "secureProfileByGoogle":
                        m_LastAuthMethod = EAuthMethod.GOOGLE;
                    m_GoogleId = (string)req.ResponseDatas[ "googleId" ];
                    PlayerPrefs.SetString( _GOOGLEID, m_GoogleId );
                    break;
                    
                    default:
                    Debug.LogError( "[GameServer] Unknown secure profile method: " + req.Method );
                    // An unrecognised method name resets the auth method to NONE, and that value
                    // is persisted below.
                    m_LastAuthMethod = EAuthMethod.NONE;
                    break;
                }
                
                PlayerPrefs.SetInt( _AUTHMETHOD, (int)m_LastAuthMethod );
                PlayerPrefs.Save( );
            }
        }
        
        /// <summary>
        /// Refreshes identity fields from the "profile" entry of a save-game response. It persists
        /// only the fields present and flushes only when that entry exists.
        /// </summary>
        protected void OnGetMySaveGameHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;
            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                object profile = null;
                if ( req.ResponseDatas.TryGetValue( "profile", out profile ) )
                {
                    // The exact runtime type is compared, so a profile held in any other
                    // dictionary type is ignored.
                    if ( profile.GetType() == typeof( Dictionary< string, object > ) )
                    {
                        var info = (Dictionary< string, object >)profile;
                        // Name and friend code are replaced only by non-empty values, so a null or
                        // empty value in the response never erases them.
                        if ( info.TryGetValue( "name", out profile ) && ( profile != null ) )
                        {
                            var sProfile = Convert.ToString( profile );
                            if ( !string.IsNullOrEmpty( sProfile ) )
                            {
                                m_Nickname = sProfile;
                                PlayerPrefs.SetString( _NICKNAME, m_Nickname );
                            }
                        }
                        if ( info.TryGetValue( "friendCode", out profile ) && ( profile != null ) )
                        {
                            var sProfile = Convert.ToString( profile );
                            if ( !string.IsNullOrEmpty( sProfile ) )
                            {
                                m_FriendCode = sProfile;
                                PlayerPrefs.SetString( _FRIENDCODE, m_FriendCode );
                            }
                        }
                        // Email, Facebook id and Google id follow a different rule: a present key
                        // with a null value clears the field to empty and persists that.
                        if ( info.TryGetValue( "email", out profile ) )
                        {
                            m_Email = ( profile == null ) ? string.Empty : Convert.ToString( profile );
                            PlayerPrefs.SetString( _EMAIL, m_Email );
                        }
                        if ( info.TryGetValue( "facebookId", out profile ) )
                        {
                            m_FacebookId = ( profile == null ) ? string.Empty : Convert.ToString( profile );
                            PlayerPrefs.SetString( _FACEBOOKID, m_FacebookId );
                        }
                        if ( info.TryGetValue( "googleId", out profile ) )
                        {
                        m_GoogleId = ( profile == null ) ? string.Empty : Convert.ToString( profile );
                        PlayerPrefs.SetString( _GOOGLEID, m_GoogleId );
                    }
                }
                    PlayerPrefs.Save( );
                }
            }
        }

        void     OnSetProfileDetailsHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;

            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                if ( req.ResponseDatas.ContainsKey( "name" ) )
                {
                    m_Nickname = (string)req.ResponseDatas[ "name" ];
                    PlayerPrefs.SetString( _NICKNAME, m_Nickname );
                    PlayerPrefs.Save( );
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the friend list from the raw response, which must be a list of dictionaries.
        /// </summary>
        void	OnGetFriendsHandler(object _Sender )
        {
            var req = (GameServerRequest)_Sender;

            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                // The list is replaced before parsing, so friends cached from earlier calls are
                // dropped even when some entries fail to parse.
                m_Friends = new List< GameServerFriend >();
                var friends = (List<object>)req.RawResponseDatas;
                foreach ( var friend in friends )
                {
                    try
                    {
                        // An entry that is not a dictionary, that throws while deserializing, or
                        // whose Deserialize returns false is skipped silently.
                        var datas = (Dictionary< string, object >)friend;
                        var gsFriend = new GameServerFriend();
                        if ( gsFriend.Deserialize( datas ) )
                        {
                            m_Friends.Add( gsFriend );
                        }
                    }
                    catch ( Exception _e)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Appends the friend described by the response to the cache. It creates the list first if
        /// friends were never fetched, and drops the entry silently if deserialization fails.
        /// </summary>
        void    OnAddFriendHandler( GameServerRequest _Req )
        {
            if ( _Req.State == GameServerRequest.EState.SUCCESS )
            {
                if ( m_Friends == null )
                {
                    m_Friends = new List< GameServerFriend >( );
                }
                try
                {
                    var gsFriend = new GameServerFriend( );
                    if ( gsFriend.Deserialize( _Req.ResponseDatas ) )
                    {
                        m_Friends.Add( gsFriend );
                    }
                }
                catch ( Exception _e )
                {
                }
            }
        }

        /// <summary>
        /// Removes the friend locally only on success and only when a friend list exists. Nothing
        /// happens when the id is not in the cache.
        /// </summary>
        void    OnRemoveFriendHandler( GameServerRequest _Req )
        {
            if ( ( _Req.State == GameServerRequest.EState.SUCCESS ) && ( m_Friends != null ) )
            {
                object param = null;
                // The removed id is read from the request's own parameters under "params" and then
                // "profileId", as sent by RemoveFriend.
                if ( _Req.Parameters.TryGetValue( "params", out param ) )
                {
                    try
                    {
                        var info = (Dictionary< string, object >)param;
                        if ( info.TryGetValue( "profileId", out param ) )
                        {
                            var userId = Convert.ToString(param);
                            var friend = GetFriend( userId );
                            if ( friend != null )
                            {
                                m_Friends.Remove( friend );
                            }
                        }
                    }
                    catch
                    {}
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the reward cache from a raw list of reward dictionaries.
        /// </summary>
        void     OnGetRewardsHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;

            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                // Replaced before the null check, so a successful response with no data leaves an
                // empty list rather than the previous one.
                m_Rewards = new List< GameServerReward >();

                if ( req.RawResponseDatas != null )
                {
                    var rewards = (List<object>)req.RawResponseDatas;
                    foreach ( var reward in rewards )
                    {
                        try
                        {
                            var datas = (Dictionary< string, object >)reward;
                            var gsReward = new GameServerReward();
                            // Rewards already acknowledged are left out, so Rewards holds only
                            // pending ones.
                            if ( gsReward.Deserialize( datas ) && !gsReward.acknowledged )
                            {
                                m_Rewards.Add( gsReward );
                            }
                        }
                        catch ( Exception _e)
                        {
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The id comes from the response. A successful response without "id" leaves the cache
        /// unchanged, and a non-string id throws.
        /// </summary>
        void    OnAckRewardHandler( object _Sender )
        {
            var req = (GameServerRequest)_Sender;

            if ( req.State == GameServerRequest.EState.SUCCESS )
            {
                object idPart;
                if ( req.ResponseDatas.TryGetValue( "id", out idPart ) )
                {
                    var id = (string)idPart;
                    var reward = GetReward( id );
                    if ( ( reward != null ) && ( m_Rewards != null ) )
                    {
                        m_Rewards.Remove( reward );
                    }
                }
            }
        }
        /// <summary>
        /// Unlike rewards, a successful response with no data keeps the previous notifications.
        /// Only a non-null list replaces them.
        /// </summary>
        void     OnGetNotificationsHandler( GameServerRequest _Req )
        {
            if ( ( _Req.State == GameServerRequest.EState.SUCCESS ) && ( _Req.RawResponseDatas != null ) )
            {
                m_Notifications = new List< GameServerNotification >();
                var notifications = (List<object>)_Req.RawResponseDatas;
                foreach ( var notification in notifications )
                {
                    try
                    {
                        var datas = (Dictionary< string, object >)notification;
                        var gsNotification = new GameServerNotification();
                        if ( gsNotification.Deserialize( datas ) )
                        {
                            m_Notifications.Add( gsNotification );
                        }
                    }
                    catch ( Exception _e)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes the acknowledged notification locally, looked up by the id in the response, when
        /// one is cached.
        /// </summary>
        void    OnAckNotificationHandler( GameServerRequest _Req )
        {
            if ( _Req.State == GameServerRequest.EState.SUCCESS ) 
            {
                object idPart;
                if ( _Req.ResponseDatas.TryGetValue( "id", out idPart ) )
                {
                    var id = (string)idPart;
                    if ( m_Notifications != null )
                    {
                        var notification = GetNotification( id );
                        if ( notification != null )
                        {
                            m_Notifications.Remove( notification );
                        }
                    }
                }
            }
        }
        #endregion
        #region Enum
        /// <summary>
        /// The integer values are persisted, so new members must be appended at the end to keep
        /// saved values meaning the same method.
        /// </summary>
        public enum EAuthMethod
        {
            NONE,
            EMAIL,
            FACEBOOK,
            GOOGLE
        }
        #endregion
        
        #region app config
        /// <summary>
        /// Fetches the app configuration. The result goes only to the caller's handler.
        /// </summary>
        public GameServerRequest	GetAppConfig( GameServerRequest.ResultHandler _Handler = null )
        {
            Debug.LogWarning( "TO TEST" );
            return Request( PrepareParameters( "getAppConfig", null ), _Handler ).Execute( );
        }
        #endregion
        
        #region timesync
        /// <summary>
        /// Requests the server time with no parameters. Interpreting the result is left to the
        /// caller's handler.
        /// </summary>
        public GameServerRequest	TimeSync( GameServerRequest.ResultHandler _Handler = null )
        {
            return Request( PrepareParameters( "timeSync", null ), _Handler ).Execute( );
        }
        #endregion
        #region private

        /// <summary>
        /// Maps the running platform to the OS string sent in every request context and with the
        /// push token. The three WSA player variants share one value.
        /// </summary>
        public static string GetOSForServer()
        {
            switch(Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return "WINDOWS";
		            case RuntimePlatform.WSAPlayerARM:
		            case RuntimePlatform.WSAPlayerX64:
		            case RuntimePlatform.WSAPlayerX86:
                    return "WS8";
                case RuntimePlatform.IPhonePlayer:
                    return "IPHONE";
                case RuntimePlatform.Android:
                    return "ANDROID";
                // Every other platform, including non-Windows editors and desktop players, reports
                // the same value as Windows.
                default:
                    return "WINDOWS";
            }
        }
        #endregion
    }
}
