namespace Zaldevo.Core.ViewModels.Main
{
    /// <summary>
    /// One row of the diagnostics list.
    /// </summary>
    public class DebugData
    {
        public string Heading { get; set; }

        public string SubHeading { get; set; }
    }
}
