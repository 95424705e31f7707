/*
 * Serializes a grid panel's element collection into Add calls that include each element's cell.
 * The target is cast to the actual collection type. Elements that are inherited read-only, or
 * inherited while the owner is also inherited, are skipped. Column and row come from the
 * collection's GetGridPosition, and the spans are appended only when either exceeds one.
 */
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using System.CodeDom;
using System.ComponentModel.Design.Serialization;
using System;
namespace Renvaren.UIElements.Design
{
    public class UIGridPanelElementCollectionCodeDomSerializer : CollectionCodeDomSerializer
    {
        protected override object SerializeCollection(IDesignerSerializationManager manager, CodeExpression targetExpression, System.Type targetType, ICollection originalCollection, ICollection valuesToSerialize)
        {
            CodeStatementCollection statements = new CodeStatementCollection();

            // Children is typed as the base collection, which has no cell overloads of Add, so the
            // target is cast to the collection's own type.
            CodeMethodReferenceExpression addMethod = new CodeMethodReferenceExpression(originalCollection != null ? new CodeCastExpression(originalCollection.GetType(), targetExpression) : targetExpression, "Add");
            // here we will have all the items
            if (valuesToSerialize.Count > 0)
            {
                // Resolved by name; if it cannot be resolved, no casts are added and no grid
                // positions are read, so only plain Add(element) calls are emitted.
                Type uiElementType = Type.GetType("Renvaren.UIElements.UIElement");
                bool isInherited = false;
                // The owner's inheritance is checked only when the context describes this very
                // target expression.
                ExpressionContext exprContext = manager.Context[typeof(ExpressionContext)] as ExpressionContext;
                if (exprContext != null && exprContext.Expression == targetExpression)
                {
                    IComponent owner = exprContext.Owner as IComponent;
                    if (owner != null)
                    {
                        InheritanceAttribute ia = (InheritanceAttribute)TypeDescriptor.GetAttributes(owner)[typeof(InheritanceAttribute)];
                        isInherited = (ia != null && ia.InheritanceLevel == InheritanceLevel.Inherited);
                    }
                }
                foreach (object component in valuesToSerialize)
                {
                    // Non-component values are always serialized; components are decided by their
                    // InheritanceAttribute below.
                    bool canSerializeToExpression = !(component is IComponent);
                    if (!canSerializeToExpression)
                    {
                        InheritanceAttribute ia = (InheritanceAttribute)TypeDescriptor.GetAttributes(component)[typeof(InheritanceAttribute)];
                        if (ia != null)
                        {
                            if (ia.InheritanceLevel == InheritanceLevel.InheritedReadOnly)
                            {
                                canSerializeToExpression = false;
                            }
                            else if (ia.InheritanceLevel == InheritanceLevel.Inherited & isInherited)
                            {
                                canSerializeToExpression = false;
                            }
                            else
                            {
                                canSerializeToExpression = true;
                            }
                        }
                        else
                        {
                            canSerializeToExpression = true;
                        }
                    }

                    if (canSerializeToExpression)
                    {

                        CodeMethodInvokeExpression addInvoke = new CodeMethodInvokeExpression();
                        addInvoke.Method = addMethod;

                        // Elements that cannot be turned into an expression produce no statement.
                        CodeExpression expr = SerializeToExpression(manager, component);
                        if (expr != null)
                        {
                            if (uiElementType != null && !uiElementType.IsAssignableFrom(component.GetType()))
                            {
                                // if the value is not of the exact type, let's cast it to the right one so that code can compile
                                expr = new CodeCastExpression(uiElementType, expr);
                            }
                            addInvoke.Parameters.Add(expr);

                            object gp = null;
                            if (originalCollection != null && uiElementType != null)
                            {
                                // GetGridPosition is found by name with the element type as its
                                // parameter type; a null result means Add receives the element
                                // only.
                                gp = ReflectionHelper.InvokeMethod(originalCollection, "GetGridPosition", new Type[] { uiElementType }, new object[] { component });
                            }
                            if (gp != null)
                            {
                                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(gp);

                                // The casts require the position object to expose int Column, Row,
                                // ColumnSpan and RowSpan properties.
                                int column = (int)pdc["Column"].GetValue(gp);
                                int row = (int)pdc["Row"].GetValue(gp);
                                int colSpan = (int)pdc["ColumnSpan"].GetValue(gp);
                                int rowSpan = (int)pdc["RowSpan"].GetValue(gp);
                                addInvoke.Parameters.Add(new CodePrimitiveExpression(column));
                                addInvoke.Parameters.Add(new CodePrimitiveExpression(row));
                                // Example: an element at column 2, row 1 with spans 1 and 1 gives
                                // Add(element, 2, 1); with a column span of 3 it gives
                                // Add(element, 2, 1, 3, 1).
                                if (colSpan > 1 || rowSpan > 1)
                                {
                                    addInvoke.Parameters.Add(new CodePrimitiveExpression(colSpan));
                                    addInvoke.Parameters.Add(new CodePrimitiveExpression(rowSpan));
                                }
                            }
                            statements.Add(addInvoke);
                        }
                    }
                }
            }
            return statements;
        }
    }
}
