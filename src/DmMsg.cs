/*
 * Reads and writes the fields of a fixed 12-byte buffer in place with BinaryPrimitives: the
 * command at offset 0, the reply's status at 4 and its mode at 8. Writing one field never clears
 * the others, so a buffer reused for a request still holds the previous reply's status and mode
 * until new ones are written.
 */
#pragma warning disable 1591
using System;
using System.Buffers.Binary;

namespace Renritia
{
    /// <summary>
    /// One message's bytes: three little-endian ints, the request's command, then in a reply the
    /// server's status (DmMsSwitch.SVR_STATUS_*) and mode (DmMsSwitch.SYS_MODE_*).
    /// </summary>
    class DmMsg
    {
        public const int CMD_STARTUP = 1;
        public const int CMD_LOGIN = 2;
        /// <summary>
        /// This must cover the last field: offset 8 plus four bytes gives 12.
        /// </summary>
        public const int MSG_LENGTH = 12;

        const int OFFSET_CMD = 0;
        const int OFFSET_SVR_STAT = 4;
        const int OFFSET_SVR_MODE = 8;

        byte[] m_Buffer = new byte[MSG_LENGTH];

        public byte[] Buffer
        {
            get { return m_Buffer; }
        }

        public void ReqSetCmd(int cmd)
        {
            // AsSpan(offset) runs to the end of the buffer and the write uses its first four
            // bytes. For example, CMD_LOGIN, which is 2, becomes the bytes 02 00 00 00.
            BinaryPrimitives.WriteInt32LittleEndian(m_Buffer.AsSpan(OFFSET_CMD), cmd);
        }

        public void ResSetSvr(int svrStat, int svrMode)
        {
            BinaryPrimitives.WriteInt32LittleEndian(m_Buffer.AsSpan(OFFSET_SVR_STAT), svrStat);
            BinaryPrimitives.WriteInt32LittleEndian(m_Buffer.AsSpan(OFFSET_SVR_MODE), svrMode);
        }

        public int ResGetSvrStat()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(m_Buffer.AsSpan(OFFSET_SVR_STAT));
        }

        public int ResGetSvrMode()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(m_Buffer.AsSpan(OFFSET_SVR_MODE));
        }
    }
}
