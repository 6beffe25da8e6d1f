/*
 * Protobuf-serializable index record behind Icon's Id, Platform and Popularity; its ProtoMember
 * numbers fix the serialized field order.
 */
using ProtoBuf;
using System;

namespace Velvotro.Core.Model
{
    [Serializable, ProtoContract]
    public class IconIndexData
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public PlatformType Platform { get; set; }

        [ProtoMember(3)]
        public long Popularity { get; set; }

        [ProtoMember(4)]
        public int CategoryNumber { get; set; }
    }
}
