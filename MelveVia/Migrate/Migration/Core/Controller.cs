/*
 * Keeps one static stop flag that any code can read or set.
 */
namespace MelveVia.Migrate.Migration.Core;

///<summary>
/// Controller
///</summary>
public class Controller{

 private static bool _stop;

 public static bool Stop{get=>_stop;set=>_stop=value;}
}
