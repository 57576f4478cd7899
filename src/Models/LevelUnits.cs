/*
 * Level units, each carrying its display text in a Description attribute.
 */
using System.ComponentModel;

namespace SoldaNex.Models;

public enum LevelUnits
{
    [Description("dBm")]
    dBm,
    [Description("dBµV")]
    dBµV,
    [Description("dB")]
    dB
}
