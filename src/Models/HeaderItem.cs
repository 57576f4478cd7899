namespace SoldaNex.Models
{
    /// <summary>
    /// One named value of a file header, as shown in header printouts and grids.
    /// </summary>
    public class HeaderItem
    {
        /// <summary>Initializes a new instance of the <see cref="HeaderItem"/> class.</summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public HeaderItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value { get; }
    }
}
