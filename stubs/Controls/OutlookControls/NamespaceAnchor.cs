// Stand-in for the outside namespace Renvaren.Controls.OutlookControls: src/UIElementGroup.cs, src/DynamicRowsList.cs and src/Design/Behavior/ScrollbarBehavior.cs import it ("using Renvaren.Controls.OutlookControls;") but use none of
// its types, so this file only makes the namespace exist.
namespace Renvaren.Controls.OutlookControls
{
	internal static class NamespaceAnchor
	{
	}
}
