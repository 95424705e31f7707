/*
 * Edits one element's bindings as a list of entries, one per bindable or already bound property,
 * with every entry edited in memory and the bindings collection changed only when OK is pressed.
 * OnLoad builds the entries from the collection's element, OnPropertySelected copies the selected
 * entry into the editing controls, and OnValueChanged copies the controls back into it. OnOk
 * compares each entry with the binding it was loaded from, removes and recreates only the changed
 * ones, and wraps all changes in one component-changing/changed pair on the element's DataBindings
 * property. Cancel closes without touching the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Renvaren.UIElements.Design.Binding
{
	/// <summary>
	/// Dialog that edits the bindings of one element: for each bindable property the data member,
	/// the update mode and the formatting. OK writes the changed bindings back to the collection.
	/// </summary>
	public class BindingDialog : Form
	{
		/// <summary>
		/// The edited state of one property's binding; a null data member means no binding.
		/// </summary>
		private class BindingEntry
		{
			public PropertyDescriptor Property;
			public object Binding;
			/// <summary>
			/// An empty string means the helper's default member and is shown as DefaultString; any
			/// other text is a member path.
			/// </summary>
			public string DataMember;
			/// <summary>
			/// Unbound properties start with OnValidation, so the update-mode list shows that mode
			/// until the user picks another.
			/// </summary>
			public DataSourceUpdateMode UpdateMode = DataSourceUpdateMode.OnValidation;
			public bool FormattingEnabled;
			public string FormatString = string.Empty;
			public string NullValue = string.Empty;

			public override string ToString()
			{
				// The property list box shows its entries through ToString, so each row reads as
				// the property name.
				return Property.Name;
			}
		}

		private BaseCollection m_bindings;
		private IDesignerHost m_designerHost;
		private bool m_changed;
		/// <summary>
		/// Set while OnPropertySelected fills the controls, whose change events would otherwise
		/// copy half-filled values back into the entry.
		/// </summary>
		private bool m_updatingControls;

		private ListBox m_propertyList;
		private ComboBox m_dataMemberCombo;
		private ComboBox m_updateModeCombo;
		private CheckBox m_formattingCheck;
		private TextBox m_formatText;
		private TextBox m_nullValueText;
		private Button m_okButton;
		private Button m_cancelButton;

		public BindingDialog()
		{
			Text = "Element Bindings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(460, 290);

			m_propertyList = new ListBox();
			m_propertyList.SetBounds(12, 28, 200, 210);
			m_propertyList.SelectedIndexChanged += new EventHandler(OnPropertySelected);

			m_dataMemberCombo = new ComboBox();
			m_dataMemberCombo.SetBounds(224, 28, 224, 21);
			// TextChanged fires both for typed text and for a pick from the list, so either way
			// reaches OnValueChanged.
			m_dataMemberCombo.TextChanged += new EventHandler(OnValueChanged);

			m_updateModeCombo = new ComboBox();
			m_updateModeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			m_updateModeCombo.SetBounds(224, 76, 224, 21);
			foreach (DataSourceUpdateMode mode in Enum.GetValues(typeof(DataSourceUpdateMode)))
				m_updateModeCombo.Items.Add(mode);
			m_updateModeCombo.SelectedIndexChanged += new EventHandler(OnValueChanged);

			m_formattingCheck = new CheckBox();
			m_formattingCheck.Text = "Formatting enabled";
			m_formattingCheck.SetBounds(224, 108, 224, 20);
			m_formattingCheck.CheckedChanged += new EventHandler(OnValueChanged);

			m_formatText = new TextBox();
			m_formatText.SetBounds(224, 152, 224, 20);
			m_formatText.TextChanged += new EventHandler(OnValueChanged);

			m_nullValueText = new TextBox();
			m_nullValueText.SetBounds(224, 200, 224, 20);
			m_nullValueText.TextChanged += new EventHandler(OnValueChanged);

			m_okButton = new Button();
			m_okButton.Text = "OK";
			m_okButton.SetBounds(292, 254, 75, 23);
			m_okButton.Click += new EventHandler(OnOk);

			m_cancelButton = new Button();
			m_cancelButton.Text = "Cancel";
			// The Cancel button closes through its DialogResult alone, without OnOk, so the edited
			// entries are dropped and rebuilt on the next load.
			m_cancelButton.DialogResult = DialogResult.Cancel;
			m_cancelButton.SetBounds(373, 254, 75, 23);

			AcceptButton = m_okButton;
			CancelButton = m_cancelButton;

			Controls.AddRange(new Control[] {
				CreateLabel("Properties:", 12, 10), m_propertyList,
				CreateLabel("Data member:", 224, 10), m_dataMemberCombo,
				CreateLabel("Data source update mode:", 224, 58), m_updateModeCombo,
				m_formattingCheck,
				CreateLabel("Format string:", 224, 134), m_formatText,
				CreateLabel("Null value:", 224, 182), m_nullValueText,
				m_okButton, m_cancelButton });
		}

		private static Label CreateLabel(string text, int x, int y)
		{
			Label label = new Label();
			label.Text = text;
			label.AutoSize = true;
			label.Location = new Point(x, y);
			return label;
		}

		/// <summary>
		/// The edited bindings collection.
		/// </summary>
		public BaseCollection Bindings
		{
			get { return m_bindings; }
			// Must be set before the dialog is shown, since OnLoad finds the element through it;
			// with null nothing is listed.
			set { m_bindings = value; }
		}

		public IDesignerHost DesignerHost
		{
			get { return m_designerHost; }
			// May be null; then bindings are still changed but no component-change notifications
			// are raised.
			set { m_designerHost = value; }
		}

		/// <summary>
		/// True when the last showing of the dialog changed the bindings.
		/// </summary>
		public bool Changed
		{
			// Reset in OnLoad and set in OnOk only when at least one entry was written back.
			get { return m_changed; }
		}

		/// <summary>
		/// The element that owns the edited bindings.
		/// </summary>
		private object BindableElement
		{
			get
			{
				if (m_bindings == null)
					return null;
				// The element is read through a property named BindableElement on the collection,
				// found by TypeDescriptor, so any collection type exposing it works.
				PropertyDescriptor pd = TypeDescriptor.GetProperties(m_bindings)["BindableElement"];
				return (pd != null) ? pd.GetValue(m_bindings) : null;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			m_changed = false;
			LoadEntries();
		}

		/// <summary>
		/// Lists the bindable properties of the element, and those already bound, with their
		/// current bindings, and offers the members of the element's DataContext.
		/// </summary>
		private void LoadEntries()
		{
			m_propertyList.Items.Clear();
			m_dataMemberCombo.Items.Clear();
			object element = BindableElement;
			if (element == null)
				return;

			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(element))
			{
				object binding = ElementBindingHelper.GetElementBinding(m_bindings, property.Name);
				BindableAttribute bindable = property.Attributes[typeof(BindableAttribute)] as BindableAttribute;
				// A property is listed when it is already bound, even without the attribute, or
				// when it carries BindableAttribute with Bindable true.
				if (binding == null && (bindable == null || !bindable.Bindable))
					continue;
				BindingEntry entry = new BindingEntry();
				entry.Property = property;
				entry.Binding = binding;
				if (binding != null)
				{
					PropertyDescriptorCollection values = TypeDescriptor.GetProperties(binding);
					entry.DataMember = (string)values["DataMember"].GetValue(binding);
					// A bound member read as null is shown as the default member, the same
					// normalization IsEntryChanged applies when comparing.
					if (entry.DataMember == null)
						entry.DataMember = string.Empty;
					entry.UpdateMode = (DataSourceUpdateMode)values["DataSourceUpdateMode"].GetValue(binding);
					entry.FormattingEnabled = (bool)values["FormattingEnabled"].GetValue(binding);
					entry.FormatString = (string)values["FormatString"].GetValue(binding);
					object nullValue = values["NullValue"].GetValue(binding);
					// The null value is kept as invariant text so it can be edited in a text box
					// and compared as text later.
					entry.NullValue = (nullValue != null) ? Convert.ToString(nullValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
				}
				m_propertyList.Items.Add(entry);
			}

			PropertyDescriptor dataContextProperty = TypeDescriptor.GetProperties(element)["DataContext"];
			object dataContext = (dataContextProperty != null) ? dataContextProperty.GetValue(element) : null;
			// The data-member list comes from the element's DataContext, or null when it has no
			// such property.
			List<string> members = ElementBindingHelper.GetDataSourcePropertyList(new BindingContext(), dataContext, string.Empty, true);
			m_dataMemberCombo.Items.AddRange(members.ToArray());

			// Setting SelectedIndex raises SelectedIndexChanged; with no entries nothing would
			// fire, so the handler is called directly to disable the editing controls.
			if (m_propertyList.Items.Count > 0)
				m_propertyList.SelectedIndex = 0;
			else
				OnPropertySelected(this, EventArgs.Empty);
		}

		private BindingEntry SelectedEntry
		{
			get { return m_propertyList.SelectedItem as BindingEntry; }
		}

		/// <summary>
		/// Shows the selected property's binding in the editing controls.
		/// </summary>
		private void OnPropertySelected(object sender, EventArgs e)
		{
			BindingEntry entry = SelectedEntry;
			m_updatingControls = true;
			m_dataMemberCombo.Enabled = m_updateModeCombo.Enabled = m_formattingCheck.Enabled = m_formatText.Enabled = m_nullValueText.Enabled = (entry != null);
			if (entry != null)
			{
				// Null and empty members are shown as the helper's none and default strings, and
				// OnValueChanged maps those strings back.
				if (entry.DataMember == null)
					m_dataMemberCombo.Text = ElementBindingHelper.NoneString;
				else if (entry.DataMember.Length == 0)
					m_dataMemberCombo.Text = ElementBindingHelper.DefaultString;
				else
					m_dataMemberCombo.Text = entry.DataMember;
				m_updateModeCombo.SelectedItem = entry.UpdateMode;
				m_formattingCheck.Checked = entry.FormattingEnabled;
				m_formatText.Text = entry.FormatString;
				m_nullValueText.Text = entry.NullValue;
			}
			m_updatingControls = false;
		}

		/// <summary>
		/// Stores what the user typed into the selected property's entry.
		/// </summary>
		private void OnValueChanged(object sender, EventArgs e)
		{
			BindingEntry entry = SelectedEntry;
			// Each change copies every control into the entry, not only the one that changed.
			if (m_updatingControls || entry == null)
				return;
			string member = m_dataMemberCombo.Text.Trim();
			if (ElementBindingHelper.IsDataMemberNone(member))
				entry.DataMember = null;
			else if (ElementBindingHelper.IsDataMemberDefault(member))
				entry.DataMember = string.Empty;
			else
				entry.DataMember = member;
			// The check skips the case where the list has no selected item, which would make the
			// cast fail.
			if (m_updateModeCombo.SelectedItem is DataSourceUpdateMode)
				entry.UpdateMode = (DataSourceUpdateMode)m_updateModeCombo.SelectedItem;
			entry.FormattingEnabled = m_formattingCheck.Checked;
			entry.FormatString = m_formatText.Text;
			entry.NullValue = m_nullValueText.Text;
		}

		/// <summary>
		/// Replaces every binding whose edited state differs from the collection, then closes.
		/// </summary>
		private void OnOk(object sender, EventArgs e)
		{
			object element = BindableElement;
			// Notifications go to the host's IComponentChangeService so the change is recorded for
			// undo and serialization.
			IComponentChangeService changeService = (m_designerHost != null) ? m_designerHost.GetService(typeof(IComponentChangeService)) as IComponentChangeService : null;
			PropertyDescriptor bindingsProperty = (element != null) ? TypeDescriptor.GetProperties(element)["DataBindings"] : null;
			bool changing = false;

			foreach (BindingEntry entry in m_propertyList.Items)
			{
				if (!IsEntryChanged(entry))
					continue;
				// OnComponentChanging is raised once, just before the first changed entry, so
				// unchanged dialogs raise nothing.
				if (!changing && changeService != null && element != null)
				{
					changeService.OnComponentChanging(element, bindingsProperty);
					changing = true;
				}
				if (entry.Binding != null)
				{
					// Removal goes through reflection on the collection's public Remove method,
					// since BaseCollection itself offers none.
					m_bindings.GetType().InvokeMember("Remove", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance,
						null, m_bindings, new object[] { entry.Binding });
				}
				// A changed entry always loses its old binding; a new one is created only if a
				// member is still chosen, so picking none just removes it.
				entry.Binding = null;
				if (entry.DataMember != null)
				{
					object nullValue = ParseNullValue(entry);
					object binding = ElementBindingHelper.CreateElementBinding(m_designerHost, m_bindings, entry.Property.Name, entry.DataMember,
						entry.UpdateMode, nullValue, entry.FormattingEnabled, entry.FormatString);
					if (binding != null)
					{
						ElementBindingHelper.AddElementBinding(m_bindings, binding);
						entry.Binding = binding;
					}
				}
				// Set even when creation returned no binding, since the old binding was already
				// removed.
				m_changed = true;
			}

			// The closing OnComponentChanged pairs with the single OnComponentChanging raised in
			// the loop.
			if (changing)
				changeService.OnComponentChanged(element, bindingsProperty, null, null);
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// True when the entry no longer matches the binding it was loaded from.
		/// </summary>
		private static bool IsEntryChanged(BindingEntry entry)
		{
			// An entry without a loaded binding counts as changed only once the user has chosen a
			// member.
			if (entry.Binding == null)
				return entry.DataMember != null;
			// A loaded binding whose member was set to none is to be removed.
			if (entry.DataMember == null)
				return true;
			PropertyDescriptorCollection values = TypeDescriptor.GetProperties(entry.Binding);
			string dataMember = (string)values["DataMember"].GetValue(entry.Binding);
			object nullValue = values["NullValue"].GetValue(entry.Binding);
			string nullText = (nullValue != null) ? Convert.ToString(nullValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			// Every edited field is compared with the binding's current value; for example a
			// binding loaded with FormattingEnabled false and then checked returns true here.
			return (dataMember == null ? string.Empty : dataMember) != entry.DataMember
				|| (DataSourceUpdateMode)values["DataSourceUpdateMode"].GetValue(entry.Binding) != entry.UpdateMode
				|| (bool)values["FormattingEnabled"].GetValue(entry.Binding) != entry.FormattingEnabled
				|| (string)values["FormatString"].GetValue(entry.Binding) != entry.FormatString
				|| nullText != entry.NullValue;
		}

		/// <summary>
		/// The typed null value as a value of the bound property's type; empty text means none.
		/// </summary>
		private static object ParseNullValue(BindingEntry entry)
		{
			// Empty text means the binding gets no null value.
			if (string.IsNullOrEmpty(entry.NullValue))
				return null;
			TypeConverter converter = entry.Property.Converter;
			// The bound property's converter turns the text into a value of its type, read as
			// invariant culture to match how LoadEntries wrote it.
			if (converter != null && converter.CanConvertFrom(typeof(string)))
			{
				try
				{
					return converter.ConvertFromInvariantString(entry.NullValue);
				}
				catch (Exception)
				{
					// Text the converter cannot read is kept as typed.
					return entry.NullValue;
				}
			}
			// Without a converter that reads strings, the text itself is passed on as the null
			// value.
			return entry.NullValue;
		}
	}
}
