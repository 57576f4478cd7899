/*
 * WPF validation rule that accepts a value only when it converts to a double inside Limits, with
 * both ends included. After each check it raises ValidationDone, so view models working through
 * IViewModelUIRule learn the outcome. Limits is a DependencyObject so Min and Max can be bound,
 * and by default they cover the whole double range.
 */
using SoldaNex.Properties;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace SoldaNex.Views;

public class DoubleRangeValidationRule : ValidationRule, SoldaNex.ViewModels.IViewModelUIRule
{
	public DoubleRangeValidationRule()
	{
		Limits = new();
	}

	public event ViewModels.ViewModelValidationHandler? ValidationDone;

	public DoubleLimits Limits { get; set; }
	public bool IsValid { get => _isValid; set => _isValid = value; }
	public ValidationResult Result { get => result; set => result = value; }

	private ValidationResult result = null!;
	private bool _isValid = true;

	public override ValidationResult Validate(object value, CultureInfo cultureInfo)
	{
		// Starts as invalid, so any exit through the catch leaves the rule marked invalid.
		_isValid = false;

		try
		{
			double val = 0;

			val = Convert.ToDouble(value);

			// Both ends are inclusive: with Min 0 and Max 10, the value 10 passes and 10.01 fails.
			// NaN fails both comparisons.
			if (val >= Limits.Min && val <= Limits.Max)
			{
				_isValid = true;
				result = new(true, string.Empty);
			}
			else
			{
				_isValid = false;
				result = new(false, string.Format(Resources.DoubleRangeValidationRule, Limits.Min, Limits.Max));
			}
		}
		catch
		{
			_isValid = false;
			result = new(false, string.Format(Resources.DoubleRangeValidationRule, Limits.Min, Limits.Max));
		}

		// Raised on every call, failures included, after result has been set.
		OnValidationDone();

		return result;
	}

	private void OnValidationDone()
	{
		ValidationDone?.Invoke(this, new(_isValid));
	}
}

public class DoubleLimits : DependencyObject
{
	public static readonly DependencyProperty MaxProperty =
		DependencyProperty.Register("Max", typeof(double), typeof(DoubleLimits), new FrameworkPropertyMetadata(double.MaxValue));

	public static readonly DependencyProperty MinProperty =
		DependencyProperty.Register("Min", typeof(double), typeof(DoubleLimits), new FrameworkPropertyMetadata(double.MinValue));

	public double Max
	{
		get { return (double)GetValue(MaxProperty); }
		set { SetValue(MaxProperty, value); }
	}

	public double Min
	{
		get { return (double)GetValue(MinProperty); }
		set { SetValue(MinProperty, value); }
	}
}
