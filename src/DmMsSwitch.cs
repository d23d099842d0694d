/*
 * Moves a client connection between the servers of a server list according to each server's
 * reported status and mode. Status and mode are stored through write-only properties, and
 * svrStatModeChk folds them into one combined code. needSwitch decides whether a code is
 * acceptable, and GetDstSvr compares two codes to pick which server to keep as the fallback.
 * MsSwitchWithLoginSucc walks the other servers in the list, calling MsSwitch on each to
 * reconnect, start up and log in, and reads the combined code again after every successful login.
 * stat_need_switch separately compares the server mode in a received message with the stored mode.
 */
#pragma warning disable 1591

namespace Renritia
{
    class DmMsSwitch
    {
        /// <summary>
        /// Raw server status values; svrStatModeChk accepts only these three, and any other status
        /// becomes SVR_UNDEFINED_MODE_STAT.
        /// </summary>
        public const int SVR_STATUS_MOUNT = 3;
        public const int SVR_STATUS_OPEN = 4;
        public const int SVR_STATUS_SUSPEND = 5;

        public const int SVR_MODE_NORMAL = 0;
        public const int SVR_MODE_PRIMARY = 1;
        public const int SVR_MODE_STANDBY = 2;

        /// <summary>
        /// Combined status-and-mode codes produced by svrStatModeChk; the zero code also stands for
        /// an unknown status.
        /// </summary>
        public const int SVR_UNDEFINED_MODE_STAT = 0;
        public const int SVR_PRIMARY_SUSPEND = 1;
        public const int SVR_STANDBY_SUSPEND = 2;
        public const int SVR_NORMAL_SUSPEND = 3;
        public const int SVR_PRIMARY_MOUNT = 4;
        public const int SVR_STANDBY_MOUNT = 5;
        public const int SVR_NORMAL_MOUNT = 6;
        public const int SVR_PRIMARY_OPEN = 7;
        public const int SVR_STANDBY_OPEN = 8;
        public const int SVR_NORMAL_OPEN = 9;

        public const int SVR_MODE_STAT_MAX = 100;
        public const int SVR_MODE_STAT_MIN = -1;

        public const int SYS_MODE_NORMAL = 0;
        public const int SYS_MODE_PRIMARY = 1;
        public const int SYS_MODE_STANDBY = 2;

        DmCsi m_Csi;
        DmConnProperty m_ConnProperty;
        private int m_svrStat;
        private int m_svrMode;

        public int svrStat
        {
            set
            {
                m_svrStat = value;
            }
        }

        public int svrMode
        {
            set
            {
                m_svrMode = value;
            }
        }

        public DmMsSwitch(DmCsi csi, string curHost)
        {
            m_Csi = csi;
            m_ConnProperty = csi.ConnProperty;
        }

        /// <summary>
        /// Reconnects to ServerList[svr] and logs in, returning the login reply. A socket failure
        /// gives null, which callers treat as an unreachable server; any other exception
        /// propagates.
        /// </summary>
        public DmMsg MsSwitch(DmMsg SendMsg, DmMsg RecvMsg, int svr)
        {
            DmMsg LoginMsg = null;
            try
            {
                // Runs before the new connection is built, and that connection reads Server and
                // Port from the same property object.
                m_Csi.GetServerAndPort(m_ConnProperty.ServerList[svr]);
                m_Csi.Switched(new DmCommTcpip(m_ConnProperty.Server, m_ConnProperty.Port, m_ConnProperty.ConnectionTimeout));
                m_Csi.StartupServer(SendMsg, RecvMsg);
                LoginMsg = m_Csi.LoginTry(SendMsg, RecvMsg, false);
            }
            catch (System.Net.Sockets.SocketException)
            {
                return null;
            }

            return LoginMsg;         
        }

        /// <summary>
        /// Tries each server other than rand_svr once, in list order with wrap-around. It stops at
        /// the first login whose combined code needs no switch, and otherwise falls back to the
        /// best server seen.
        /// </summary>
        public bool MsSwitchWithLoginSucc(DmMsg SendMsg, DmMsg RecvMsg, int rand_svr)
        {
            int beginSvr = rand_svr;
            int svrNow = rand_svr + 1; //skip the default server
            int i = 0;
            // A server list of length 1 never enters the loop, so beginSvr equals svrNow - 1
            // afterwards and no reconnect happens.
            int beginSvrStat = svrStatModeChk();
            
            if (!needSwitch(beginSvrStat))
            {
                return true;
            }
            
            for (i = 0; i < m_ConnProperty.ServerList.Length - 1; i++)
            {
                // Wraps the index before use. With 3 servers and rand_svr = 1, the servers tried
                // are 2 and then 0.
                if (svrNow == m_ConnProperty.ServerList.Length)
                {
                    svrNow = 0;
                }
                if (MsSwitch(SendMsg, RecvMsg, svrNow) != null)
                {
                    // Rereads the stored status and mode, so the result depends on their having
                    // been updated since the switch.
                    int svrStatNew = svrStatModeChk();
                    if (!needSwitch(svrStatNew))
                    {
                        return true;
                    }
                    else if (GetDstSvr(beginSvrStat, svrStatNew) == SYS_MODE_STANDBY)
                    {
                        // A STANDBY verdict from GetDstSvr makes the server just reached the new
                        // fallback; its code becomes the baseline for later comparisons.
                        beginSvr = svrNow;
                        beginSvrStat = svrStatNew;
                    }
                }
                // After the loop, svrNow - 1 is always the index of the last server tried, because
                // wrapping happens before the attempt.
                svrNow++;
            }
            // In primary-only login mode, reaching here without an acceptable server is an error.
            if (m_ConnProperty.LoginPrimary == Renritia.Config.LoginModeFlag.onlyprimary)
            {
                DmError.ThrowDmException(DmErrorDefinition.ECNET_COMMUNITION_ERROR);
            }
            else if (beginSvr != svrNow - 1)
            {
                // Returns to the fallback only when it is not the server last tried. In the
                // 3-server example, if beginSvr stayed 1 while server 0 was tried last, the client
                // reconnects to 1.
                if (MsSwitch(SendMsg, RecvMsg, beginSvr) == null)
                {
                    DmError.ThrowDmException(DmErrorDefinition.ECNET_COMMUNITION_ERROR);
                }
            }

            return true;
        }

        /// <summary>
        /// Decides between a baseline code stat1 and a newly seen code stat2. PRIMARY_OPEN and
        /// every NORMAL baseline give PRIMARY, and STANDBY_MOUNT gives STANDBY. Unlisted pairs give
        /// NORMAL. For example, baseline STANDBY_OPEN (8) with new PRIMARY_MOUNT (4) gives STANDBY,
        /// while new STANDBY_MOUNT (5) gives PRIMARY.
        /// </summary>
        private int GetDstSvr(int stat1, int stat2)
        {
            switch (stat1)
            {
                case SVR_PRIMARY_SUSPEND:
                    switch (stat2)
                    {
                        case SVR_PRIMARY_SUSPEND:
                        case SVR_NORMAL_SUSPEND:
                        case SVR_NORMAL_MOUNT:
                        case SVR_PRIMARY_OPEN:
                        case SVR_NORMAL_OPEN:
                        case int.MaxValue:
                            return SYS_MODE_STANDBY;
                        case SVR_PRIMARY_MOUNT:
                        case SVR_STANDBY_MOUNT:
                        case SVR_STANDBY_OPEN:
                            return SYS_MODE_PRIMARY;
                        default:
                            break;
                    }
                    break;
                case SVR_PRIMARY_MOUNT:
                    switch (stat2)
                    {
                        case SVR_PRIMARY_SUSPEND:
                        case SVR_STANDBY_MOUNT:
                        case SVR_STANDBY_OPEN:
                           return SYS_MODE_PRIMARY;
                        case SVR_PRIMARY_MOUNT:
                        case SVR_NORMAL_SUSPEND:
                        case SVR_NORMAL_MOUNT:
                        case SVR_PRIMARY_OPEN:
                        case SVR_NORMAL_OPEN:
                        case int.MaxValue:
                           return SYS_MODE_STANDBY;
                        default:
                            break;
                    }
                    break;
                case SVR_PRIMARY_OPEN:
                    return SYS_MODE_PRIMARY;
                case SVR_STANDBY_MOUNT:
                    return SYS_MODE_STANDBY;
                case SVR_STANDBY_OPEN:
                    switch (stat2)
                    {
                        case SVR_PRIMARY_SUSPEND:
                        case SVR_NORMAL_SUSPEND:
                        case SVR_PRIMARY_MOUNT:
                        case SVR_NORMAL_MOUNT:
                        case SVR_PRIMARY_OPEN:
                        case SVR_STANDBY_OPEN:
                        case SVR_NORMAL_OPEN:
                        case int.MaxValue:
                            return SYS_MODE_STANDBY;
                        case SVR_STANDBY_MOUNT:
                            return SYS_MODE_PRIMARY;
                        default:
                            break;
                    }
                    break;
                case SVR_NORMAL_SUSPEND:
                case SVR_NORMAL_MOUNT:
                case SVR_NORMAL_OPEN:
                    return SYS_MODE_PRIMARY;
                default:
                    break;
            }          
            return SYS_MODE_NORMAL;
        }

        /// <summary>
        /// Maps a status and a mode to one code. For example, status OPEN (4) with mode STANDBY (2)
        /// gives SVR_STANDBY_OPEN (8). Any mode other than PRIMARY or STANDBY yields the NORMAL
        /// variant.
        /// </summary>
        private int svrStatModeChk(int svrStat, int svrMode)
        {
            switch (svrStat)
            {
                case SVR_STATUS_SUSPEND:
                    if (svrMode == SYS_MODE_PRIMARY)
                        return SVR_PRIMARY_SUSPEND;
                    else if (svrMode == SYS_MODE_STANDBY)
                        return SVR_STANDBY_SUSPEND;
                    return SVR_NORMAL_SUSPEND;
                case SVR_STATUS_MOUNT:
                    if (svrMode == SYS_MODE_PRIMARY)
                        return SVR_PRIMARY_MOUNT;
                    else if (svrMode == SYS_MODE_STANDBY)
                        return SVR_STANDBY_MOUNT;
                    return SVR_NORMAL_MOUNT;
                case SVR_STATUS_OPEN:
                    if (svrMode == SYS_MODE_PRIMARY)
                        return SVR_PRIMARY_OPEN;
                    else if (svrMode == SYS_MODE_STANDBY)
                        return SVR_STANDBY_OPEN;
                    return SVR_NORMAL_OPEN;
                default:
                    break;
            }
           
            // needSwitch treats this undefined code as needing a switch.
            return SVR_UNDEFINED_MODE_STAT;
        }

        internal int svrStatModeChk()
        {
            return svrStatModeChk(m_svrStat, m_svrMode);
        }

        /// <summary>
        /// Only a primary that is open, or a NORMAL-mode server in any of the three statuses, is
        /// kept without switching.
        /// </summary>
        internal bool needSwitch(int stat)
        {
            if (stat == SVR_PRIMARY_OPEN ||
                    stat == SVR_NORMAL_MOUNT ||
                    stat == SVR_NORMAL_OPEN ||
                    stat == SVR_NORMAL_SUSPEND)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the mode in a received message with the stored mode.
        /// </summary>
        internal bool stat_need_switch(DmMsg recvMsg, int len)
        {
            int recvSvrMode = recvMsg.ResGetSvrMode();
            // Without read/write separation, only a primary turning standby counts, and never when
            // len is 1. With separation, any difference counts.
            if (!m_ConnProperty.DbrwSeparate)
            {
                if (len == 1) return false;
                if (recvSvrMode == SYS_MODE_STANDBY
                    && m_svrMode == SYS_MODE_PRIMARY)
                {
                    return true;
                }
            }
            else
            {
                if (recvSvrMode != m_svrMode)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
