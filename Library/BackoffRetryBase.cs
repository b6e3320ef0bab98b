/*
 * Sleeps with a growing, capped delay between retries and turns batch error strings into
 * BatchResult objects. Subclasses share retryAttempt and currentDelay, and each ApplyBackoff call
 * raises the attempt count, so later calls wait longer. ParseBatchResult strips the text before
 * the first colon, reads a numeric code and reason, and adds details that FormatErrorDetails pulls
 * from a plain or XML message. StringValueHolder only keeps four strings behind get and set
 * methods.
 */
using MelveVia.Migrate.Migration.Core.MaaS;

internal sealed class StringValueHolder {
    private string firstValue;
    private string secondValue;
    private string thirdValue;
    private string fourthValue;

    public string GetFirstValue() => firstValue;
    public void SetFirstValue(string value) => firstValue = value;
    public string GetSecondValue() => secondValue;
    public void SetSecondValue(string value) => secondValue = value;
    public string GetThirdValue() => thirdValue;
    public void SetThirdValue(string value) => thirdValue = value;
    public string GetFourthValue() => fourthValue;
    public void SetFourthValue(string value) => fourthValue = value;
}

internal class BackoffRetryBase {
    public static int BaseDelayMilliseconds = 5000;
    protected int currentDelay = BaseDelayMilliseconds;
    protected int retryAttempt = 1;
    protected string statusText;
    protected MelveVia.Migrate.Migration.Google.IGMailService gMailService;
    protected MelveVia.Migrate.Migration.Core.Configuration configuration;

    public BackoffRetryBase(MelveVia.Migrate.Migration.Core.Configuration fConfiguration) {
        configuration = fConfiguration;
    }

    /// <summary>
    /// The first attempt waits the base delay, and attempt n waits base times 2^n, capped at 600000
    /// ms. For example, attempt 2 waits 20000 ms, attempt 3 waits 40000 ms, and attempt 7 would be
    /// 640000 ms, so it is cut to 600000.
    /// </summary>
    protected void ApplyBackoff() {
        if (retryAttempt == 1) {
            currentDelay = BaseDelayMilliseconds;
        } else {
            currentDelay = (BaseDelayMilliseconds * (int) Math.Pow(2, retryAttempt));
        }
        if (currentDelay > 600000) {
            currentDelay = 600000;
        }
        if ((currentDelay > 0) && (currentDelay < 6000001)) {
            Thread.Sleep(currentDelay);
        }
        // The counter goes up only after the sleep, so the next call computes the next, longer
        // delay.
        retryAttempt++;
    }

    /// <summary>
    /// Returns null when there is no colon, no space after the code, or no numeric code. For
    /// example, "x:(404) Not Found" loses "x:", then its parentheses, giving "404 Not Found", so
    /// Code is 404 and Reason is "Not Found".
    /// </summary>
    public static MelveVia.Migrate.Migration.Core.BatchResult ParseBatchResult(string value, string message) {
        var myBatchResult = new MelveVia.Migrate.Migration.Core.BatchResult();

        // remove the namespace
        var index = value.IndexOf(':');
        if (index == -1) return null;
        if (value.Length < index + 1) return null;
        var json = value.Substring(index + 1);
        // Every parenthesis is removed, including any inside the reason text.
        json = json.Replace("(", "");
        json = json.Replace(")", "");
        json = json.Trim();

        // split error code and reason
        var index2 = json.IndexOf(" ", StringComparison.Ordinal);
        if (index2 == -1) return null;
        if (json.Length < index2 + 1) return null;
        // The parsed slice includes the trailing space, which default integer parsing accepts.
        if (!Int32.TryParse(json.Substring(0, index2 + 1), out var code)) return null;
        myBatchResult.Code = code;
        myBatchResult.Reason = json.Substring(index2 + 1);
        if (message != null) {
            myBatchResult.Reason = myBatchResult.Reason + " " + FormatErrorDetails(message);
        }

        return myBatchResult;
    }

    /// <summary>
    /// A message that doesn't start with "&lt;" is returned unchanged. Any exception, such as
    /// malformed XML, gives an empty string.
    /// </summary>
    private static string FormatErrorDetails(string fMessage) {
        try
        {
            var result = string.Empty;
            if (!fMessage.StartsWith("<"))
            {
                return fMessage;
            }

            // message is xml
            using var reader = new System.Xml.XmlTextReader(new StringReader(fMessage));
            // DTDs are ignored and no resolver is set, so no external resources are fetched while
            // reading.
            reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            reader.XmlResolver = null;
            while (!reader.EOF) {
                reader.Read();
                if (reader.NodeType == System.Xml.XmlNodeType.Element) {
                    // Only "code" and "internalReason" elements are used. The first one found is
                    // prefixed with a space and later ones with ", ", so code 400 then reason Bad
                    // gives " Code: 400, Reason: Bad". Any other element continues the read loop
                    // without appending.
                    switch (reader.Name)
                    {
                        case "code" when string.IsNullOrEmpty(result):
                            result += " ";
                            break;
                        case "code":
                            result += ", ";
                            break;
                        case "internalReason" when string.IsNullOrEmpty(result):
                            result += " ";
                            break;
                        case "internalReason":
                            result += ", ";
                            break;
                        default: continue;
                    }

                    result += (reader.Name == "code" ? "Code: " : "Reason: ") + reader.ReadString();
                }
            }
            return result;
        } catch (Exception)
        {
            return string.Empty;
        }
    }

}
