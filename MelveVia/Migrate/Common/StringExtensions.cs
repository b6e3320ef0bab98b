using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace MelveVia.Migrate.Common;

/// <summary>
/// super useful . . but unavailable extensions for many versions of .net runtime.
/// </summary>
public static class StringExtensions
{
    public static bool StartsWith(this string input, char checkCharacter)
    {
        // Null or empty input gives false rather than throwing.
        if(string.IsNullOrEmpty(input)) return false;
        return input[0] == checkCharacter;
    }

    public static bool EndsWith(this string input, char checkCharacter)
    {
        if (string.IsNullOrEmpty(input)) return false;
        return input[input.Length-1] == checkCharacter;
    }

    public static string ReplaceAll(this string str, char[] toReplace, string replacement = "")
    {
        // RemoveEmptyEntries merges runs of the characters and drops them at both ends. For
        // "a,,b," with ',' and "-", the result is "a-b".
        var split = str.Split(toReplace, StringSplitOptions.RemoveEmptyEntries);
        return string.Join(replacement, split);
    }

    [DebuggerStepThrough]
    public static string ReplaceWithComparisonType(this string input, string oldValue, string newValue, StringComparison comparisonType)
    {
        // return early if either of the values are null, or input is empty
        if (input == null || string.IsNullOrEmpty(oldValue))
        {
            // An empty oldValue would match at every position, so it returns the input unchanged.
            return input;
        }

        // if new value is empty, then it is our Remove function
        var removeOnly = string.IsNullOrEmpty(newValue);
        // holds the position after the last item that was located for the old value
        var prevPos = 0;
        StringBuilder? sb = null;

        while (true)
        {
            // look for next occurrence starting at prevPos
            var pos = input.IndexOf(oldValue, prevPos, comparisonType);

            // break once we have run out of occurrences
            if (pos < 0)
                break;

            // The builder is created only on the first match, so strings with no match return the
            // original instance.
            sb ??= new StringBuilder(input.Length);

            // start by including characters from the position before the last match,
            // moving up the index to the start of the value we found
            sb.Append(input, prevPos, pos - prevPos);

            // if the new value is empty, then we don't include contents
            if (!removeOnly)
            {
                // add the new value in place of the old value
                sb.Append(newValue);
            }

            // set the position to the next position after the last character
            // in the old value
            prevPos = pos + oldValue.Length;
        }

        // shortcut that the value was not altered
        if (sb == null)
        {
            return input;
        }

        // get the rest of the original variable that was unmatched
        sb.Append(input, prevPos, input.Length - prevPos);

        // return our comverted string
        return sb.ToString();
    }

    public static string RemoveCharacterLiterals(this string item)
    {
        // When you're embedding certain characters into a string you have to escape them using
        // a backslash \. For example in order to set your List's delimiter to | you'll use the following as your 3rd parameter
        // "\\|". The \ translates the delimiter to a regex character.
        return Regex.Replace(item, @"\t|\n|\r|\0|\v|\f|\b|\a|\\|", string.Empty);
    }

    public static string GetFileNameWithoutExtensionSafe(this string fileName)
    {
        return Path.GetFileNameWithoutExtension(StringUtil.CleanFileName(fileName));
    }

    public static string ReplaceNonPrintableCharacters(this string item, char replaceWith)
    {

        var builder = new StringBuilder();



        foreach (var c in item)
            builder.Append(char.IsControl(c) ? replaceWith : c);
        return builder.ToString();
    }

    public static string RemoveInvalidFileFolderNameChars(this string item)
    {
        // The invalid-character arrays are fetched again for every character. A null input passes
        // through as null.
        if (item is not null) item = new string(item.Where(i => !Path.GetInvalidFileNameChars()
                .Contains(i))
            .Where(i => !Path.GetInvalidPathChars().Contains(i))
            .ToArray());
        return item;
    }

    public static bool Compare(this string value, string compareValue,
        StringComparison comparisonType = StringComparison.InvariantCultureIgnoreCase)
    {
        // The default is InvariantCultureIgnoreCase, so "ABC".Compare("abc") is true.
        return string.Compare(value, compareValue, comparisonType) == 0;
    }
}
