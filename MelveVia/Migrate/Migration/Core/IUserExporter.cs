/*
 * Processes one user's configuration and returns a ResultStatus; it is disposable.
 */
using MelveVia.Grpc.Common.Models.Enums;
using System;

namespace MelveVia.Migrate.Migration.Core;

public interface IUserExporter : IDisposable
{
    ResultStatus Process(UserConfiguration user);
}
