using System.ComponentModel;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace SoldaNex.Models
{
    /// <summary>
    /// Channel marker point holding a Frequency, tracking edits to it through its PropertyChanged
    /// event.
    /// </summary>
    public class MarkerPoint : PointBase
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="MarkerPoint"/> class.</summary>
        /// <remarks>Only suitable for serialization since this is an invalid object.</remarks>
        public MarkerPoint()
        {
            HasChanged = false;
            New = true;
        }

        /// <summary>Initializes a new instance of the <see cref="MarkerPoint" /> class.</summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="limits">The limits.</param>
        /// <param name="isNew">True if not saved yet.</param>
        public MarkerPoint(Frequency frequency, ILimits limits, bool isNew)
        {
            Frequency = frequency;
            Limits = limits;
            HasChanged = isNew;
            New = isNew;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Handles the PropertyChanged event of the Frequency; only a change to Value marks the
        /// point as changed.
        /// </summary>
        internal void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                HasChanged = true;
            }
        }

        #endregion Event Handlers

        #region Properties

        private Frequency frequency;

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>The frequency.</value>
        public Frequency Frequency
        {
            get => frequency;
            set
            {
                if (frequency != null)
                {
                    frequency.PropertyChanged -= Frequency_PropertyChanged;
                }

                frequency = value;
                frequency.PropertyChanged += Frequency_PropertyChanged;

                OnPropertyChanged(nameof(Frequency));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MarkerPoint"/> is new; the flag
        /// is passed down to the Frequency.
        /// </summary>
        [JsonIgnore]
        [XmlIgnore]
        public override bool New
        {
            get => base.New;
            set
            {
                base.New = value;

                if (Frequency != null)
                {
                    Frequency.New = value;
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clones the specified point. The clone is marked new and shares the same Limits.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>MarkerPoint.</returns>
        public static MarkerPoint Clone(MarkerPoint point)
        {
            return new MarkerPoint(Frequency.Clone(point.Frequency), point.Limits, true);
        }

        /// <summary>
        /// Indicates if the point has changed since the last save.
        /// </summary>
        /// <returns>True if it has changed, False otherwise.</returns>
        public override bool Changed()
        {
            return HasChanged ||
                    New ||
                    Frequency.Changed();
        }

        #endregion Methods
    }
}
