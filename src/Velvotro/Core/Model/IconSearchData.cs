/*
 * Compact search record storing name, tags and subcategory as numbers rather than text; Icon reads
 * and writes CreatedDate through it.
 */
using ProtoBuf;
using System;

namespace Velvotro.Core.Model
{
    [Serializable, ProtoContract]
    public class IconSearchData
    {
        [ProtoMember(1)]
        public int Name { get; set; }

        [ProtoMember(2)]
        public int[] Tags { get; set; }

        [ProtoMember(3)]
        public short SubCategory { get; set; }

        [ProtoMember(4)]
        public DateTime CreatedDate { get; set; }
    }
}
