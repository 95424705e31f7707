using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using Microsoft.Win32;

namespace Renvaren.UIElements.Design
{
	/// <summary>
	/// Sizes, drawing and service helpers shared by the element designers and their glyphs.
	/// </summary>
	internal static class Utils
	{
		/// <summary>Side of a square grab handle.</summary>
		public const int HANDLESIZE = 7;
		/// <summary>Pixels of a grab handle that lie over the element.</summary>
		public const int HANDLEOVERLAP = 2;
		/// <summary>Thickness of the painted selection border.</summary>
		public const int SELECTIONBORDERSIZE = 1;
		/// <summary>Thickness of the border's hit area, centred on the painted border.</summary>
		public const int SELECTIONBORDERHITAREA = 3;
		/// <summary>Distance of the selection border outside the element.</summary>
		public const int SELECTIONBORDEROFFSET = ((HANDLESIZE - SELECTIONBORDERSIZE) / 2) - HANDLEOVERLAP;
		/// <summary>Size of the lock marker of a locked element.</summary>
		public const int LOCKHANDLEWIDTH = 7;
		public const int LOCKHANDLEHEIGHT = 9;
		/// <summary>Pixels of the lock marker that lie over the element.</summary>
		public const int LOCKHANDLEOVERLAP = 2;
		/// <summary>Size of the move handle of a selected panel.</summary>
		public const int CONTAINERGRABHANDLESIZE = 15;

		private const string RegistryRoot = "Software\\Renvaren\\";

		/// <summary>
		/// The distance the pointer has to move before a press becomes a drag.
		/// </summary>
		public static Size MinDragSize
		{
			get { return SystemInformation.DragSize; }
		}

		#region Drawing

		private static Brush s_selectionBorderBrush;

		/// <summary>
		/// Draws a square grab handle: white with a black edge for the primary selection, black
		/// with a white edge for the others.
		/// </summary>
		public static void DrawGrabHandle(Graphics graphics, Rectangle bounds, bool isPrimary)
		{
			Color fill = isPrimary ? SystemColors.Window : SystemColors.ControlText;
			Color edge = isPrimary ? SystemColors.ControlText : SystemColors.Window;
			using (Brush brush = new SolidBrush(fill))
			{
				graphics.FillRectangle(brush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
			}
			using (Pen pen = new Pen(edge))
			{
				graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
			}
		}

		/// <summary>
		/// Draws an alignment handle. A set side whose bounds are longer than a handle is drawn as
		/// an arrow running to the parent edge; otherwise a handle is drawn, filled when set and
		/// hollow when not.
		/// </summary>
		public static void DrawArrowHandle(Graphics graphics, Rectangle bounds, SelectionRules rules, bool set, bool isPrimary)
		{
			Color color = isPrimary ? SystemColors.ControlText : SystemColors.ControlDarkDark;
			bool vertical = (rules & (SelectionRules.TopSizeable | SelectionRules.BottomSizeable)) != 0;
			int length = vertical ? bounds.Height : bounds.Width;
			if (!set || length <= HANDLESIZE)
			{
				using (Brush brush = new SolidBrush(set ? color : SystemColors.Window))
				{
					graphics.FillRectangle(brush, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
				}
				using (Pen pen = new Pen(color))
				{
					graphics.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
				}
				return;
			}

			int head = HANDLESIZE / 2;
			using (Pen pen = new Pen(color))
			using (Brush brush = new SolidBrush(color))
			{
				if (vertical)
				{
					int x = bounds.X + bounds.Width / 2;
					graphics.DrawLine(pen, x, bounds.Top, x, bounds.Bottom - 1);
					// The head points to the parent edge: up for the top side, down for the bottom.
					int tip = ((rules & SelectionRules.TopSizeable) != 0) ? bounds.Top : bounds.Bottom - 1;
					int baseY = ((rules & SelectionRules.TopSizeable) != 0) ? tip + head : tip - head;
					graphics.FillPolygon(brush, new Point[] { new Point(x, tip), new Point(x - head, baseY), new Point(x + head, baseY) });
					// A short bar marks the element end of the arrow.
					int end = ((rules & SelectionRules.TopSizeable) != 0) ? bounds.Bottom - 1 : bounds.Top;
					graphics.DrawLine(pen, bounds.Left, end, bounds.Right - 1, end);
				}
				else
				{
					int y = bounds.Y + bounds.Height / 2;
					graphics.DrawLine(pen, bounds.Left, y, bounds.Right - 1, y);
					int tip = ((rules & SelectionRules.LeftSizeable) != 0) ? bounds.Left : bounds.Right - 1;
					int baseX = ((rules & SelectionRules.LeftSizeable) != 0) ? tip + head : tip - head;
					graphics.FillPolygon(brush, new Point[] { new Point(tip, y), new Point(baseX, y - head), new Point(baseX, y + head) });
					int end = ((rules & SelectionRules.LeftSizeable) != 0) ? bounds.Right - 1 : bounds.Left;
					graphics.DrawLine(pen, end, bounds.Top, end, bounds.Bottom - 1);
				}
			}
		}

		/// <summary>
		/// Draws the lock marker: a shackle over a body, coloured like a grab handle.
		/// </summary>
		public static void DrawLockedHandle(Graphics graphics, Rectangle bounds, bool isPrimary)
		{
			Color fill = isPrimary ? SystemColors.Window : SystemColors.ControlText;
			Color edge = isPrimary ? SystemColors.ControlText : SystemColors.Window;
			int shackleHeight = bounds.Height / 2;
			Rectangle shackle = new Rectangle(bounds.X + 1, bounds.Y, bounds.Width - 3, shackleHeight);
			Rectangle body = new Rectangle(bounds.X, bounds.Y + shackleHeight - 1, bounds.Width - 1, bounds.Height - shackleHeight);
			using (Pen pen = new Pen(edge))
			using (Brush brush = new SolidBrush(fill))
			{
				graphics.DrawRectangle(pen, shackle);
				graphics.FillRectangle(brush, body);
				graphics.DrawRectangle(pen, body);
			}
		}

		/// <summary>
		/// Fills a selection border with a 50% hatch.
		/// </summary>
		public static void DrawSelectionBorder(Graphics graphics, Rectangle bounds)
		{
			if (s_selectionBorderBrush == null)
				s_selectionBorderBrush = new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDarkDark, Color.Transparent);
			graphics.FillRectangle(s_selectionBorderBrush, bounds);
		}

		/// <summary>
		/// Fills a region with a frame hatch that shows on both light and dark backgrounds.
		/// </summary>
		public static void DrawFrame(Graphics graphics, Region region, FrameStyle style, Color backColor)
		{
			Color color = (backColor.GetBrightness() < 0.5) ? SystemColors.ControlLight : SystemColors.ControlDarkDark;
			using (Brush brush = (style == FrameStyle.Dashed) ? (Brush)new HatchBrush(HatchStyle.Percent50, color, Color.Transparent) : new SolidBrush(color))
			{
				graphics.FillRegion(brush, region);
			}
		}

		/// <summary>
		/// Draws the strip of a scrollbar glyph: its background, the border of the bar and a dashed
		/// line along the element edge the strip starts at.
		/// </summary>
		public static void DrawScrollbarGlyph(Graphics graphics, Rectangle bounds, Rectangle hitBounds, Behavior.ScrollbarGlyphType type)
		{
			graphics.FillRectangle(SystemBrushes.Control, hitBounds);
			using (Pen pen = new Pen(SystemColors.ControlDark))
			{
				graphics.DrawRectangle(pen, hitBounds.X, hitBounds.Y, hitBounds.Width - 1, hitBounds.Height - 1);
				pen.DashStyle = DashStyle.Dot;
				if (type == Behavior.ScrollbarGlyphType.Vertical)
					graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Left, bounds.Bottom - 1);
				else
					graphics.DrawLine(pen, bounds.Left, bounds.Top, bounds.Right - 1, bounds.Top);
			}
		}

		/// <summary>
		/// Paints the designer adornments of an element, as its own Paint handler does.
		/// </summary>
		public static void DrawElement(UIElementDesigner designer, PaintEventArgs e, Rectangle rect)
		{
			if (designer != null && designer.Component != null)
				designer.OnPaintElement(designer.Component, e, rect);
		}

		/// <summary>
		/// The painted border on one side of an element: SELECTIONBORDERSIZE thick, lying
		/// SELECTIONBORDEROFFSET outside the element and long enough to meet the other sides.
		/// </summary>
		public static Rectangle GetBoundsForSelectionType(Rectangle originalBounds, Behavior.SelectionBorderGlyphType type)
		{
			int outside = SELECTIONBORDEROFFSET + SELECTIONBORDERSIZE;
			switch (type)
			{
				case Behavior.SelectionBorderGlyphType.Top:
					return new Rectangle(originalBounds.Left - outside, originalBounds.Top - outside, originalBounds.Width + 2 * outside, SELECTIONBORDERSIZE);
				case Behavior.SelectionBorderGlyphType.Bottom:
					return new Rectangle(originalBounds.Left - outside, originalBounds.Bottom + SELECTIONBORDEROFFSET, originalBounds.Width + 2 * outside, SELECTIONBORDERSIZE);
				case Behavior.SelectionBorderGlyphType.Left:
					return new Rectangle(originalBounds.Left - outside, originalBounds.Top - outside, SELECTIONBORDERSIZE, originalBounds.Height + 2 * outside);
				case Behavior.SelectionBorderGlyphType.Right:
					return new Rectangle(originalBounds.Right + SELECTIONBORDEROFFSET, originalBounds.Top - outside, SELECTIONBORDERSIZE, originalBounds.Height + 2 * outside);
			}
			return Rectangle.Empty;
		}

		#endregion

		#region Components and settings

		/// <summary>
		/// True for a component sited inside another component's nested container.
		/// </summary>
		public static bool IsNestedSite(IComponent component)
		{
			return component != null && component.Site is INestedSite;
		}

		/// <summary>
		/// True for elements, which the element panels show instead of the component tray.
		/// </summary>
		public static bool IsUIElementType(IComponent component)
		{
			return component is UIElement;
		}

		/// <summary>
		/// Exceptions after which the designer must not go on.
		/// </summary>
		public static bool IsCriticalException(Exception ex)
		{
			return ex is NullReferenceException || ex is StackOverflowException || ex is OutOfMemoryException
				|| ex is System.Threading.ThreadAbortException || ex is IndexOutOfRangeException || ex is AccessViolationException
				|| ex is System.Security.SecurityException;
		}

		/// <summary>
		/// The Windows Forms designer option "UseSnapLines"; true when the option is not found.
		/// </summary>
		public static bool UseSnapLines(IServiceProvider provider)
		{
			IDesignerOptionService options = (provider != null) ? provider.GetService(typeof(IDesignerOptionService)) as IDesignerOptionService : null;
			if (options != null)
			{
				object value = options.GetOptionValue("WindowsFormsDesigner\\General", "UseSnapLines");
				if (value is bool)
					return (bool)value;
			}
			return true;
		}

		/// <summary>
		/// Reads a value under the current user's settings key, or defaultValue when it is absent.
		/// </summary>
		public static object GetRegistrySetting(string key, string name, object defaultValue)
		{
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryRoot + key))
			{
				if (regKey == null)
					return defaultValue;
				return regKey.GetValue(name, defaultValue);
			}
		}

		public static void SetRegistrySetting(string key, string name, object value, RegistryValueKind kind)
		{
			using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegistryRoot + key))
			{
				if (regKey != null)
					regKey.SetValue(name, value, kind);
			}
		}

		#endregion

		#region Designer infrastructure

		// The root designer builds the same surface services as the Windows Forms document
		// designer. Their types are internal to System.Design and are created by name; each
		// helper returns null when the type is not there.

		private static object CreateDesignType(string typeName, Type[] argTypes, object[] args)
		{
			Type type = typeof(DocumentDesigner).Assembly.GetType(typeName);
			if (type == null)
				return null;
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argTypes, null);
			if (ctor == null)
				return null;
			return ctor.Invoke(args);
		}

		/// <summary>
		/// The extender providers (Name, Locked, ...) the document designer adds to every component.
		/// </summary>
		public static object CreateDesignerExtenders(IExtenderProviderService extenderProviderService)
		{
			return CreateDesignType("System.Windows.Forms.Design.DesignerExtenders", new Type[] { typeof(IExtenderProviderService) }, new object[] { extenderProviderService });
		}

		/// <summary>
		/// The frame control that hosts the designed surface and its adorner window.
		/// </summary>
		public static Control CreateDesignerFrame(ISite site)
		{
			return CreateDesignType("System.Windows.Forms.Design.DesignerFrame", new Type[] { typeof(ISite) }, new object[] { site }) as Control;
		}

		public static BehaviorService CreateBehaviorService(IServiceProvider serviceProvider, Control frame)
		{
			if (frame == null)
				return null;
			ConstructorInfo ctor = typeof(BehaviorService).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new Type[] { typeof(IServiceProvider), frame.GetType() }, null);
			if (ctor == null)
				return null;
			return (BehaviorService)ctor.Invoke(new object[] { serviceProvider, frame });
		}

		/// <summary>
		/// The manager that keeps the selection glyphs in step with the selection.
		/// </summary>
		public static IDisposable CreateSelectionManager(IServiceProvider serviceProvider, BehaviorService behaviorService)
		{
			return CreateDesignType("System.Windows.Forms.Design.Behavior.SelectionManager", new Type[] { typeof(IServiceProvider), typeof(BehaviorService) },
				new object[] { serviceProvider, behaviorService }) as IDisposable;
		}

		/// <summary>
		/// The menu commands (align, size, order, ...) for the selected components.
		/// </summary>
		public static IDisposable CreateControlCommandSet(ISite site)
		{
			return CreateDesignType("System.Windows.Forms.Design.ControlCommandSet", new Type[] { typeof(ISite) }, new object[] { site }) as IDisposable;
		}

		#endregion
	}
}
