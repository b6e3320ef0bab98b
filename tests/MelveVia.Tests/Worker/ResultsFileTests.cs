using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationProcess.MigrationResults;
using Xunit;

namespace MelveVia.Tests.Worker
{
    // The item-results CSV that 005's results generator writes for each user of a run.
    public class ResultsFileTests
    {
        [Fact]
        public void Item_results_are_written_as_quoted_fields_under_one_header_on_one_line_each()
        {
            var folder = Directory.CreateTempSubdirectory("results").FullName + Path.DirectorySeparatorChar;
            var first = new ItemResultImport { DetailedType = "Mail", Code = 500, Id = "m-1", Reason = "Said \"no\"\r\nthen left", UserId = "a/b", Details = "x,y" };
            var second = new ItemResultImport { DetailedType = "Contact", Code = 404, Id = "c-2", Reason = "gone", UserId = "a/b", Details = "" };

            MigrationResultsGenerator.WriteDataSetToFile(new[] { first }, folder, "a/b");
            MigrationResultsGenerator.WriteDataSetToFile(new[] { second }, folder, "a/b");

            // The user id's slash becomes a dash in the name; a second write appends without a
            // second header; quotes in a field become apostrophes and line breaks spaces.
            var lines = File.ReadAllLines(folder + "ItemResultImport-a-b.csv");
            Assert.Equal(new[]
            {
                "DetailedType,Code,Id,Reason,UserId,Details",
                "\"Mail\",\"500\",\"m-1\",\"Said ''no''  then left\",\"a/b\",\"x,y\"",
                "\"Contact\",\"404\",\"c-2\",\"gone\",\"a/b\",\"\"",
            }, lines);
        }
    }
}
