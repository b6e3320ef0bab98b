/*
 * Picks the Amazon storage secret key from the configuration, the export key when isExport is true
 * and the import key otherwise, and wraps it in a SecretModel.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Amazon
{
	public class AmazonDefaultSecretsProvider : IAmazonSecretsProvider
	{
		public SecretModel GetSecretModel(Configuration configuration, bool isExport)
		{
			return new SecretModel
			{
				SecretKey = (isExport ? configuration.AmazonStorageSecretKeyExport : configuration.AmazonStorageSecretKeyImport)
			};
		}
	}
}
