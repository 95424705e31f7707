// Stand-in for the outside namespace Renvaren.ComponentModel: src/UIBrushBase.cs imports it ("using Renvaren.ComponentModel;") but uses none of
// its types, so this file only makes the namespace exist.
namespace Renvaren.ComponentModel
{
	internal static class NamespaceAnchor
	{
	}
}
