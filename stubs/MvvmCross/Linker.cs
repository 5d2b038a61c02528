// Stand-in for MvvmCross types that the app names only in its linker hints: empty, never used.
namespace MvvmCross.Core
{
    public class MvxSettings
    {
    }

    public class MvxStringToTypeParser
    {
    }
}

namespace MvvmCross.IoC
{
    public class MvxPropertyInjector
    {
    }
}

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModelByNameLookup
    {
    }

    public interface IMvxNameMapping
    {
    }

    public interface IMvxViewModelLocatorCollection
    {
    }

    public class MvxViewModelViewTypeFinder
    {
        /// <summary>
        /// Both arguments are ignored and nothing is kept, while the MvvmCross finder uses them to
        /// map views to view model types.
        /// </summary>
        public MvxViewModelViewTypeFinder(IMvxViewModelByNameLookup viewModelByNameLookup, IMvxNameMapping viewToViewModelNameMapping)
        {
        }
    }

    public class MvxViewModelViewLookupBuilder
    {
    }

    public class MvxChildViewModelCache
    {
    }
}

namespace MvvmCross.Commands
{
    public class MvxCommandCollectionBuilder
    {
    }
}

namespace MvvmCross.Navigation
{
    public class MvxStringDictionaryNavigationSerializer
    {
    }
}
