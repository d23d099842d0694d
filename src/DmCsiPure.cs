/*
 * Holds a TCP connection object and a connection property object, exposed through plain get/set
 * properties that do no checks and have no side effects.
 */
#pragma warning disable 1591
using System.Net.Sockets;

namespace Renritia
{
    class DmCsiPure
    {
        DmConnProperty m_connProperty;
        DmCommTcpip m_CommTcpip = null;
        public DmCommTcpip CommTcpip
        {
            get { return m_CommTcpip; }
            set { m_CommTcpip = value; }
        }

        public DmConnProperty ConnProperty
        {
            get { return m_connProperty; }
            set { m_connProperty = value; }
        }
    }
}
