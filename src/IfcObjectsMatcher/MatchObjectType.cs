/*
 * Kinds of node in a match tree: root, property, property set.
 */
namespace IfcObjectsMatcher
{
    public enum MatchObjectType
    {
        RootObject,
        Property,
        PropertySet
    }
}
