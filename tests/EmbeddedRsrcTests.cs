/*
 * Loads every defined code of the two embedded-resource enums through EmbedUtils, expecting a
 * cursor or a 16-pixel-wide icon, and expects null for the undefined code 99.
 */
using Ralralin.EmbeddedRsrc;
using Xunit;

namespace Tests
{
    public class EmbeddedRsrcTests
    {
        [Fact]
        public void EveryCursorCodeLoadsItsEmbeddedCursor()
        {
            foreach (CursorsEmbedded code in System.Enum.GetValues(typeof(CursorsEmbedded)))
                Assert.NotNull(EmbedUtils.GetCursor(code));
            Assert.Null(EmbedUtils.GetCursor((CursorsEmbedded)99));
        }

        [Fact]
        public void EveryIconCodeLoadsItsEmbeddedIcon()
        {
            foreach (IconsEmbedded code in System.Enum.GetValues(typeof(IconsEmbedded)))
                Assert.Equal(16, EmbedUtils.GetIcon(code).Width);
            Assert.Null(EmbedUtils.GetIcon((IconsEmbedded)99));
        }
    }
}
