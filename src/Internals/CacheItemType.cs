namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Kind of a shared item held by <see cref="RoundCornerCache"/>.
	/// </summary>
	internal enum CacheItemType
	{
		Undefined = 0,
		CornerRegion,
		CornerBitmap,
		TriangleLeft,
		TriangleRight,
		TriangleUp,
		TriangleDown,
	}
}
