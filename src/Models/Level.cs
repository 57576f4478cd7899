using System;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// A level value with its units and allowed range. The grid edits it as text through
    /// StringValue; an entry that is not a number or is out of range is kept with its error.
    /// </summary>
    public class Level : ModelBase
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="Level"/> class.</summary>
        /// <remarks>Only for serialization.</remarks>
        public Level()
        {
            minimum = double.MinValue;
            maximum = double.MaxValue;
            valueIsValid = true;
            errorMessage = "";
            stringValue = "";
        }

        /// <summary>Initializes a new instance of the <see cref="Level"/> class.</summary>
        /// <param name="value">The value.</param>
        /// <param name="units">The units.</param>
        /// <param name="isNew">True if not saved yet.</param>
        /// <param name="offset">Not used; every caller passes 0.</param>
        /// <param name="min">The lowest valid value.</param>
        /// <param name="max">The highest valid value.</param>
        public Level(double value, LevelUnits units, bool isNew, double offset, double min, double max)
        {
            minimum = min;
            maximum = max;
            Units = units;
            Value = value;
            HasChanged = false;
            New = isNew;
        }

        #endregion Constructors

        #region Properties

        private double value;

        /// <summary>
        /// Gets or sets the value. Setting it marks the level as changed.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                stringValue = value.ToString("0.0", CultureInfo.CurrentCulture);
                valueIsValid = value >= minimum && value <= maximum;
                errorMessage = valueIsValid ? "" : Properties.Resources.ErrorMessageOutOfRange;
                HasChanged = true;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(StringValue));
            }
        }

        private LevelUnits units;

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        /// <value>The units.</value>
        public LevelUnits Units
        {
            get => units;
            set
            {
                units = value;
                OnPropertyChanged(nameof(Units));
            }
        }

        private string stringValue;

        /// <summary>
        /// Gets or sets the value as text. A number within the limits sets Value; any other entry
        /// is kept so it can be shown with its error message.
        /// </summary>
        /// <value>The value as text.</value>
        [XmlIgnore]
        [JsonIgnore]
        public string StringValue
        {
            get => stringValue;
            set
            {
                errorMessage = Frequency.EntryError(value, minimum, maximum, out double number);
                if (errorMessage == "")
                {
                    Value = number;
                }
                else
                {
                    stringValue = value;
                    valueIsValid = false;
                }
                OnPropertyChanged(nameof(StringValue));
            }
        }

        private bool valueIsValid;

        /// <summary>
        /// Gets a value indicating whether the last entry is a number within the limits.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool ValueIsValid => valueIsValid;

        private string errorMessage;

        /// <summary>
        /// Gets the error message of the last entry, empty if it is valid.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string ErrorMessage => errorMessage;

        private readonly double minimum;
        private readonly double maximum;

        /// <summary>
        /// Gets the allowed range as text.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string Limits => string.Format(CultureInfo.CurrentCulture, "{0} to {1} {2}", minimum, maximum, Units);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clones the specified level. The clone is marked new.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>Level.</returns>
        public static Level Clone(Level level)
        {
            return new Level(level.Value, level.Units, true, 0, level.minimum, level.maximum);
        }

        /// <summary>
        /// Indicates if the level has changed since the last save.
        /// </summary>
        /// <returns>True if it has changed, False otherwise.</returns>
        public override bool Changed()
        {
            return HasChanged || New;
        }

        /// <summary>
        /// The value and units as written to a log header, e.g. "5.0dB".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}{1}", Value, Units);
        }

        #endregion Methods
    }
}
