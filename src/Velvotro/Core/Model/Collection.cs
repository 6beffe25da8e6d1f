/*
 * Protobuf-serializable icon collection whose ProtoMember numbers fix the serialized layout, so
 * renumbering them would break reading stored data.
 */
using Velvotro.Core.Model;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace Velvotro.Core.Model
{
    [Serializable, ProtoContract]
    public class Collection
    {
        [ProtoMember(1)]
        public string Id { get; set; }

        [ProtoMember(2)]
        public int Revision { get; set; }

        /// <summary>
        /// Created and Modified start at DateTime.MinValue until assigned.
        /// </summary>
        [ProtoMember(3)]
        public DateTime Created { get; set; } = DateTime.MinValue;

        [ProtoMember(4)]
        public DateTime Modified { get; set; } = DateTime.MinValue;

        [ProtoMember(5)]
        public string Name { get; set; }

        [ProtoMember(6)]
        public bool IsDefault { get; set; }

        [ProtoMember(7)]
        public bool IsRecentlyDownloaded { get; set; }

        [ProtoMember(8)]
        public string Link { get; set; }

        [ProtoMember(9)]
        public List<Icon> Icons { get; set; } = new List<Icon>();

        /// <summary>
        /// Returns an empty string rather than null when Name is unset.
        /// </summary>
        public override string ToString() => Name ?? "";
    }
}
