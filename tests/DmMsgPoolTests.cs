/*
 * Checks that DmMsgPool hands out distinct messages while none are released, and hands back a
 * released one on the next GetMsg.
 */
#pragma warning disable 1591
using Xunit;

namespace Renritia
{
    public class DmMsgPoolTests
    {
        [Fact]
        public void GetMsgReusesAReleasedMessageAndAllocatesWhenEmpty()
        {
            DmMsgPool msgPool = new DmMsgPool();
            DmMsg first = msgPool.GetMsg();
            DmMsg second = msgPool.GetMsg();
            Assert.NotSame(first, second);

            msgPool.ReleasMsg(second);
            Assert.Same(second, msgPool.GetMsg());
        }
    }
}
