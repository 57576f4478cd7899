using System.ComponentModel;
using MVVMHelperCore;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace SoldaNex.Models
{
    /// <summary>
    /// Data point holding a Frequency and a Level, tracking edits to either through their
    /// PropertyChanged events.
    /// </summary>
    public class DataPoint : PointBase
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="DataPoint"/> class.</summary>
        /// <remarks>Only suitable for serialization since this is an invalid object.</remarks>
        public DataPoint()
        {
            // Limits stays null here, so a point built this way has no limits until they are
            // assigned.
            Limits = null;
            HasChanged = false;
            New = true;
        }

        /// <summary>Initializes a new instance of the <see cref="DataPoint" /> class.</summary>
        /// <param name="limits">The limits.</param>
        public DataPoint(ILimits limits, bool isNew)
        {
            Limits = limits;
            HasChanged = false;
            New = isNew;
        }

        /// <summary>Initializes a new instance of the <see cref="DataPoint" /> class.</summary>
        /// <param name="frequency">The frequency.</param>
        /// <param name="level">The level.</param>
        /// <param name="limits">The limits.</param>
        public DataPoint(Frequency frequency, Level level, ILimits limits, bool isNew)
        {
            Frequency = frequency;
            Level = level;
            Limits = limits;
            // HasChanged is set after the setters, so a point built from existing values starts
            // unchanged unless isNew is true.
            HasChanged = isNew;
            New = isNew;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~DataPoint()
        {
            // Only the references are dropped here; the PropertyChanged subscriptions on the old
            // objects are left in place.
            frequency = null;
            level = null;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Handles the PropertyChanged event of the Frequency.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        internal void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Value marks the point as changed; other properties raised by
            // Frequency, such as New, do not.
            if (e.PropertyName == "Value")
            {
                HasChanged = true;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Level.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs" /> instance containing the event data.</param>
        internal void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // As with Frequency, only a change to Value sets HasChanged.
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
                // Unhook from the previous Frequency first, so its later edits no longer flag this
                // point.
                if (frequency != null)
                {
                    frequency.PropertyChanged -= Frequency_PropertyChanged;
                }

                frequency = value;
                // The value must not be null, because the handler is attached without a null
                // check.
                frequency.PropertyChanged += Frequency_PropertyChanged;

                OnPropertyChanged(nameof(Frequency));
            }
        }

        private Level level;

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        public Level Level
        {
            get => level;
            set
            {
                // Unhook from the previous Level first, so its later edits no longer flag this
                // point.
                if (level != null)
                {
                    level.PropertyChanged -= Level_PropertyChanged;
                }

                level = value;
                // The value must not be null, because the handler is attached without a null
                // check.
                level.PropertyChanged += Level_PropertyChanged;

                OnPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataPoint"/> is new.
        /// </summary>
        /// <value><c>true</c> if new; otherwise, <c>false</c>.</value>
        [JsonIgnore]
        [XmlIgnore]
        public override bool New
        {
            get => base.New;
            set
            {
                // New is pushed down to Level and Frequency, so clearing it on the point clears it
                // on both parts.
                base.New = value;

                // Both parts may still be null while a parameterless instance is being built or
                // deserialized.
                if (Level != null)
                {
                    Level.New = value;
                }
                if (Frequency != null)
                {
                    Frequency.New = value;
                }
            }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Clones the specified point.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns>DataPoint.</returns>
        static public DataPoint Clone(DataPoint point)
        {
            // The clone is marked new and shares the same Limits instance as the source point.
            return new DataPoint(point.Limits,true)
            {
                Frequency = Frequency.Clone(point.Frequency),
                Level = Level.Clone(point.Level)
            };
        }

        #endregion Public Methods

        #region Overridden Methods

        /// <summary>
        /// Indicates if the object has changed since the last save.
        /// </summary>
        /// <returns>True if it has changed, False otherwise.</returns>
        public override bool Changed()
        {
            // This needs Frequency and Level to be set; a parameterless instance with neither
            // assigned throws here.
            return HasChanged ||
                    New ||
                    Frequency.Changed() ||
                    Level.Changed();
        }

        #endregion Overridden Methods
    }
}
