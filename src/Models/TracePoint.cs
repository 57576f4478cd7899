namespace SoldaNex.Models
{
    /// <summary>
    /// One point of a trace: a frequency and the level read there.
    /// </summary>
    public class TracePoint
    {
        /// <summary>Initializes a new instance of the <see cref="TracePoint"/> class.</summary>
        /// <remarks>Only for serialization.</remarks>
        public TracePoint()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="TracePoint"/> class.</summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="value">The level.</param>
        public TracePoint(double frequency, double value)
        {
            Frequency = frequency;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        public double Frequency { get; set; }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        public double Value { get; set; }
    }
}
