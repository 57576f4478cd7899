/*
 * Wraps one model DataPoint for grid editing and plotting, exposing frequency and level as strings
 * for cells and as doubles for the plot and midpoint arithmetic. It listens to the model's
 * Frequency and Level PropertyChanged events and re-raises them under its own property names, so
 * changes made on the model reach bound views. Validation reads each value's ValueIsValid and
 * ErrorMessage, both through the column indexer and through GetIsValid.
 */
using System.Collections.Generic;
using System.ComponentModel;

using SoldaNex.Models;

namespace SoldaNex.ViewModels
{
    public class DataPointViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        #region Variables
        private DataPoint dataPoint;
        #endregion

        #region Constructors
        /// <summary>
        /// The model point is held by reference, so edits made here change the point in the table's
        /// list.
        /// </summary>
        public DataPointViewModel(DataPoint dataPoint)
        {
            this.dataPoint = dataPoint;

            this.dataPoint.Frequency.PropertyChanged += Frequency_PropertyChanged;
            this.dataPoint.Level.PropertyChanged += Level_PropertyChanged;
        }

        ~DataPointViewModel()
        {
            dataPoint = null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Value and StringValue changes both map to Frequency, the string shown in the cell, while
        /// a Limits change maps to FrequencyLimits; other property names are ignored.
        /// </summary>
        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                case "StringValue":
                    OnPropertyChanged(nameof(Frequency));
                    break;
                case "Limits":
                    OnPropertyChanged(nameof(FrequencyLimits));
                    break;
            }
        }

        private void Level_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Value":
                case "StringValue":
                    OnPropertyChanged(nameof(Level));
                    break;
                case "Limits":
                    OnPropertyChanged(nameof(LevelLimits));
                    break;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns an empty string for a valid value or an unknown column; otherwise it returns a
        /// message with the units, the value's error message and the entered text in brackets.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Frequency):
                        return dataPoint.Frequency.ValueIsValid ? string.Empty : $"Frequency ({dataPoint.Frequency.Units}): {dataPoint.Frequency.ErrorMessage} ({Frequency})";
                    case nameof(Level):
                        return dataPoint.Level.ValueIsValid ? string.Empty : $"Level ({dataPoint.Level.Units}): {dataPoint.Level.ErrorMessage} ({Level})";
                    default:
                        return string.Empty;
                }
            }
        }

        public DataPoint Point
        {
            get { return dataPoint; }
        }

        public string Frequency
        {
            get { return dataPoint.Frequency.StringValue; }
            set
            {
                dataPoint.Frequency.StringValue = value;
                OnPropertyChanged(nameof(Frequency));
            }
        }

        public string FrequencyLimits
        {
            get { return dataPoint.Frequency.Limits; }
        }

        /// <summary>
        /// Setting the number also raises Frequency, since the cell shows the same model value as a
        /// string.
        /// </summary>
        public double FrequencyValue
        {
            get { return dataPoint.Frequency.Value; }
            set
            {
                dataPoint.Frequency.Value = value;
                OnPropertyChanged(nameof(Frequency));
                OnPropertyChanged(nameof(FrequencyValue));
            }
        }

        /// <summary>
        /// No change notification is raised for this flag.
        /// </summary>
        public bool FrequencyIsFixed
        {
            get { return dataPoint.Frequency.IsFixed; }
            set { dataPoint.Frequency.IsFixed = value; }
        }

        public string Level
        {
            get { return dataPoint.Level.StringValue; }
            set
            {
                dataPoint.Level.StringValue = value;
                OnPropertyChanged(nameof(Level));
            }
        }

        public string LevelLimits
        {
            get { return dataPoint.Level.Limits; }
        }

        public double LevelValue
        {
            get { return dataPoint.Level.Value; }
            set
            {
                dataPoint.Level.Value = value;
                OnPropertyChanged(nameof(Level));
                OnPropertyChanged(nameof(LevelValue));
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Both checks always run because &amp;= does not short-circuit; ValidItem receives the
        /// same column names the indexer handles.
        /// </summary>
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool isValid = true;

            isValid &= ValidItem(nameof(Frequency), ref ErrorMessages, path);
            isValid &= ValidItem(nameof(Level), ref ErrorMessages, path);

            return isValid;
        }

        /// <summary>
        /// Wraps the copy made by DataPoint.Clone in a new view model, which makes its own event
        /// subscriptions in the constructor.
        /// </summary>
        public DataPointViewModel Clone()
        {
            return new DataPointViewModel(DataPoint.Clone(dataPoint));
        }
        #endregion
    }
}
