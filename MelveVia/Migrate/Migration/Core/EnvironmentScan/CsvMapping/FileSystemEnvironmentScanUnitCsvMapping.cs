/*
 * Defines the CSV column layout for file-system scan units by extending the base scan-unit map
 * with permission flags and limited-access fields. The base constructor runs first, so these
 * columns follow its columns, numbered by the shared ColumnIndex counter in statement order.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

/// <summary>
/// CSV mapping configuration for FileSystemEnvironmentScanUnit.
/// Ensures that permissions, limited access details, removed members etc. are captured in CSV output.
/// </summary>
public class FileSystemEnvironmentScanUnitCsvMapping : BaseEnvironmentScanUnitCsvMapping<FileSystemEnvironmentScanUnit>
{
	/// <summary>
	/// Initializes mappings including permission values and limited access metadata.
	/// </summary>
	public FileSystemEnvironmentScanUnitCsvMapping()
	{
		// ColumnIndex++ hands out the current value and then advances it, so reordering these
		// lines reorders the CSV columns. For example, if the base leaves it at 10, FullControl
		// lands at 10 and RestrictionType at 28. The true argument reuses any map the base already
		// holds for the member, so Name and Index override that map rather than adding a duplicate
		// column.
		Map(ownedObject => ownedObject.FullControl, true).Name("FullControl").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.TraverseFolderExecuteFile, true).Name("TraverseFolderExecuteFile").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.ListFolderReadData, true).Name("ListFolderReadData").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.ReadAttributes, true).Name("ReadAttributes").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.ReadExtendedAttributes, true).Name("ReadExtendedAttributes").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.CreateFilesWriteData, true).Name("CreateFilesWriteData").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.CreateFoldersAppendData, true).Name("CreateFoldersAppendData").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.WriteAttributes, true).Name("WriteAttributes").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.WriteExtendedAttributes, true).Name("WriteExtendedAttributes").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.DeleteSubdirectoriesAndFiles, true).Name("DeleteSubdirectoriesAndFiles").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.Remove, true).Name("Remove").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.ReadPermissions, true).Name("ReadPermissions").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.ChangePermissions, true).Name("ChangePermissions").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.TakeOwnership, true).Name("TakeOwnership").Index(ColumnIndex++);
		// From here on the calls omit the second argument, which in CsvHelper defaults to the same
		// reuse behavior.
		Map(ownedObject => ownedObject.RequiresLimitedAccess).Name("RequiresLimitedAccess").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.LimitedAccessReason).Name("LimitedAccessReason").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.RemovedMembersCount).Name("RemovedMembersCount").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.DowngradedRolesCount).Name("DowngradedRolesCount").Index(ColumnIndex++);
		Map(ownedObject => ownedObject.RestrictionType).Name("RestrictionType").Index(ColumnIndex++);
	}
}
