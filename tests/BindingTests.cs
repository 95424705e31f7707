using System.ComponentModel;
using System.Windows.Forms;
using Renvaren.UIElements;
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
			label.DataBindings.Add("Text", "Name");
			Assert.Equal("Ann", label.Text);

			label.BindingContext[people].Position = 1;
			Assert.Equal("Bob", label.Text);
		}
	}
}
