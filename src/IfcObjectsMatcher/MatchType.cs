/*
 * Whether one object matches exactly one other or several.
 */
namespace IfcObjectsMatcher
{
    public enum MatchType
    {
        OneToOne,
        OneToMany
    }
}
