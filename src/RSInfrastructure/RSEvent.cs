/*
 * Provides one process-wide event hub, created the first time Instance is read. Through it, code
 * raises OOMF messages and server messages as plain strings. Subscribers attach to
 * OOMFMessageEvent or ServerMessageEvent on that shared instance. Each On method calls its
 * handlers synchronously and does nothing when none are attached.
 */
using System;

namespace BelneLia.Artemis.RSInfrastructure
{
    public class RSEvent
    {
        static private RSEvent m_instance;
        
        #region - Constructor & Singleton Class
        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private RSEvent()
        {
        }

        public static RSEvent Instance
        {  
            get
            {
                if (m_instance == null)
                {
                    m_instance = new RSEvent();
                }
                return m_instance;
            }
        }
        #endregion

        #region - OOMF Message -
        public event OOMFMessageHandler OOMFMessageEvent;
        public delegate void OOMFMessageHandler( string msg );
        public void OnOOMFMessageEvent(String message)
        {
            if ( this.OOMFMessageEvent != null )
            {
                this.OOMFMessageEvent.Invoke(message);
            }
        }
        #endregion

        #region - Server Message -
        public event ServerMessageHandler ServerMessageEvent;
        public delegate void ServerMessageHandler(string msg);
        public void OnServerMessageEvent(String message)
        {
            if (this.ServerMessageEvent != null)
            {
                this.ServerMessageEvent.Invoke(message);
            }
        }
        #endregion

    }
}
