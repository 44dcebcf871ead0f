/*
 * Plain data holder for one league entry: name, league, tier, wins and points kept as text, plus
 * three independent true/false flags, with no behaviour of its own.
 */
namespace Scoreboard_Assistant 
{
    public class LeagueItem
    {
        public string Name { get; set; }
        public string League { get; set; }
        public string Tier { get; set; }
        public string Wins { get; set; }
        public string Points { get; set; }
        public bool Fresh { get; set; }
        public bool Streak { get; set; }
        public bool Veteran { get; set; }
    }
}
