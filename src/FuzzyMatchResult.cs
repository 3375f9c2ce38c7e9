/*
 * Holds whether a match was fuzzy and an associated column name.
 */
namespace ComputerUsageTracker
{
    public class FuzzyMatchResult
    {
        public bool IsFuzzy = false;
        public string helpcolumn = "";
    }
}
