/*
 * Reads an enum value's display name from a NameAttribute-derived attribute of type T on its enum
 * member, giving an empty string when that member has none.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Velvotro.Common
{
    public static class EnumExtensions
    {
        public static string GetName<T>(this Enum value)
            where T : NameAttribute
        {
            object[] attributes = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof (T), false);
            if (attributes.Length == 0)
                return string.Empty;
            // If several T attributes are applied, only the first one returned is used.
            var nameAttribute = (T) attributes[0];
            return nameAttribute.Name;
        }
    }
}
