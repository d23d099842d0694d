/*
 * Opens a TCP connection or wraps an accepted TcpClient, then moves DmMsg buffers over it, exactly
 * MSG_LENGTH bytes per send and per receive. Clients use the connecting constructor; a listener
 * wraps the clients it accepts.
 */
#pragma warning disable 1591
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Renritia
{
    /// <summary>
    /// One TCP connection that carries whole DmMsg messages. A refused or timed-out connect throws
    /// SocketException.
    /// </summary>
    class DmCommTcpip
    {
        TcpClient m_Client;

        public DmCommTcpip(string server, int port, int connectionTimeout)
        {
            m_Client = new TcpClient();
            Task connect = m_Client.ConnectAsync(server, port);
            // The wait is bounded by connectionTimeout in milliseconds, 5000 by default in
            // DmConnProperty. A false result means the connect did not finish in time, so the
            // client is closed before the time-out error is thrown.
            if (!((System.IAsyncResult)connect).AsyncWaitHandle.WaitOne(connectionTimeout))
            {
                m_Client.Close();
                throw new SocketException((int)SocketError.TimedOut);
            }
            // A connect that failed within the time, such as a refusal, rethrows its exception
            // here.
            connect.GetAwaiter().GetResult();
        }

        public DmCommTcpip(TcpClient client)
        {
            m_Client = client;
        }

        public void Send(DmMsg msg)
        {
            m_Client.GetStream().Write(msg.Buffer, 0, DmMsg.MSG_LENGTH);
        }

        public void Recv(DmMsg msg)
        {
            // ReadExactly blocks until all 12 bytes arrive. If the peer closes first, it throws
            // EndOfStreamException, an IOException, which a serving loop can catch to end the
            // connection.
            m_Client.GetStream().ReadExactly(msg.Buffer, 0, DmMsg.MSG_LENGTH);
        }

        public void Close()
        {
            m_Client.Close();
        }
    }
}
