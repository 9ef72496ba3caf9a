/*
 * Checks that CompressString.Compress and Decompress return a tagged chat packet unchanged,
 * including non-ASCII letters and an emoji, and that empty or null input gives an empty string.
 */
using WelveTo.Pelengkap;
using Xunit;

namespace Tests
{
    public class CompressStringTests
    {
        [Fact]
        public void TaggedPacketSurvivesTheRoundTrip()
        {
            string paket = "<STARTSEND><SEND><pjg_paket>1</pjg_paket><id_asal>U1</id_asal><pesan>Halo ünï 😀</pesan></SEND>";

            string terkirim = CompressString.Compress(paket);

            Assert.Equal(paket, CompressString.Decompress(terkirim));
        }

        [Fact]
        public void EmptyInputGivesEmptyText()
        {
            Assert.Equal("", CompressString.Compress(""));
            Assert.Equal("", CompressString.Decompress(null));
        }
    }
}
