using Google.Apis.Calendar.v3.Data;
using MelveVia.Migrate.Migration.Google;

/// <summary>
/// The attachment half of the appointment exporter: the Drive files attached to an event are
/// downloaded into the appointment.
/// </summary>
internal sealed partial class GoogleAppointmentExporter
{
	private void AddAttachments(Event e, GoogleDriveDownloadService downloadService)
	{
		if (e.Attachments == null || e.Attachments.Count == 0 || downloadService == null)
		{
			return;
		}

		long size = 0L;
		foreach (var attachment in e.Attachments)
		{
			size += this.AddAttachmentFromResource(downloadService, attachment);
		}

		logger.Debug("Added {Count} attachments ({Size} bytes) to appointment {MessageId}", e.Attachments.Count, size, this._messageId);
	}
}
