/*
 * Splits a full name into forename, middle names and surname by trying regex patterns in order and
 * using the first that matches. The caller chooses between the whitespace-separated and the
 * dot-separated pattern sets. Blank input gives an empty NameParts, and input that no pattern
 * matches becomes the Surname in full.
 */
using System;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Common
{
    public static class NameHelper
    {
        /// <summary>
        /// First pattern reads "Ann Mary Lee" as forename Ann, middle names "Mary ", surname Lee;
        /// the second reads "Lee, Ann Mary" as surname Lee, forename Ann, middle "Mary". \w
        /// excludes '-', so "Anne-Marie Lee" matches neither pattern.
        /// </summary>
        private static string[] parsers = new[]
        {
            @"^(?<forename>^\w+)\s+(?<middlenames>(\w+\s+)*)(?<surname>\w+)$",
            @"^(?<surname>\w+),\s*(?<forename>\w+)\s*(?<middlenames>.+)?$"
        };

        /// <summary>
        /// Same two shapes with dots as separators, e.g. "ann.lee" gives forename ann and surname
        /// lee.
        /// </summary>
        private static string[] dotparsers = new[]
        {
            @"^(?<forename>^\w+)\.+(?<middlenames>(\w+\.+)*)(?<surname>\w+)$",
            @"^(?<surname>\w+),\.*(?<forename>\w+)\.*(?<middlenames>.+)?$"
        };

        public static NameParts GetNameParts(string name, bool dotseparator = false)
        {
            // Null, empty or whitespace-only input yields a NameParts whose IsEmpty is true.
            if (string.IsNullOrWhiteSpace(name))
            {
                return new NameParts();
            }

            foreach (string nameParserPattern in dotseparator ? dotparsers : parsers)
            {
                Match match = Regex.Match(name, nameParserPattern);

                if (match.Success)
                {
                    return createNameParts(match);
                }
            }

            // couldn't parse name
            return new NameParts { Surname = name };
        }

        private static NameParts createNameParts(Match match)
        {
            return new NameParts
            {
                Forename = match.Groups["forename"].Value,
                Surname = match.Groups["surname"].Value,
                MiddleNames = GetNameSegments(match, "middlenames", ' '),
            };
        }

        private static string[] GetNameSegments(Match match, string segment, char segmentDelimiter)
        {
            // The optional middlenames group is unmatched for "Lee, Ann", so an empty array is
            // returned instead of null.
            if (!match.Success || match.Groups[segment] == null || !match.Groups[segment].Success)
            {
                return System.Array.Empty<string>();
            }
            // RemoveEmptyEntries drops the trailing space the first pattern captures, turning
            // "Mary " into ["Mary"].
            return match.Groups[segment].Value.Split(new char[] { segmentDelimiter }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
