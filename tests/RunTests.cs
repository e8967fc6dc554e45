using System;
using System.Collections.Generic;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

namespace WX_PKLDLL.Tests
{
    /// <summary>DefineInput and Run as the host joins them. Each test lays its beams at a Y of its
    /// own, so that no pick finds another test's parts.</summary>
    public class RunTests
    {
        [Fact]
        public void NumbersThePickedPointsInPickOrder()
        {
            Host.InsertBeam(0, 100000, 6000, 100000);

            string drawn;
            var added = Host.Run(new PluginData(), "4000 100000 0\n1000 100000 0\n", out drawn);

            Assert.Equal(new[] { "text \"0\" at (4000, 100000, 0)", "text \"1\" at (1000, 100000, 0)" },
                drawn.Split('\n').Select(l => l.Trim()).Where(l => l != ""));
            // Both points are on one beam, which gets one guardrail.
            Assert.Equal(7, Beams(added, "PD51*6").Count);
        }

        [Fact]
        public void LaysPostsRailsToePlatesAndEndBendsAlongAStraightBeam()
        {
            Host.InsertBeam(0, 0, 6000, 0);

            var added = Host.Run(new PluginData(), "3000 0 0\n");

            // From the beam's start to its end: posts 200 and 300 clear of the leg's ends, 131.5
            // (half the width + 31.5) to the left of the beam; the two end posts stop 80 lower,
            // under the end bends.
            var posts = Beams(added, "PD51*6").OrderBy(p => p.StartPoint.X).ToList();
            Assert.Equal(new[] { 200, 1200, 2200, 3200, 4200, 4950, 5700.0 }, posts.Select(p => p.StartPoint.X));
            Assert.All(posts, p => Assert.Equal(new[] { 131.5, -175 }, new[] { p.StartPoint.Y, p.StartPoint.Z }));
            Assert.Equal(new[] { 1328, 1408, 1408, 1408, 1408, 1408, 1328.0 }, posts.Select(p => p.EndPoint.Z));
            // Top rails split between posts, each with its toe plate welded under it.
            Assert.Equal(new[] { "(2700, 131.5, 1408)-(5620, 131.5, 1408)", "(280, 131.5, 1408)-(2700, 131.5, 1408)" }, Spans(Beams(added, "PD48*3.5")));
            Assert.Equal(new[] { "(200, 131.5, 39)-(2700, 131.5, 39)", "(2700, 131.5, 39)-(5700, 131.5, 39)" }, Spans(Beams(added, "PL4*100")));
            Assert.Equal(2, added.OfType<Weld>().Count(w => ((Part)w.SecondaryObject).Profile.ProfileString == "PL4*100"));
            // Middle rails at 951 and 491 in each of the six bays, the one under the rail splice split in two.
            var middle = Beams(added, "PD42*3.5");
            Assert.Equal(14, middle.Count);
            Assert.Equal(new[] { 491, 951.0 }, middle.Select(b => b.StartPoint.Z).Distinct().OrderBy(z => z));
            // Short end bends: 80 along the rail, then 80 down to the post top.
            Assert.Equal(new[] { "(280, 131.5, 1408) (200, 131.5, 1408) (200, 131.5, 1328)", "(5620, 131.5, 1408) (5700, 131.5, 1408) (5700, 131.5, 1328)" },
                Contours(added));
        }

        [Fact]
        public void TurnsTheCornerBetweenTwoBeamsAtARightAngle()
        {
            Host.InsertBeam(0, 200000, 6000, 200000);
            Host.InsertBeam(6000, 200000, 6000, 204000);

            var added = Host.Run(new PluginData(), "3000 200000 0\n6000 202000 0\n");

            var posts = Beams(added, "PD51*6");
            Assert.Equal(7, posts.Count(p => p.StartPoint.Y == 200131.5));
            Assert.Equal(5, posts.Count(p => p.StartPoint.X == 5868.5));
            // Corner pieces at the inner corner of the two legs' lines: toe plate, top rail and the
            // two middle rails, each bending from 80 along one leg to 80 along the other.
            Assert.Equal(new[]
            {
                "(5788.5, 200131.5, 1408) (5868.5, 200131.5, 1408) (5868.5, 200211.5, 1408)",
                "(5788.5, 200131.5, 39) (5868.5, 200131.5, 39) (5868.5, 200211.5, 39)",
                "(5788.5, 200131.5, 491) (5868.5, 200131.5, 491) (5868.5, 200211.5, 491)",
                "(5788.5, 200131.5, 951) (5868.5, 200131.5, 951) (5868.5, 200211.5, 951)",
            }, Contours(added).Where(c => c.StartsWith("(5788.5")));
        }

        [Fact]
        public void DialogValuesSetTheSideTrimsP4AndEndLoops()
        {
            Host.InsertBeam(0, 300000, 6000, 300000);
            var data = new PluginData { fx = 1, dist1 = 500, dist2 = 400, dist3 = 30, ex1 = 300, ex2 = 300 };

            var added = Host.Run(data, "3000 300000 0\n");

            // The same side, in the other order: dist1 trims the beam's end by 500 and dist2 its
            // start by 400, then 300 and 200 clear.
            var posts = Beams(added, "PD51*6").OrderBy(p => p.StartPoint.X).ToList();
            Assert.All(posts, p => Assert.Equal(300131.5, p.StartPoint.Y));
            Assert.Equal(new[] { 600, 5200.0 }, new[] { posts.First().StartPoint.X, posts.Last().StartPoint.X });
            var postConnections = added.OfType<Connection>().Where(c => c.Number == -1).ToList();
            Assert.Equal(posts.Count, postConnections.Count);
            Assert.All(postConnections, c => Assert.Equal(30, c.Attributes["P4"]));
            // Loops of 300 at both ends: two bends each, down to the lower middle rail.
            var loops = added.OfType<PolyBeam>().SelectMany(p => p.Contour.ContourPoints.Cast<Point>()).ToList();
            Assert.Equal(12, loops.Count);
            Assert.Equal(new[] { 300, 5500.0 }, new[] { Math.Round(loops.Min(p => p.X), 6), Math.Round(loops.Max(p => p.X), 6) });
            Assert.Equal(491, loops.Min(p => p.Z));
            Assert.Equal(new[] { "(300, 300131.5, 39)-(5500, 300131.5, 39)" }, Spans(Beams(added, "PL4*100")));
        }

        [Fact]
        public void BlankDialogFieldsBecomeZero()
        {
            Host.InsertBeam(0, 400000, 6000, 400000);
            var data = new PluginData { fx = int.MinValue, dist1 = int.MinValue, dist2 = int.MinValue, dist3 = int.MinValue, ex1 = int.MinValue, ex2 = int.MinValue };

            var added = Host.Run(data, "3000 400000 0\n");

            Assert.Equal(new double[6], new double[] { data.fx, data.dist1, data.dist2, data.dist3, data.ex1, data.ex2 });
            Assert.Equal(7, Beams(added, "PD51*6").Count);
        }

        [Fact]
        public void KeepsPosts120ClearOfAPlateWeldedToTheBeam()
        {
            var beam = Host.InsertBeam(0, 500000, 6000, 500000);
            var plate = new ContourPlate { Name = "加劲板", Profile = { ProfileString = "PL10" } };
            foreach (var yz in new[] { new[] { -100, -400 }, new[] { 100, -400 }, new[] { 100, 0 }, new[] { -100, 0 } })
                plate.AddContourPoint(new ContourPoint(new Point(2200, 500000 + yz[0], yz[1]), new Chamfer()));
            plate.Insert();
            new Weld { MainObject = beam, SecondaryObject = plate, ShopWeld = true }.Insert();

            var added = Host.Run(new PluginData(), "3000 500000 0\n");

            Assert.Equal(new[] { 200, 1200, 2080, 3080, 4080, 4890, 5700.0 },
                Beams(added, "PD51*6").Select(p => p.StartPoint.X).OrderBy(x => x));
        }

        private static List<Beam> Beams(IEnumerable<ModelObject> objects, string profile)
        {
            return objects.OfType<Beam>().Where(b => b.Profile.ProfileString == profile).ToList();
        }

        // Each beam as "low end-high end", in ordinal order.
        private static IEnumerable<string> Spans(IEnumerable<Beam> beams)
        {
            return beams.Select(b => b.StartPoint.X <= b.EndPoint.X ? b.StartPoint + "-" + b.EndPoint : b.EndPoint + "-" + b.StartPoint).OrderBy(s => s, StringComparer.Ordinal);
        }

        private static IEnumerable<string> Contours(IEnumerable<ModelObject> objects)
        {
            return objects.OfType<PolyBeam>().Select(p => string.Join(" ", p.Contour.ContourPoints.Cast<Point>())).OrderBy(s => s, StringComparer.Ordinal);
        }
    }
}
