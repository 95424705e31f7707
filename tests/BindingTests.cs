/*
 * Xunit tests for element data binding. A bound UILabel's Text follows the current item of a bound
 * list and the changes of a single INotifyPropertyChanged object. It stops listening to that
 * object once its DataContext is replaced. Panels and rollers added to a host already shown on a
 * form still get their bindings and data sources. Each test builds its elements, sets DataContext
 * or DataSource, then changes the data and checks what the elements show.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Renvaren.UIElements;
using Renvaren.UIElements.Controls;
using Xunit;

namespace Renvaren.UIElements.Tests
{
	public class BindingTests
	{
		[Fact]
		public void BoundTextFollowsTheCurrentItem()
		{
			BindingList<Person> people = new BindingList<Person> { new Person { Name = "Ann" }, new Person { Name = "Bob" } };
			UILabel label = new UILabel();
			label.BindingContext = new BindingContext();
			label.DataContext = people;
			// The element property comes first and the data member second; with BindingContext and
			// DataContext already set, the first item, Ann, is shown at once.
			label.DataBindings.Add("Text", "Name");
			Assert.Equal("Ann", label.Text);

			// The label follows the currency manager that its own BindingContext holds for the
			// list; position 1 is Bob.
			label.BindingContext[people].Position = 1;
			Assert.Equal("Bob", label.Text);
		}

		/// <summary>
		/// A single data object that tells of its changes.
		/// </summary>
		public class Contact : INotifyPropertyChanged
		{
			private string m_name;
			public event PropertyChangedEventHandler PropertyChanged;

			public string Name
			{
				get { return m_name; }
				set
				{
					m_name = value;
					// The event is raised only when there are handlers, and its property name must
					// be the member the binding reads.
					if (PropertyChanged != null)
						PropertyChanged(this, new PropertyChangedEventArgs("Name"));
				}
			}
		}

		[Fact]
		public void BoundTextFollowsASingleObjectAndLetsItGo()
		{
			Contact ann = new Contact { Name = "Ann" };
			UILabel label = new UILabel();
			label.BindingContext = new BindingContext();
			label.DataContext = ann;
			label.DataBindings.Add("Text", "Name");
			ann.Name = "Anna";
			Assert.Equal("Anna", label.Text);

			// After DataContext is replaced, the old object must be let go: BindingComplete on the
			// Text binding is counted, and a later change of ann must raise none and leave Bob
			// shown.
			label.DataContext = new Contact { Name = "Bob" };
			int reads = 0;
			label.DataBindings["Text"].BindingComplete += (s, e) => reads++;
			ann.Name = "Ann";
			Assert.Equal("Bob", label.Text);
			Assert.Equal(0, reads);
		}

		[Fact]
		public void PanelsAddedToAShownHostBindTheirChildren()
		{
			Contact ann = new Contact { Name = "Ann" };
			UIStackPanel root = new UIStackPanel { DataContext = ann }, child = new UIStackPanel { DataContext = ann };
			UILabel inRoot = new UILabel(), inChild = new UILabel();
			inRoot.DataBindings.Add("Text", "Name");
			inChild.DataBindings.Add("Text", "Name");
			root.Children.Add(inRoot);
			child.Children.Add(inChild);
			TestHost host = new TestHost();
			// The host is on a shown form before the panels are added, so their children are bound
			// on being added, not when the form first appears.
			using (Form form = TestUtil.Show(host))
			{
				// One panel becomes the host's own, the other a child of it.
				host.Panel = root;
				host.Children.Add(child);
				Assert.Equal("Ann", inRoot.Text);
				Assert.Equal("Ann", inChild.Text);
				// One change of the shared Contact must reach both labels, so each keeps listening
				// after being added.
				ann.Name = "Anna";
				Assert.Equal("Anna", inRoot.Text);
				Assert.Equal("Anna", inChild.Text);
			}
		}

		[Fact]
		public void RollersAddedToAShownHostShowTheirDataSources()
		{
			BindingList<string> items = new BindingList<string> { "one", "two" };
			UIRoller child = new UIRoller { DataSource = items }, root = new UIRoller { DataSource = items };
			TestHost host = new TestHost();
			// A second host, docked right beside TestHost on the form, holds a single element
			// instead of a panel.
			UIElementControl single = new UIElementControl(new UILabel()) { Dock = DockStyle.Right };
			using (Form form = TestUtil.Show(host))
			{
				// One roller becomes a child of a host, the other the element of a host.
				form.Controls.Add(single);
				host.Children.Add(child);
				single.UIControl = root;
				// The item is added after both rollers are placed, so index 2 exists only if each
				// roller follows list changes; a CellSize height above 1 checks that each was laid
				// out.
				items.Add("three");
				foreach (UIRoller roller in new[] { child, root })
				{
					roller.SelectedIndex = 2;
					Assert.Equal(2, roller.SelectedIndex);
					Assert.True(roller.CellSize.Height > 1);
				}
			}
		}
	}
}
