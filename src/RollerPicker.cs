/*
 * Defines a combo box whose drop-down is a roller control, plus a reflection helper.
 * UIRollerPicker supplies a UIRoller as the drop-down content and routes its selection changes and
 * clicks back to the picker's handlers. Before each drop-down it sizes the roller to at least the
 * width its cells need. ReflectionHelper reads and writes properties and fields and invokes
 * methods by name on any object. It returns null, or does nothing, when the object is null or no
 * matching member is found.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Windows.Forms;
using Renvaren.UIElements.Design;

namespace Renvaren.UIElements
{
    public class UIRollerPicker : UIComboBox
    {
        #region Methods

        public UIRollerPicker()
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

        }

        /// <summary>
        /// The roller's SelectedIndexChanged and Click events are wired to the picker's
        /// OnSelectedIndexChanged and OnDropDownClick, so a choice made in the roller reaches the
        /// picker through those handlers.
        /// </summary>
        protected override UIControl CreateDropDownContent()
        {
            UIRoller list = new UIRoller();
            list.SelectedIndexChanged += new SelectedIndexChangedEventHandler(OnSelectedIndexChanged);
            list.Click += new UIMouseEventHandler(OnDropDownClick);
            return list;
        }

        protected override void OnDropDownClick(object sender, UIMouseEventArgs e)
        {
            base.OnDropDownClick(sender, e);
        }

        /// <summary>
        /// Width rule: use DropDownWidth when it is positive, otherwise the picker's own Width,
        /// then raise the result to the roller's optimal cell width. For example, DropDownWidth 0,
        /// Width 120 and optimal 150 give 150, while DropDownWidth 200 with optimal 150 stays at
        /// 200.
        /// </summary>
        protected override void OnDroppingDown(System.ComponentModel.CancelEventArgs args)
        {
            UIRoller roller = ListView as UIRoller;
            if (roller != null)
            {
                int width = DropDownWidth;
                if (width <= 0)
                {
                    width = this.Width;
                }
                // When the roller carries the LayoutUpdated flag, its layout is updated first, so
                // the optimal cell size below is measured after that update.
                if (roller.HasFlags(ElementInternalFlags.LayoutUpdated))
                {
                    roller.UpdateLayout();
                }
                int optimalWidth = roller.GetOptimalCellSize().Width;
                if (width < optimalWidth)
                {
                    width = optimalWidth;
                }
                // AutoSize is switched off before the size is assigned. Only the width changes;
                // the roller keeps its current Height.
                roller.AutoSize = false;
                roller.Size = new Size(width, roller.Height);

                // Focus moves to the roller only after the base drop-down handling has run. If
                // ListView is not a UIRoller, only the base handling runs.
                base.OnDroppingDown(args);
                roller.Focus();
                return;
            }
            base.OnDroppingDown(args);
        }

        #endregion

    }

    /// <summary>
    /// The overloads that pass binding flags include non-public instance members in their lookup.
    /// </summary>
    internal static class ReflectionHelper
    {
        public static Object GetProperty(Object component, string propertyName)
        {
            if (component == null)
            {
                return null;
            }
            PropertyInfo spec = component.GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (spec != null)
            {
                return spec.GetValue(component, null);
            }
            return null;
        }

        public static Object GetProperty(Object component, string propertyName, Type returnType)
        {
            if (component == null)
            {
                return null;
            }
            // This overload uses Type.GetProperty(string, Type), which matches public properties
            // only, by both name and property type.
            PropertyInfo spec = component.GetType().GetProperty(propertyName, returnType);
            if (spec != null)
            {
                return spec.GetValue(component, null);
            }
            return null;
        }

        public static void SetProperty(Object component, string propertyName, Object value)
        {
            if (component == null)
            {
                return;
            }
            PropertyInfo spec = component.GetType().GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (spec != null)
            {
                spec.SetValue(component, value, null);
            }
        }

        public static void SetProperty(Object component, string propertyName, Type returnType, Object value)
        {
            if (component == null)
            {
                return;
            }
            PropertyInfo spec = component.GetType().GetProperty(propertyName, returnType);
            if (spec != null)
            {
                spec.SetValue(component, value, null);
            }
        }

        public static Object InvokeMethod(Object component, string methodName, Type[] parameterTypes, Object[] parameters)
        {
            if (component == null)
            {
                return null;
            }
            // Matching on exact parameter types lets this overload pick one method out of several
            // overloads.
            MethodInfo spec = component.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, parameterTypes, null);
            if (spec != null)
            {
                // An exception thrown inside the invoked method surfaces wrapped in a
                // TargetInvocationException.
                return spec.Invoke(component, parameters);
            }
            return null;
        }

        public static Object InvokeMethod(Object component, string methodName, Object[] parameters)
        {
            if (component == null)
            {
                return null;
            }
            // With no parameter types given, GetMethod throws AmbiguousMatchException when more
            // than one method matches the name under these flags.
            MethodInfo spec = component.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (spec != null)
            {
                return spec.Invoke(component, parameters);
            }
            return null;
        }

        public static Object GetField(Object component, string fieldName)
        {
            if (component == null)
            {
                return null;
            }
            FieldInfo spec = component.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (spec != null)
            {
                return spec.GetValue(component);
            }
            return null;
        }

        public static void SetField(Object component, string fieldName, Object value)
        {
            if (component == null)
            {
                return;
            }
            FieldInfo spec = component.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (spec != null)
            {
                spec.SetValue(component, value);
            }
        }
    }

}
