/*
 * Reads and writes name,value text files in which each line holds exactly one comma, lines
 * starting with # are comments, and names must be unique ignoring case. Both parse methods read
 * line by line through GetNameValuePair, which trims, optionally lowercases and validates a line
 * or returns null to skip it; they then reject any repeated name with a ConfigurationException
 * naming the line. SaveNameValueFile checks the whole list for duplicates before opening the file,
 * so a rejected list leaves an existing file untouched.
 */
using System.Collections.Generic;
using System.IO;

namespace MelveVia.Migrate.Common;

public class CsvHelper
{
    public static void SaveNameValueFile(string fileName, List<NameValueStringPair> pairs)
    {
        // count is the 1-based position in the list used in the error, and it also counts pairs
        // later skipped for an empty name or value.
        var count = 1;
        var dupCheckDict = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var pair in pairs)
        {
            if (dupCheckDict.Contains(pair.Name))
            {
                throw new ConfigurationException(
                    string.Format(@"The entry '{0}' on line number {1} is already present, duplicate entries are not permitted",
                        pair.Name, count));
            }
            dupCheckDict.Add(pair.Name);
            count++;
        }
        // Passing false overwrites: an existing file is replaced, not appended to.
        using (var file = new StreamWriter(fileName, false))
        {
            foreach (var pair in pairs)
            {
                // Pairs with an empty name or value are left out, since the parser would reject
                // such a line.
                if (string.IsNullOrEmpty(pair.Name) || string.IsNullOrEmpty(pair.Value))
                {
                    continue;
                }
                file.WriteLine(string.Format("{0},{1}", pair.Name, pair.Value));
            }

        }
    }

    public static List<NameValueStringPair> ParseNameValueFile(string fileName, bool lowerCase)
    {
        Dictionary<string, NameValueStringPair> dict = 
            new Dictionary<string, NameValueStringPair>(System.StringComparer.OrdinalIgnoreCase);

        using (StreamReader file = File.OpenText(fileName))
        {
            string line = null;
            int lineNumber = 1;
            while ((line = file.ReadLine()) != null)
            {
                NameValueStringPair pair = GetNameValuePair(line, lowerCase, lineNumber);
                if (pair != null)
                {
                    if (dict.ContainsKey(pair.Name))
                    {
                        throw new ConfigurationException(
                            string.Format(@"The entry '{0}' on line number {1} is already present, duplicate entries are not permitted",
                                pair.Name, lineNumber));
                    }
                    dict.Add(pair.Name, pair);
                }
                // Incremented for every line, including blank and comment lines, so errors point
                // at the physical line in the file.
                lineNumber++;
            }
        }

        List<NameValueStringPair> retVal = new List<NameValueStringPair>(dict.Values);
        // The result follows NameValueStringPair's default sort order, not the order of lines in
        // the file.
        retVal.Sort();
        return retVal;
    }

    /// <summary>
    /// Same parsing and duplicate rules as ParseNameValueFile, but returns a case-insensitive
    /// name-to-value lookup with no sorting.
    /// </summary>
    public static Dictionary<string, string> ParseNameValueFileDictionary(string fileName, bool lowerCase)
    {
        Dictionary<string, string> retVal =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        using (StreamReader file = File.OpenText(fileName))
        {
            string line = null;
            int lineNumber = 1;
            while ((line = file.ReadLine()) != null)
            {
                NameValueStringPair pair = GetNameValuePair(line, lowerCase, lineNumber);
                if (pair != null)
                {
                    if (retVal.ContainsKey(pair.Name))
                    {
                        throw new ConfigurationException(
                            string.Format(@"The entry '{0}' on line number {1} is already present, duplicate entries are not permitted",
                                pair.Name, lineNumber));
                    }
                    retVal.Add(pair.Name, pair.Value);
                }
                lineNumber++;
            }
        }
        return retVal;
    }

    static NameValueStringPair GetNameValuePair(string line, bool lowerCase, int lineNumber)
    {
        if (string.IsNullOrEmpty(line))
        {
            return null;
        }

        // Trimming comes before the comment test, so an indented # line is still a comment; a line
        // of only spaces trims to empty and then fails the field-count check.
        line = line.Trim();
        if (lowerCase)
        {
            line = line.ToLowerInvariant();
        }
        if (line.StartsWith("#"))
        {
            return null; //a comment line
        }
        // Exactly one comma is allowed: "a,b,c" splits into three parts and is rejected here, and
        // "a," gives an empty value and is rejected below.
        string[] values = line.Split(",".ToCharArray());
        if (values.Length != 2)
        {
            throw new ConfigurationException(
                string.Format(@"Line number {0} is invalid", lineNumber));
        }
        string name = values[0];
        string value = values[1];
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(value))
        {
            throw new ConfigurationException(
                string.Format(@"Both name and value cannot be empty (line {0})", lineNumber));
        }
        name = name.Trim();
        value = value.Trim();
        NameValueStringPair retVal = new NameValueStringPair();
        retVal.Name = name;
        retVal.Value = value;
        return retVal;
    }
}
