namespace MyControls.TableTreeView
{
    /// <summary>
    /// Part of the tree view under the mouse pointer.
    /// </summary>
    public enum TableTreeViewHitTarget
    {
        Node,
        ColumnBorder,
        ColumnHeader,//pointer is loctae on column header
        None
    }
}
