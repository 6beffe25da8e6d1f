/*
 * Writes a request's JSON text by hand into one shared StringBuilder. Unit and Array write their
 * opening brace or bracket when constructed and the closing one when disposed, so nested using
 * blocks give nested JSON. And writes the comma between members, and callers place each comma
 * themselves. GetContent writes the common header (version, application block, auth block with the
 * licence hash), then lets a subclass add its own members through FillBody before the outer object
 * closes.
 */
using Velvotro.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace Velvotro.Api
{
    public abstract class ApiRequest
    {
        /// <summary>
        /// Each member is followed by And except the last in its object. FillBody runs after the
        /// outer object's last And, so a subclass must start with a member. The outer brace is
        /// written only when model is disposed, after FillBody returns.
        /// </summary>
        public virtual string GetContent()
        {
            var builder = new StringBuilder();
            using (var model = new Unit(builder)) {
                model.Add("version", "1.0.0");
                model.And();
                using (var appInfo = new Unit("application", builder)) {
                    appInfo.Add("application_id", "icons8winapp/APPLICATION_ID");
                    appInfo.And();
                    appInfo.Add("platform", "win");
                    appInfo.And();
                    appInfo.Add("version", "7.0.1.0");
                }
                model.And();
                using (var authInfo = new Unit("auth", builder)) {
                    // LicenseHash is read on every call, so each request carries its current
                    // value.
                    authInfo.Add("hash", AppCore.LicenseHash);
                }
                model.And();
                FillBody(builder, model);
            }

            return builder.ToString();
        }

        protected abstract void FillBody(StringBuilder builder, Unit parent);

        protected abstract class Entity : IDisposable
        {
            public Entity(StringBuilder builder)
            {
                _builder = builder;
                _builder.AppendLine(Open);
            }

            public Entity(string name, StringBuilder builder)
            {
                _builder = builder;
                _builder.AppendLine(@"""" + name + @""": " + Open);
            }

            /// <summary>
            /// Because this runs at the end of a using block, even one left through an exception,
            /// the brackets always balance, though the content may be cut short.
            /// </summary>
            public void Dispose()
            {
                _builder.AppendLine(Close);
            }

            protected readonly StringBuilder _builder;

            public void And() => _builder.AppendLine(",");
            /// <summary>
            /// Backslashes are doubled before quotes are escaped, so the backslashes added for
            /// quotes are not doubled again: a"b\c becomes a\"b\\c.
            /// </summary>
            protected static string Escape(object value) => value?.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"");
            protected abstract string Open { get; }
            protected abstract string Close { get; }
        }

        protected class Unit : Entity
        {
            protected override string Open => "{";
            protected override string Close => "}";
            readonly Dictionary<string, string> _values = new Dictionary<string, string>();

            public Unit(StringBuilder builder) : base(builder)
            {
            }

            public Unit(string name, StringBuilder builder) : base(name, builder)
            {
            }

            public void Add(string key, object value)
            {
                // A null value writes "key": "" because Escape returns null and interpolation
                // prints null as nothing.
                _builder.AppendLine($"\"{key}\": \"{Escape(value)}\"");
            }
        }

        protected class Array : Entity
        {
            protected override string Open => "[";
            protected override string Close => "]";

            readonly List<string> _items = new List<string>();

            public Array(StringBuilder builder) : base(builder)
            {
            }

            public Array(string name, StringBuilder builder) : base(name, builder)
            {
            }

            public void Add(string item)
            {
                _builder.AppendLine(@"""" + Escape(item) + @"""");
            }
        }
    }
}
