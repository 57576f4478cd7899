using System.Windows;

namespace SoldaNex.Views;

/// <summary>
/// This proxy is required for accessing a binding outside of a DataTemplate, (with a different DataContext)
/// This is the kind of hack you see places!
/// </summary>
public class BindingProxy : Freezable
{
	/// <summary>
	/// Freezable types must return a fresh instance of themselves for cloning.
	/// </summary>
	protected override Freezable CreateInstanceCore()
	{
		return new BindingProxy();
	}

	#region Properties

	/// <summary>
	/// Deriving from Freezable lets this object inherit the DataContext from resources, so Data can
	/// be bound there and read from other contexts.
	/// </summary>
	public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

	public object Data
	{
		get { return GetValue(DataProperty); }
		set { SetValue(DataProperty, value); }
	}

	#endregion
}
