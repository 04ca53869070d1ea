using System;
using System.Threading;

namespace ScrumTable.Common.Threading
{
    /// <summary>
    /// The outcome of an asynchronous data call: the error it ended with, if any.
    /// </summary>
    public interface IDataResult
    {
        Exception Error { get; }

        bool HasError { get; }
    }

    /// <summary>
    /// A finished data call, handed to its AsyncCallback.
    /// </summary>
    public class DataResult : IDataResult, IAsyncResult
    {
        /// <summary>
        /// A call that finished without error or data.
        /// </summary>
        public static readonly DataResult Empty = new DataResult(null);

        public DataResult(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }

        public bool HasError { get { return Error != null; } }

        public bool IsCompleted { get { return true; } }

        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }

        public object AsyncState { get { return null; } }

        public bool CompletedSynchronously { get { return true; } }
    }

    /// <summary>
    /// A finished data call with the data it delivered.
    /// </summary>
    public class DataResult<T> : DataResult
    {
        public DataResult(T data) : this(data, null)
        {
        }

        public DataResult(T data, Exception error) : base(error)
        {
            Data = data;
        }

        public T Data { get; private set; }
    }
}
