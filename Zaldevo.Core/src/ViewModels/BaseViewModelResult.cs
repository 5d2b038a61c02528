using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Zaldevo.Core.ViewModels
{
    /// <summary>
    /// Общий предок для модели вида с результатом
    /// </summary>
    public abstract class BaseViewModelResult<TResult> : BaseViewModel, IMvxViewModelResult<TResult>
    {
        /// <summary>
        /// Модель устанавливием след. параметр в результат выполнения 
        /// модели для вызова call back при закрытии модели вида
        /// </summary>
        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // When the view finishes with the result still pending, it is cancelled so an awaiting
            // caller does not wait forever. If the view is not finishing, the result stays
            // pending.
            if (viewFinishing && CloseCompletionSource?.Task.IsCompleted == false && !CloseCompletionSource.Task.IsFaulted)
                CloseCompletionSource?.TrySetCanceled();
            base.ViewDestroy(viewFinishing);
        }
    }
}
