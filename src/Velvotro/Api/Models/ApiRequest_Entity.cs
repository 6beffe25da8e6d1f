/*
 * Base for the streaming JSON writers. The constructor writes the opening line, Dispose writes the
 * closing bracket, and And writes a comma. Nesting therefore follows the using blocks, and commas
 * appear only where And is called.
 */
using System;
using System.Text;

namespace Velvotro.Api.Models
{
    public partial class ApiRequest
    {
        protected abstract class Entity : IDisposable
        {
            protected readonly StringBuilder _builder;

            protected abstract string Open { get; }

            protected abstract string Close { get; }

            public Entity(StringBuilder builder)
            {
                _builder = builder;
                _builder.AppendLine(Open);
            }

            public Entity(string name, StringBuilder builder)
            {
                _builder = builder;
                _builder.AppendLine(string.Format("\"{0}\": {1}", name, Open));
            }

            public void Dispose()
            {
                _builder.AppendLine(Close);
            }

            public void And()
            {
                _builder.AppendLine(",");
            }

            /// <summary>
            /// Doubles backslashes before escaping quotes; in the reverse order the backslash added
            /// for each quote would itself be doubled. Null stays null.
            /// </summary>
            protected static string Escape(object value)
            {
                if (value == null)
                    return null;

                return value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"");
            }
        }
    }
}
