using System;
using System.Windows.Forms;

namespace Renvaren.UIElements
{
	/// <summary>
	/// Defines the data binding in the <a href="Renvaren_UI_Elements~Renvaren.UIElements.Container.html">Container</a> 
	/// </summary>
	public interface IBindableElement : System.ComponentModel.IComponent, IDisposable
	{
		/// <summary>
		/// Gets or sets the BindingContext object to use when data binding the element.
		/// </summary>
		BindingContext BindingContext{get;set;}

		/// <summary>
		/// Gets the collection of data bindings for the element.
		/// </summary>
		Renvaren.UIElements.Binding.ElementBindingsCollection DataBindings{get;}
	}

	/// <summary>
	/// Defines the common interface for the <see cref="DatePicker"/> and the <see cref="TimePicker"/>.
	/// </summary>
	public interface IDateTimeElement 
	{
		/// <summary>
		/// Gets or sets a custom DateTime format string.
		/// </summary>
		string CustomFormat{get;set;}
		/// <summary>
		/// Gets or sets the value assigned to the control.
		/// </summary>
		DateTime Value{get;set;}
		/// <summary>
		/// Gets or sets the date and time format for the control.
		/// </summary>
		DateTimePickerFormat Format{get;set;}
		/// <summary>
		/// Gets or sets the DateTimeFormatInfo instance.
		/// </summary>
		System.Globalization.DateTimeFormatInfo DateTimeFormatInfo{get;set;}
		/// <summary>
		/// Fires when <see cref="Value"/> is changed.
		/// </summary>
		event EventHandler ValueChanged;
	}
}
