/*
 * Single asynchronous entry point that carries out the work chosen by parsed Arguments.
 */
using MelveVia.Installer.Utils.Models;

namespace MelveVia.Installer.Utils.Interfaces;

interface IUtilController
{
    Task Run(Arguments args);
}
