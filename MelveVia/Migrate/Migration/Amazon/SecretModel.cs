/*
 * Holds a secret key and an encryption key as strings in private fields exposed through
 * properties; both stay null until set.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Amazon {
    public class SecretModel {
        public SecretModel() {
        }
        public string SecretKey {
            get => _secretKey;
            set => _secretKey = value;
        }

        public string EncryptionKey {
            get => _encryptionKey;
            set => _encryptionKey = value;
        }

        private string _secretKey;
        private string _encryptionKey;
    }
}
