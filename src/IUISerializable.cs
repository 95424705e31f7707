namespace Renvaren.UIElements
{
	/// <summary>
	/// Receives one decoded property as a name and a text value; bIsAttribute tells an XML
	/// attribute from a child element.
	/// </summary>
	internal delegate bool DecodeXmlPropertyDelegate(string name, string value, object userParam, bool bIsAttribute);

	/// <summary>
	/// Defines the serialization methods suitable for all <see cref="IUIElement"/> implementations 
	/// </summary>
	public interface IUISerializable
	{
		///	<summary>
		///	Deserializes the string from the <see cref="UIReader"/> and processes it in the subroutine.
		///	</summary>
		///	<param name="reader">current <see cref="UIReader"/> object.</param>
		void ReadXml(Renvaren.UIElements.UIReader reader);
		///<summary>
		///Writes out the element object to given <see cref="UIWriter"/> object.
		///</summary>
		///<param name="writer">current <see cref="UIWriter"/> object.</param>
		///<param name="name">element name.</param> 
		void WriteXml(Renvaren.UIElements.UIWriter writer, string name);		
	}
}
