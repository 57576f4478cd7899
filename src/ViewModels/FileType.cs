/*
 * Kinds of file handled: limit patterns, compensation tables and channel markers.
 */
namespace SoldaNex.ViewModels;

public enum FileType
{
    LimitPattern,
    CompensationTable,
    ChannelMarkers
}
