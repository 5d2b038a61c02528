/*
 * Carries the URL for the settings view model.
 */
namespace Zaldevo.Core.ViewModels.Settings
{
    public class LocalSettingsModelNavParam
    {
        public string Url { get; set; }
    }
}
