/*
 * Base for view models whose navigation parameter arrives through Prepare.
 */
using MvvmCross.ViewModels;

namespace Zaldevo.Core.ViewModels
{
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }
}
