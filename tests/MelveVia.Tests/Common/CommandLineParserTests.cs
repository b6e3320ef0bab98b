/*
 * Checks how a CommandLineParser subclass binds "/"- or "-"-prefixed arguments to its public
 * properties of type string, int, bool and enum, and which malformed arguments make ParseArgs
 * throw.
 */
using MelveVia.Migrate.Common;
using Xunit;

namespace MelveVia.Tests.Common
{
    // The worker's and the tools' options bind through 025's CommandLineParser.
    public class CommandLineParserTests
    {
        private enum Level { Info, Debug }

        private class Options : CommandLineParser
        {
            public string File { get; set; }
            public int Threads { get; set; }
            public bool Retry { get; set; }
            public Level LogLevel { get; set; }
        }

        [Fact]
        public void Binds_each_option_by_its_property_name_whatever_the_prefix_and_case()
        {
            var options = new Options();
            // "/file:C:\cfg.xml" binds File despite the lower case and keeps the value's own
            // colon, so only the first colon splits name from value. "/RETRY" has no value and
            // sets the bool to true.
            options.ParseArgs(new[] { "/file:C:\\cfg.xml", "-Threads:4", "/RETRY", "/LogLevel:Debug" });

            Assert.Equal("C:\\cfg.xml", options.File);
            Assert.Equal(4, options.Threads);
            Assert.True(options.Retry);
            Assert.Equal(Level.Debug, options.LogLevel);
        }

        [Fact]
        public void Refuses_arguments_without_a_prefix_values_without_a_colon_and_bad_numbers()
        {
            // An argument without a prefix must throw ArgumentException; the other two cases need
            // only some exception, and its type is not fixed here.
            Assert.Throws<ArgumentException>(() => new Options().ParseArgs(new[] { "file:x" }));
            Assert.ThrowsAny<Exception>(() => new Options().ParseArgs(new[] { "/File" }));
            Assert.ThrowsAny<Exception>(() => new Options().ParseArgs(new[] { "/Threads:four" }));
        }
    }
}
