namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// Answer to a responsible gaming event: whether it was recorded and how many the player has.
    /// </summary>
    public class ResponsibleGamingResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public int EventCount { get; set; }
    }
}
