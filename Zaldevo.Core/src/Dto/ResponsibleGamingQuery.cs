/*
 * Carries channel, language, customer id and secure token for a responsible-gaming lookup.
 */
namespace Zaldevo.Core.Dto
{
    public class ResponsibleGamingQuery
    {
        public int Channel { get; set; }

        public string Language { get; set; }

        public string CustomerId { get; set; }

        public string SecureToken { get; set; }
    }
}
