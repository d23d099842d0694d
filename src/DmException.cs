/*
 * An exception carrying a numeric code in ErrorCode. Its message is "error " followed by the code,
 * as in "error -6001".
 */
#pragma warning disable 1591

namespace Renritia
{
    class DmException : System.Exception
    {
        int m_ErrorCode;

        public DmException(int errorCode) : base("error " + errorCode)
        {
            m_ErrorCode = errorCode;
        }

        public int ErrorCode
        {
            get { return m_ErrorCode; }
        }
    }
}
