/*
 * Defines a contract that maps a Configuration and an export flag to a SecretModel.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Amazon;

public interface IAmazonSecretsProvider
{
    SecretModel GetSecretModel(Configuration configuration, bool isExport);
}
