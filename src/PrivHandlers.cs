// Imported by src/UIPanel.cs; the namespace holds no types of its own in this library.
namespace Renvaren.UIElements.PrivHandlers
{
}
