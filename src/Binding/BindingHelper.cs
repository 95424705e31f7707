using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

namespace Renvaren.UIElements.Binding
{
	internal static class BindingHelper
    {
        /// <summary>
        /// Maps a manager's runtime type to a Hashtable of member name to MemberInfo.
        /// </summary>
        private static Hashtable m_membersInfo = new Hashtable();

        /// <summary>
        /// Keys the cache by the runtime type of bmb, so each derived manager type gets its own
        /// entry. Public and non-public instance members are both searched. A name that is not
        /// found is not cached, so it is reflected again on every call.
        /// </summary>
        private static MemberInfo GetMemberInfo(BindingManagerBase bmb, string memberName, bool bProperty)
        {
			System.Type type = bmb.GetType();
            Hashtable typeMembers = (Hashtable)m_membersInfo[type];
            if (typeMembers == null)
            {
                typeMembers = new Hashtable();
                m_membersInfo[type] = typeMembers;
            }
            MemberInfo mi = null;
            if (typeMembers != null)
            {
                mi = (MemberInfo)typeMembers[memberName];
                if (mi == null)
                {
                    if (bProperty)
                        mi = type.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    else
                        mi = type.GetMethod(memberName, BindingFlags.Instance | BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    if (mi != null)
                    {
                        typeMembers[memberName] = mi;
                    }
                }
            }
            return mi;
        }

        public static object DataSource(BindingManagerBase bmb)
        {
            if (bmb != null)
            {
				// Returns null when the manager type has no DataSource property.
				PropertyInfo pi = GetMemberInfo(bmb, "DataSource", true) as PropertyInfo;
                if (pi != null)
                {
                    return pi.GetValue(bmb, null);
                }
            }
            return null;
        }

        public static Type BindType(BindingManagerBase bmb)
        {
            if (bmb != null)
            {
                PropertyInfo pi = GetMemberInfo(bmb, "BindType", true) as PropertyInfo;
                if (pi != null)
                {
                    return (Type)pi.GetValue(bmb, null);
                }
            }
            return null;
        }
        public static object GetPropertyValue(BindingManagerBase bindingManager, string dataMember, object o)
        {
            if (o == null || string.IsNullOrEmpty(dataMember))
                return null;
            // For example, "Address.City" becomes ["Address", "City"], and each segment is
            // resolved on the previous result.
            string[] path = dataMember.Split('.');
            return GetPropertyValue(bindingManager, path, o);
        }
        public static object GetPropertyValue(BindingManagerBase bindingManager, string[] propertyPath, object o)
        {
			PropertyDescriptor pd;
            // A single-segment path is first looked up in the manager's item properties. If it is
            // not found there, it falls through to the TypeDescriptor walk.
            if (propertyPath.Length == 1 && bindingManager != null)
            { // we can use bind property information
				if ((pd = bindingManager.GetItemProperties().Find(propertyPath[0], true)) != null)
                {
                    return pd.GetValue(o);
                }
            }

            for (int i = 0; i < propertyPath.Length; i++)
            {
				if (o != null)
				{
					// Find ignores case, so "city" matches a City property.
					if ((pd = TypeDescriptor.GetProperties(o).Find(propertyPath[i], true)) != null)
					{
						o = pd.GetValue(o);
						continue;
					}
				}
				// A null intermediate value or an unknown segment ends the walk with null. For
				// example, "Address.City" on an item whose Address is null returns null.
				return null;
            }
            return o;
        }
		/// <summary>
		/// Returns the index of the first match, or -1 when value or the manager is null or nothing
		/// matches. An empty propName compares the list items themselves with value.Equals.
		/// </summary>
		public static int FindPropertyValue(CurrencyManager bindingManager, string propName, object value)
		{
			if (value != null && bindingManager != null)
			{
				if (string.IsNullOrEmpty(propName))
				{
					IList lst = bindingManager.List;
					if (lst != null)
					{
						int ind = 0;
						foreach (object item in lst)
						{
							if(value.Equals(item))
							{
								return ind;
							}
							ind++;
						}
					}    
					return -1;
				}
				else
				{
					PropertyDescriptor pd = bindingManager.GetItemProperties().Find(propName, true);
					if (pd != null)
					{
						// When the list supports searching, its own Find result is returned as is,
						// with no linear scan afterwards.
						if(bindingManager.List is IBindingList && ((IBindingList)bindingManager.List).SupportsSearching)
							return ((IBindingList)bindingManager.List).Find(pd, value);
						// fallback
						for(int i = 0; i < bindingManager.List.Count; ++i)
						{
							object v = pd.GetValue(bindingManager.List[i]);
							if(value.Equals(v))
								return i;
						}
					} 
					else
					{
						// A name that is not a direct item property, such as "Address.City", is
						// resolved as a path on each list item.
						string[] path = propName.Split('.');
						IList lst = bindingManager.List;
						for (int i = 0; i < lst.Count; i++)
						{
							object o = GetPropertyValue(bindingManager, path, lst[i]);
							if(value.Equals(o))
							{
								return i;
							}
						}	
					}
				}
			}
			return -1;
		}
	}
}
