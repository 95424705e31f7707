// Stand-in for the outside namespace Renvaren.Serialization: src/UIBrushBase.cs imports it ("using Renvaren.Serialization;") but uses none of
// its types, so this file only makes the namespace exist.
namespace Renvaren.Serialization
{
	internal static class NamespaceAnchor
	{
	}
}
