/*
 * Byte flags for list view header and footer visibility.
 */
namespace Renvaren.UIElements
{
	enum ListViewFlags : byte 
	{
		HeaderVisible = 0x01,
		FooterVisible = 0x02,
		HeaderFooter = HeaderVisible | FooterVisible,
	}
}
