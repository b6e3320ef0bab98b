/*
 * Checks that ColorMapper turns category colours into Google colour ids written as the
 * GoogleColor's number in text: several colours share one id, and a missing colour gives null.
 */
using MelveVia.Migrate.Migration.Core;
using Xunit;

namespace MelveVia.Tests.Engine
{
    // Outlook category colours become Google calendar colours when categories are migrated.
    public class CategoryColorTests
    {
        [Fact]
        public void Several_category_colours_share_one_google_colour()
        {
            Assert.Equal(((int)GoogleColor.Grey).ToString(), ColorMapper.GetGoogleColor((int)CategoryColor.Black));
            Assert.Equal(((int)GoogleColor.Grey).ToString(), ColorMapper.GetGoogleColor((int)CategoryColor.DarkSteel));
            Assert.Equal(((int)GoogleColor.Blue).ToString(), ColorMapper.GetGoogleColor((int)CategoryColor.DarkBlue));
        }

        [Fact]
        public void A_category_without_a_colour_gets_none()
        {
            // Both -1 and the NoColorAssigned value mean no colour, and neither gets an id.
            Assert.Null(ColorMapper.GetGoogleColor(-1));
            Assert.Null(ColorMapper.GetGoogleColor(ColoredCategory.NoColorAssigned));
        }
    }
}
