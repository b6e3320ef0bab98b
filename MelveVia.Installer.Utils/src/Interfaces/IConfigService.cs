/*
 * Contract that takes parsed Arguments and applies them as settings, with a separate method for
 * each target component.
 */
using MelveVia.Installer.Utils.Models;

namespace MelveVia.Installer.Utils.Interfaces;

interface IConfigService
{
    void ApplyParametersForMigrationService(Arguments arguments);
    void ApplyParametersForApi(Arguments arguments);
    void ApplyParametersForStatsProcessor(Arguments arguments);
    void ApplyParametersForServiceController(Arguments arguments);
}
