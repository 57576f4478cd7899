namespace SoldaNex.Models
{
    /// <summary>
    /// Frequency units. Every frequency in the files is in MHz; the name is the unit label
    /// written into file headers and column headings.
    /// </summary>
    public enum Hertz
    {
        MHz
    }
}
