/*
 * Icon record that protobuf encodes through ProtoMember fields 1 to 15; the other properties are
 * runtime state that protobuf skips. Lowercased name, name words and tags are built on first read
 * and cached. IsMulticolor comes from a forced flag or else the platform, and Clone makes a
 * shallow copy, optionally under a new id.
 */
using System;
using System.Linq;

using ProtoBuf;

namespace Velvotro.Interfaces
{
	[Serializable, ProtoContract]
	public  sealed class Icon
	{
		/// <summary>
		/// protobuf-net calls this parameterless constructor when deserializing, so decoded icons
		/// also start as vector and bitmap, since those flags are not encoded.
		/// </summary>
		public Icon ()
		{
			Vector = true;
			Bitmap = true;
			OriginId = 0;
		}

		/// <summary>
		/// These numbers fix the wire format; renumbering or reusing one breaks reading icons
		/// already stored.
		/// </summary>
		[ProtoMember (1)]
		public string Id { get; set; }

		[ProtoMember (2)]
		public long OriginId { get; set; }

		[ProtoMember (3)]
		public long BaseId { get; set; }

		[ProtoMember (4)]
		public string Name { get; set; }

		[ProtoMember (5)]
		public PlatformType Platform { get; set; }

		[ProtoMember (6)]
		public string Category { get; set; }

		[ProtoMember (7)]
		public string[] Tags { get; set; }

		[ProtoMember (8)]
		public DateTime CreatedDate { get; set; }

		[ProtoMember (9)]
		public long Popularity { get; set; }

		[ProtoMember (10)]
		public string Svg { get; set; }

		[ProtoMember (11)]
		public string SvgR16 { get; set; }

		[ProtoMember (12)]
		public string SvgR30 { get; set; }

		[ProtoMember (13)]
		public string SvgR40 { get; set; }

		[ProtoMember (14)]
		public string SvgR80 { get; set; }

		[ProtoMember (15)]
		public string SvgS { get; set; }

		public int SizeIndex { get; set; }
		public bool Bitmap { get; set; }
		public bool Vector { get; set; }
		public bool Nolink { get; set; }
		public bool? IsMulticolorForce { get; set; }

		public bool UnknownColoring { get; set; }

		public Icon Clone (string id = null)
		{
			// The copy is shallow: Tags and the cached lowercase arrays are shared with the
			// source, and the caches keep the source's values from when they were first read.
			var clone = (Icon)MemberwiseClone ();

			if (id != null)
			{
				clone.Id = id;
			}

			return clone;
		}

		private string[] _LowerNameWords;

		public string[] LowerNameWords
		{
			get
			{
				// Splits on single spaces only, so a name of "red  car" yields "red", an empty
				// entry and "car".
				return _LowerNameWords ?? (_LowerNameWords = LowerName.Split (new[] { ' ' }));
			}
		}

		private string _LowerName;

		public string LowerName
		{
			get
			{
				// Lowered with the current culture and cached, so later changes to Name are not
				// seen; a null Name throws on first read.
				return _LowerName ?? (_LowerName = Name.ToLower ());
			}
		}

		private string[] _LowerTags;

		public string[] LowerTags
		{
			get
			{
				// Stays null while Tags is null, and since null is not cached it is rebuilt on
				// each read until Tags is set.
				return _LowerTags ?? (_LowerTags = Tags?.Select (t => t.ToLower ()).ToArray ());
			}
		}

		public bool IsMulticolor
		{
			get
			{
				// A forced value overrides the platform rule; otherwise only the Color and Office
				// platforms count as multicolor.
				if (IsMulticolorForce.HasValue)
				{
					return IsMulticolorForce.Value;
				}

				return Platform == PlatformType.Color || Platform == PlatformType.Office;
			}
		}
	}
}
