// Stand-in for the Tekla Structures Open API (Tekla.Structures.Model.UI), which needs a running
// Tekla Structures. The user's picks come from standard input, and drawn text goes to standard output.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model.UI
{
    public class Picker
    {
        public enum PickPointEnum { PICK_POLYGON }

        /// <summary>Reads one picked point a line, "x y z" in global coordinates, until an empty line
        /// or the end of standard input, and returns them in the current work plane.</summary>
        public ArrayList PickPoints(PickPointEnum pickType)
        {
            var points = new ArrayList();
            string line;
            while (!string.IsNullOrWhiteSpace(line = Console.In.ReadLine()))
            {
                var xyz = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                points.Add(Model.CurrentPlane.TransformationMatrixToLocal.Transform(new Point(xyz[0], xyz[1], xyz[2])));
            }
            return points;
        }
    }

    public class GraphicsDrawer
    {
        /// <summary>Prints the text and its place in global coordinates.</summary>
        public bool DrawText(Point location, string text, Color color)
        {
            Console.WriteLine("text \"{0}\" at {1}", text, Model.CurrentPlane.TransformationMatrixToGlobal.Transform(location));
            return true;
        }
    }

    public class Color
    {
    }
}
