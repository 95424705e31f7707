namespace Renvaren.UIElements.Internals
{
	/// <summary>
	/// Reference counted item of <see cref="RoundCornerCache"/>. The plain instance is the slot 0
	/// placeholder and owns nothing.
	/// </summary>
	internal class BaseCaheItem
	{
		internal int m_refCount;
		internal CacheItemType m_type = CacheItemType.Undefined;

		/// <summary>
		/// Releases the resources of the item.
		/// </summary>
		public virtual void Free()
		{
		}

		/// <summary>
		/// True when the item describes the same resource, so the cached one can be shared.
		/// </summary>
		public virtual bool Equal(BaseCaheItem item)
		{
			return item != null && item.m_type == m_type;
		}
	}
}
