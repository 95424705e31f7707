using System;
using System.Collections.Generic; 
using System.ComponentModel;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel.Design;


namespace Renvaren.UIElements.Controls.Design
{
    /// <summary>Serializes a control and wraps its initialization code in layout suspend and resume calls.</summary>
    /// <remarks>
    /// <para>
    /// The control is serialized by the standard control serializer. If the control declares public
    /// <c>SuspendElementLayout()</c> and <c>ResumeElementLayout(bool)</c> methods, calls to them are added as
    /// <code>
    /// this.target.SuspendElementLayout();
    /// this.target.ResumeElementLayout(false);
    /// </code>
    /// </para>
    /// <para>
    /// The suspend call is placed at the beginning and the resume call at the end of the generated statements,
    /// similar to the <c>BeginInit/EndInit</c> pattern.
    /// </para>
    /// </remarks>
    public class UIElementControlCodeDomSerializer : CodeDomSerializer
    {
        /// <summary>Serializes the object into a CodeDOM object.</summary>
        /// <param name="manager">The serialization manager to be used.</param>
        /// <param name="value">The object to serialize.</param> 
        /// <returns>A CodeDOM object that represents the serialized object.</returns>
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            // The parameter name in the exception follows whichever argument is null, and manager
            // is checked first.
            if (manager == null || value == null)
            {
                throw new ArgumentNullException(manager == null ? "manager" : "value");
            }

            // The standard Control serializer does the actual work; this class only adds the two
            // layout calls around its output.
            CodeDomSerializer baseSerializer =
                (CodeDomSerializer)manager.GetSerializer(typeof(Control), typeof(CodeDomSerializer));
            if (baseSerializer == null)
            {
                // Without a Control serializer, the default CodeDomSerializer output is returned
                // and no layout calls are added.
                return base.Serialize(manager, value);
            }

            object serialized = baseSerializer.Serialize(manager, value);
            CodeStatementCollection codeStatements = serialized as CodeStatementCollection;
            // Output other than a statement list, for example a single expression, is returned
            // unchanged because there is nowhere to add the calls.
            if (codeStatements == null)
            {
                return serialized;
            }

            SerializeSuspendElementLayout(manager, codeStatements, value);
            SerializeResumeElementLayout(manager, codeStatements, value);
            return serialized;
        }

        #region Serialization

        /// <summary>Adds the SuspendElementLayout call to the statement list.</summary>
        private void SerializeSuspendElementLayout(IDesignerSerializationManager manager, CodeStatementCollection statements, object control)
        {
            // Marked as a begin statement, so it is written ahead of the property assignments for
            // this control.
            SerializeMethodInvocation(manager, statements, control, "SuspendElementLayout", null, new Type[]{}, StatementOrder.Begin);
        }

        /// <summary>Adds the ResumeElementLayout call to the statement list.</summary>
        private void SerializeResumeElementLayout(IDesignerSerializationManager manager, CodeStatementCollection statements, object control)
        {
            CodeExpressionCollection parameters = new CodeExpressionCollection();
            // False is passed so the resume call does not force a layout at that point in the
            // generated code.
            parameters.Add(new CodePrimitiveExpression(false));
            Type[] paramTypes = new System.Type[]{typeof(bool)};
            SerializeMethodInvocation(manager, statements, control, "ResumeElementLayout", parameters, paramTypes, StatementOrder.End);
        }


        /// <summary>Serializes a method invocation of a method without a return value to CodeDOM.</summary>
        private void SerializeMethodInvocation(IDesignerSerializationManager manager, CodeStatementCollection statements, object control,
            string methodName, CodeExpressionCollection parameters, Type[] paramTypes, StatementOrder ordering)
        {
            // Parameter types are mapped to the designer's reflection types before the lookup, so
            // the search for the method signature runs in the same type context as the component.
            paramTypes = ToTargetTypes(control, paramTypes);
            // skip methods we don't know
            if (TypeDescriptor.GetReflectionType(control).GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, paramTypes, null) == null)
            {
                return;
            }

            CodeMethodReferenceExpression methodInvocation = 
                new CodeMethodReferenceExpression(SerializeToExpression(manager, control), methodName);
            CodeMethodInvokeExpression methodCall = new CodeMethodInvokeExpression();
            methodCall.Method = methodInvocation;
            if (parameters != null)
            {
                methodCall.Parameters.AddRange(parameters);
            }

            CodeExpressionStatement methodStatement = new CodeExpressionStatement(methodCall);
            switch (ordering)
            {
                case StatementOrder.Begin:
                    // The string values begin and end in UserData tell the code generator where to
                    // place the statement relative to the other statements for this control.
                    methodStatement.UserData["statement-ordering"] = "begin";
                    break;
                case StatementOrder.End:
                    methodStatement.UserData["statement-ordering"] = "end";
                    break;
            }
            statements.Add(methodStatement);
        }

        public enum StatementOrder
        {
            Begin,
            End
        }

        private static Type[] ToTargetTypes(object context, Type[] runtimeTypes)
        {
            // Each type is mapped separately; an empty array gives an empty array, which the
            // method lookup matches to a method with no parameters.
            Type[] targetTypes = new Type[runtimeTypes.Length];
            for (int i = 0; i < runtimeTypes.Length; ++i)
            {
                targetTypes[i] = TypeDescriptor.GetProvider(context).GetReflectionType(runtimeTypes[i]);
            }
            return targetTypes;
        }

        #endregion

    }
}
