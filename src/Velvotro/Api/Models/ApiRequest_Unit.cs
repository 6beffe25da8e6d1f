/*
 * Unit writes a JSON object whose members appear one per line as "key": "value".
 */
using System.Text;
using System.Collections.Generic;

namespace Velvotro.Api.Models
{
    public partial class ApiRequest
    {
        protected class Unit : Entity
        {
            private readonly Dictionary<string, string> _values;

            public Unit(StringBuilder builder) : base(builder)
            {
                _values = new Dictionary<string, string>();
            }

            public Unit(string name, StringBuilder builder) : base(name, builder)
            {
                _values = new Dictionary<string, string>();
            }

            protected override string Open { get { return "{"; } }

            protected override string Close { get { return "}"; } }

            /// <summary>
            /// Every value is written as a quoted string, so numbers and booleans also arrive as
            /// strings. A null value gives "", because string.Format prints null as empty.
            /// </summary>
            public void Add(string key, object value)
            {
                _builder.AppendLine(string.Format("\"{0}\": \"{1}\"", key, Escape(value)));
            }
        }
    }
}
