/*
 * Checks that DmRwCounters returns the same counter for a repeated server, port, ratio and thread,
 * and a separate one when any of them differs. Primary and standby transaction counts are kept
 * apart in each counter.
 */
#pragma warning disable 1591
using Xunit;

namespace Renritia
{
    public class DmRwCountersTests
    {
        [Fact]
        public void GetRwCounterKeepsOneCounterPerServerPortRatioAndThread()
        {
            // GetRwCounter is called statically, so the asserted counts of 1 and 2 hold only if
            // nothing else in the run used this key.
            DmRwCounter counter = DmRwCounters.GetRwCounter("127.0.0.1", 5236, 25, 1);
            counter.IncTrxP();
            counter.IncTrxS();
            counter.IncTrxS();

            Assert.Same(counter, DmRwCounters.GetRwCounter("127.0.0.1", 5236, 25, 1));
            Assert.Equal(1, counter.GetTrxP());
            Assert.Equal(2, counter.GetTrxS());
            // Changing only the port gives a different counter.
            Assert.NotSame(counter, DmRwCounters.GetRwCounter("127.0.0.1", 5237, 25, 1));
            // Ratio 2 on thread 51 once shared a key with ratio 25 on thread 1.
            Assert.NotSame(counter, DmRwCounters.GetRwCounter("127.0.0.1", 5236, 2, 51));
        }
    }
}
