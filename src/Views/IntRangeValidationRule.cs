/*
 * Checks in a WPF binding that a value converts to an int lying between the Min and Max of an
 * IntLimits object, and reports the outcome twice: as the returned ValidationResult and through
 * the ValidationDone event carrying the validity flag. Validate stores the result and the flag in
 * fields that IsValid and Result expose afterward. IntLimits holds its bounds as dependency
 * properties whose defaults span the full int range, so an unset bound imposes no limit.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SoldaNex.ViewModels;
using SoldaNex.Properties;

namespace SoldaNex.Views
{
    public class IntRangeValidationRule : ValidationRule, IViewModelUIRule
    {
        private ValidationResult result;
        private bool _isValid = true;

        public IntRangeValidationRule()
        { }

        public event ViewModelValidationHandler ValidationDone;

        public bool IsValid
        {
            set { _isValid = value; }
            get { return _isValid; }
        }

        public ValidationResult Result
        {
            set { result = value; }
            get { return result; }
        }

        //Must be overriden if this class will be used as ValidationRule of a DataBinding.
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            _isValid = false;

            try
            {
                int i = 0;
                // Strings such as "abc" or numbers outside the int range throw here and land in
                // the catch, which gives the same message as an out-of-range value.
                i = Convert.ToInt32(value);

                // Both bounds are inclusive: with Min 0 and Max 100, 100 passes and 101 fails.
                if (i >= Limits.Min && i <= Limits.Max)
                {
                    _isValid = true;
                    result = new ValidationResult(true, "");
                }
                else
                {
                    _isValid = false;
                    result = new ValidationResult(false, string.Format(Resources.IntRangeValidationRule, Limits.Min, Limits.Max));
                }
            }
            catch
            {
                _isValid = false;   
                result = new ValidationResult(false, string.Format(Resources.IntRangeValidationRule, Limits.Min, Limits.Max));
            }

            // Raised after the fields are set, so handlers reading IsValid or Result see this
            // call's outcome.
            OnValidationDone();
            return result;
        }

        void OnValidationDone()
        {
            if (ValidationDone != null)
                ValidationDone(this, new ViewModelUIValidationEventArgs(_isValid));
        }

        public IntLimits Limits { get; set; }
    }

    public class IntLimits : DependencyObject
    {
        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Max", typeof(int), typeof(IntLimits), new FrameworkPropertyMetadata(Int32.MaxValue));
        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Min", typeof(int), typeof(IntLimits), new FrameworkPropertyMetadata(Int32.MinValue));
        public int Min
        {
            get { return (int)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
    }
}
