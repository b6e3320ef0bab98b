/*
 * Holds one user's link-parser counters and a nullable run flag as a mutable value object. Clone
 * copies the eleven stored properties, and Equals and GetHashCode compare and hash the same
 * eleven, so two distinct instances with equal counters are equal. HadNoLinks is derived and takes
 * no part in any of the three. A property added later must be added to all three methods, or
 * copies and comparisons will silently leave it out.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
	public sealed class LinkParserUserStatistics : IEquatable<LinkParserUserStatistics>
	{
		private int _scanned;
		private int _mapped;
		private int _replaced;
		private int _alreadyReplaced;
		private int _googleDriveLinksFound;
		private int _replacedDocs;
		private int _replacedSheets;
		private int _replacedSlides;
		private int _replacedFolders;
		private int _replacedOther;
		/// <summary>
		/// Null means the run state was never set. HadNoLinks treats null like false, so a fresh
		/// instance with zero links found gives false, not true.
		/// </summary>
		private bool? _linkParserRan;

		public LinkParserUserStatistics()
		{
		}

		public int Scanned
		{
			get => _scanned;
			set => _scanned = value;
		}

		public int Mapped
		{
			get => _mapped;
			set => _mapped = value;
		}

		public int Replaced
		{
			get => _replaced;
			set => _replaced = value;
		}

		public int AlreadyReplaced
		{
			get => _alreadyReplaced;
			set => _alreadyReplaced = value;
		}

		public int GoogleDriveLinksFound
		{
			get => _googleDriveLinksFound;
			set => _googleDriveLinksFound = value;
		}

		public int ReplacedDocs
		{
			get => _replacedDocs;
			set => _replacedDocs = value;
		}

		public int ReplacedSheets
		{
			get => _replacedSheets;
			set => _replacedSheets = value;
		}

		public int ReplacedSlides
		{
			get => _replacedSlides;
			set => _replacedSlides = value;
		}

		public int ReplacedFolders
		{
			get => _replacedFolders;
			set => _replacedFolders = value;
		}

		public int ReplacedOther
		{
			get => _replacedOther;
			set => _replacedOther = value;
		}

		public bool? LinkParserRan
		{
			get => _linkParserRan;
			set => _linkParserRan = value;
		}

		/// <summary>
		/// True when the parser has already run and found no Google Drive links.
		/// </summary>
		public bool HadNoLinks => LinkParserRan == true && GoogleDriveLinksFound == 0;

		/// <summary>
		/// Every property is a value type, so the copy shares no state and changing one instance
		/// leaves the other unchanged.
		/// </summary>
		public LinkParserUserStatistics Clone()
		{
			return new LinkParserUserStatistics
			{
				Scanned = Scanned,
				Mapped = Mapped,
				Replaced = Replaced,
				AlreadyReplaced = AlreadyReplaced,
				GoogleDriveLinksFound = GoogleDriveLinksFound,
				ReplacedDocs = ReplacedDocs,
				ReplacedSheets = ReplacedSheets,
				ReplacedSlides = ReplacedSlides,
				ReplacedFolders = ReplacedFolders,
				ReplacedOther = ReplacedOther,
				LinkParserRan = LinkParserRan
			};
		}

		public bool Equals(LinkParserUserStatistics other)
		{
			if (other is null) return false;
			if (ReferenceEquals(this, other)) return true;
			return Scanned == other.Scanned
				&& Mapped == other.Mapped
				&& Replaced == other.Replaced
				&& AlreadyReplaced == other.AlreadyReplaced
				&& GoogleDriveLinksFound == other.GoogleDriveLinksFound
				&& ReplacedDocs == other.ReplacedDocs
				&& ReplacedSheets == other.ReplacedSheets
				&& ReplacedSlides == other.ReplacedSlides
				&& ReplacedFolders == other.ReplacedFolders
				&& ReplacedOther == other.ReplacedOther
				&& LinkParserRan == other.LinkParserRan;
		}

		/// <summary>
		/// An obj of another type becomes null through as, and the typed Equals returns false for
		/// null.
		/// </summary>
		public override bool Equals(object obj) => Equals(obj as LinkParserUserStatistics);

		/// <summary>
		/// The hash is computed from the current property values, so changing a property of an
		/// instance held as a dictionary key or set member leaves it filed under its old hash.
		/// </summary>
		public override int GetHashCode()
		{
			var hc = new HashCode();
			hc.Add(Scanned);
			hc.Add(Mapped);
			hc.Add(Replaced);
			hc.Add(AlreadyReplaced);
			hc.Add(GoogleDriveLinksFound);
			hc.Add(ReplacedDocs);
			hc.Add(ReplacedSheets);
			hc.Add(ReplacedSlides);
			hc.Add(ReplacedFolders);
			hc.Add(ReplacedOther);
			hc.Add(LinkParserRan);
			return hc.ToHashCode();
		}
	}
}
