/*
 * Holds the settings of one connection: the server list, the server and port currently chosen from
 * it, the connect time-out, the login mode and the read-write splitting flag. Callers fill
 * ServerList; DmCsi.GetServerAndPort sets Server and Port from an entry.
 */
#pragma warning disable 1591

namespace Renritia
{
    class DmConnProperty
    {
        string[] m_ServerList;
        string m_Server;
        int m_Port;
        /// <summary>
        /// Five seconds unless changed.
        /// </summary>
        int m_ConnectionTimeout = 5000;
        /// <summary>
        /// Defaults to any, the enum's first member, so without a second program argument any
        /// server may be logged in to.
        /// </summary>
        Renritia.Config.LoginModeFlag m_LoginPrimary;
        /// <summary>
        /// False unless set. The tests expect that, when it is true, any change of server mode
        /// makes stat_need_switch ask for a switch.
        /// </summary>
        bool m_DbrwSeparate;

        /// <summary>
        /// The servers to log in to, each as "host:port".
        /// </summary>
        public string[] ServerList
        {
            get { return m_ServerList; }
            set { m_ServerList = value; }
        }

        public string Server
        {
            get { return m_Server; }
            set { m_Server = value; }
        }

        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        /// <summary>
        /// Connect time-out in milliseconds.
        /// </summary>
        public int ConnectionTimeout
        {
            get { return m_ConnectionTimeout; }
            set { m_ConnectionTimeout = value; }
        }

        public Renritia.Config.LoginModeFlag LoginPrimary
        {
            get { return m_LoginPrimary; }
            set { m_LoginPrimary = value; }
        }

        public bool DbrwSeparate
        {
            get { return m_DbrwSeparate; }
            set { m_DbrwSeparate = value; }
        }
    }
}
