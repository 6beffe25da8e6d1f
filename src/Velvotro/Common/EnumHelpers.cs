/*
 * Attributes that attach a string name to enum members and other fields or properties, plus an
 * extension that reads one attribute kind's name back from an enum value by reflection.
 */
using System;

namespace Velvotro.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class NameAttribute : Attribute
    {
        protected NameAttribute(string name)
        {
            Name = name;
        }

        public readonly string Name;
    }

    public sealed class DisplayNameAttribute : NameAttribute
    {
        public DisplayNameAttribute(string name) : base(name)
        {
        }
    }

    public sealed class AnalyticsNameAttribute : NameAttribute
    {
        public AnalyticsNameAttribute(string name) : base(name)
        {
        }
    }

    public static class EnumExtensions
    {
        public static string GetName<T>(this Enum value) where T : NameAttribute
        {
            // The member is found by the value's ToString, so an undefined number or a combined
            // flags value finds no member, and indexing the empty array throws.
            var attributes = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(T), false);
            // A member without an attribute of type T gives an empty string rather than null.
            if (attributes.Length == 0)
            {
                return string.Empty;
            }
            return ((T) attributes[0]).Name;
        }
    }
}
