/*
 * Base for view models that take a parameter and return a result.
 */
using MvvmCross.ViewModels;

namespace Zaldevo.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter, TResult> : BaseViewModelResult<TResult>, IMvxViewModel<TParameter, TResult>
    {
        public abstract void Prepare(TParameter parameter);
    }
}
