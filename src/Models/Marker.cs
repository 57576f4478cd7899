namespace SoldaNex.Models
{
    /// <summary>
    /// A marker read from a log file header: its frequency, the raw field text and whether it is
    /// on.
    /// </summary>
    public class Marker : Frequency
    {
        /// <summary>Initializes a new instance of the <see cref="Marker"/> class.</summary>
        /// <remarks>Only for serialization.</remarks>
        public Marker()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Marker"/> class.</summary>
        /// <param name="value">The frequency.</param>
        /// <param name="units">The units.</param>
        /// <param name="isFixed">True if the frequency may not be moved.</param>
        /// <param name="min">The lowest valid value.</param>
        /// <param name="max">The highest valid value.</param>
        public Marker(double value, Hertz units, bool isFixed, double min, double max)
            : base(value, units, isFixed, false, min, max)
        {
        }

        private string markerText;

        /// <summary>
        /// Gets or sets the raw field text of the marker line.
        /// </summary>
        public string marker
        {
            get => markerText;
            set
            {
                markerText = value;
                OnPropertyChanged(nameof(marker));
            }
        }

        private bool enabled;

        /// <summary>
        /// Gets or sets a value indicating whether the marker is on.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
    }
}
