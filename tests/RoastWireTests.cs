using Xunit;

namespace PeldeBex.BigHeads.Tests
{
    /// <summary>The roast wire format, and the gate that text from other machines must pass.</summary>
    public class RoastWireTests
    {
        // Start + scale and deaths + End is a valid roast. The refusals swap out the middle.
        private const string Start = "<roast name=\"Bob\" hit=\"3\" killer=\"\" prefab=\"\" ";
        private const string End = " max=\"false\" seed=\"9\"/>";
        private const string Valid = Start + "scale=\"1.5\" deaths=\"2\"" + End;

        [Fact]
        public void EncodeThenDecodeGivesBackEveryField()
        {
            var sent = new RoastMessage
            {
                // The quote and ampersand check that the writer escapes.
                Name = "Bo & \"Al\"",
                HitType = 13,
                Killer = "$enemy_greyling",
                Prefab = "Greyling",
                Scale = 2.2f,
                Deaths = 7,
                AtMax = true,
                Seed = -12345,
            };
            RoastMessage got;
            string error;
            Assert.True(RoastWire.TryDecode(RoastWire.Encode(sent), out got, out error));
            Assert.Equal("", error);
            Assert.Equal(sent.Name, got.Name);
            Assert.Equal(sent.HitType, got.HitType);
            Assert.Equal(sent.Killer, got.Killer);
            Assert.Equal(sent.Prefab, got.Prefab);
            Assert.Equal(sent.Scale, got.Scale);
            Assert.Equal(sent.Deaths, got.Deaths);
            Assert.Equal(sent.AtMax, got.AtMax);
            Assert.Equal(sent.Seed, got.Seed);
        }

        /// <summary>
        /// The length limit counts characters before parsing, so padding after a valid roast
        /// is refused too.
        /// </summary>
        [Theory]
        [InlineData(null, 0, "empty")]
        [InlineData("", 0, "empty")]
        [InlineData(Valid, RoastWire.MaxLength, "too long")]
        [InlineData("<roast name=\"Bob\"", 0, "not well-formed XML")]
        [InlineData("<!DOCTYPE roast [<!ENTITY x \"Bob\">]>" + Valid, 0, "DTD not allowed")]
        [InlineData(Start + "deaths=\"2\"" + End, 0, "missing scale")]
        [InlineData(Start + "scale=\"7\" deaths=\"2\"" + End, 0, "bad scale")]
        [InlineData(Start + "scale=\"1.5\" deaths=\"two\"" + End, 0, "bad deaths")]
        public void RefusesBadText(string xml, int padding, string reason)
        {
            RoastMessage message;
            string error;
            Assert.False(RoastWire.TryDecode(xml + new string(' ', padding), out message, out error));
            Assert.Null(message);
            Assert.Equal(reason, error);
        }

        [Fact]
        public void DecodedStringsAreCleaned()
        {
            // Escaped tags decode to a real "<color=red>" that Sanitize must strip. A token killer
            // stays as it is, for the receiver to localise.
            string xml = "<roast name=\"&lt;color=red&gt;Bob&lt;/color&gt;\" hit=\"1\" killer=\"$enemy_greyling\""
                + " prefab=\"Grey{ling}\" scale=\"1\" deaths=\"0\" max=\"false\" seed=\"0\"/>";
            RoastMessage message;
            string error;
            Assert.True(RoastWire.TryDecode(xml, out message, out error));
            Assert.Equal("Bob", message.Name);
            Assert.Equal("$enemy_greyling", message.Killer);
            Assert.Equal("Greyling", message.Prefab);
        }
    }
}
