/*
 * Abstract attribute base that stores one name, fixed when a derived attribute is constructed.
 */
using System;

namespace Velvotro.Core
{
    /// <summary>
    /// AllowMultiple defaults to false, so each field or property takes at most one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public abstract class NameAttribute : Attribute
    {
        public readonly string Name;

        protected NameAttribute(string name)
        {
            Name = name;
        }
    }
}
