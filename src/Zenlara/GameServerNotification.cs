/*
 * Parses one server notification dictionary into typed fields. Deserialize requires a non-empty
 * id, maps the type string onto EType through the parallel TYPES table, and reads the sender,
 * message and creation date. It then decodes content by type: GENERIC messages are Base64-encoded
 * JSON unpacked into the generic dictionary, CASH reads an amount, and INFO reads a title and
 * caption from the nested data object. Problems with the type, date or data are logged and
 * otherwise ignored, so a notification with a valid id still counts as read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Zenlara.MiniJSON;



namespace Zenlara
{
    public class GameServerNotification
    {
        // ---
        private const string _TAG = "[GameServerNotification] ";


        // ---
        public enum EType
        {
            INVALID = 0,
            MESSAGE,
            INFO,
            CASH,
            GENERIC,
            LOAN_ASK,
            LOAN_RESPONSE,
            PUSH,
            COUNT
        }
        /// <summary>
        /// Indexed by (int)EType, so entries must stay in the same order as the enum; INVALID and
        /// COUNT map to empty strings. Example: "gift_cash" sits at index 3, which is EType.CASH.
        /// </summary>
        private string[] TYPES = { String.Empty, "mess", "info", "gift_cash", "generic", "loan_ask", "loan_response", "pushonly", String.Empty };


        // ---
        private string m_Id = String.Empty;
        public string id { get { return m_Id; } }

        private EType m_Type = EType.INVALID;
        public EType notifType { get { return m_Type; } }

        // ---
        private string m_FromName = String.Empty;
        public string fromName { get { return m_FromName; } }

        private string m_Message = String.Empty;
        public string message { get { return m_Message; } }

        // ---
        private string m_Caption = String.Empty;
        public string caption { get { return m_Caption; } }

        private string m_Title = String.Empty;
        public string title { get { return m_Title; } }

        // ---
        private int m_Amount = 0;
        public int amount { get { return m_Amount; } }

        // ---
        private DateTime m_CreationDate = DateTime.Now;
        /// <summary>
        /// The backing field is set when the object is built, and that time remains if the server
        /// sends no date or one that fails to decode.
        /// </summary>
        public DateTime creationDate { get { return m_CreationDate; } }

        // ---
        private Dictionary<string, object> m_Generic = null;
        public Dictionary<string, object> generic { get { return m_Generic; } }





        // --- Json parsing ----
        public bool Deserialize(Dictionary<string, object> _Notif)
        {
            object obj = null;
            if (_Notif.TryGetValue("id", out obj))         // NOTE: Mandatory!
                m_Id = (string)obj;
            if (String.IsNullOrEmpty(m_Id))
                return false;      // Nothing to read...

            // --- Read type ---
            if (_Notif.TryGetValue("type", out obj))
            {
                string notifType = (string)obj;
                // Compares the lowercased server string with each table entry from INVALID up to,
                // but not including, COUNT. Example: "Info" becomes "info", matches index 2 and
                // sets INFO. An empty type string matches index 0 and stays INVALID.
                for (int typeIC = (int)EType.INVALID; typeIC < (int)EType.COUNT; ++typeIC)
                {
                    if (notifType.ToLower() == TYPES[typeIC])
                        m_Type = (EType)typeIC;
                }
                if (m_Type == EType.INVALID)
                {
                    Debug.LogError(_TAG + "Invalid notification type: " + notifType);
                }
            }

            if (_Notif.TryGetValue("fromName", out obj))
                m_FromName = (string)obj;

            if (_Notif.TryGetValue("message", out obj))
                m_Message = (string)obj;

            if (_Notif.TryGetValue("creationDate", out obj))
            {
                try
                {
                    m_CreationDate = GameServer.DecodeDateFromServer(Convert.ToString(obj));
                }
                catch
                {
                    Debug.LogError(_TAG + "Invalid creationDate: " + Convert.ToString(obj));
                }
            }

            // --- Immediately decode Generic messages ---
            if (m_Type == EType.GENERIC && !String.IsNullOrEmpty(m_Message))
            {
                try
                {
                    // The message is taken as Base64 of UTF-8 JSON. If it decodes to valid JSON
                    // that is not an object, the as cast leaves generic null without raising an
                    // exception.
                    byte[] data = Convert.FromBase64String(m_Message);
                    string decodedString = Encoding.UTF8.GetString(data, 0, data.Length);
                    m_Generic = MiniJSON.Json.Deserialize(decodedString) as Dictionary<string, object>;
                }
                catch (Exception e)
                {
                    Debug.LogError(_TAG + "Can't read Generic message parameters: " + e.Message);
                    m_Generic = null;
                }
            }

            // --- Read Data Field ---
            if (_Notif.TryGetValue("data", out obj)  &&  obj != null)
            {
                // Relies on m_Type having been set above, so the type must be read before this
                // block. GENERIC content already came from the message, so its data field is
                // skipped.
                switch (m_Type)
                {
                    case EType.CASH:
                        {
                            Dictionary<string, object> data = (Dictionary<string, object>)obj;
                            if (data.TryGetValue("amount", out obj))
                            {
                                m_Amount = Convert.ToInt32(obj);
                            }
                            else
                            {
                                Debug.LogError(_TAG + "Missing amount");
                            }
                        }
                        break;

                    case EType.INFO:
                        {
                            Dictionary<string, object> data = (Dictionary<string, object>)obj;
                            if (data.TryGetValue("title", out obj))
                            {
                                m_Title = Convert.ToString(obj);
                            }
                            if (data.TryGetValue("caption", out obj))
                            {
                                m_Caption = Convert.ToString(obj);
                            }
                        }
                        break;

                    case EType.GENERIC:
                        break;

                    default:
                        Debug.LogError(_TAG + "Data field not coded for type " + m_Type.ToString());
                        break;
                }
            }

            // Reached even when the type was unknown or data was missing; only a missing id
            // returns false.
            return true;
        }
    }
}
