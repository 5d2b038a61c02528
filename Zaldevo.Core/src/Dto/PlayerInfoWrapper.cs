namespace Zaldevo.Core.Dto
{
    /// <summary>
    /// The page's setPlayerData payload: { playerData: { ... } }.
    /// </summary>
    public class PlayerInfoWrapper
    {
        public PlayerInfo playerData { get; set; }
    }
}
