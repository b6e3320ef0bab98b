/*
 * Feeds fixed inputs to the layout methods of a CloudStorageService and compares the object names
 * they build. For date ranges, it checks by brute force that the listing prefixes match each day's
 * metadata name exactly once.
 */
using System;
using System.Linq;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Storage;
using Xunit;

namespace MelveVia.Tests.Storage
{
    // The bucket layout every storage import writes and every storage export reads back:
    // metadata objects under user, type, file type and UTC day; content objects named by the
    // hash of the id; the listing prefixes that cover a date range.
    public class StorageLayoutTests
    {
        private const string User = "alice@source.test";
        private const string Domain = "contoso.test";
        private readonly CloudStorageService _storage = new AzureCloudStorageService(new Configuration(false), false);

        [Fact]
        public void A_metadata_object_sits_under_the_user_of_the_import_domain_its_type_and_its_utc_day()
        {
            // 23:30 at UTC-5 is 04:30 UTC the next day, so the expected path carries day 6, not 5.
            // Month and day are unpadded ("3", "6").
            var late = new DateTimeOffset(2024, 3, 5, 23, 30, 0, TimeSpan.FromHours(-5)).UtcDateTime;

            // The user's local part is kept and put under the import domain.
            Assert.Equal("users//alice@contoso.test/Documents/Doc/2024/3/6/abc.json",
                _storage.BuildMetadataObjectName(User, Domain, StorageObjectType.Documents, late, "abc", StorageFileObjectType.Doc));
            // With no date and no file type, the name stops after the object type.
            Assert.Equal("users//alice@contoso.test/Mail/abc.json",
                _storage.BuildMetadataObjectName(User, Domain, StorageObjectType.Mail, null, "abc"));
            Assert.Throws<ArgumentException>(() => _storage.BuildMetadataObjectName(User, Domain, StorageObjectType.None, null, "abc"));
        }

        [Fact]
        public void A_content_object_is_named_by_the_hash_of_the_id()
        {
            var name = _storage.BuildContentObjectName("doc-1");

            // The name is 64 hex digits under contents/. The same id gives the same name, and a
            // different id gives a different one.
            Assert.Matches("^contents/[0-9A-Fa-f]{64}$", name);
            Assert.Equal(name, _storage.BuildContentObjectName("doc-1"));
            Assert.NotEqual(name, _storage.BuildContentObjectName("doc-2"));
            Assert.Equal("users/alice@source.test", _storage.BuildUserObjectName(User, "source.test"));
            // A bare name is given the domain, and an address already in that domain is kept as it
            // is.
            Assert.Equal("users/bob@contoso.test", _storage.BuildUserObjectName("bob", Domain));
        }

        [Theory]
        [InlineData("2024-01-30", "2024-04-02")]
        [InlineData("2022-11-15", "2025-02-10")]
        [InlineData("2024-02-01", "2024-02-29")]
        public void The_listing_prefixes_of_a_date_range_cover_each_day_of_it_once_and_no_other(string from, string to)
        {
            var first = DateTime.Parse(from);
            var last = DateTime.Parse(to);
            var prefixes = _storage.BuildMetadataListPrefixes(User, Domain, StorageObjectType.Mail, first, last);

            // Counts the prefixes that begin, by ordinal comparison, that day's metadata name with
            // its Kind set to UTC.
            int Covering(DateTime day) => prefixes.Count(p => _storage.BuildMetadataObjectName(User, Domain, StorageObjectType.Mail,
                DateTime.SpecifyKind(day, DateTimeKind.Utc), "x").StartsWith(p, StringComparison.Ordinal));

            // Each day must be matched once: none missed and none matched by two overlapping
            // prefixes. The cases cross month ends, a year end and a leap February.
            for (var day = first; day <= last; day = day.AddDays(1))
            {
                Assert.Equal(1, Covering(day));
            }
            // The day before the range and the day after it must match no prefix.
            Assert.Equal(0, Covering(first.AddDays(-1)));
            Assert.Equal(0, Covering(last.AddDays(1)));
        }
    }
}
