/*
 * Describes a named limit pattern with a filename, point count and enabled flag.
 */
namespace SoldaNex.Models;

public interface ILimitPattern
{
    int Points { get; set; }

    string Filename { get; set; }

    string Name { get; set; }

    bool Enabled { get; set; }
}
