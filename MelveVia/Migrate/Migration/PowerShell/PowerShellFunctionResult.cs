/*
 * Holds the outcome of one PowerShell function run: a success flag, the output objects and error
 * strings. Result and Errors start as empty collections rather than null, so callers can enumerate
 * them without checks unless the properties are set to null.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Text;

namespace MelveVia.Migrate.Migration.PowerShell
{
    public class PowerShellFunctionResult
    {
        bool _success;
        ICollection<PSObject> _result = new Collection<PSObject>();
        string[] _errors = new string[0];

        public PowerShellFunctionResult()
        {
            // default constructor
        }

        public bool Success
        {
            get => _success;
            set => _success = value;
        }

        public ICollection<PSObject> Result
        {
            get => _result;
            set => _result = value;
        }

        public string[] Errors
        {
            get => _errors;
            set => _errors = value;
        }

        /// <summary>
        /// Writes one line per output object. Null entries and null base objects are skipped, and a
        /// PSModuleInfo contributes its Description instead of its ToString text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            foreach (var ou in this.Result)
            {
                var res = ou?.BaseObject;
                if (res == null) continue;
                if (res is PSModuleInfo module)
                {
                    sb.AppendLine(module.Description);
                }
                else
                {
                    sb.AppendLine(res.ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Skips null entries and uses PSObject.ToString, so module objects are not given the
        /// Description treatment that ToString applies.
        /// </summary>
        public List<string> ResultsAsStrings()
        {
            return this.Result.Where(p => p != null).Select(p => p.ToString()).ToList();
        }
    }
}
