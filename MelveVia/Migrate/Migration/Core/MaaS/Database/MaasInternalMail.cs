/*
 * Stores one mail record for a user through a lazily created data-access object. Every operation
 * first calls CreateDs, which asks DbAccessFactory for an accessor keyed by the configuration,
 * this type and UserId, and then reuses that accessor.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;

namespace MelveVia.Migrate.Migration.Core.MaaS.Database
{
	public class MaasInternalMail : IPersistable
	{
		/// <summary>
		/// UserId and Configuration are set before CreateDs because the factory reads both. The
		/// accessor is not recreated if UserId changes later.
		/// </summary>
		public MaasInternalMail(Configuration configuration, string userId)
		{
			UserId = userId;
			Configuration = configuration;
			CreateDs();
		}

		[CreateIndex(true)]
		public string UserId
		{
			get;
			set;
		}

		[PrimaryKey(true)]
		public string Id
		{
			get;
			set;
		}

		public string Subject
		{
			get;
			set;
		}

		[LongText(true), AllowNull(true)]
		public string ToAddresses
		{
			get;
			set;
		}

		[AllowNull(true)]
		public string FromAddress
		{
			get;
			set;
		}

		public DateTime EmailDate
		{
			get;
			set;
		}

		public void Delete(string id)
		{
			CreateDs();

			DbAccess.Delete(id);
		}

		public bool Exists()
		{
			CreateDs();
			return DbAccess.Exists(this);
		}

		public bool Load(string id)
		{
			CreateDs();
			return DbAccess.Load(this, id);
		}

		public bool Save()
		{
			CreateDs();
			return DbAccess.Save(this);
		}

		public bool Save(bool allowUpdate)
		{
			return Save();
		}

		private void CreateDs()
		{
			if (DbAccess == null)
			{
				DbAccess = DbAccessFactory.Create(Configuration, GetType(), UserId);
			}
		}

		private IDbAccess DbAccess;
		private readonly Configuration Configuration;
	}
}
