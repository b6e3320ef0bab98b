/*
 * Parses a connection string into an ordered list of key and value pairs, lets callers read,
 * change, add and remove keys, and writes the list back as text. Parse runs a
 * character-by-character state machine, so a semicolon inside a quoted value does not end the
 * pair, and the quote characters stay in the stored value. Key lookups ignore case under the
 * invariant culture, act on the first matching pair and keep the key's original spelling.
 * Instances are created only through Get.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    public partial class ConnectionStringHelper
    {
        /// <summary>
        /// Each entry is a two-element array holding the key and then the value, in source order;
        /// duplicate keys are kept.
        /// </summary>
        private readonly List<string[]> _connStrElements;
        private readonly StringComparison _stringComparison = StringComparison.InvariantCultureIgnoreCase;

        private ConnectionStringHelper(string connectionString)
        {
            ThrowIf.Argument.IsNull(connectionString, nameof(connectionString));
            _connStrElements = Parse(connectionString);
        }

        public static ConnectionStringHelper Get(string connectionString)
        {
            return new ConnectionStringHelper(connectionString);
        }

        public int Count => _connStrElements.Count;

        private List<string[]> Parse(string connectionString)
        {
            var connStrElements = new List<string[]>();
            State currentState = State.StartKeyPart;
            char currentCharacter;
            var keyValuePart = new StringBuilder();
            var valuePart = new StringBuilder();

            // Trace for "Host=db;Password='a;b';Port=5": the first ';' flushes Host=db; the single
            // quote opens a quoted value, so the next ';' is kept; the closing quote moves to
            // EndingQuote; the following ';' flushes Password with the value 'a;b', quotes
            // included; Port=5 is flushed after the loop.
            for (var i = 0; i < connectionString.Length; i++)
            {
                currentCharacter = connectionString[i];
                switch (currentState)
                {
                    case State.StartKeyPart:
                        switch (currentCharacter)
                        {
                            case '=':
                                currentState = State.StartValuePart;
                                break;

                            case ';':
                                // A ';' while a key is still being read stores that key with an
                                // empty value, so 'Flag;a=1' yields Flag with "".
                                AddKeyValuePartToCollectionAndReset(keyValuePart, valuePart, connStrElements);
                                break;

                            default:
                                // Whitespace before a key is skipped, so the space in 'a=1; b=2'
                                // does not become part of key b; whitespace inside or after a key
                                // is kept.
                                if (keyValuePart.Length > 0 || !char.IsWhiteSpace(currentCharacter))
                                    keyValuePart.Append(currentCharacter);
                                break;
                        }

                        continue;

                    case State.StartValuePart:
                        switch (currentCharacter)
                        {
                            // A double quote opens quoting at any point in the value, whereas a
                            // single quote does so only as the value's first character; anywhere
                            // else it is literal.
                            case '\"':
                                currentState = State.InDoubleQuote;
                                valuePart.Append(currentCharacter);
                                break;

                            case '\'' when valuePart.Length == 0:
                                currentState = State.InSingleQuote;
                                valuePart.Append(currentCharacter);
                                break;

                            case ';':
                                currentState = State.StartKeyPart;
                                AddKeyValuePartToCollectionAndReset(keyValuePart, valuePart, connStrElements);
                                break;

                            default:
                                valuePart.Append(currentCharacter);
                                break;
                        }

                        continue;

                    // After a closing quote, characters up to the next ';' are still added to the
                    // value.
                    case State.EndingQuote:

                        if (currentCharacter == ';')
                        {
                            currentState = State.StartKeyPart;
                            AddKeyValuePartToCollectionAndReset(keyValuePart, valuePart, connStrElements);
                        }
                        else
                            valuePart.Append(currentCharacter);

                        continue;

                    case State.InDoubleQuote:

                        if (currentCharacter == '\"')
                        {
                            currentState = State.EndingQuote;
                            valuePart.Append(currentCharacter);
                        }
                        else
                            valuePart.Append(currentCharacter);

                        continue;

                    case State.InSingleQuote:

                        if (currentCharacter == '\'')
                        {
                            currentState = State.EndingQuote;
                            valuePart.Append(currentCharacter);
                        }
                        else
                            valuePart.Append(currentCharacter);

                        continue;
                }
            }

            // Flushes the last pair, which has no trailing ';' to trigger it.
            AddKeyValuePartToCollectionAndReset(keyValuePart, valuePart, connStrElements);

            return connStrElements;
        }

        private void AddKeyValuePartToCollectionAndReset(StringBuilder keyPart, StringBuilder valuePart, List<string[]> connStrElements)
        {
            // Empty keys, as from ';;' or a trailing ';', are discarded rather than stored.
            if (keyPart.Length == 0 || keyPart.Equals(";".AsSpan()))
            {
                keyPart.Clear();
                valuePart.Clear();
                return;
            }

            if (valuePart.Length > 0)
                connStrElements.Add(new string[] { keyPart.ToString(), valuePart.ToString() });
            else
                connStrElements.Add(new string[] { keyPart.ToString(), "" });

            keyPart.Clear();
            valuePart.Clear();
        }

        public string GetConnectionString()
        {
            StringBuilder sb = new StringBuilder();
            string separator = "";
            foreach (string[] pair in _connStrElements)
            {
                sb.Append(separator + pair[0]);

                // Parsed pairs always have a value, so they print as key=value even when it is
                // empty ('Flag' comes back as 'Flag='); only a null set through AddOrUpdate prints
                // the key alone.
                if (pair[1] != null)
                    sb.Append("=" + pair[1]);

                separator = ";";
            }

            return sb.ToString();
        }

        public bool TryGetValue(string keyName, out string value)
        {
            foreach (string[] item in _connStrElements)
            {
                // Returns the first pair whose key matches, with the value as stored, so a quoted
                // value keeps its quotes.
                if (String.Equals(item[0], keyName, _stringComparison))
                {
                    value = item[1];
                    return true;
                }
            }

            value = null;
            return false;
        }

        private bool TryGetIndexForKeyName(string keyName, out int idx)
        {
            int i = 0;
            foreach (string[] item in _connStrElements)
            {
                if (String.Equals(item[0], keyName, _stringComparison))
                {
                    idx = i;
                    return true;
                }

                i++;
            }

            idx = -1;
            return false;
        }

        public void AddOrUpdate(string keyName, string value)
        {
            // An existing key is updated in place and keeps its original spelling and position; a
            // new key is added at the end.
            if (TryGetIndexForKeyName(keyName, out int idx))
                _connStrElements[idx][1] = value;
            else
                _connStrElements.Add(new string[] { keyName, value });
        }

        public void Remove(string keyName)
        {
            // Removes only the first pair with this key; later duplicates stay.
            if (TryGetIndexForKeyName(keyName, out int idx))
                _connStrElements.RemoveAt(idx);
        }
    }
}
