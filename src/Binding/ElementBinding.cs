using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Renvaren.UIElements.Binding
{
	/// <summary>
	/// Binds a property of an element to a member of the current item of the element's
	/// DataContext. An empty DataMember binds the current item itself.
	/// </summary>
	[TypeConverter(typeof(Renvaren.UIElements.Design.Binding.ElementBindingConverter))]
	public class ElementBinding
	{
		private string m_propertyName;
		private string m_dataMember;
		private DataSourceUpdateMode m_dataSourceUpdateMode = DataSourceUpdateMode.OnValidation;
		private object m_nullValue;
		private bool m_formattingEnabled;
		private string m_formatString = string.Empty;
		private IElementBindingValueConverter m_converter;
		private object m_converterParameter;

		private IBindableElement m_element;
		private PropertyDescriptor m_elementProperty;
		private BindingManagerBase m_bindingManager;
		private object m_item;
		private PropertyDescriptor m_itemProperty;
		private bool m_transferring;

		public ElementBinding(string propertyName, string dataMember)
			: this(propertyName, dataMember, DataSourceUpdateMode.OnValidation, null, false, string.Empty)
		{
		}

		public ElementBinding(string propertyName, string dataMember, DataSourceUpdateMode dataSourceUpdateMode, bool formattingEnabled)
			: this(propertyName, dataMember, dataSourceUpdateMode, null, formattingEnabled, string.Empty)
		{
		}

		public ElementBinding(string propertyName, string dataMember, DataSourceUpdateMode dataSourceUpdateMode, object nullValue, bool formattingEnabled)
			: this(propertyName, dataMember, dataSourceUpdateMode, nullValue, formattingEnabled, string.Empty)
		{
		}

		public ElementBinding(string propertyName, string dataMember, DataSourceUpdateMode dataSourceUpdateMode, object nullValue, bool formattingEnabled, string formatString)
		{
			m_propertyName = propertyName;
			m_dataMember = (dataMember != null) ? dataMember : string.Empty;
			m_dataSourceUpdateMode = dataSourceUpdateMode;
			m_nullValue = nullValue;
			m_formattingEnabled = formattingEnabled;
			m_formatString = (formatString != null) ? formatString : string.Empty;
		}

		#region Properties

		/// <summary>
		/// The name of the element property that is bound.
		/// </summary>
		public string PropertyName
		{
			get { return m_propertyName; }
		}

		/// <summary>
		/// The member of the current data item, as a dotted path; empty for the item itself.
		/// </summary>
		public string DataMember
		{
			get { return m_dataMember; }
		}

		/// <summary>
		/// When element changes are written back to the data item: on every change, when the
		/// element is validated (UIControl.DoValidation), or never.
		/// </summary>
		[DefaultValue(DataSourceUpdateMode.OnValidation)]
		public DataSourceUpdateMode DataSourceUpdateMode
		{
			get { return m_dataSourceUpdateMode; }
			set { m_dataSourceUpdateMode = value; }
		}

		/// <summary>
		/// The value the element shows when the data value is null or DBNull.
		/// </summary>
		public object NullValue
		{
			get { return m_nullValue; }
			set
			{
				if (!object.Equals(m_nullValue, value))
				{
					m_nullValue = value;
					ReadValue();
				}
			}
		}

		/// <summary>
		/// Whether values are formatted and parsed by type converters and FormatString.
		/// </summary>
		[DefaultValue(false)]
		public bool FormattingEnabled
		{
			get { return m_formattingEnabled; }
			set
			{
				if (m_formattingEnabled != value)
				{
					m_formattingEnabled = value;
					ReadValue();
				}
			}
		}

		/// <summary>
		/// The format applied to IFormattable data values shown in a string property.
		/// </summary>
		[DefaultValue("")]
		public string FormatString
		{
			get { return m_formatString; }
			set
			{
				if (value == null)
					value = string.Empty;
				if (m_formatString != value)
				{
					m_formatString = value;
					ReadValue();
				}
			}
		}

		/// <summary>
		/// Converts values in both directions instead of the default formatting.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IElementBindingValueConverter Converter
		{
			get { return m_converter; }
			set
			{
				m_converter = value;
				ReadValue();
			}
		}

		/// <summary>
		/// The parameter passed to the Converter.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object ConverterParameter
		{
			get { return m_converterParameter; }
			set
			{
				m_converterParameter = value;
				ReadValue();
			}
		}

		/// <summary>
		/// The element that owns this binding; null until the binding is added to a collection.
		/// </summary>
		[Browsable(false)]
		public IBindableElement BindableElement
		{
			get { return m_element; }
		}

		/// <summary>
		/// True while the binding is attached to an element and a data manager.
		/// </summary>
		private bool IsBinding
		{
			get { return m_element != null && m_elementProperty != null && m_bindingManager != null; }
		}

		#endregion

		/// <summary>
		/// Occurs after a value was transferred in either direction.
		/// </summary>
		public event ElementBindingCompleteEventHandler BindingComplete;

		protected virtual void OnBindingComplete(ElementBindingCompleteEventArgs e)
		{
			if (BindingComplete != null)
				BindingComplete(this, e);
		}

		#region Attach

		/// <summary>
		/// Attaches the binding to its element, or detaches it with null.
		/// </summary>
		internal void SetBindableElement(IBindableElement element)
		{
			if (m_element == element)
				return;
			if (m_elementProperty != null && m_element != null)
				m_elementProperty.RemoveValueChanged(m_element, new EventHandler(OnElementPropertyChanged));
			m_element = element;
			m_elementProperty = null;
			if (m_element != null)
			{
				m_elementProperty = TypeDescriptor.GetProperties(m_element.GetType()).Find(m_propertyName, false);
				if (m_elementProperty == null)
					throw new ArgumentException("Cannot bind to the property '" + m_propertyName + "' of " + m_element.GetType().Name + ".", "PropertyName");
				m_elementProperty.AddValueChanged(m_element, new EventHandler(OnElementPropertyChanged));
			}
			UpdateBinding();
		}

		/// <summary>
		/// Takes the manager from the element's current BindingContext and DataContext and shows
		/// its current value.
		/// </summary>
		internal void UpdateBinding()
		{
			BindingManagerBase manager = null;
			if (m_element != null && m_element.BindingContext != null)
			{
				UIControl control = m_element as UIControl;
				object dataContext = (control != null) ? control.DataContext : null;
				if (dataContext != null)
					manager = m_element.BindingContext[dataContext];
			}
			if (manager != m_bindingManager)
			{
				if (m_bindingManager != null)
				{
					m_bindingManager.CurrentItemChanged -= new EventHandler(OnCurrentItemChanged);
					if (m_bindingManager is CurrencyManager)
						((CurrencyManager)m_bindingManager).ListChanged -= new ListChangedEventHandler(OnListChanged);
				}
				m_bindingManager = manager;
				if (m_bindingManager != null)
				{
					m_bindingManager.CurrentItemChanged += new EventHandler(OnCurrentItemChanged);
					if (m_bindingManager is CurrencyManager)
						((CurrencyManager)m_bindingManager).ListChanged += new ListChangedEventHandler(OnListChanged);
				}
			}
			HookItem();
			ReadValue();
		}

		private void OnCurrentItemChanged(object sender, EventArgs e)
		{
			HookItem();
			ReadValue();
		}

		/// <summary>
		/// Follows value changes of the bound member on the current item, as a PropertyManager
		/// raises no event for them; the previous item is let go.
		/// </summary>
		private void HookItem()
		{
			if (m_itemProperty != null)
				m_itemProperty.RemoveValueChanged(m_item, new EventHandler(OnItemValueChanged));
			m_item = null;
			m_itemProperty = null;
			if (m_bindingManager == null || m_bindingManager.Position < 0 || m_bindingManager.Count == 0 || string.IsNullOrEmpty(m_dataMember))
				return;
			// The last part of a dotted member belongs to the value of the parts before it.
			m_item = m_bindingManager.Current;
			int dot = m_dataMember.LastIndexOf('.');
			if (dot >= 0)
				m_item = BindingHelper.GetPropertyValue(m_bindingManager, m_dataMember.Substring(0, dot), m_item);
			if (m_item != null)
				m_itemProperty = TypeDescriptor.GetProperties(m_item).Find(m_dataMember.Substring(dot + 1), true);
			if (m_itemProperty != null)
				m_itemProperty.AddValueChanged(m_item, new EventHandler(OnItemValueChanged));
		}

		private void OnItemValueChanged(object sender, EventArgs e)
		{
			ReadValue();
		}

		/// <summary>
		/// A change inside the current item is not reported as a current item change by every
		/// CurrencyManager, so it is taken from the list as well.
		/// </summary>
		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged && m_bindingManager != null && e.NewIndex == m_bindingManager.Position)
				ReadValue();
		}

		private void OnElementPropertyChanged(object sender, EventArgs e)
		{
			if (!m_transferring && m_dataSourceUpdateMode == DataSourceUpdateMode.OnPropertyChanged)
				PushValue();
		}

		#endregion

		#region Transfer

		/// <summary>
		/// Reads the bound data value into the element property.
		/// </summary>
		public void ReadValue()
		{
			if (!IsBinding || m_transferring)
				return;
			m_transferring = true;
			try
			{
				object value = null;
				if (m_bindingManager.Position >= 0 && m_bindingManager.Count > 0)
				{
					object item = m_bindingManager.Current;
					value = string.IsNullOrEmpty(m_dataMember) ? item : BindingHelper.GetPropertyValue(m_bindingManager, m_dataMember, item);
				}
				m_elementProperty.SetValue(m_element, FormatValue(value));
				OnBindingComplete(new ElementBindingCompleteEventArgs(this, BindingCompleteState.Success, BindingCompleteContext.ControlUpdate, null, null));
			}
			catch (Exception ex)
			{
				if (!m_formattingEnabled && BindingComplete == null)
					throw;
				OnBindingComplete(new ElementBindingCompleteEventArgs(this, BindingCompleteState.Exception, BindingCompleteContext.ControlUpdate, ex.Message, ex));
			}
			finally
			{
				m_transferring = false;
			}
		}

		/// <summary>
		/// Writes the element property into the bound member of the current data item. A failed
		/// write throws unless a BindingComplete handler clears Cancel, so validation can fail.
		/// </summary>
		public void WriteValue()
		{
			Exception error = PushValue();
			if (error != null)
				throw error;
		}

		/// <summary>
		/// Writes the element value to the data item and returns the error of a failed write that
		/// was not accepted by a BindingComplete handler, otherwise null.
		/// </summary>
		private Exception PushValue()
		{
			if (!IsBinding || m_transferring || string.IsNullOrEmpty(m_dataMember))
				return null;
			if (m_bindingManager.Position < 0 || m_bindingManager.Count == 0)
				return null;
			m_transferring = true;
			try
			{
				// The last part of a dotted member is set on the value of the parts before it.
				object target = m_bindingManager.Current;
				string member = m_dataMember;
				int dot = m_dataMember.LastIndexOf('.');
				if (dot >= 0)
				{
					target = BindingHelper.GetPropertyValue(m_bindingManager, m_dataMember.Substring(0, dot), target);
					member = m_dataMember.Substring(dot + 1);
				}
				if (target != null)
				{
					PropertyDescriptor pd = TypeDescriptor.GetProperties(target).Find(member, true);
					if (pd != null && !pd.IsReadOnly)
					{
						pd.SetValue(target, ParseValue(m_elementProperty.GetValue(m_element), pd.PropertyType));
						OnBindingComplete(new ElementBindingCompleteEventArgs(this, BindingCompleteState.Success, BindingCompleteContext.DataSourceUpdate, null, null));
					}
				}
				return null;
			}
			catch (Exception ex)
			{
				ElementBindingCompleteEventArgs args = new ElementBindingCompleteEventArgs(this, BindingCompleteState.Exception, BindingCompleteContext.DataSourceUpdate, ex.Message, ex);
				OnBindingComplete(args);
				return args.Cancel ? ex : null;
			}
			finally
			{
				m_transferring = false;
			}
		}

		/// <summary>
		/// Turns a data value into a value of the element property's type.
		/// </summary>
		private object FormatValue(object value)
		{
			Type targetType = m_elementProperty.PropertyType;
			if (m_converter != null)
				return m_converter.Format(value, targetType, m_converterParameter, CultureInfo.CurrentCulture);
			if (value == null || value == DBNull.Value)
			{
				if (m_nullValue != null)
					return m_nullValue;
				if (targetType == typeof(string))
					return string.Empty;
				return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;
			}
			if (m_formattingEnabled && targetType == typeof(string) && value is IFormattable && m_formatString.Length > 0)
				return ((IFormattable)value).ToString(m_formatString, CultureInfo.CurrentCulture);
			return ConvertValue(value, targetType);
		}

		/// <summary>
		/// Turns an element value back into a value of the data member's type.
		/// </summary>
		private object ParseValue(object value, Type targetType)
		{
			if (m_converter != null)
				return m_converter.Parse(value, targetType, m_converterParameter, CultureInfo.CurrentCulture);
			if (value == null || object.Equals(value, m_nullValue) || (value is string && ((string)value).Length == 0 && targetType != typeof(string)))
				return targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null ? (object)DBNull.Value : null;
			return ConvertValue(value, targetType);
		}

		/// <summary>
		/// Assignable values pass unchanged; others go through the type converters of the two
		/// types.
		/// </summary>
		private static object ConvertValue(object value, Type targetType)
		{
			if (targetType.IsInstanceOfType(value))
				return value;
			TypeConverter targetConverter = TypeDescriptor.GetConverter(targetType);
			if (targetConverter != null && targetConverter.CanConvertFrom(value.GetType()))
				return targetConverter.ConvertFrom(null, CultureInfo.CurrentCulture, value);
			TypeConverter sourceConverter = TypeDescriptor.GetConverter(value);
			if (sourceConverter != null && sourceConverter.CanConvertTo(targetType))
				return sourceConverter.ConvertTo(null, CultureInfo.CurrentCulture, value, targetType);
			if (value is IConvertible)
				return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(targetType) ?? targetType, CultureInfo.CurrentCulture);
			return value;
		}

		#endregion
	}
}
