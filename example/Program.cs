// Logs in across a list of servers and fails over to the one the rules pick:
// dotnet run --project example -- 127.0.0.1:5236,127.0.0.1:5237 [onlyprimary]
#pragma warning disable 1591
using System;

namespace Renritia
{
    class Program
    {
        static void Main(string[] args)
        {
            // Server and Port stay unset here; the first argument is split on commas into
            // "host:port" entries. The optional second argument must name a LoginModeFlag member
            // exactly, such as onlyprimary, or Enum.Parse throws.
            DmConnProperty connProperty = new DmConnProperty();
            connProperty.ServerList = args[0].Split(',');
            if (args.Length > 1)
            {
                connProperty.LoginPrimary = Enum.Parse<Renritia.Config.LoginModeFlag>(args[1]);
            }
            DmCsi csi = new DmCsi(connProperty);
            DmMsgPool msgPool = new DmMsgPool();
            // Both messages come from one pool and go back to it in the finally block, even when a
            // request throws.
            DmMsg sendMsg = msgPool.GetMsg();
            DmMsg recvMsg = msgPool.GetMsg();
            try
            {
                // The loop tries each index in order until MsSwitch returns a reply instead of
                // null. With "A,B" where A is refused, index 0 gives null and index 1 answers, so
                // svr ends at 1. If every entry fails, svr equals the list length.
                int svr = 0;
                while (svr < connProperty.ServerList.Length && csi.MsSwitch.MsSwitch(sendMsg, recvMsg, svr) == null)
                {
                    svr++;
                }
                if (svr == connProperty.ServerList.Length)
                {
                    Console.WriteLine("No server of the list can be reached.");
                    return;
                }
                // Failover starts from the first reachable index and leaves the chosen server in
                // ConnProperty.Server and Port, which the next line prints. The bool result is
                // ignored. With onlyprimary and no primary in the list, this throws DmException,
                // which is caught below.
                csi.MsSwitch.MsSwitchWithLoginSucc(sendMsg, recvMsg, svr);
                Console.WriteLine("Logged in to {0}:{1}, state {2}", connProperty.Server, connProperty.Port, csi.MsSwitch.svrStatModeChk());

                DmRwCounter counter = DmRwCounters.GetRwCounter(connProperty.Server, connProperty.Port, 25, Environment.CurrentManagedThreadId);
                // The mode field of recvMsg, as the switch calls left it, decides which of the two
                // counts goes up.
                if (recvMsg.ResGetSvrMode() == DmMsSwitch.SYS_MODE_PRIMARY)
                {
                    counter.IncTrxP();
                }
                else
                {
                    counter.IncTrxS();
                }
                Console.WriteLine("Transactions on primary {0}, on standby {1}", counter.GetTrxP(), counter.GetTrxS());
            }
            catch (DmException e)
            {
                // Only DmException is reported. Any other exception propagates after the finally
                // block has run.
                Console.WriteLine("DmException, code {0}", e.ErrorCode);
            }
            finally
            {
                // Released messages go back to the pool, so a later GetMsg can hand out the same
                // instance again.
                msgPool.ReleasMsg(sendMsg);
                msgPool.ReleasMsg(recvMsg);
            }
        }
    }
}
