/*
 * Drag constraint: both axes, X only, Y only, or none.
 */
namespace SoldaNex.ViewModels;

public enum DragMode
{
    Normal,
    XOnly,
    YOnly,
    None
}
