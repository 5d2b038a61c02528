// Stand-in for MvvmCross Navigation and Presenters: the navigation service builds and starts view
// models and hands them to the view presenter registered in IoC.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Linker-only type.
    /// </summary>
    public interface IMvxNavigationCache
    {
    }

    /// <summary>
    /// Navigate builds the view model (IoC, Prepare, Prepare(param), Initialize, which goes on in the background) and shows
    /// it through the IMvxViewPresenter resolved at call time; without a presenter it is only
    /// built. Close goes to the presenter; without one the view model is destroyed directly.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader _loader;

        public MvxNavigationService() : this(null, null)
        {
        }

        public MvxNavigationService(IMvxNavigationCache navigationCache, IMvxViewModelLoader viewModelLoader)
        {
            _loader = viewModelLoader ?? new MvxViewModelLoader();
        }

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            return Show(typeof(TViewModel), null, presentationBundle);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            return Show(typeof(TViewModel), vm => ((IMvxViewModel<TParameter>)vm).Prepare(param), presentationBundle);
        }

        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter))
                return await presenter.Close(viewModel);
            viewModel.ViewDestroy(true);
            return true;
        }

        private async Task<bool> Show(Type viewModelType, Action<IMvxViewModel> prepare, IMvxBundle presentationBundle)
        {
            var viewModel = await _loader.LoadViewModelAsync(viewModelType, null, prepare);
            if (!Mvx.IoCProvider.TryResolve<IMvxViewPresenter>(out var presenter))
                return true;
            return await presenter.Show(new MvxViewModelInstanceRequest(viewModel, presentationBundle));
        }
    }
}
