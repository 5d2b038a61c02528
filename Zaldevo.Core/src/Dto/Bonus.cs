namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// A player's bonus with the texts the menu shows and its progress in percent.
    /// </summary>
    public class Bonus
    {
        public string Name { get; set; }

        public string ValueText { get; set; }

        public decimal ValuePercent { get; set; }

        public decimal ProgressBarPercent { get; set; }

        public string MaxValueText { get; set; }

        public string RemainingText { get; set; }

        public string RewardText { get; set; }
    }
}
