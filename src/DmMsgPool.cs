/*
 * Recycles DmMsg objects through a stack that a mutex guards: GetMsg pops a message or creates one
 * when the stack is empty, and ReleasMsg pushes it back for later GetMsg calls.
 */
using System.Collections.Generic;

namespace Renritia
{
    class DmMsgPool
    {
        private Stack<DmMsg> m_Msgs;
        private System.Threading.Mutex m_Mutex = new System.Threading.Mutex();
        public DmMsgPool()
        {
            this.m_Msgs = new Stack<DmMsg>();
            // Seeds one message so the first GetMsg pops instead of allocating.
            this.m_Msgs.Push(new DmMsg());
        }

        public DmMsg GetMsg()
        {
            this.m_Mutex.WaitOne();
            DmMsg result = null;
            if (this.m_Msgs.Count != 0)
            {
                result = this.m_Msgs.Pop();
            }
            else
            {
                // An empty pool allocates rather than waits, so the stack grows as these extra
                // messages are released.
                result = new DmMsg();
            }
            this.m_Mutex.ReleaseMutex();
            return result;
        }

        public void ReleasMsg(DmMsg msg)
        {
            this.m_Mutex.WaitOne();
            this.m_Msgs.Push(msg);
            this.m_Mutex.ReleaseMutex();
        }
       
    }
}
