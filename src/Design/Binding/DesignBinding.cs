/*
 * Value for a property's design-time binding, with three states: a null data member means no
 * binding (Empty), an empty string means the default binding, and any other string names a member.
 */
using System.ComponentModel;
namespace Renvaren.UIElements.Design.Binding
{
	[TypeConverter(typeof(DesignBindingConverter))]
	public class DesignBinding
	{
		public static readonly DesignBinding Empty = new DesignBinding();
		public static readonly DesignBinding Default = new DesignBinding("");
		private string m_dataMember;
		public DesignBinding()
		{
		}
		public DesignBinding(string dataMember)
		{
			m_dataMember = dataMember;
		}
		public string DataMember
		{
			get
			{
				return m_dataMember;
			}
		}
		public bool IsEmpty
		{
			get
			{
				return m_dataMember == null;
			}
		}
		public bool IsDefault
		{
			get
			{
				return m_dataMember == "";
			}
		}
	}
}
