/*
 * Serializes a user panel with the standard component serializer, then adds SuspendLayout and
 * ResumeLayout calls to the resulting statements. Each call is emitted only if the panel's
 * reflected type has a public parameterless instance method with that name. The statements are
 * tagged begin and end under the statement-ordering user data key.
 */
using System.ComponentModel;
using System.Reflection;
using System.CodeDom;
using System.ComponentModel.Design.Serialization;
using System;
namespace Renvaren.UIElements.Design
{
    public class UIUserPanelCodeDomSerializer : CodeDomSerializer
    {
        public override object Serialize(IDesignerSerializationManager manager, object value)
        {
            if (manager == null || value == null)
            {
                throw new ArgumentNullException(manager == null ? "manager" : "value");
            }

            // This is the serializer registered for Component, so the panel gets ordinary
            // component serialization; if none is available, the base Serialize is used and no
            // layout calls are added.
            CodeDomSerializer baseSerializer = (CodeDomSerializer)manager.GetSerializer(typeof(System.ComponentModel.Component), typeof(System.ComponentModel.Design.Serialization.CodeDomSerializer));
            if (baseSerializer == null)
            {
                return base.Serialize(manager, value);
            }
            object codeObject = baseSerializer.Serialize(manager, value);

            CodeStatementCollection statements = codeObject as CodeStatementCollection;
            // Results that are not a statement collection are returned unchanged, without layout
            // calls.
            if (statements == null)
            {
                return codeObject;
            }

            //serialize single method call
            SerializeSuspendLayout(manager, statements, value);
            // Suspend is added before Resume, and each is skipped independently if its method is
            // missing.
            SerializeResumeLayout(manager, statements, value);

            return codeObject;
        }

        /// <summary>
        /// Chooses the statement-ordering tag: Begin writes begin and End writes end.
        /// </summary>
        public enum StatementOrder
        {
            Begin,
            End
        }

        private void SerializeSuspendLayout(IDesignerSerializationManager manager, CodeStatementCollection statements, object element)
        {
            SerializeMethodInvocation(manager, statements, element, "SuspendLayout",
                null, new Type[]{}, StatementOrder.Begin);
        }

        private void SerializeResumeLayout(IDesignerSerializationManager manager, CodeStatementCollection statements, object element)
        {
            SerializeMethodInvocation(manager, statements, element, "ResumeLayout",
                null, new Type[] { }, StatementOrder.End);
        }

        private void SerializeMethodInvocation(IDesignerSerializationManager manager, CodeStatementCollection statements,
            object control, string methodName, CodeExpressionCollection parameters, Type[] paramTypes, StatementOrder ordering)
        {
            // Parameter types are mapped through the panel's type description provider so the
            // lookup uses the same reflection view as TypeDescriptor.GetReflectionType(control);
            // an empty array means the parameterless overload.
            paramTypes = ToTargetTypes(control, paramTypes);
            if (TypeDescriptor.GetReflectionType(control).GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance, null, paramTypes, null) != null)
            {
                // Create the invoke expression
                CodeMethodReferenceExpression methRef = new CodeMethodReferenceExpression(SerializeToExpression(manager, control), methodName);
                CodeMethodInvokeExpression methInvoke = new CodeMethodInvokeExpression();
                methInvoke.Method = methRef;
                if (parameters != null)
                {
                    methInvoke.Parameters.AddRange(parameters);
                }

                CodeExpressionStatement statement = new CodeExpressionStatement(methInvoke);
                switch (ordering)
                {
                    case StatementOrder.Begin:
                        statement.UserData["statement-ordering"] = "begin";
                        break;
                    case StatementOrder.End:
                        statement.UserData["statement-ordering"] = "end";
                        break;
                }
                statements.Add(statement);
            }
        }

        private static Type[] ToTargetTypes(object context, Type[] runtimeTypes)
        {
            // An empty input gives an empty array, which GetMethod treats as a parameterless
            // signature.
            Type[] targetTypes = new Type[runtimeTypes.Length];
            for (int i = 0; i < runtimeTypes.Length; i++)
            {
                targetTypes[i] = TypeDescriptor.GetProvider(context).GetReflectionType(runtimeTypes[i]);
            }
            return targetTypes;
        }
    }
}
