/*
 * Maps command-line switches written as /Name:value or -Name:value onto public properties by
 * reflection, and prints usage text for /help or /?. ParseArgs first looks for a help switch; if
 * it finds one it prints usage and parses nothing, otherwise ParseArguments strips the prefix and
 * matches each name, ignoring case, against properties declared on this object's runtime type,
 * then on the optionsType passed in. Matches on this object are written to its properties, while
 * matches on optionsType are converted and stored in ExtraOptions. Only string, int, DateTime,
 * bool and enum properties, including their Nullable forms, are accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace MelveVia.Migrate.Common
{
    public class CommandLineParser
    {
        private bool _WindowsApplication;

        /// <summary>
        /// Holds values for options matched on optionsType rather than on this object, keyed by the
        /// property's declared name, not by the spelling that was typed.
        /// </summary>
        private Dictionary<string, Object> _ExtraOptions = new Dictionary<string, object>();

        public CommandLineParser()
        {
        }

        public Dictionary<string, Object> ExtraOptions
        {
            get { return _ExtraOptions; }
            set { _ExtraOptions = value; }
        }

        public bool WindowsApplication
        {
            get { return _WindowsApplication; }
            set { _WindowsApplication = value; }
        }

        /// <summary>
        /// Lists the object's own declared options and then optionsType's, each group sorted
        /// separately; the process exits with code 0 only when end is true.
        /// </summary>
        void DisplayUsage(Object options, Type optionsType, bool end)
        {
            StringBuilder sb = new StringBuilder();
            // GetEntryAssembly can return null when there is no managed entry point, so the
            // calling assembly supplies the program name instead.
            Assembly exeAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

            sb.AppendLine(String.Format(@"Usage: {0} [options]",
                    exeAssembly.GetName().Name));
            sb.AppendLine(@"Options:");

            foreach (String o in GetOptions(options.GetType().GetProperties(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)))
            {
                sb.AppendLine(o);
            }
            
            foreach (String o in GetOptions(optionsType.GetProperties(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public)))
            {
                sb.AppendLine(o);
            }

            Console.WriteLine(sb.ToString());
            
            if (end)
            {
                Environment.Exit(0);
            }
        }

        IEnumerable<String> GetOptions(PropertyInfo[] properties)
        {
            // Properties of unsupported types format to null and are dropped here; the rest sort
            // by their formatted text, which begins with the property name.
            return from p in properties
                select FormatOption(p) into a
                where a != null
                orderby a
                select a;
        }

        static string FormatOption(PropertyInfo p)
        {
            Type t = p.PropertyType;
            // Unwraps Nullable<T>, so an int? property is shown and checked as int.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) t = t.GenericTypeArguments[0];

            if (!IsValidOption(t))
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            // Bool options are plain switches and get no value placeholder: a string property Path
            // prints as '  /Path:<value>' and a bool Verbose as '  /Verbose'.
            sb.AppendLine(String.Format(@"  /{0}{1}", p.Name, t != typeof(bool) ? ":<value>" : ""));
            foreach (OptionAttribute attribute in p.GetCustomAttributes(typeof(OptionAttribute)))
            {
                if (attribute != null && !String.IsNullOrEmpty(attribute.Usage))
                {
                    sb.Append("       " + attribute.Usage);
                }
            }
            return sb.ToString();
        }
        
        static bool IsValidOption(Type t)
        {
            return t == typeof(string) || t == typeof(int) ||  t == typeof(DateTime) || t == typeof(bool) || t.IsEnum;
        }
        
        void SetProperty(String name, Object value)
        {
            // GetType() returns the runtime type, so this reaches properties declared on a derived
            // class, the same ones ParseArguments matched.
            GetType().InvokeMember(name,
                                  BindingFlags.Instance | BindingFlags.Static | 
                                  BindingFlags.Public | BindingFlags.SetProperty,
                                  null, this, new [] {value});
        }

        object ParseOption(PropertyInfo i, String arg, bool known)
        {
            Object value = null;

            Type t = i.PropertyType;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) t = t.GenericTypeArguments[0];

            switch (t.Name)
            {
                case "String":
                {
                    // The value is everything after the first colon, so 'Path:C:\data' gives the
                    // value 'C:\data'.
                    value = arg.Substring(NameValueSeperator(i, arg) + 1);
                    break;
                }
                case "Int32":
                {
                    int n = NameValueSeperator(i, arg);
                    int x;
                    if (Int32.TryParse(arg.Substring(n + 1), out x))
                    {
                        value = x;
                    }
                    else
                    {
                        throw new Exception(
                            String.Format(@"Integer value expected for option {0}. Found {1}",
                                         i.Name.ToLower(), arg.Substring(n + 1)));
                    }
                    break;
                }
                case "DateTime":
                {
                    int n = NameValueSeperator(i, arg);
                    DateTime d;
                    if (DateTime.TryParse(arg.Substring(n + 1), out d))
                    {
                        value = d;
                    }
                    else
                    {
                        throw new Exception(
                            String.Format(@"DateTime value expected for option {0}. Found {1}",
                                         i.Name.ToLower(), arg.Substring(n + 1)));

                    }
                    break;
                }
                // The option's presence alone sets true; no colon is required and any text after
                // one is not read, so 'Verbose:false' still yields true.
                case "Boolean":
                {
                    value = true;
                    break;
                }
                default:
                {
                    if (t.IsEnum)
                    {
                        int n = NameValueSeperator(i, arg);
                        try
                        {
                            // Enum.Parse here matches member names case-sensitively and also
                            // accepts numeric text; any failure is rethrown with the text and the
                            // enum name.
                            value = Enum.Parse(t, arg.Substring(n + 1));
                        }
                        catch (Exception)
                        {
                            throw new Exception(String.Format("Unable to convert {0} to enum of type {1}", arg.Substring(n + 1), t.Name));
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Unknown type. Only Enums, string, int, DateTime and bool are supported, Found {0}.",t.ToString()));
                    }
                    break;
                }
            }

            if (known)
            {
                SetProperty(i.Name, value);
            }

            return value;
        }
        
        static int NameValueSeperator(PropertyInfo i, String arg)
        {
            int n = arg.IndexOf(':');
            if (n == -1)
            {
                throw new Exception(String.Format(@"Colon expected following option {0}. Found {1}",
                    i.Name.ToLower(), arg));
            }
            return n;
        }

        public void ParseArgs(String[] args)
        {
            ParseArgs(args, typeof(object));
        }

        public void ParseArgs(String[] arguments, Type optionsType)
        {
            Boolean helpUsed = false;
            foreach (String arg in arguments)
            {
                // Arguments are checked for a prefix only until a help switch is found; anything
                // after it is not examined.
                if (!arg.StartsWith("/") && !arg.StartsWith("-"))
                {
                    throw new ArgumentException(@"All arguments must be prefixed with / or -");
                }

                String a = arg.Substring(1);

                // StartsWith means any switch that begins with help or ?, such as /helpme, also
                // prints usage.
                if (!a.StartsWith("help", StringComparison.OrdinalIgnoreCase) &&
                    !a.StartsWith("?", StringComparison.OrdinalIgnoreCase)) continue;
                    
                DisplayUsage(this, optionsType, false);
                helpUsed = true;
                break;
            }

            if (!helpUsed)
            {
                // Substring(1) drops the / or - so that names compare without it; every argument
                // has already been prefix-checked, because no help switch was seen.
                ParseArguments(from a in arguments select a.Substring(1), this, optionsType);
            }
        }
        
        void ParseArguments(
            IEnumerable<String> arguments, object options, Type optionsType)
        {
            PropertyInfo[] knownProperties = options.GetType().GetProperties(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

            PropertyInfo[] unknownProperties = optionsType.GetProperties(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);

            foreach (String arg in arguments)
            {
                string argument = arg;
                // Name matching ignores case, so 'count:5' and 'COUNT:5' both reach a property
                // named Count; this object's properties are tried before optionsType's.
                PropertyInfo i = knownProperties.
                    FirstOrDefault(x => x.Name.Equals(GetOptionName(argument), StringComparison.OrdinalIgnoreCase));
                if (i != null)
                {
                    ParseOption(i, argument, true);
                }
                else
                {
                    i = unknownProperties.
                        FirstOrDefault(x => x.Name.Equals(GetOptionName(argument), StringComparison.OrdinalIgnoreCase));
                    if (i != null)
                    {
                        // Dictionary.Add throws if the same optionsType option appears twice,
                        // whereas a repeated option on this object simply overwrites the earlier
                        // value.
                        ExtraOptions.Add(i.Name, ParseOption(i, argument, false));
                    }
                }

                // An argument that matches neither set of properties stops parsing with an
                // exception; options set before it keep their values.
                if (i == null)
                {
                    throw new Exception(String.Format("Unknown command line argument: {0}", argument));
                }
            }

        }

        /// <summary>
        /// Returns the text before the first colon, or the whole string when there is none:
        /// 'Count:12' gives 'Count', and 'Verbose' stays 'Verbose'.
        /// </summary>
        string GetOptionName(string v)
        {
            int n = v.IndexOf(':');
            if (n != -1)
            {
                return v.Substring(0, n);
            }
            return v;
        }
    }
}
