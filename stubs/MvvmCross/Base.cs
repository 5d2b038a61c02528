// Stand-in for MvvmCross Base: event args carrying a value and the main-thread dispatcher contract.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// Runs work on the UI thread (the platform implements it). When already on the UI thread
    /// the work should run inline.
    /// </summary>
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }
}
