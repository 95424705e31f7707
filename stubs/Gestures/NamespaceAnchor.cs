// Stand-in for the outside namespace Renvaren.Gestures: src/UIListView.cs imports it ("using Renvaren.Gestures;") but uses none of
// its types, so this file only makes the namespace exist.
namespace Renvaren.Gestures
{
	internal static class NamespaceAnchor
	{
	}
}
