/*
 * Sets one property of each supported kind, including nested property and child-element
 * collections. It checks that XML and JSON readback give equal values and rewrite to the same XML.
 * Other tests cover default values for missing or mistyped reads, removal by empty values,
 * reordering child elements and the errors for invalid moves. The culture is restored in finally.
 */
using System.Drawing;
using System.Globalization;
using Impression.Persistence;
using Xunit;

namespace Impression.Tests;

public class PropertiesTests
{
    [Fact]
    public void EveryValueTypeRoundTripsThroughXmlAndJson()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // de-DE writes 2.5 as 2,5, so any number or date text that depended on the culture would
        // fail to read back.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var ppc = new PersistedPropertiesCollection();
            ppc.SetBoolean("b", true);
            ppc.SetInt("i", 7);
            ppc.SetDouble("f", 2.5);
            // The CRLF must survive both formats unchanged.
            ppc.SetString("s", "line1\r\nline2");
            ppc.SetDate("d", new DateTime(2024, 5, 6, 7, 8, 9));
            ppc.SetRectangle("r", new Rectangle(1, 2, 3, 4));
            ppc.SetColor("c", new ColorData("#FF102030"));
            // The font has family, size 12, weight, style, stretch, red color and a final true
            // flag; Bold, Italic and Underline are all expected to read back true.
            ppc.SetFont("fo", new FontData("Tahoma", 12, FontData.FontWeights.Bold, FontData.FontStyles.Italic, FontData.FontStretches.Condensed, Color.Red, true));
            ppc.SetAsset("a", new AssetData("clip.mp4", "about", "made here", new MediaOptions { AutoPlay = true, Loop = true, Width = 640, Height = 480, CaptionsFile = "c.vtt" }));
            ppc.SetPackage("p", new PackageData("folder", new AssetData("pkg.zip", "package")));
            ppc.SetLocation("l", new LocationData("S1", "S2", "main"));
            ppc.SetChildElement("ce", new ChildElementData("C1", "button"));
            var inner = new PersistedPropertiesCollection("inner");
            inner.SetInt("x", 1);
            ppc.SetPPC("ppc", inner);
            var element = new ChildElement("element", "t");
            element.SetString("k", "v");
            ppc.SetCEC("cec", new ChildElementCollection("kids") { element });

            // The same checks run on an XML readback and a JSON readback, and each must rewrite to
            // the original XML.
            foreach (var back in new[] { PersistedPropertiesCollection.FromXml(ppc.ToXmlString()), PersistedPropertiesCollection.FromJson(ppc.ToJsonString()) })
            {
                Assert.True(back.GetBoolean("b", false));
                Assert.Equal(7, back.GetInt("i", 0));
                Assert.Equal(2.5, back.GetDouble("f", 0));
                Assert.Equal("line1\r\nline2", back.GetString("s", ""));
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), back.GetDate("d", DateTime.MinValue));
                Assert.Equal(new Rectangle(1, 2, 3, 4), back.GetRectangle("r", Rectangle.Empty));
                Assert.Equal("#FF102030", back.GetColor("c", null).HTMLString);
                FontData font = back.GetFont("fo", null);
                Assert.Equal(("Tahoma", 12d, FontData.FontWeights.Bold, FontData.FontStyles.Italic, FontData.FontStretches.Condensed, Color.Red.ToArgb(), true, true, true),
                    (font.FamilyName, font.EmSize, font.FontWeight, font.FontStyle, font.FontStretch, font.FontColor.ToArgb(), font.Bold, font.Italic, font.Underline));
                AssetData asset = back.GetAsset("a", null);
                Assert.Equal(("clip.mp4", "about", "made here"), (asset.Filename, asset.Description, asset.Source));
                Assert.Equal((true, true, 640, 480, "c.vtt"), (asset.MediaOptions.AutoPlay, asset.MediaOptions.Loop, asset.MediaOptions.Width, asset.MediaOptions.Height, asset.MediaOptions.CaptionsFile));
                PackageData package = back.GetPackage("p", null);
                Assert.Equal(("folder", "pkg.zip", "package"), (package.FolderName, package.Asset.Filename, package.Asset.Description));
                LocationData location = back.GetLocation("l", null);
                Assert.Equal(("S1", "S2", "main"), (location.StartPoint, location.EndPoint, location.MapName));
                ChildElementData target = back.GetChildElement("ce", null);
                Assert.Equal(("C1", "button"), (target.TargetID, target.TargetType));
                Assert.Equal(1, back.GetPPC("ppc", null).GetInt("x", 0));
                ChildElement kid = Assert.Single(back.GetCEC("cec", null));
                // The element's ID, which the test never sets, survives the round trip.
                Assert.Equal((element.ID, "t", "v"), (kid.ID, kid.ElementType, kid.GetString("k", "")));
                Assert.Equal(ppc.ToXmlString(), back.ToXmlString());
            }

            // A fontProp without emSize reads as size 14, and 10.5 and 0.5 written with dots parse
            // under de-DE.
            PersistedPropertiesCollection written = PersistedPropertiesCollection.FromXml("<ppc name='p'><fontProp name='a'/><fontProp name='b' emSize='10.5'/><floatProp name='f' value='0.5'/></ppc>");
            Assert.Equal((14d, 10.5, 0.5), (written.GetFont("a", null).EmSize, written.GetFont("b", null).EmSize, written.GetDouble("f", 0)));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ReadsOfAnotherTypeOrAMissingNameGiveTheDefault()
    {
        var ppc = new PersistedPropertiesCollection();
        ppc.SetString("s", "text");
        ppc.SetInt("i", 4);
        // The indexer stores a value of any type.
        ppc["any"] = 1.5;

        // Reading a name as the wrong type gives the caller's default; GetNumber widens the int 4
        // to 4.0 but still gives the default for the string.
        Assert.Equal(9, ppc.GetInt("s", 9));
        Assert.Equal("d", ppc.GetString("missing", "d"));
        Assert.Equal(4d, ppc.GetNumber("i", 0));
        Assert.Equal(-1d, ppc.GetNumber("s", -1));
        Assert.Equal(1.5, ppc.GetValue("any", 0d));

        // Setting an empty string or null removes the property, leaving only i.
        ppc.SetString("s", "");
        ppc["any"] = null;
        Assert.Equal(new[] { "i" }, ppc.PropertyNames);
    }

    [Fact]
    public void ChildElements()
    {
        // Order() joins the element types, so each move below can be checked as a four-letter
        // string.
        ChildElement a = new("element", "a"), b = new("element", "b"), c = new("element", "c"), d = new("element", "d");
        var cec = new ChildElementCollection { a, b, c, d };
        string Order() => string.Concat(cec.Select(e => e.ElementType));

        // Traced: MoveLast a gives bcda, MoveFirst restores abcd, MoveNext swaps a with b,
        // MovePrevious swaps them back, and MoveTo(d, 1) puts d at zero-based index 1.
        cec.MoveLast(a);
        Assert.Equal("bcda", Order());
        cec.MoveFirst(a);
        Assert.Equal("abcd", Order());
        cec.MoveNext(a);
        Assert.Equal("bacd", Order());
        cec.MovePrevious(a);
        Assert.Equal("abcd", Order());
        cec.MoveTo(d, 1);
        Assert.Equal("adbc", Order());

        a.SetInt("n", 1);
        // Order, ids, types and a's property survive both XML and JSON.
        foreach (var back in new[] { ChildElementCollection.FromXml(cec.ToXmlString()), ChildElementCollection.FromJson(cec.ToJsonString()) })
        {
            Assert.Equal(new[] { a.ID, d.ID, b.ID, c.ID }, back.Select(e => e.ID));
            Assert.Equal("adbc", string.Concat(back.Select(e => e.ElementType)));
            Assert.Equal(1, back[0].GetInt("n", 0));
        }
    }

    [Fact]
    public void MovingOutsideTheCollectionIsRefused()
    {
        ChildElement a = new(), b = new();
        var cec = new ChildElementCollection { a, b };

        // Moving the first element earlier or the last one later is out of range; an element not
        // in the collection, or XML whose root is ppc, gives ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => cec.MovePrevious(a));
        Assert.Throws<ArgumentOutOfRangeException>(() => cec.MoveNext(b));
        Assert.Throws<ArgumentException>(() => cec.MoveFirst(new ChildElement()));
        Assert.Throws<ArgumentException>(() => ChildElementCollection.FromXml("<ppc/>"));
    }
}
