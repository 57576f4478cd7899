/*
 * Kinds of log file: full trace, centre level, peak level or screen image.
 */
namespace SoldaNex.Models;

public enum LogFileType
{
    Full_Trace,
    Centre_Level,
    Peak_Level,
    Screen_Image
}
