using System;
using System.Windows.Forms;
using System.Resources;
using Renvaren.Controls.OutlookControls;
using Renvaren.UIElements.Internals;

#if	NETSTANDARD
using System.Linq;
using System.Xml.XPath;
using SVG;
using Windows.UI.Xaml;
using Windows.UI.ViewManagement;
using System.Runtime.InteropServices.WindowsRuntime;
#endif

namespace Renvaren.UIElements
{
	/// <summary>
	/// Provide single element collection for UIControl
	/// </summary>
	public class UIBaseElementCollection : UITemplateCollection
	{
		/// <summary>
		/// Default cosntructor
		/// </summary>
		public UIBaseElementCollection( ) : base( (UIControl) null )
		{
		}
		/// <summary>
		/// Constructor to initialize collection with parent element
		/// </summary>
		/// <param name="owner">Element to own this collection</param>
		public UIBaseElementCollection( UIControl owner ) : base( owner )
		{
		}


		/// <summary>
		/// Method custom implementation of UIElementCollection.OnInsertComplete.
		/// </summary>
		/// <param name="index" type="int">
		///     <para>
		///        The zero-based index at which to insert value.
		///     </para>
		/// </param>
		/// <param name="value" type="object">
		///     <para>
		///        The new value of the element at index.
		///     </para>
		/// </param>
		protected override void OnInsertComplete (int index, object value)
		{
			UIElement e = value as UIElement;
			if (e != null)
			{
				e.SetContainer (m_owner != null ? m_owner.ElementContainer : null, m_owner);
				if(m_owner != null)
					this.OnElementAdded (index, e);
			}
			base.OnInsertComplete (index, value);
		}
		/// <summary>
		/// Method custom implementation of UIElementCollection.OnRemoveComplete.
		/// </summary>
		/// <param name="index" type="int">
		///     <para>
		///        The zero-based index at which value can be located.
		///    </para>
		/// </param>
		/// <param name="value" type="object">
		///    <para>
		///        The value of the element to remove from index.
		///    </para>
		/// </param>
		protected override void OnRemoveComplete (int index, object value)
		{
			UIElement e = value as UIElement;
			if (e != null)	// right now there are no type checks
			{
				e.SetContainer(null, null);
				if(m_owner != null)
					this.OnElementRemoved (index, e);
			}
			base.OnRemoveComplete (index, value);
		}

		/// <summary>
		/// Called when a an element has been removed from collection.
		/// </summary>
		/// <param name="index">
		/// The zero-based index in the collection at which e has been removed.
		/// </param>
		/// <param name="e">
		/// The element that has been removed from the collection.
		/// </param>
		internal virtual void OnElementRemoved (int index, UIElement e)
		{}
		/// <summary>
		/// Called when a new element has been added to collection.
		/// </summary>
		/// <param name="index">
		/// The zero-based index in the collection at which e has been inserted.
		/// </param>
		/// <param name="e">
		/// The element that has been added to collection.
		/// </param>
		internal virtual void OnElementAdded (int index, UIElement e)
		{}
	}

	/// <summary>
	/// Base argument class for events that are raised on elements that are hosted in an UIElement. 
	/// </summary>
	public class UIElementEventArgs
	{
		private UIElement m_element;

		/// <summary>
		/// Initializes a new instance of the UIElementEventArgs class.
		/// </summary>
		/// <param name="element">Element that raises the event. </param>
		public UIElementEventArgs(UIElement element)
		{
			m_element = element;
		}
		/// <summary>
		/// Gets element that raises the event.
		/// </summary>
		public UIElement Element
		{
			get {return m_element;}
		}
	}
	/// <summary>
	/// Argument class for events, that are raised on elements that are hosted in an UIElement.
	/// </summary>
	public class UIElementIndexEventArgs : UIElementEventArgs
	{
		private int m_index;
		/// <summary>
		/// Initializes a new instance of the UIElementIndexEventArgs class.
		/// </summary>
		/// <param name="element">Element that raises the event.</param>
		/// <param name="index">Index of element.</param>
		public UIElementIndexEventArgs(UIElement element, int index) : base(element)
		{
			m_index = index;
		}
		/// <summary>
		/// Gets the index of element that raises the event.
		/// </summary>
		public int Index
		{
			get {return m_index;}
		}
	}
}
