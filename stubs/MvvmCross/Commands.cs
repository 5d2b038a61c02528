// Stand-in for MvvmCross Commands: synchronous and asynchronous ICommand implementations.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute(T parameter);
        bool CanExecute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
        bool IsRunning { get; }
        void Cancel();
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
        bool IsRunning { get; }
        void Cancel();
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// This event keeps its handlers by strong reference, so a bound view stays reachable
        /// through the command until it unsubscribes; MvvmCross by default holds command
        /// subscribers weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null stands for default(T) (ICommand callers pass null when there is no parameter).
        /// </summary>
        protected static T Cast<T>(object parameter)
        {
            return parameter == null ? default : (T)parameter;
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public bool CanExecute(object parameter) => CanExecute();

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter) => Execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute(object parameter) => Execute(Cast<T>(parameter));
    }

    /// <summary>
    /// Async command base: refuses a second run while one is going unless concurrent runs are
    /// allowed; Execute starts a run without waiting and writes a failure to the console.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private readonly object _lock = new object();
        private int _running;
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning
        {
            get
            {
                lock (_lock)
                {
                    return _running > 0;
                }
            }
        }

        public void Cancel()
        {
            lock (_lock)
            {
                _cancellation.Cancel();
                _cancellation = new CancellationTokenSource();
            }
        }

        protected bool CanStart(Func<bool> canExecute)
        {
            return (_allowConcurrentExecutions || !IsRunning) && canExecute();
        }

        protected async Task Run(Func<bool> canExecute, Func<CancellationToken, Task> execute)
        {
            CancellationToken token;
            lock (_lock)
            {
                if (!_allowConcurrentExecutions && _running > 0 || !canExecute())
                    return;
                _running++;
                token = _cancellation.Token;
            }
            RaiseCanExecuteChanged();
            try
            {
                await execute(token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            finally
            {
                lock (_lock)
                {
                    _running--;
                }
                RaiseCanExecuteChanged();
            }
        }

        protected static void Forget(Task task)
        {
            task.ContinueWith(t => Console.WriteLine("[Error] Command failed: " + t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<CancellationToken, Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this(token => execute(), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<CancellationToken, Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute ?? (() => true);
        }

        public bool CanExecute() => CanStart(_canExecute);

        public bool CanExecute(object parameter) => CanExecute();

        public Task ExecuteAsync(object parameter = null) => Run(_canExecute, _execute);

        public void Execute() => Forget(ExecuteAsync());

        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, CancellationToken, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : this((parameter, token) => execute(parameter), canExecute, allowConcurrentExecutions)
        {
        }

        public MvxAsyncCommand(Func<T, CancellationToken, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute ?? (parameter => true);
        }

        public bool CanExecute(T parameter) => CanStart(() => _canExecute(parameter));

        public bool CanExecute(object parameter) => CanExecute(Cast<T>(parameter));

        public Task ExecuteAsync(T parameter) => Run(() => _canExecute(parameter), token => _execute(parameter, token));

        public void Execute(T parameter) => Forget(ExecuteAsync(parameter));

        public void Execute(object parameter) => Execute(Cast<T>(parameter));
    }
}
