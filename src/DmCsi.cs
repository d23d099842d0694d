#pragma warning disable 1591

namespace Renritia
{
    /// <summary>
    /// A connection: its settings and channel (DmCsiPure), the startup and login requests, and the
    /// DmMsSwitch that fails it over between the servers of its list.
    /// </summary>
    class DmCsi : DmCsiPure
    {
        DmMsSwitch m_MsSwitch;

        public DmCsi(DmConnProperty connProperty)
        {
            ConnProperty = connProperty;
            m_MsSwitch = new DmMsSwitch(this, connProperty.Server);
        }

        public DmMsSwitch MsSwitch
        {
            get { return m_MsSwitch; }
            set { m_MsSwitch = value; }
        }

        /// <summary>
        /// Sets ConnProperty.Server and Port from "host:port".
        /// </summary>
        public void GetServerAndPort(string serverAndPort)
        {
            int colon = serverAndPort.LastIndexOf(':');
            ConnProperty.Server = serverAndPort.Substring(0, colon);
            ConnProperty.Port = int.Parse(serverAndPort.Substring(colon + 1));
        }

        public void Switched(DmCommTcpip commTcpip)
        {
            if (CommTcpip != null)
            {
                CommTcpip.Close();
            }
            CommTcpip = commTcpip;
        }

        public void StartupServer(DmMsg SendMsg, DmMsg RecvMsg)
        {
            Request(DmMsg.CMD_STARTUP, SendMsg, RecvMsg);
        }

        public DmMsg LoginTry(DmMsg SendMsg, DmMsg RecvMsg, bool retry)
        {
            Request(DmMsg.CMD_LOGIN, SendMsg, RecvMsg);
            m_MsSwitch.svrStat = RecvMsg.ResGetSvrStat();
            m_MsSwitch.svrMode = RecvMsg.ResGetSvrMode();
            return RecvMsg;
        }

        void Request(int cmd, DmMsg SendMsg, DmMsg RecvMsg)
        {
            SendMsg.ReqSetCmd(cmd);
            CommTcpip.Send(SendMsg);
            CommTcpip.Recv(RecvMsg);
        }
    }
}
