/*
 * Error codes carried by DmException. The failover tests expect -6001 when no acceptable server
 * can be logged in to.
 */
#pragma warning disable 1591

namespace Renritia
{
    class DmErrorDefinition
    {
        public const int ECNET_COMMUNITION_ERROR = -6001;
    }
}
