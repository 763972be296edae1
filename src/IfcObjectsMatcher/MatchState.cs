/*
 * Match states of an item, from matched to not needing a match.
 */
namespace IfcObjectsMatcher
{
    public enum MatchState
    {
        Matched,
        Unmatched,
        PartiallyMatchedNode,
        DontNeedMatch
    }
}
