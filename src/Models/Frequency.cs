using System;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using MVVMHelperCore;

namespace SoldaNex.Models
{
    /// <summary>
    /// A frequency value with its units and allowed range. The grid edits it as text through
    /// StringValue; an entry that is not a number or is out of range is kept with its error.
    /// </summary>
    public class Frequency : ModelBase
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="Frequency"/> class.</summary>
        /// <remarks>Only for serialization.</remarks>
        public Frequency()
        {
            minimum = double.MinValue;
            maximum = double.MaxValue;
            valueIsValid = true;
            errorMessage = "";
            stringValue = "";
        }

        /// <summary>Initializes a new instance of the <see cref="Frequency"/> class.</summary>
        /// <param name="value">The value.</param>
        /// <param name="units">The units.</param>
        /// <param name="isFixed">True if the frequency may not be moved.</param>
        /// <param name="isNew">True if not saved yet.</param>
        /// <param name="min">The lowest valid value.</param>
        /// <param name="max">The highest valid value.</param>
        public Frequency(double value, Hertz units, bool isFixed, bool isNew, double min, double max)
        {
            minimum = min;
            maximum = max;
            Units = units;
            IsFixed = isFixed;
            Value = value;
            HasChanged = false;
            New = isNew;
        }

        #endregion Constructors

        #region Properties

        private double value;

        /// <summary>
        /// Gets or sets the value. Setting it marks the frequency as changed.
        /// </summary>
        /// <value>The value.</value>
        public double Value
        {
            get => value;
            set
            {
                this.value = value;
                stringValue = value.ToString("0.0000", CultureInfo.CurrentCulture);
                valueIsValid = value >= minimum && value <= maximum;
                errorMessage = valueIsValid ? "" : Properties.Resources.ErrorMessageOutOfRange;
                HasChanged = true;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(StringValue));
            }
        }

        private Hertz units;

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        /// <value>The units.</value>
        public Hertz Units
        {
            get => units;
            set
            {
                units = value;
                OnPropertyChanged(nameof(Units));
            }
        }

        private bool isFixed;

        /// <summary>
        /// Gets or sets a value indicating whether the frequency is fixed.
        /// </summary>
        /// <value><c>true</c> if fixed; otherwise, <c>false</c>.</value>
        public bool IsFixed
        {
            get => isFixed;
            set
            {
                isFixed = value;
                OnPropertyChanged(nameof(IsFixed));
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
                errorMessage = EntryError(value, minimum, maximum, out double number);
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
        /// Clones the specified frequency. The clone is marked new.
        /// </summary>
        /// <param name="frequency">The frequency.</param>
        /// <returns>Frequency.</returns>
        public static Frequency Clone(Frequency frequency)
        {
            return new Frequency(frequency.Value, frequency.Units, frequency.IsFixed, true, frequency.minimum, frequency.maximum);
        }

        /// <summary>
        /// Builds a frequency from text such as "0100.0000 MHz".
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="units">The units.</param>
        /// <param name="isFixed">True if the frequency may not be moved.</param>
        /// <param name="isNew">True if not saved yet.</param>
        /// <param name="min">The lowest valid value.</param>
        /// <param name="max">The highest valid value.</param>
        /// <returns>Frequency.</returns>
        public static Frequency LoadFromText(string text, Hertz units, bool isFixed, bool isNew, double min, double max)
        {
            return new Frequency(text.Replace(units.ToString(), "").ConvertStringToDouble(), units, isFixed, isNew, min, max);
        }

        /// <summary>
        /// Checks a grid entry against the range; Level uses it too.
        /// </summary>
        /// <returns>The error message, empty when the entry is a number within the range.</returns>
        internal static string EntryError(string entry, double min, double max, out double number)
        {
            number = 0;
            if (string.IsNullOrWhiteSpace(entry))
            {
                return Properties.Resources.ErrorMessageNoNumberFound;
            }
            if (!double.TryParse(entry, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                return Properties.Resources.ErrorMessageInvalidNumber;
            }
            return number < min || number > max ? Properties.Resources.ErrorMessageOutOfRange : "";
        }

        /// <summary>
        /// Indicates if the frequency has changed since the last save.
        /// </summary>
        /// <returns>True if it has changed, False otherwise.</returns>
        public override bool Changed()
        {
            return HasChanged || New;
        }

        #endregion Methods
    }
}
