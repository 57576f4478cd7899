/*
 * Exposes a MarkerPoint's frequency for binding and validation. The text and numeric setters write
 * through to the model's Frequency object. Its PropertyChanged events are relayed as Frequency,
 * FrequencyValue or FrequencyLimits notifications, so bound views refresh when the model changes
 * elsewhere. Errors come from the indexer, which checks only Frequency, and GetIsValid collects
 * them through ValidItem. Clone wraps a copied MarkerPoint in a new view model.
 */
using SoldaNex.Models;
using System.ComponentModel;
using System.Collections.Generic;

namespace SoldaNex.ViewModels
{
    /***** MarkerPointViewModel  *****/
    public class MarkerPointViewModel : ViewModelBase, IDataErrorInfo, INotifyDataErrorInfo
    {
        private MarkerPoint markerPoint;
        private bool isValid;
        /***** constructor *****/
        public MarkerPointViewModel(MarkerPoint markerPoint)
        {
            this.markerPoint = markerPoint;
            // This subscription lets changes made directly on the model reach the bindings through
            // Frequency_PropertyChanged.
            this.markerPoint.Frequency.PropertyChanged += Frequency_PropertyChanged;
            return;
        }
        /***** destructor *****/
        ~MarkerPointViewModel()
        {
            markerPoint = null;
            return;
        }
        /***** Frequency_PropertyChanged *****/
        private void Frequency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Value and StringValue are two views of the same quantity, so either change re-raises
            // both the text and the numeric property.
            if (e.PropertyName == "Value" || e.PropertyName == "StringValue")
            {
                OnPropertyChanged("Frequency");
                OnPropertyChanged("FrequencyValue");
            }
            else if (e.PropertyName == "Limits")
            {
                // A change to Limits affects only the limits text, so the value properties are not
                // re-raised.
                OnPropertyChanged("FrequencyLimits");
            }
            return;
        }
        /***** this[] *****/
        public override string this[string columnName]
        {
            get
            {
                // Only "Frequency" is validated; an empty string means no error for that column.
                if (columnName == "Frequency")
                {
                    if (markerPoint.Frequency.ValueIsValid)
                    {
                        return "";
                    }
                    // For example, with Units "MHz", ErrorMessage "out of range" and text "5000",
                    // the result is "Frequency (MHz): out of range (5000)".
                    return $"Frequency ({markerPoint.Frequency.Units}): {markerPoint.Frequency.ErrorMessage} ({Frequency})";
                }
                return "";
            }
        }
        /***** IsValid *****/
        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
        /***** Point *****/
        public MarkerPoint Point
        {
            get { return markerPoint; }
        }
        /***** Frequency *****/
        public string? Frequency
        {
            get
            {
                // The text form of the value, which is what the input field binds to.
                return markerPoint.Frequency.StringValue;
            }
            set
            {
                markerPoint.Frequency.StringValue = value;
                // If the model also raises "StringValue", the handler announces Frequency again;
                // both notifications carry the same name, so bindings just re-read it.
                OnPropertyChanged("Frequency");
            }
        }
        /***** FrequencyLimits *****/
        public string? FrequencyLimits
        {
            get
            {
                return markerPoint.Frequency.Limits;
            }
        }
        /***** FrequencyValue *****/
        public double FrequencyValue
        {
            set
            {
                // A numeric write changes the displayed text too, so both property names are
                // raised.
                markerPoint.Frequency.Value = value;
                OnPropertyChanged("Frequency");
                OnPropertyChanged("FrequencyValue");
            }
            get
            {
                return markerPoint.Frequency.Value;
            }
        }
        /***** FrequencyIsFixed *****/
        public bool FrequencyIsFixed
        {
            get
            {
                return markerPoint.Frequency.IsFixed;
            }
            set
            {
                // No change notification is raised for FrequencyIsFixed here.
                markerPoint.Frequency.IsFixed = value;
            }
        }
        /***** GetIsValid *****/
        public override bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            bool valid = true;
            // The &= form lets more items be combined later; path is passed on so that messages
            // can say where the error is.
            valid &= ValidItem("Frequency", ref ErrorMessages, path);
            return valid;
        }
        /***** Clone *****/
        public MarkerPointViewModel Clone()
        {
            // The new view model subscribes to the Frequency of whatever MarkerPoint.Clone
            // returns, not to this instance's model.
            return new MarkerPointViewModel(MarkerPoint.Clone(markerPoint));
        }
    }
}
