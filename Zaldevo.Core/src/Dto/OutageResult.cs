namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Outage check answer; Url is the outage page while IsOutage is set.
    /// </summary>
    public class OutageResult
    {
        public bool IsOutage { get; set; }

        public string Url { get; set; }
    }
}
