// Stand-in for the outside namespace Renvaren.Controls.CommonControls: src/UIPanel.cs and src/UIToolBar.cs import it ("using Renvaren.Controls.CommonControls;") but use none of
// its types, so this file only makes the namespace exist.
namespace Renvaren.Controls.CommonControls
{
	internal static class NamespaceAnchor
	{
	}
}
