/*
 * Reads resources embedded in the executing assembly and returns each as a base64 string with an
 * image/png data URI prefix. GetDefaultResourceText reads one fixed resource, while
 * GetResourceText reads a named resource under the Stylesheets prefix and caches results by the
 * given name in a concurrent dictionary.
 */
using System.Collections.Concurrent;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Report;

internal static class EmbeddedResourceLoader
{
    private static readonly ConcurrentDictionary<string, string> DictionaryOfTypesCache = new(); 
    public static string GetDefaultResourceText()
    {
        return ReadEmbeddedResource("MelveVia.Migrate.Migration.Report.Logo.png");
    }
    public static string GetResourceText(string nameOfTheFile)
    {
        if(string.IsNullOrEmpty(nameOfTheFile))
            return null;
        if (DictionaryOfTypesCache.TryGetValue(nameOfTheFile, out var cachedValue))
        {
            return cachedValue;
        }

        var result = ReadEmbeddedResource($"MelveVia.Migrate.Migration.Report.Stylesheets.{nameOfTheFile}");
        // Misses are not cached, so a missing name is looked up in the assembly again on every
        // call.
        if (result == null)
            return null;
        // If two threads race on the same name, TryAdd keeps the first value and both return the
        // same text.
        DictionaryOfTypesCache.TryAdd(nameOfTheFile, result);
        
        return result;
    }

    static string ReadEmbeddedResource(string resourceName)
    {
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
        if (stream == null)
            return null;
        using var ms = new MemoryStream();
        // Read the stream into memory
        stream.CopyTo(ms);
        // Convert the byte array to Base64
        var imageBytes = ms.ToArray();
        return "data:image/png;base64," + Convert.ToBase64String(imageBytes);
    }
}
