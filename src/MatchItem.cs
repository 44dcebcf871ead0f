/*
 * Plain record of one match: a numeric timestamp, a round label, two player names and the scores
 * text.
 */
namespace Scoreboard_Assistant
{
    public class MatchItem
    {
        public long datetime { get; set; }
        public string round { get; set; }
        public string player1 { get; set; }
        public string player2 { get; set; }
        public string scores { get; set; }
    }
}
