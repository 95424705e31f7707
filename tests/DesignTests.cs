/*
 * Xunit tests for the design-time support of the elements: licence checks in designers, property
 * filters registered through a type description provider, and the property-grid rows that bind
 * element properties to data members. They also cover code and XML serialization of bindings,
 * fonts, colours, paddings and grid cells, the grid location extender, and design styles that turn
 * recorded values into defaults. Most tests reach the code as a designer host or the property grid
 * would, through TypeDescriptor, type converters and property descriptors. GridContext plays the
 * property grid's context, and ArgumentCount measures an InstanceDescriptor.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Renvaren.UIElements.Controls.Design;
using Renvaren.UIElements.Binding;
using Renvaren.UIElements.Design;
using Renvaren.UIElements.Design.Binding;
using Renvaren.UIElements.Design.Theme;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class DesignTests
	{
		/// <summary>
		/// Item type of the test lists; its three properties are the members the binding drop-downs
		/// are expected to offer.
		/// </summary>
		public class Task
		{
			public string Title { get; set; }
			public bool Done { get; set; }
			public bool Urgent { get; set; }
		}

		/// <summary>
		/// Holds a string, a nested list, a nested object and a byte array, to check which members
		/// the drop-downs treat as values, paths or lists.
		/// </summary>
		public class Project
		{
			public string Name { get; set; }
			public BindingList<Task> Tasks { get; set; }
			public Task Next { get; set; }
			public byte[] Logo { get; set; }
		}

		/// <summary>
		/// What the property grid passes to a converter: the object edited and its property.
		/// </summary>
		private class GridContext : ITypeDescriptorContext
		{
			public GridContext(object instance, PropertyDescriptor property)
			{
				Instance = instance;
				PropertyDescriptor = property;
			}

			public object Instance { get; private set; }
			public PropertyDescriptor PropertyDescriptor { get; private set; }
			/// <summary>
			/// Container and GetService give null, so converters given this context see only
			/// Instance and PropertyDescriptor, as for an object that is not sited.
			/// </summary>
			public IContainer Container { get { return null; } }
			public void OnComponentChanged() { }
			/// <summary>
			/// Returning true lets the change go ahead.
			/// </summary>
			public bool OnComponentChanging() { return true; }
			public object GetService(Type serviceType) { return null; }
		}

		[Fact]
		public void DesignersRefuseToStartWithoutALicence()
		{
			// LicenseManager.CurrentContext is global, so the earlier context is put back in
			// finally; without that, later tests would run in design-time mode.
			LicenseContext saved = LicenseManager.CurrentContext;
			// With a DesigntimeLicenseContext, UsageMode reads Designtime, and Initialize is
			// expected to throw LicenseException for both an element and a host control.
			LicenseManager.CurrentContext = new DesigntimeLicenseContext();
			try
			{
				Assert.Equal(LicenseUsageMode.Designtime, LicenseManager.UsageMode);
				// The designers are made as the designer host makes them, from the Designer attributes.
				UIPanel panel = new UIPanel();
				// CreateDesigner reads the Designer attribute of the type, so the type checks show
				// which designer each type is given.
				IDesigner designer = TypeDescriptor.CreateDesigner(panel, typeof(IDesigner));
				Assert.IsAssignableFrom<UIElementDesigner>(designer);
				Assert.Throws<LicenseException>(() => designer.Initialize(panel));
				using (Container form = new Container())
				{
					// A control on the design surface is sited in the form's container.
					UIElementPanelControl host = new UIElementPanelControl();
					// Adding the control to a Container sites it, as a design surface would,
					// before its designer is made.
					form.Add(host, "host");
					designer = TypeDescriptor.CreateDesigner(host, typeof(IDesigner));
					Assert.IsAssignableFrom<UIElementControlDesigner>(designer);
					Assert.Throws<LicenseException>(() => designer.Initialize(host));
				}
			}
			finally
			{
				LicenseManager.CurrentContext = saved;
			}
		}

		[Fact]
		public void FilterHidesTheNestedToolbarPropertiesOfATabPanelAndFollowsItsRegistration()
		{
			UITabPanel tabs = new UITabPanel();
			// Before any filter, the toolbar that the tab panel owns shows Items as browsable.
			UIToolBar toolbar = tabs.Toolbar;
			Assert.True(TypeDescriptor.GetProperties(toolbar)["Items"].IsBrowsable);
			FilterElement filter = new FilterElement();
			// Initialize registers the filter on the tab panel; the filter is applied when the
			// panel's properties are read.
			filter.Initialize(tabs);
			// Reading the panel's properties applies the filter its Toolbar property names; the
			// toolbar's own ItemTemplate property names a filter too, so filtering recurses.
			Assert.True(TypeDescriptor.GetProperties(tabs)["Toolbar"].IsBrowsable);
			PropertyDescriptorCollection props = TypeDescriptor.GetProperties(toolbar);
			Assert.False(props["Items"].IsBrowsable);
			Assert.Equal(DesignerSerializationVisibility.Hidden, props["Location"].SerializationVisibility);
			Assert.True(props["ButtonSize"].IsBrowsable);
			Assert.False(TypeDescriptor.GetProperties(toolbar.ItemTemplate)["Text"].IsBrowsable);
			// A nested filter lives as long as its element, not as long as the outer filter.
			filter.Dispose();
			Assert.False(TypeDescriptor.GetProperties(toolbar)["Items"].IsBrowsable);
			toolbar.Dispose();
			Assert.True(TypeDescriptor.GetProperties(toolbar)["Items"].IsBrowsable);

			// A second registration replaces the first; the filtered list is kept until Refresh.
			UILabel label = new UILabel();
			// Counts how often the second filter runs, to show that the filtered list is cached.
			int calls = 0;
			// RegisterInstance takes an action that edits the property collection; the later
			// registration wins, so Font stays and ForeColor is gone.
			FilterTypeDescriptionProvider first = FilterTypeDescriptionProvider.RegisterInstance(label, p => p.Remove("Font"));
			FilterTypeDescriptionProvider second = FilterTypeDescriptionProvider.RegisterInstance(label, p => { calls++; p.Remove("ForeColor"); });
			Assert.NotNull(TypeDescriptor.GetProperties(label)["Font"]);
			Assert.Null(TypeDescriptor.GetProperties(label)["ForeColor"]);
			Assert.Equal(1, calls);
			// Refresh drops the cached list, so the next GetProperties runs the filter again and
			// calls goes from 1 to 2.
			second.Refresh();
			TypeDescriptor.GetProperties(label);
			Assert.Equal(2, calls);
			// With both unregistered, second first, the unfiltered properties come back.
			second.UnregisterInstance();
			first.UnregisterInstance();
			Assert.NotNull(TypeDescriptor.GetProperties(label)["ForeColor"]);
			// Values and core types that are not lists get no provider.
			Assert.Null(FilterTypeDescriptionProvider.RegisterInstance(5, p => { }));
			Assert.Null(FilterTypeDescriptionProvider.RegisterInstance(new object(), p => { }));
		}

		[Fact]
		public void BindingsRowOfThePropertyGridBindsAProperty()
		{
			BindingList<Task> tasks = new BindingList<Task> { new Task { Title = "Write", Done = true } };
			UICheckBox box = new UICheckBox { Text = "Done" };
			box.BindingContext = new BindingContext();
			box.DataContext = tasks;
			// The converter shows the DataBindings collection as one row, named (Element
			// Bindings), whose sub-rows are element properties.
			TypeConverter converter = TypeDescriptor.GetConverter(box.DataBindings);
			Assert.Equal("(Element Bindings)", converter.ConvertToString(box.DataBindings));
			// GetProperties needs a context that names the element and its DataBindings property;
			// the Checked sub-row is picked by name.
			PropertyDescriptor row = converter.GetProperties(new GridContext(box, TypeDescriptor.GetProperties(box)["DataBindings"]), box.DataBindings)["Checked"];
			// The drop-down offers the data source's properties.
			string[] members = row.Converter.GetStandardValues(new GridContext(box.DataBindings, row)).Cast<string>().ToArray();
			// (None) and (Default) always lead; the rest come in no fixed order, so they are
			// sorted before being compared with Task's three members.
			Assert.Equal(new[] { "(None)", "(Default)", "Done", "Title", "Urgent" }, members.Take(2).Concat(members.Skip(2).OrderBy(m => m)).ToArray());

			// Setting the converted value on the row binds Checked to Done at once, so Checked
			// turns true from the first task.
			row.SetValue(box.DataBindings, row.Converter.ConvertFromString("Done"));
			Assert.True(box.Checked);
			Assert.Equal("Done", row.Converter.ConvertToString(row.GetValue(box.DataBindings)));
		}

		[Fact]
		public void BindingsRowsListBoundPropertiesAndClear()
		{
			BindingList<Task> tasks = new BindingList<Task> { new Task { Title = "Write", Done = true } };
			UICheckBox box = new UICheckBox();
			box.BindingContext = new BindingContext();
			box.DataContext = tasks;
			TypeConverter converter = TypeDescriptor.GetConverter(box.DataBindings);
			GridContext context = new GridContext(box, TypeDescriptor.GetProperties(box)["DataBindings"]);
			// Only bindable properties have rows, until another one is bound in code.
			Assert.Null(converter.GetProperties(context, box.DataBindings)["Text"]);
			// Binding Text in code adds a row for it, and the row serializes because the binding
			// now exists.
			box.DataBindings.Add("Text", "Title");
			PropertyDescriptor text = converter.GetProperties(context, box.DataBindings)["Text"];
			Assert.Equal("Write", box.Text);
			Assert.True(text.ShouldSerializeValue(box.DataBindings));

			// "(none)" in any case clears; "(default)" is the default binding; both read back.
			TypeConverter rowConverter = text.Converter;
			// The converter returns shared instances, so Assert.Same checks by reference;
			// lower-case input is matched, while output is written as (Default).
			Assert.Same(DesignBinding.Empty, rowConverter.ConvertFromString("(none)"));
			Assert.Same(DesignBinding.Default, rowConverter.ConvertFromString("(default)"));
			Assert.Equal("(Default)", rowConverter.ConvertToString(DesignBinding.Default));
			// Setting (none) removes the binding, after which the row has nothing to reset.
			text.SetValue(box.DataBindings, rowConverter.ConvertFromString("(none)"));
			Assert.Null(box.DataBindings["Text"]);
			Assert.False(text.CanResetValue(box.DataBindings));

			// A sited element gets its binding made through its site; setting again replaces it.
			using (Container form = new Container())
			{
				// After two SetValue calls the count of 1 shows the second replaced the first;
				// ResetValue then removes it and leaves none.
				form.Add(box, "box");
				PropertyDescriptor check = converter.GetProperties(context, box.DataBindings)["Checked"];
				check.SetValue(box.DataBindings, new DesignBinding("Urgent"));
				check.SetValue(box.DataBindings, new DesignBinding("Done"));
				Assert.Equal(1, box.DataBindings.Count);
				Assert.Equal("Done", box.DataBindings["Checked"].DataMember);
				check.ResetValue(box.DataBindings);
				Assert.Equal(0, box.DataBindings.Count);
			}
		}

		[Fact]
		public void BindingDropDownListsNestedMembersAsPathsButNoLists()
		{
			UILabel label = new UILabel();
			label.BindingContext = new BindingContext();
			// Project has a list, a byte array and a nested Task, so the drop-down must flatten
			// Next into dotted paths, keep Logo as a value and leave out Tasks.
			label.DataContext = new BindingList<Project> { new Project { Next = new Task() } };
			label.DataBindings.Add("Text", "Name");
			TypeConverter converter = TypeDescriptor.GetConverter(label.DataBindings);
			// The outer context passes null for the property, and the Text row is still expected.
			PropertyDescriptor row = converter.GetProperties(new GridContext(label, null), label.DataBindings)["Text"];
			// Skip(2) drops the fixed (None) and (Default) entries before sorting.
			string[] members = row.Converter.GetStandardValues(new GridContext(label.DataBindings, row)).Cast<string>().Skip(2).OrderBy(m => m).ToArray();
			// A byte array is a value, not a list.
			Assert.Equal(new[] { "Logo", "Name", "Next", "Next.Done", "Next.Title", "Next.Urgent" }, members);
		}

		[Fact]
		public void ListViewMembersArePickedFromThePropertyGrid()
		{
			Project project = new Project { Name = "P", Tasks = new BindingList<Task> { new Task { Title = "Write" } } };
			UIListView list = new UIListView();
			list.BindingContext = new BindingContext();
			// The data context is a list of one Project, so the list members offered come from
			// Project's properties.
			list.DataContext = new BindingList<Project> { project };
			// DataSourceMember offers the list members of the data context's items.
			PropertyDescriptor source = TypeDescriptor.GetProperties(list)["DataSourceMember"];
			// (None) and (DataContext) lead the choices; Tasks is the only list member, since Logo
			// is a byte array.
			Assert.Equal(new[] { "(None)", "(DataContext)", "Tasks" }, source.Converter.GetStandardValues(new GridContext(list, source)).Cast<string>());
			// Choosing Tasks makes DataSource the current project's own Tasks list, checked by
			// reference.
			source.SetValue(list, source.Converter.ConvertFromString("Tasks"));
			Assert.Same(project.Tasks, list.DataSource);
			// DisplayMember offers the members of the data source's items.
			PropertyDescriptor display = TypeDescriptor.GetProperties(list)["DisplayMember"];
			string[] members = display.Converter.GetStandardValues(new GridContext(list, display)).Cast<string>().ToArray();
			Assert.Equal(new[] { "(None)", "Done", "Title", "Urgent" }, members.Take(1).Concat(members.Skip(1).OrderBy(m => m)).ToArray());
			display.SetValue(list, display.Converter.ConvertFromString("Title"));
			Assert.Equal("Title", list.DisplayMember);
			// Lower-case (none) clears DisplayMember, which then converts back to (None).
			display.SetValue(list, display.Converter.ConvertFromString("(none)"));
			Assert.Equal("(None)", display.Converter.ConvertToString(list.DisplayMember));
			// (None) for the source sets DataSource back to null.
			source.SetValue(list, source.Converter.ConvertFromString("(None)"));
			Assert.Null(list.DataSource);
		}

		[Fact]
		public void BindingIsWrittenAsTheSmallestConstructorCall()
		{
			// The code serializer writes a binding as a constructor call that keeps its values.
			ElementBinding binding = new ElementBinding("Text", "Title", DataSourceUpdateMode.OnPropertyChanged, "-", true, "N2");
			// Each of the six values is compared on the copy made by invoking the descriptor.
			TypeConverter converter = TypeDescriptor.GetConverter(binding);
			Assert.True(converter.CanConvertTo(typeof(InstanceDescriptor)));
			InstanceDescriptor descriptor = (InstanceDescriptor)converter.ConvertTo(binding, typeof(InstanceDescriptor));
			ElementBinding copy = (ElementBinding)descriptor.Invoke();
			Assert.Equal(new object[] { "Text", "Title", DataSourceUpdateMode.OnPropertyChanged, "-", true, "N2" },
				new object[] { copy.PropertyName, copy.DataMember, copy.DataSourceUpdateMode, copy.NullValue, copy.FormattingEnabled, copy.FormatString });

			// Without a format string the null value needs five arguments, without both four.
			Assert.Equal(5, ArgumentCount(converter, new ElementBinding("Text", "Title", DataSourceUpdateMode.OnValidation, "-", false)));
			Assert.Equal(4, ArgumentCount(converter, new ElementBinding("Text", "Title")));
		}

		/// <summary>
		/// Number of constructor arguments the converter writes for binding.
		/// </summary>
		private static int ArgumentCount(TypeConverter converter, ElementBinding binding)
		{
			return ((InstanceDescriptor)converter.ConvertTo(binding, typeof(InstanceDescriptor))).Arguments.Count;
		}

		[Fact]
		public void GridLocationExtenderMovesAnElementToItsCell()
		{
			TestHost host = new TestHost(PanelType.Grid);
			UIGridPanel grid = (UIGridPanel)host.Panel;
			// Two 100-pixel columns and one 40-pixel row, so cell (1,0) spans x 100 to 200 and y 0
			// to 40, as the Bounds check expects.
			grid.Columns.Add(new GridLinePosition(100, GridLineValueType.Absolute));
			grid.Columns.Add(new GridLinePosition(100, GridLineValueType.Absolute));
			grid.Rows.Add(new GridLinePosition(40, GridLineValueType.Absolute));
			UIButton button = new UIButton { Layout = new ElementLayout(0) };
			using (Form form = TestUtil.Show(host, button))
			{
				// The designer adds the extender to the design surface; it is made here as the designer makes it.
				Type type = typeof(UIElement).Assembly.GetType("Renvaren.UIElements.Design.GridLocationExtenderProvider");
				IExtenderProvider extender = (IExtenderProvider)Activator.CreateInstance(type, true);
				// CanExtend is false for the button, yet SetGridLocation still moves it.
				Assert.False(extender.CanExtend(button));
				MethodInfo set = type.GetMethod("SetGridLocation");
				MethodInfo get = type.GetMethod("GetGridLocation");
				set.Invoke(extender, new object[] { button, new GridLocation(1, 0, 1, 1) });
				// DoEvents processes pending messages, so the layout caused by the move runs
				// before Bounds is read.
				Application.DoEvents();
				Assert.Equal(new Rectangle(100, 0, 100, 40), button.Bounds);
				object location = get.Invoke(extender, new object[] { button });
				// The location converts to text as the same four numbers it was set with.
				Assert.Equal("1,0,1,1", TypeDescriptor.GetConverter(location).ConvertToString(location));
				// A component without a grid location has none to give or take.
				Component plain = new Component();
				// A plain Component is ignored on set and gives null on get.
				set.Invoke(extender, new object[] { plain, new GridLocation(1, 0, 1, 1) });
				Assert.Null(get.Invoke(extender, new object[] { plain }));
			}
		}

		[Fact]
		public void StyledPropertyKeepsTheStyleValueAsItsDefault()
		{
			// ForeColor is red before the button is sited, so the style records red.
			UIButton button = new UIButton { ForeColor = Color.Red };
			using (Container form = new Container())
			{
				form.Add(button, "button");
				// The style records the element's values when the designer starts; the grid shows
				// them as defaults and writes only what differs.
				DesignStyle style = new DesignStyle(button.Site, button);
				// The wrapped descriptor gets the recorded red as its DefaultValue, so ForeColor
				// serializes only once it differs, and ResetValue restores red.
				PropertyDescriptor foreColor = new StyledPropertyDescriptor(TypeDescriptor.GetProperties(button)["ForeColor"], button.Site, new DefaultValueAttribute(style["ForeColor"]));
				Assert.False(foreColor.ShouldSerializeValue(button));
				button.ForeColor = Color.Blue;
				Assert.True(foreColor.ShouldSerializeValue(button));
				foreColor.ResetValue(button);
				Assert.Equal(Color.Red, button.ForeColor);
			}
		}

		[Fact]
		public void StyleRecordsNestedValuesAndCopies()
		{
			UIButton button = new UIButton { Font = new Font(FontFamily.GenericSansSerif, 12f), Layout = new ElementLayout(0) };
			// An element not on a design surface has no style.
			Assert.Null(new DesignStyle(button.Site, button)["Font"]);
			using (Container form = new Container())
			{
				form.Add(button, "button");
				DesignStyle style = new DesignStyle(button.Site, button);
				// A font is kept as a copy, so a later change of the element's font does not change it.
				Assert.NotSame(button.Font, style["Font"]);
				Assert.Equal(button.Font, style["Font"]);
				// The layout is not styled, though its parts are.
				Assert.Null(style["Layout"]);
				Assert.NotNull(style["Margin"]);
				// A brush is taken apart into a style of its own, which its type descriptor uses.
				UIBrush brush = button.FocusedBackground;
				// BorderColor is read before the style is made, to compare with what the nested
				// style records.
				Color border = brush.BorderColor;
				DesignStyle brushStyle = Assert.IsType<DesignStyle>(style["FocusedBackground"]);
				Assert.Equal(border, brushStyle["BorderColor"]);
				// The brush's own descriptor is wrapped with the nested style; recorded properties
				// such as BorderColor become StyledPropertyDescriptor and don't serialize, while
				// BackColor is expected to stay unwrapped.
				PropertyDescriptorCollection props = new StyledTypeDescriptor(TypeDescriptor.GetProvider(brush).GetTypeDescriptor(brush), button.Site, brushStyle).GetProperties();
				Assert.IsType<StyledPropertyDescriptor>(props["BorderColor"]);
				Assert.False(props["BorderColor"].ShouldSerializeValue(brush));
				Assert.IsNotType<StyledPropertyDescriptor>(props["BackColor"]);
			}
		}

		[Fact]
		public void FontsAndColoursWrittenToXmlReadBack()
		{
			UIElementPanelControl host = new UIElementPanelControl { Size = new Size(300, 160) };
			Font font = new Font(FontFamily.GenericSansSerif, 9.75f, FontStyle.Bold | FontStyle.Italic);
			host.Children.Add(new UILabel { Text = "Label", Font = font, ForeColor = SystemColors.Highlight });
			host.Children.Add(new UIButton { Text = "Press", BackColor = Color.FromArgb(128, 10, 20, 30), ForeColor = Color.Red });

			// Reading happens inside the writer's using block, and Position 0 rewinds the stream
			// to what Save wrote.
			MemoryStream stream = new MemoryStream();
			using (UIWriter writer = new UIWriter(stream, Encoding.UTF8))
			{
				writer.Save(host);
				stream.Position = 0;
				UIResources images;
				UIElementPanelControl loaded = (UIElementPanelControl)UIReader.Load(stream, out images);
				UILabel label = (UILabel)loaded.Children[0];
				// The font is compared by name, size in points and style, not as an object.
				Assert.Equal(new object[] { font.Name, 9.75f, FontStyle.Bold | FontStyle.Italic }, new object[] { label.Font.Name, label.Font.SizeInPoints, label.Font.Style });
				// A system colour is kept by name, so it follows the system scheme.
				Assert.True(label.ForeColor.IsSystemColor);
				Assert.Equal(SystemColors.Highlight, label.ForeColor);
				UIButton button = (UIButton)loaded.Children[1];
				// Colours are compared with ToArgb, since a named colour and one rebuilt from
				// numbers aren't Equal; the alpha of 128 must survive.
				Assert.Equal(Color.FromArgb(128, 10, 20, 30).ToArgb(), button.BackColor.ToArgb());
				Assert.Equal(Color.Red.ToArgb(), button.ForeColor.ToArgb());
			}
		}

		[Fact]
		public void ElementsGetTheControlDesignerBehindTheLicenceCheck()
		{
			UILabel label = new UILabel();
			// Even in the normal licence context, the unsited element gets UIControlDesigner, and
			// its Initialize is expected to throw LicenseException.
			IDesigner designer = TypeDescriptor.CreateDesigner(label, typeof(IDesigner));
			Assert.IsType<UIControlDesigner>(designer);
			Assert.Throws<LicenseException>(() => designer.Initialize(label));
		}

		[Fact]
		public void ThicknessIsEditedAsTextAndAsItsFourSides()
		{
			UIElementPanelControl host = new UIElementPanelControl();
			PropertyDescriptor padding = TypeDescriptor.GetProperties(host)["Padding"];
			// Padding converts from and to the text of four comma-separated numbers.
			padding.SetValue(host, padding.Converter.ConvertFromString("4,5,6,7"));
			Assert.Equal("4,5,6,7", padding.Converter.ConvertToString(host.Padding));
			// GetProperties splits the value into four rows, in the order Left, Top, Right,
			// Bottom.
			PropertyDescriptorCollection sides = padding.Converter.GetProperties(host.Padding);
			Assert.Equal(new[] { "Left", "Top", "Right", "Bottom" }, sides.Cast<PropertyDescriptor>().Select(p => p.Name));
			// A side edited in its row gives a new value made from the four rows.
			Hashtable rows = new Hashtable { { "Left", 4 }, { "Top", 5 }, { "Right", 9 }, { "Bottom", 7 } };
			Assert.Equal(new Thickness(4, 5, 9, 7), padding.Converter.CreateInstance(rows));
		}

		[Fact]
		public void FormWrittenToCodeCompilesAndRestoresPaddingAndCells()
		{
			// Each site name becomes a field name in the generated class.
			Container form = new Container();
			UIElementPanelControl panelControl = new UIElementPanelControl { Padding = new Thickness(3, 4, 3, 4) };
			UIElementPanelControl gridHost = new UIElementPanelControl { PanelType = PanelType.Grid };
			UIGridPanel gridPanel = new UIGridPanel();
			form.Add(panelControl, "panelControl1");
			form.Add(gridHost, "gridHost1");
			form.Add(gridPanel, "gridPanel1");
			form.Add(new UILabel(), "gridLabel");
			form.Add(new UILabel(), "hostLabel");
			// gridLabel gets 0,1,2,1 and hostLabel only 1,0; the checks at the end expect 0,1,2,1
			// and 1,0,1,1.
			panelControl.Children.Add(gridPanel);
			((UIGridPanel.UIGridElementCollection)gridPanel.Children).Add((UIElement)form.Components["gridLabel"], 0, 1, 2, 1);
			((UIGridPanel.UIGridElementCollection)gridHost.Children).Add((UIElement)form.Components["hostLabel"], 1, 0);

			// The components are written as a designer writes InitializeComponent: created first, then set up.
			DesignerSerializationManager manager = new DesignerSerializationManager();
			((IDesignerSerializationManager)manager).AddSerializationProvider((IDesignerSerializationProvider)Activator.CreateInstance(
				typeof(CodeDomSerializer).Assembly.GetType("System.ComponentModel.Design.Serialization.CodeDomSerializationProvider"), true));
			// The CodeDom serialization provider is internal, so it is found by name and created
			// with nonPublic true before being added to the manager.
			CodeStatementCollection statements = new CodeStatementCollection();
			// Serializing needs an open session; errors are collected in manager.Errors instead of
			// being thrown.
			using (manager.CreateSession())
			{
				foreach (IComponent component in form.Components)
					statements.AddRange((CodeStatementCollection)((CodeDomSerializer)manager.GetSerializer(component.GetType(), typeof(CodeDomSerializer))).Serialize(manager, component));
				Assert.Empty(manager.Errors);
			}
			StringWriter code = new StringWriter();
			// Each component becomes a public field named after its site, so the generated
			// statements that refer to it compile.
			code.WriteLine("public class Form1 {");
			foreach (IComponent component in form.Components)
				code.WriteLine("public " + component.GetType().FullName + " " + component.Site.Name + ";");
			code.WriteLine("public void InitializeComponent() {");
			CSharpCodeProvider provider = new CSharpCodeProvider();
			// Statements that assign a new object come first, so every field is set before it is
			// used; OrderBy is stable, so each group keeps its order.
			foreach (CodeStatement statement in statements.Cast<CodeStatement>().OrderBy(st => st is CodeAssignStatement && ((CodeAssignStatement)st).Right is CodeObjectCreateExpression ? 0 : 1))
				provider.GenerateCodeFromStatement(statement, code, new CodeGeneratorOptions());
			// The two braces close the method and the class.
			code.WriteLine("}}");

			// Besides the three framework assemblies, the elements' assembly and the assembly of
			// Renvaren.Drawing.Alignment are referenced.
			CompilerResults compiled = provider.CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll", "System.Drawing.dll", "System.Windows.Forms.dll",
				typeof(UIElement).Assembly.Location, typeof(Renvaren.Drawing.Alignment).Assembly.Location }) { GenerateInMemory = true }, code.ToString());
			// Only errors fail the test; warnings are allowed.
			Assert.Empty(compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning));
			Type type = compiled.CompiledAssembly.GetType("Form1");
			object loaded = Activator.CreateInstance(type);
			// InitializeComponent rebuilds the components; the fields are then read by reflection
			// to check the padding and grid cells.
			type.GetMethod("InitializeComponent").Invoke(loaded, null);
			Func<string, object> field = name => type.GetField(name).GetValue(loaded);
			Assert.Equal(new Thickness(3, 4, 3, 4), ((UIElementPanelControl)field("panelControl1")).Padding);
			UIGridPanel grid = (UIGridPanel)((UIElementPanelControl)field("panelControl1")).Children[0];
			Assert.Equal("0,1,2,1", ((UIGridPanel.UIGridElementCollection)grid.Children).GetGridPosition((UIElement)field("gridLabel")).ToString());
			UIElementPanelControl host = (UIElementPanelControl)field("gridHost1");
			Assert.Equal("1,0,1,1", ((UIGridPanel.UIGridElementCollection)host.Children).GetGridPosition((UIElement)field("hostLabel")).ToString());
		}
	}
}
