using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WX_PKLDLL.Tests
{
    /// <summary>Does the host's part for a test: the user's beams, the picks on standard input,
    /// DefineInput and Run, and the model read back.</summary>
    internal static class Host
    {
        public static Beam InsertBeam(double x1, double y1, double x2, double y2)
        {
            var beam = new Beam
            {
                Profile = { ProfileString = "HN400*200*8*13" },
                StartPoint = new Point(x1, y1, 0),
                EndPoint = new Point(x2, y2, 0)
            };
            beam.Insert();
            return beam;
        }

        /// <summary>Runs the plug-in on the picks and returns what it drew and the objects it added.</summary>
        public static List<ModelObject> Run(PluginData data, string picks, out string drawn)
        {
            var before = Objects().Select(o => o.Identifier.ID).DefaultIfEmpty(0).Max();
            var output = new StringWriter();
            var stdout = Console.Out;
            Console.SetIn(new StringReader(picks));
            Console.SetOut(output);
            try
            {
                var plugin = new WX_PKLDLL(data);
                var inputs = plugin.DefineInput();
                // Run shows an exception in a message box that waits for a click: a Run that does
                // not come back has failed.
                var run = new Thread(() => plugin.Run(inputs)) { IsBackground = true };
                run.Start();
                Assert.True(run.Join(TimeSpan.FromSeconds(60)), "Run did not return: it showed an exception");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            drawn = output.ToString();
            return Objects().Where(o => o.Identifier.ID > before).ToList();
        }

        public static List<ModelObject> Run(PluginData data, string picks)
        {
            string drawn;
            return Run(data, picks, out drawn);
        }

        public static IEnumerable<ModelObject> Objects()
        {
            var objects = new Model().GetModelObjectSelector().GetAllObjects();
            while (objects.MoveNext()) yield return objects.Current;
        }
    }
}
