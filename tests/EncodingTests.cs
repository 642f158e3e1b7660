/*
 * Writes strings marked Base64 under each encoding bias and reads them back, checking the value,
 * the encoding type and identical rewritten XML. It also checks when the utf8 marker is written,
 * and that an encoded storyboard property survives a lesson round trip. EncodingBias is static, so
 * each test that sets it restores the default in finally.
 */
using System.Globalization;
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

/// <summary>Properties marked Base64 are written as encProp under every encoding bias.</summary>
public class EncodingTests
{
    /// <summary>
    /// Plain ASCII, an accented letter that code page 1252 holds, and a check mark it cannot hold.
    /// </summary>
    static readonly string[] Texts = { "plain", "café", "✓ ok" };

    [Fact]
    public void EncodedPropertiesReadBackEqualUnderEveryBias()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // A non-invariant culture makes any culture-dependent formatting show up as a
            // mismatch.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            foreach (EncodingBiasTypes bias in Enum.GetValues<EncodingBiasTypes>())
            {
                PersistedPropertiesCollection.EncodingBias = bias;
                var ppc = new PersistedPropertiesCollection();
                for (int i = 0; i < Texts.Length; i++)
                    ppc.SetString("t" + i, Texts[i], EncodingTypes.Base64);

                string xml = ppc.ToXmlString();
                // One encProp per text, and no plain "caf" anywhere, shows that every value was
                // written encoded.
                Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(xml, "<encProp").Count);
                Assert.DoesNotContain("caf", xml);

                PersistedPropertiesCollection back = PersistedPropertiesCollection.FromXml(xml);
                for (int i = 0; i < Texts.Length; i++)
                {
                    Assert.Equal(Texts[i], back.GetString("t" + i, ""));
                    Assert.Equal(EncodingTypes.Base64, back.GetEncodingType("t" + i));
                }
                Assert.Equal(xml, back.ToXmlString());
            }
        }
        finally
        {
            PersistedPropertiesCollection.EncodingBias = default;
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void OnlyTextTheCodePageCannotHoldIsMarkedUtf8()
    {
        try
        {
            PersistedPropertiesCollection.EncodingBias = EncodingBiasTypes.CodePage1252;
            var ppc = new PersistedPropertiesCollection();
            ppc.SetString("t", "café", EncodingTypes.Base64);
            // Under this bias the accented text fits the code page and gets no enctype, while the
            // check mark forces enctype utf8; with false, no encProp is written at all.
            Assert.DoesNotContain("enctype", ppc.ToXmlString());
            ppc.SetString("t", "✓", EncodingTypes.Base64);
            Assert.Contains("enctype=\"utf8\"", ppc.ToXmlString());
            Assert.DoesNotContain("encProp", ppc.ToXmlString(false));
        }
        finally
        {
            PersistedPropertiesCollection.EncodingBias = default;
        }
    }

    [Fact]
    public void ALessonWithAnEncodedPropertyRoundTrips()
    {
        Lesson lesson = Samples.Lesson();
        lesson.Storyboards["S2"].Properties.SetString("note", "café ✓", EncodingTypes.Base64);
        // true keeps the document id, so rereading and rewriting can match the text exactly.
        string xml = lesson.ToXmlString(true);

        Storyboard back = Lesson.FromXml(xml).Storyboards["S2"];
        Assert.Equal("café ✓", back.Properties.GetString("note", ""));
        Assert.Equal(EncodingTypes.Base64, back.Properties.GetEncodingType("note"));
        Assert.Equal(xml, Lesson.FromXml(xml).ToXmlString(true));
    }
}
