using Xunit;

namespace Zaldevo.Tests
{
    /// <summary>
    /// Tests that touch the app's static state (AppSession, Mvx.IoCProvider) run one at a time.
    /// </summary>
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
