namespace Renvaren.UIElements
{
	/// <summary>
	/// Defines the kind of a scroll movement reported by the scroll events.
	/// </summary>
	public enum ScrollType
	{
		/// <summary>
		/// The position was changed through code, not by a gesture.
		/// </summary>
		None = 0,
		/// <summary>
		/// Same value as None: no gesture step is known for the change.
		/// </summary>
		UnInitialized = None,
		/// <summary>
		/// A scroll gesture begins.
		/// </summary>
		Start = 1,
		/// <summary>
		/// An intermediate step of a running scroll.
		/// </summary>
		Scroll = 2,
		/// <summary>
		/// A scroll gesture ends.
		/// </summary>
		End = 3
	}
}
