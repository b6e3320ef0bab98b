using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.Google.EnvironmentScan {
	/// <summary>
	/// Defines an interface used for storing the environment report to a Google bucket.
	/// </summary>
	public interface IEnvironmentReportStorageService {
		/// <summary>
		/// Uploads the given file to the bucket.
		/// </summary>
		bool UploadFile(string objectName, string contentType, Stream stream);

		/// <summary>
		/// Returns a link that grants read access to the object for the validFor period.
		/// </summary>
		Task<string> GenerateSignedUrl(string objectName, System.TimeSpan validFor);

		/// <summary>
		/// Removes the object from the bucket.
		/// </summary>
		Task DeleteFile(string objectName);
	}
}
