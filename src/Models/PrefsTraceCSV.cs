/*
 * Trace CSV preference, chosen as either Absolute or Relative.
 */
namespace SoldaNex.Models;

public enum PrefsTraceCSV
{
    Absolute,
    Relative
}
