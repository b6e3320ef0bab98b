using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Single signature value with an optional HTML form and an auto-add flag kept as a string.
	/// </summary>
	public class InternalSignature : InternalValueBase, IBasicInternalItem
	{
		private string _htmlSignature = string.Empty;
		private string _autoAddSignature = string.Empty;

		public InternalSignature(Configuration configuration)
			: base(configuration, null)
		{
			// A new GUID per instance, so signatures never share an ID unless one is assigned
			// afterwards.
			Id = Guid.NewGuid().ToString();
		}

		/// <summary>
		/// This member is not allowed to set a value, as it cannot be validated
		/// like <see cref="Value"/>. This member is required for <see cref="IBasicInternalItem"/>
		/// </summary>
		[NotPersistable]
		public string ExtraInfo
		{
			get { return string.Empty; }
			set { throw new NotSupportedException(AppResources.ExtraInfoError); }
		}

		/// <summary>
		/// Signature value
		/// </summary>
		[LongText(true)]
		public override string Value
		{
			// The getter writes HtmlSignature and AutoAddSignature as a side effect, so reading
			// Value can change state.
			get
			{
				// If the migration is Google for work and it's host version is Exchange then we want to make the signature html, and add a flag for it being on for auto add,
				// if it has an html signature.
				if (_configuration.MigrationPlatform == MigrationPlatformExport.GoogleAppsMigration
					  && _configuration.IsExchangeWsImport())
				{
					HtmlSignature = base.Value;
					if (!string.IsNullOrEmpty(HtmlSignature))
					{
						// Stored as the text of true.ToString(); it is only ever set here, never
						// cleared, by this getter.
						AutoAddSignature = true.ToString();
					}
				}

				// Exchange imports always get the plain base value, even after it was copied into
				// HtmlSignature above.
				if (_configuration.IsExchangeWsImport())
					return base.Value;

				// Other targets prefer the HTML form and fall back to the plain value when it is
				// empty.
				if (string.IsNullOrEmpty(HtmlSignature))
					return base.Value;
				return HtmlSignature;
			}
			set
			{
				base.Value = value;
			}
		}

		/// <summary>
		/// HTML version of the signature in <see cref="Value"/>.
		/// </summary>
		[LongText(true)]
		public string HtmlSignature
		{
			get { return _htmlSignature; }
			set { _htmlSignature = value; }
		}

		/// <summary>
		/// When true, the <see cref="Value"/> will be added to new messages.
		/// </summary>
		public string AutoAddSignature
		{
			get { return _autoAddSignature; }
			set { _autoAddSignature = value; }
		}
	}
}
