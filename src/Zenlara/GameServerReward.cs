/*
 * Parses one reward entry from a server dictionary. Deserialize requires a non-empty id and
 * matches rewardType against the EType names. It keeps rewardData as a string, converting it to an
 * integer amount for WEAK and STRONG rewards, and reads the acknowledgement flag, creation date
 * and source. Apart from the id, malformed or missing fields are logged or left at their defaults,
 * and the reward still counts as read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace Zenlara
{
    public class GameServerReward
    {
        // ---
        private const string _TAG = "[GameServerReward] ";


        // ---
        public enum EType
        {
            INVALID = 0,
            WEAK,
            STRONG,
            ITEM,
            COUNT
        }

        public enum ESource
        {
            SELF,
            FLURRY,
            SKYROCKET
        }


        // ---
        private string m_Id = String.Empty;
        public string id { get { return m_Id; } }

        // ---
        private EType m_Type = EType.INVALID;
        public EType rewardType { get { return m_Type; } }

        // ---
        private int m_Amount = 0;
        public int rewardValue { get { return m_Amount; } }

        // ---
        private string m_Data = String.Empty;
        public string rewardData { get { return m_Data; } }

        // ---
        private ESource m_Source = ESource.SELF;

        // ---
        private DateTime m_CreationDate = DateTime.Now;
        /// <summary>
        /// Stays at the construction time when the server sends no date or one that fails to
        /// decode.
        /// </summary>
        public DateTime creationDate { get { return m_CreationDate; } }

        // ---
        private bool m_Acknowledged = false;
        public bool acknowledged { get { return m_Acknowledged; } }




        // --- Json parsing ----
        public bool Deserialize(Dictionary<string, object> _Reward)
        {
            object obj = null;
            if (_Reward.TryGetValue("id", out obj))         // NOTE: Mandatory!
                m_Id = (string)obj;
            if (String.IsNullOrEmpty(m_Id))
                return false;      // Nothing to read...

            // --- Read type ---
            if (_Reward.TryGetValue("rewardType", out obj))
            {
                string rewardType = (string)obj;
                // A case-insensitive match on enum names: "Strong" and "STRONG" both give STRONG.
                // COUNT is never reached, and "invalid" or any unknown text leaves INVALID and
                // logs an error.
                for (EType typeIC = EType.INVALID; typeIC < EType.COUNT; ++typeIC)
                {
                    if (typeIC.ToString().ToLower() == rewardType.ToLower())
                        m_Type = typeIC;
                }
                if (m_Type == EType.INVALID)
                {
                    Debug.LogError(_TAG + "Invalid reward type: " + rewardType);
                }
            }

            // Must come after the type is read, because the type decides whether the text is
            // numeric. Example: "250" on a WEAK reward gives rewardValue 250, while an ITEM reward
            // only keeps the string.
            if (_Reward.TryGetValue("rewardData", out obj))
            {
                m_Data = (string)obj;
                if (!String.IsNullOrEmpty(m_Data))
                {
                    if (m_Type == EType.STRONG  ||  m_Type == EType.WEAK)
                    {
                        m_Amount = Convert.ToInt32(m_Data);
                    }
                }
            }

            if (_Reward.TryGetValue("ackReward", out obj))
            {
                m_Acknowledged = Convert.ToBoolean(obj);
            }

            if (_Reward.TryGetValue("creationDate", out obj))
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

            // When the key is absent, m_Source keeps its initial SELF, which is also the default
            // passed to StringToEnum.
            if (_Reward.TryGetValue("rewardSource", out obj))
                m_Source = UnityTools.StringToEnum(Convert.ToString(obj), ESource.SELF, true);

            return true;
        }
    }
}
