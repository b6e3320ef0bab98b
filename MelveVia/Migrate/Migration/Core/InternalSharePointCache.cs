/*
 * Keeps one settings record per name: a global administrator's email and whether that role
 * applies. The record is always stored under the fixed id Guid.Empty. Load and Save create the
 * database accessors on first use from UserId, which the constructor builds as the name plus
 * "_InternalSharePointCache".
 */
using System;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class InternalSharePointCache : InternalBase
{
    #region Constructors

    public InternalSharePointCache(Configuration configuration, string name) :
        base(configuration, name + "_InternalSharePointCache")
    {
        // Every instance takes the empty Guid as its id, and Load passes that same id, so each
        // name maps to a single record.
        Id = Guid.Empty.ToString();
    }

    #endregion

    #region Properties

    private string _globalAdministratorEmail;

    public string GlobalAdministratorEmail
    {
        get => _globalAdministratorEmail;
        set => _globalAdministratorEmail = value;
    }

    private bool _isGlobalAdministrator;

    public bool IsGlobalAdministrator
    {
        get => _isGlobalAdministrator;
        set => _isGlobalAdministrator = value;
    }

    #endregion

    public virtual bool Load()
    {
        if (_dbAccess == null)
        {
            CreateDbAccessors(UserId);
        }

        return _dbAccess.Load(this, Guid.Empty.ToString());
    }

    public override bool Save()
    {
        if (_dbAccess == null)
        {
            CreateDbAccessors(UserId);
        }

        return _dbAccess.Save(this, true);
    }

    public void Clear()
    {
        _dbAccess?.Clear();
    }
}
