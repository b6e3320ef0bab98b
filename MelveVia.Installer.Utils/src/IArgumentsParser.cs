/*
 * Contract for turning raw command-line strings into an Arguments model.
 */
using MelveVia.Installer.Utils.Models;

namespace MelveVia.Installer.Utils;

interface IArgumentsParser
{
    Arguments Parse(string[] arguments);
}
