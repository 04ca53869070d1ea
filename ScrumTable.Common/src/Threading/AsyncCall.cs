using System;
using System.Threading;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// Runs an action on a thread pool thread.
    /// </summary>
    public class AsyncCall
    {
        private readonly Action _toCall;

        public AsyncCall(Action toCall)
        {
            PreCondition.AssertNotNull(toCall, "toCall");
            _toCall = toCall;
        }

        public void Execute()
        {
            ThreadPool.QueueUserWorkItem(state => _toCall());
        }
    }

    /// <summary>
    /// Runs an action with its argument on a thread of the pool.
    /// </summary>
    public class AsyncCall<T>
    {
        private readonly Action<T> _toCall;

        public AsyncCall(Action<T> toCall)
        {
            PreCondition.AssertNotNull(toCall, "toCall");
            _toCall = toCall;
        }

        public void Execute(T argument)
        {
            ThreadPool.QueueUserWorkItem(state => _toCall(argument));
        }
    }
}
