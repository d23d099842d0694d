// Stand-in for one database server, which can't be had here: no users, no SQL. It answers every
// startup and login request with the status and mode it was started with, in DmMsg's layout.
#pragma warning disable 1591
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Renritia
{
    class DmServerListener
    {
        TcpListener m_Listener;
        int m_svrStat;
        int m_svrMode;

        public DmServerListener(int port, int svrStat, int svrMode)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_svrStat = svrStat;
            m_svrMode = svrMode;
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts listening; each connection is served on its own task.
        /// </summary>
        public Task Start()
        {
            m_Listener.Start();
            return Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await m_Listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(new DmCommTcpip(client)));
                }
            });
        }

        void Serve(DmCommTcpip comm)
        {
            DmMsg msg = new DmMsg();
            try
            {
                while (true)
                {
                    comm.Recv(msg);
                    msg.ResSetSvr(m_svrStat, m_svrMode);
                    comm.Send(msg);
                }
            }
            catch (IOException)
            {
                comm.Close();
            }
        }
    }
}
