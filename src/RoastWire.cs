using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace PeldeBex.BigHeads
{
    /// <summary>A roast on the wire: one <c>roast</c> element, one attribute per field.</summary>
    internal static class RoastWire
    {
        /// <summary>Longer text is refused before it is parsed.</summary>
        public const int MaxLength = 2048;

        /// <summary>Encode and TryDecode index their values in this order.</summary>
        private static readonly string[] Fields = { "name", "hit", "killer", "prefab", "scale", "deaths", "max", "seed" };

        public static string Encode(RoastMessage message)
        {
            if (message == null) message = new RoastMessage();
            // Cleaned as TryDecode cleans: the writer throws on control characters, and the caps bound the length.
            string[] values =
            {
                RoastBook.Sanitize(message.Name, RoastBook.MaxNameLength),
                Number(message.HitType),
                RoastBook.SanitizeKiller(message.Killer, RoastBook.MaxKillerLength),
                RoastBook.Sanitize(message.Prefab, RoastBook.MaxKillerLength),
                HeadMath.ScaleToText(message.Scale),
                Number(HeadMath.ClampDeaths(message.Deaths)), // clamped, so TryDecode accepts it
                message.AtMax ? "true" : "false",
                Number(message.Seed)
            };
            var text = new StringBuilder(256);
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("roast");
                for (int i = 0; i < Fields.Length; i++) writer.WriteAttributeString(Fields[i], values[i]);
                writer.WriteEndElement();
            }
            return text.ToString();
        }

        /// <summary>The gate for text from other machines. A refusal gives a reason and no message.</summary>
        public static bool TryDecode(string xml, out RoastMessage message, out string error)
        {
            message = null;
            if (string.IsNullOrEmpty(xml)) return Fail("empty", out error);
            if (xml.Length > MaxLength) return Fail("too long", out error);

            var values = new string[Fields.Length];
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings))
                {
                    if (reader.MoveToContent() != XmlNodeType.Element || reader.Name != "roast") return Fail("not a roast", out error);
                    for (int i = 0; i < Fields.Length; i++)
                    {
                        values[i] = reader.GetAttribute(Fields[i]);
                        if (values[i] == null) return Fail("missing " + Fields[i], out error);
                    }
                    // Reading to the end refuses a broken tail or a second root.
                    while (reader.Read()) { }
                }
            }
            catch (XmlException)
            {
                // Prohibit throws on a DTD; the Contains only names that refusal.
                return Fail(xml.Contains("<!DOCTYPE") ? "DTD not allowed" : "not well-formed XML", out error);
            }

            int hit, deaths, seed;
            float scale;
            if (!TryInt(values[1], out hit)) return Fail("bad hit", out error);
            if (!HeadMath.TryParseScale(values[4], out scale)) return Fail("bad scale", out error);
            if (!HeadMath.TryParseDeaths(values[5], out deaths)) return Fail("bad deaths", out error);
            if (values[6] != "true" && values[6] != "false") return Fail("bad max", out error);
            if (!TryInt(values[7], out seed)) return Fail("bad seed", out error);

            message = new RoastMessage
            {
                Name = RoastBook.Sanitize(values[0], RoastBook.MaxNameLength),
                HitType = hit,
                Killer = RoastBook.SanitizeKiller(values[2], RoastBook.MaxKillerLength),
                Prefab = RoastBook.Sanitize(values[3], RoastBook.MaxKillerLength),
                Scale = scale,
                Deaths = deaths,
                AtMax = values[6] == "true",
                Seed = seed,
            };
            error = "";
            return true;
        }

        private static bool Fail(string reason, out string error) { error = reason; return false; }

        private static string Number(int value) { return value.ToString(CultureInfo.InvariantCulture); }

        private static bool TryInt(string text, out int value) { return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value); }
    }
}
