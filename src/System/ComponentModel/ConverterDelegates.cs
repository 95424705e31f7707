namespace System.ComponentModel
{
	/// <summary>
	/// Converts a value read from a UI file into an object.
	/// </summary>
	internal delegate object StringToObjectDelegate(string str);

	/// <summary>
	/// Converts an object into the text written to a UI file.
	/// </summary>
	internal delegate string ObjectToStringDelegate(object obj);
}
