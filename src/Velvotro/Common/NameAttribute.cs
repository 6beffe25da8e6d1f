/*
 * Holds one alternative name that derived attributes pass through the protected constructor and
 * expose as read-only.
 */
namespace Velvotro.Common {
    using System;

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class NameAttribute : Attribute {
        #region Constructors
        protected NameAttribute(string name) {
            Name = name;
        }
        #endregion

        #region Public Fields
        /// <summary>
        /// Set only by the constructor and stored as given, null included.
        /// </summary>
        public readonly string Name;
        #endregion
    }
}
