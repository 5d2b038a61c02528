// Stand-in for MvvmCross Localization: a language binder over the IMvxTextProvider registered in IoC.
using MvvmCross.IoC;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
        string GetText(string entryKey, params object[] args);
    }

    /// <summary>
    /// Looks the text provider up at every call; without one the key itself comes back.
    /// </summary>
    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName = null, string typeName = null)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            if (!Mvx.IoCProvider.TryResolve<IMvxTextProvider>(out var provider))
                return entryKey;
            return provider.GetText(_namespaceName, _typeName, entryKey);
        }

        public string GetText(string entryKey, params object[] args)
        {
            var text = GetText(entryKey);
            return args == null || args.Length == 0 || text == null ? text : string.Format(text, args);
        }
    }
}
