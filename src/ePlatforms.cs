using System;

namespace Renvaren.UIElements
{
	/// <summary>
	/// The platform the library runs on.
	/// </summary>
	public enum ePlatforms
	{
		Desktop,
	}
}
