using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zaldevo.Core.Service
{
    /// <summary>
    /// Runs the actions it is given one at a time, in the order they arrive.
    /// </summary>
    public class TaskSynchronizationScope
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task RunAsync(Func<Task> action)
        {
            await _semaphore.WaitAsync();
            try
            {
                await action();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
