using MvvmCross.Localization;
using Zaldevo.Droid.Assets.Text;

namespace Zaldevo.Droid.Resources.Strings
{
    /// <summary>
    /// Answers every text lookup from Texts.resx. The namespace and type keys are ignored, so the
    /// core's binders ("", "") and the head's (Constant.Localization_Namespace, "") read the same
    /// texts.
    /// </summary>
    public class ResxTextProvider : IMvxTextProvider
    {
        /// <summary>
        /// A name missing from Texts.resx gives null.
        /// </summary>
        public string GetText(string namespaceKey, string typeKey, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return Texts.ResourceManager.GetString(name, Texts.Culture);
        }
    }
}
