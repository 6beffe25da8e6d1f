/*
 * Array writes a JSON array whose items appear one per line as quoted, escaped strings.
 */
using System.Text;
using System.Collections.Generic;

namespace Velvotro.Api.Models
{
    public abstract partial class ApiRequest
    {
        protected class Array : Entity
        {
            private readonly List<string> _items;

            public Array(StringBuilder builder) : base (builder)
            {
                _items = new List<string>();
            }

            public Array(string name, StringBuilder builder) : base(name, builder)
            {
                _items = new List<string>();
            }

            protected override string Open { get { return "["; } }

            protected override string Close { get { return "]"; } }

            /// <summary>
            /// Callers must call And between items: two Adds with no And between them give two
            /// strings on adjacent lines with no separating comma.
            /// </summary>
            public void Add(string item)
            {
                _builder.AppendLine(string.Format("\"{0}\"", Escape(item)));
            }
        }
    }
}
