/*
 * Throws a DmException with the given code and never returns normally.
 */
#pragma warning disable 1591

namespace Renritia
{
    class DmError
    {
        public static void ThrowDmException(int errorCode)
        {
            throw new DmException(errorCode);
        }
    }
}
