/*
 * Tracks a countdown whose time is kept on the game server. Run has the server create a timer and
 * stores its id. Refresh fetches the elapsed seconds from the server and pairs them with a local
 * tick stamp, so elapsed and remaining are extrapolated locally between checks. The timer becomes
 * FINISHED, and Handler is raised, when the server reports the duration reached or answers
 * ENTITY_NOT_FOUND. Only id, state and duration are saved, so a restored timer forces a Refresh to
 * recover its elapsed time.
 */
using UnityEngine;
using System;


namespace Zenlara
{
	public class ServerTimer
	{
		// ---
		public enum EState
		{
			IDLE,
			RUNNING,
			FINISHED
		}


		public delegate void ServerTimerEvent(ServerTimer _Timer);
		public ServerTimerEvent	Handler;


		// ---
		private EState			m_State = EState.IDLE;
		public EState			state { get { return m_State; } }

		private long			m_Duration = 0;
		
		private string			m_Id = string.Empty;
		public string			id { get { return m_Id; } }


		// ---
		private TimeSpan		m_RefreshDelay = new TimeSpan(0, 10, 0);
		public TimeSpan			refreshDelay { get { return m_RefreshDelay; } set { m_RefreshDelay = value; } }

		private long			m_ServerElapsed = 0;

		private long			m_LocalStamp = 0;

		/// <summary>
		/// Adds the local ticks since the last check to the server elapsed time from that check.
		/// Example: a check reporting diff 600, followed by 30 local seconds, gives 10 minutes 30
		/// seconds.
		/// </summary>
		public TimeSpan			elapsed { get { return new TimeSpan(m_ServerElapsed + DateTime.Now.Ticks - m_LocalStamp); } }
		public TimeSpan			remaining
		{
			get
			{
				if (m_Duration > 0)
					return new TimeSpan(m_Duration - m_ServerElapsed - (DateTime.Now.Ticks - m_LocalStamp));
				// Timers without a positive duration never count down and always report one hour.
				return new TimeSpan(1, 0, 0);
			}
		}


		// ---
		bool			m_Checking = false;


		// ---
		object				m_Lock = new object();




        // ---
        public ServerTimer(TimeSpan _Duration)
        {
			m_Duration = _Duration.Ticks;
			if (m_Duration <= 0)
				Debug.LogWarning("Timers with no duration won't stop and must call Delete");
        }

        public ServerTimer(SaveChunk _Chunk)
        {
            m_Id = _Chunk.GetObject<string>("id", string.Empty);
            // Keys match those written by Serialize. A timer saved as FINISHED keeps that state
            // and does not contact the server again.
            m_State = (EState)_Chunk.GetInt("st", (int)EState.IDLE);
            m_Duration = _Chunk.GetLong("du", 0);

            if(!string.IsNullOrEmpty(m_Id))
            {
				if (m_State != EState.FINISHED)
                	Refresh(true);
            }
            else
            {
				if (m_State != EState.FINISHED)
				{
					Debug.LogError("Invalid saved timer");
					m_State = EState.IDLE;
				}
            }
		}

        public void Restore(string _Id)
        {
            m_Id = _Id;
            m_State = EState.IDLE;
            Refresh(true);
        }

        public void Run()
        {
			if (m_State != EState.IDLE)
			{
				Debug.LogError("Timer was already started");
				return;
			}

            m_Checking = true;
			// Whatever the outcome, the timer becomes RUNNING with elapsed reset to zero, so it
			// counts down locally even when creation on the server failed.
			GameServer.Instance.CreateTimer(0, null, delegate (GameServerRequest _Req)
				{
					lock (m_Lock)
					{
						m_Checking = false;

						if (_Req.State == GameServerRequest.EState.SUCCESS)
						{
							object data = null;
							if (_Req.ResponseDatas.TryGetValue("id", out data))
								m_Id = Convert.ToString(data);

							m_LocalStamp = DateTime.Now.Ticks;

							m_ServerElapsed = 0;
							m_State = EState.RUNNING;
						}
						else
						{
							m_Id = "invalid";	// Weird, anyway
							m_LocalStamp = DateTime.Now.Ticks;

							m_ServerElapsed = 0;
							m_State = EState.RUNNING;
						}
					}

					if (Handler != null)
						Handler(this);
				});
        }

        /// <summary>
        /// Returns the timer to IDLE so Run can start it again. A FINISHED timer has already been
        /// removed on the server by Refresh.
        /// </summary>
        public void Delete()
        {
            lock(m_Lock)
            {
                if (!string.IsNullOrEmpty(m_Id) && m_State != EState.FINISHED)
                    GameServer.Instance.DeleteTimer(m_Id, null);
                m_Id = string.Empty;
                m_State = EState.IDLE;
            }
        }

        public void Refresh(bool _Force)
        {
			if (m_State == EState.FINISHED)
				return;

            if (!string.IsNullOrEmpty(m_Id) && !m_Checking)
            {
				if (!_Force)
				{
					// An unforced call waits while time remains and less than refreshDelay has
					// passed since the last stamp. Example: with the default 10 minutes, a call 4
					// minutes after a check on a 30-minute timer does nothing.
					long elapsedTicks = DateTime.Now.Ticks - m_LocalStamp;
					long remainingTicks = (m_Duration <= 0) ? 1 : (m_Duration - m_ServerElapsed - (elapsedTicks));
					if (remainingTicks > 0 && elapsedTicks < m_RefreshDelay.Ticks)
						return;
				}
                m_Checking = true;
                GameServer.Instance.CheckTimer(m_Id, delegate (GameServerRequest _Req)
                    {
						bool finished = false;
                        lock(m_Lock)
                        {
							if (_Req.State == GameServerRequest.EState.SUCCESS)
							{
								object data = null;
								// The server's diff is in seconds and is converted to ticks at
								// 10,000,000 per second.
								if (_Req.ResponseDatas.TryGetValue("diff", out data))
									m_ServerElapsed = Convert.ToInt64(data) * TimeSpan.TicksPerSecond;

								m_LocalStamp = DateTime.Now.Ticks;

								if (m_Duration > 0 && m_ServerElapsed >= m_Duration)
								{
									// Done
									GameServer.Instance.DeleteTimer(m_Id, null);
									finished = true;
									m_State = EState.FINISHED;
								}
								else if (m_State == EState.IDLE)
								{
									// A timer still IDLE, as after Restore or loading, becomes
									// RUNNING once its first check succeeds, and Handler is told.
									finished = true;
									m_State = EState.RUNNING;
								}
							}
							else if (_Req.ErrorCode == GameServerRequest.EErrorCode.ENTITY_NOT_FOUND)
							{
								m_State = EState.FINISHED;
								finished = true;
							}

                            m_Checking = false;
                        }

						if (finished && Handler != null)
							Handler(this);
                    });
            }
        }

		public void Serialize(SaveChunk _Chunk)
		{
			_Chunk["id"] = m_Id;
			_Chunk["st"] = (int)m_State;
			_Chunk["du"] = m_Duration;
		}
	}
}
