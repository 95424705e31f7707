namespace Renvaren.UIElements
{
	/// <summary>
	/// Provides functionality for copying the live elements.
	/// </summary>
	public interface ICopyable
	{
		/// <summary>
		/// Copies the properties of given object to this object
		/// </summary>
		/// <param name="srcObject">source object</param>
		void Copy(object srcObject);
	}
}
