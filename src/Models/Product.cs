/*
 * Known product models, with Other for anything not listed.
 */
namespace SoldaNex.Models;

public enum Product
{
    WELRATIX1301,
    WELRATIX1302,
    WELRATIX1303,
    WELRATIX2701,
    WELRATIX2702,
    WELRATIX2703,
    WELRATIX6005,
    WELRATIX3605,
    Other
}
