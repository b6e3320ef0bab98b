/*
 * Imports Google spaces into spaces from a list of exported space ids.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;

public interface IGoogleSpacesToSpacesImporter
{
    void ImportSpace(List<string> exportedGoogleSpaceIds);
}
