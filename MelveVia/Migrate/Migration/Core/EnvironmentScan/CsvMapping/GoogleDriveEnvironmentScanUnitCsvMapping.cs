/*
 * Extends the base scan-unit map with Google Drive ownership, parent and sharing-role columns.
 * These are placed after the base columns, in statement order, through the shared ColumnIndex
 * counter.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

/// <summary>
/// CSV mapping configuration for GoogleDriveEnvironmentScanUnit.
/// </summary>
public class GoogleDriveEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<GoogleDriveEnvironmentScanUnit>
{
	/// <summary>
	/// Initializes mappings including Google Drive-specific collections and flags.
	/// </summary>
	public GoogleDriveEnvironmentScanUnitCsvMapping()
	{
		Map(ownedObject => ownedObject.Owner).Name("Owner").Index(ColumnIndex++);
		// ParentIds is the only member here given an explicit converter. The remaining members,
		// including Owners through Organizers, use CsvHelper's default conversion for their types.
		Map(ownedObject => ownedObject.ParentIds).Name("ParentIds").TypeConverter(new ListSseOperatorTypeConverter<string>()).Index(ColumnIndex++);
		Map(ownedObject => ownedObject.OwnedExternally).Name("OwnedExternally").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.IsSharedDrive).Name("IsSharedDrive").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Owners).Name("Owners").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Commenters).Name("Commenters").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Writers).Name("Writers").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Readers).Name("Readers").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Organizers).Name("Organizers").Index(ColumnIndex++);
	}
}
