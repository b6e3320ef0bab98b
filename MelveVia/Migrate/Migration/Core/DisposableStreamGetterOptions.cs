namespace MelveVia.Migrate.Migration.Core
{
	/// <summary>
	/// Options for controlling how document streams are retrieved.
	/// Provides default values when no options are specified.
	/// </summary>
	public class DisposableStreamGetterOptions
	{
		/// <summary>
		/// Indicates whether errors related to hash not matching away should be ignored.
		/// </summary>
		/// <remarks>When enabled, the process will not throw an error if the computed hash does not match the expected hash.</remarks>
		public bool IgnoreHashNotMatchError { get; set; }

		/// <summary>
		/// When true, <see cref="DisposableFileDownloadStream"/> returns a seekable
		/// <see cref="AsyncSeekableFileStreamView"/> instead of <see cref="DisposableStreamView"/>.
		/// Required for Google Drive content where seek positions recorded in the source file
		/// are used for comment parsing, and also for GDrive Word resources that require
		/// seekable reads. Only set this for GDrive document processing paths.
		/// </summary>
		public bool UseSeekableFileDownloadStream { get; set; }
	}
}
