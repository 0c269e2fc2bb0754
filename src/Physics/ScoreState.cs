/*
 * Immutable point tally per side; AwardAgainst returns a new tally that gives the point to the
 * side that did not miss.
 */
namespace Volleyball.Physics
{
    public readonly struct ScoreState
    {
        public readonly int Left;
        public readonly int Right;

        public ScoreState(int left, int right)
        {
            Left = left;
            Right = right;
        }

        public static ScoreState Empty => new ScoreState(0, 0);

        public ScoreState AwardAgainst(PlayerSide missedSide)
        {
            // Example: Left misses at 2 : 3, which gives 2 : 4.
            return missedSide == PlayerSide.Left
                ? new ScoreState(Left, Right + 1)
                : new ScoreState(Left + 1, Right);
        }
    }
}
