/*
 * Selects between the two limit pattern kinds, Line and Pattern.
 */
namespace SoldaNex.Models;

public enum LimitPatternType
{
    Line,
    Pattern
}
