/*
 * Runs DmMsSwitch's login and failover against local servers built for each test: listeners that
 * answer with a fixed status and mode, a freed port that refuses connects, and a server that
 * answers once and then refuses. Each failover test builds a DmCsi over a server list, calls
 * MsSwitch on index 0, then MsSwitchWithLoginSucc, and reads the chosen server back from
 * ConnProperty. xUnit creates a new instance for each test, so the two message fields start fresh
 * every time.
 */
#pragma warning disable 1591
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Renritia
{
    public class DmMsSwitchTests
    {
        DmMsg m_SendMsg = new DmMsg();
        DmMsg m_RecvMsg = new DmMsg();

        static string Server(int svrStat, int svrMode)
        {
            // Port 0 lets the system choose a free port, which Port reads back after Start has
            // bound it. The accept task is not awaited and keeps running.
            DmServerListener listener = new DmServerListener(0, svrStat, svrMode);
            listener.Start();
            return "127.0.0.1:" + listener.Port;
        }

        static string Unreachable()
        {
            // Binding port 0 and then stopping leaves a port with no listener, so a connect to it
            // is expected to be refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "127.0.0.1:" + port;
        }

        /// <summary>
        /// A server that answers one startup and login, then refuses every later connection.
        /// </summary>
        static string OneLoginOnly(int svrStat, int svrMode)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                DmCommTcpip comm = new DmCommTcpip(listener.AcceptTcpClient());
                // Stopping right after the first accept makes later connects to this port refused,
                // while the accepted connection still gets its replies.
                listener.Stop();
                DmMsg msg = new DmMsg();
                // Two rounds, one for the startup request and one for the login.
                for (int i = 0; i < 2; i++)
                {
                    comm.Recv(msg);
                    msg.ResSetSvr(svrStat, svrMode);
                    comm.Send(msg);
                }
            });
            return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Only ServerList is set, so LoginPrimary is any and DbrwSeparate is false.
        /// </summary>
        static DmCsi Csi(params string[] serverList)
        {
            DmConnProperty connProperty = new DmConnProperty();
            connProperty.ServerList = serverList;
            return new DmCsi(connProperty);
        }

        /// <summary>
        /// Logs in to server 0, fails over from it and returns the server it ended on.
        /// </summary>
        string FailOver(DmCsi csi)
        {
            csi.MsSwitch.MsSwitch(m_SendMsg, m_RecvMsg, 0);
            Assert.True(csi.MsSwitch.MsSwitchWithLoginSucc(m_SendMsg, m_RecvMsg, 0));
            return csi.ConnProperty.Server + ":" + csi.ConnProperty.Port;
        }

        [Fact]
        public void MsSwitchLogsInToOneServerAndReadsItsState()
        {
            DmCsi csi = Csi(Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY), Unreachable());

            // A reachable server is expected to return the very reply message, with its status and
            // mode combined as SVR_STANDBY_OPEN. The refused entry is expected to return null, not
            // throw.
            Assert.Same(m_RecvMsg, csi.MsSwitch.MsSwitch(m_SendMsg, m_RecvMsg, 0));
            Assert.Equal(DmMsSwitch.SVR_STANDBY_OPEN, csi.MsSwitch.svrStatModeChk());
            Assert.Null(csi.MsSwitch.MsSwitch(m_SendMsg, m_RecvMsg, 1));
        }

        [Fact]
        public void MsSwitchWithLoginSuccFailsOverToTheOpenPrimary()
        {
            string primary = Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_PRIMARY);
            // The list order is open standby, refused port, then open primary. Failover is
            // expected to pass over the refused entry and end on the primary at index 2.
            DmCsi csi = Csi(Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY), Unreachable(), primary);

            Assert.Equal(primary, FailOver(csi));
            Assert.Equal(DmMsSwitch.SVR_PRIMARY_OPEN, csi.MsSwitch.svrStatModeChk());
        }

        [Fact]
        public void MsSwitchWithLoginSuccThrowsWithOnlyPrimaryAndNoPrimary()
        {
            // Both servers are standby. With onlyprimary, no entry qualifies, so -6001 is
            // expected.
            DmCsi csi = Csi(Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY),
                Server(DmMsSwitch.SVR_STATUS_MOUNT, DmMsSwitch.SYS_MODE_STANDBY));
            csi.ConnProperty.LoginPrimary = Renritia.Config.LoginModeFlag.onlyprimary;
            csi.MsSwitch.MsSwitch(m_SendMsg, m_RecvMsg, 0);

            DmException e = Assert.Throws<DmException>(() => csi.MsSwitch.MsSwitchWithLoginSucc(m_SendMsg, m_RecvMsg, 0));
            Assert.Equal(DmErrorDefinition.ECNET_COMMUNITION_ERROR, e.ErrorCode);
        }

        [Fact]
        public void MsSwitchWithLoginSuccSwitchesBackToTheBestStandby()
        {
            string best = Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY);
            // Between an open standby and a mounted one, failover is expected to end on the open
            // standby at index 0.
            DmCsi csi = Csi(best, Server(DmMsSwitch.SVR_STATUS_MOUNT, DmMsSwitch.SYS_MODE_STANDBY));

            Assert.Equal(best, FailOver(csi));
            Assert.Equal(DmMsSwitch.SVR_STANDBY_OPEN, csi.MsSwitch.svrStatModeChk());

            // The best standby is gone when it is switched back to.
            string mount = Server(DmMsSwitch.SVR_STATUS_MOUNT, DmMsSwitch.SYS_MODE_STANDBY);
            // The open standby in the middle answers only one connection. The test expects -6001
            // rather than a settle on either mounted standby once that server refuses.
            csi = Csi(mount, OneLoginOnly(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY), mount);
            csi.MsSwitch.MsSwitch(m_SendMsg, m_RecvMsg, 0);
            DmException e = Assert.Throws<DmException>(() => csi.MsSwitch.MsSwitchWithLoginSucc(m_SendMsg, m_RecvMsg, 0));
            Assert.Equal(DmErrorDefinition.ECNET_COMMUNITION_ERROR, e.ErrorCode);
        }

        [Fact]
        public void MsSwitchWithLoginSuccLeavesASuspendedStandbyForThePrimary()
        {
            string primary = Server(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_PRIMARY);
            // A suspended standby comes first. The failover is expected to leave it for the open
            // primary.
            DmCsi csi = Csi(Server(DmMsSwitch.SVR_STATUS_SUSPEND, DmMsSwitch.SYS_MODE_STANDBY), primary);

            Assert.Equal(primary, FailOver(csi));
        }

        [Fact]
        public void StatNeedSwitchFollowsTheReadWriteSplitting()
        {
            // The test calls stat_need_switch directly, so these ports are never connected. Its
            // second argument is given as a list length, 1 or 2.
            DmCsi csi = Csi("127.0.0.1:1", "127.0.0.1:2");
            csi.MsSwitch.svrMode = DmMsSwitch.SYS_MODE_PRIMARY;
            m_RecvMsg.ResSetSvr(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_STANDBY);

            // Without splitting: a one-server list never switches, a primary now a standby does.
            Assert.False(csi.MsSwitch.stat_need_switch(m_RecvMsg, 1));
            // Stored primary, reply standby, two servers: a switch is expected.
            Assert.True(csi.MsSwitch.stat_need_switch(m_RecvMsg, 2));
            csi.MsSwitch.svrMode = DmMsSwitch.SYS_MODE_STANDBY;
            m_RecvMsg.ResSetSvr(DmMsSwitch.SVR_STATUS_OPEN, DmMsSwitch.SYS_MODE_PRIMARY);
            // Stored standby, reply primary: no switch is expected without splitting.
            Assert.False(csi.MsSwitch.stat_need_switch(m_RecvMsg, 2));

            // With splitting: any change of mode switches.
            csi.ConnProperty.DbrwSeparate = true;
            // With splitting, even a one-server list switches when the stored and replied modes
            // differ.
            Assert.True(csi.MsSwitch.stat_need_switch(m_RecvMsg, 1));
            csi.MsSwitch.svrMode = DmMsSwitch.SYS_MODE_PRIMARY;
            // Both modes are primary here, so no switch is expected.
            Assert.False(csi.MsSwitch.stat_need_switch(m_RecvMsg, 2));
        }
    }
}
