/*
 * Tests two helpers: getHPro, which reads height, width, web and flange thickness from a part's
 * profile name and tells whether the name parsed, and WX_PKLDLL.AddPoint, which builds a PolyLine
 * one point at a time.
 */
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace WX_PKLDLL.Tests
{
    public class ProfileAndPolylineTests
    {
        /// <summary>
        /// The HI dash form reads height-web-flange*width, so HI300-8-10*200 gives 300, 200, 8, 10,
        /// while the HN star form reads height*width*web*flange.
        /// </summary>
        [Theory]
        [InlineData("HI300-8-10*200", true, 300, 200, 8, 10)]
        [InlineData("HN300*150*6.5*9", true, 300, 150, 6.5, 9)]
        // The star form under an HI name does not parse, so the report properties answer.
        [InlineData("HI400*200*8*13", false, 400, 200, 8, 13)]
        // So do names with none of the listed prefixes.
        [InlineData("H400*200*8*13", false, 400, 200, 8, 13)]
        public void GetHProReadsBothFormsAndFallsBackToReportProperties(string profile, bool parsed, double h, double b, double tw, double tf)
        {
            var part = new Beam { Profile = { ProfileString = profile } };

            double hh, bh, tww, tff;
            // The four values must match even when parsing fails, so the fallback must fill them
            // too.
            Assert.Equal(parsed, part.getHPro(out hh, out bh, out tww, out tff));
            Assert.Equal(new[] { h, b, tw, tf }, new[] { hh, bh, tww, tff });
        }

        [Fact]
        public void AddPointReplacesThePointInLineAndAddsAnyOther()
        {
            var plugin = new WX_PKLDLL(new PluginData());
            // The line starts null, and AddPoint creates it through the ref argument.
            PolyLine line = null;
            plugin.AddPoint(new Point(0, 0, 0), ref line);
            plugin.AddPoint(new Point(1000, 0, 0), ref line);

            // (2000, 9, 0) keeps nearly the same direction as the last leg, so it takes the place
            // of (1000, 0, 0) and AddPoint returns true; (2000, 1000, 0) turns a corner, so it is
            // appended and AddPoint returns false.
            Assert.True(plugin.AddPoint(new Point(2000, 9, 0), ref line));
            Assert.False(plugin.AddPoint(new Point(2000, 1000, 0), ref line));
            Assert.Equal(new[] { "(0, 0, 0)", "(2000, 9, 0)", "(2000, 1000, 0)" }, line.Points.Cast<Point>().Select(p => p.ToString()));
        }
    }
}
