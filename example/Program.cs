// The host's part, which Tekla Structures plays around the plug-in, and no more: it inserts the
// user's model, fills PluginData from name=value pairs or from the WX_PKL dialog, lets the plug-in
// pick its input (points on standard input), runs it and lists every object in the model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Plugins;

namespace WX_PKLDLL.Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Passing false leaves out the UTF-8 byte order mark, so standard output begins
            // directly with the first object line.
            Console.OutputEncoding = new UTF8Encoding(false);
            // Exit code 2 marks a usage error, 1 a cancelled dialog and 0 a finished run.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: example MODEL [name=value ...] [--dialog] < PICKS");
                return 2;
            }
            LoadModel(args[0]);
            // Only arguments containing '=' become values, so --dialog is skipped. The split stops
            // at the first '=', so "ex1=a=b" gives ex1 the text "a=b", and giving one name twice
            // makes ToDictionary throw.
            IDictionary<string, string> values = args.Skip(1).Where(a => a.Contains("="))
                .Select(a => a.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]);
            // The dialog's applied values replace the command-line values entirely rather than
            // merging with them.
            if (args.Contains("--dialog"))
            {
                var dialog = new WX_PKL();
                if (dialog.ShowDialog() != DialogResult.OK) return 1;
                values = dialog.AppliedValues;
            }
            // DefineInput gathers the picks, and its result goes unchanged to Run, so it has to be
            // called first.
            var plugin = new WX_PKLDLL(Fill(values));
            plugin.Run(plugin.DefineInput());
            // Listing after Run shows the beams from the model file together with whatever the
            // plug-in inserted.
            List(new Model().GetModelObjectSelector().GetAllObjects());
            return 0;
        }

        // Each line "beam PROFILE x1 y1 z1 x2 y2 z2" is one beam of the user's model; '#' starts a comment.
        private static void LoadModel(string path)
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                // Text after '#' is dropped and a null separator array splits on any whitespace,
                // so blank and comment-only lines give no words and are skipped.
                var words = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words.Length != 8 || words[0] != "beam") throw new FormatException("not a model line: " + raw);
                // The invariant culture makes '.' the decimal mark. "beam HEA200 0 0 0 6000 0 0"
                // gives a HEA200 beam from (0, 0, 0) to (6000, 0, 0).
                var xyz = words.Skip(2).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                new Beam
                {
                    // This nested initializer sets ProfileString on the Profile the beam already
                    // holds; it does not assign a new Profile.
                    Profile = { ProfileString = words[1] },
                    StartPoint = new Point(xyz[0], xyz[1], xyz[2]),
                    EndPoint = new Point(xyz[3], xyz[4], xyz[5])
                }.Insert();
            }
        }

        // Each field takes the value given for its StructuresField name; a field with no value keeps
        // the "not set" marker.
        private static PluginData Fill(IDictionary<string, string> values)
        {
            var data = new PluginData();
            // Only public fields that carry StructuresFieldAttribute and are of type int or double
            // are filled; other fields keep the value the new PluginData gives them.
            foreach (var field in typeof(PluginData).GetFields())
            {
                var attribute = (StructuresFieldAttribute)Attribute.GetCustomAttribute(field, typeof(StructuresFieldAttribute));
                if (attribute == null) continue;
                string text;
                // A blank value counts as missing, and text that does not parse throws
                // FormatException. With {dist1: "150"}, dist1 becomes 150 and every other int or
                // double field becomes int.MinValue, which a double field holds as -2147483648.0.
                var given = values.TryGetValue(attribute.AttributeName, out text) && text.Trim() != "";
                if (field.FieldType == typeof(int))
                    field.SetValue(data, given ? int.Parse(text, CultureInfo.InvariantCulture) : int.MinValue);
                else if (field.FieldType == typeof(double))
                    field.SetValue(data, given ? double.Parse(text, CultureInfo.InvariantCulture) : int.MinValue);
            }
            return data;
        }

        private static void List(ModelObjectEnumerator objects)
        {
            while (objects.MoveNext())
            {
                var modelObject = objects.Current;
                var line = modelObject.GetType().Name + " " + modelObject.Identifier.ID;
                var beam = modelObject as Beam;
                var polyBeam = modelObject as PolyBeam;
                var plate = modelObject as ContourPlate;
                var part = modelObject as Part;
                if (part != null)
                {
                    // A beam is listed by its two end points, a poly beam or contour plate by its
                    // contour points, joined with spaces in Point's text form.
                    var points = beam != null ? new[] { beam.StartPoint, beam.EndPoint }
                        : (polyBeam != null ? polyBeam.Contour : plate.Contour).ContourPoints.Cast<Point>();
                    line += string.Format(" \"{0}\" {1} {2}", part.Name, part.Profile.ProfileString, string.Join(" ", points));
                }
                var weld = modelObject as Weld;
                if (weld != null)
                    line += string.Format(" {0} main {1} secondary {2}", weld.ShopWeld ? "shop" : "site",
                        weld.MainObject.Identifier.ID, weld.SecondaryObject.Identifier.ID);
                var connection = modelObject as Connection;
                if (connection != null)
                    line += string.Format(CultureInfo.InvariantCulture, " \"{0}\" number {1} class {2} code \"{3}\" primary {4} secondary {5} attributes \"{6}\"{7}",
                        connection.Name, connection.Number, connection.Class, connection.Code,
                        connection.GetPrimaryObject().Identifier.ID,
                        string.Join(",", connection.GetSecondaryObjects().Cast<ModelObject>().Select(o => o.Identifier.ID)),
                        connection.AttributesFile, string.Concat(connection.Attributes.Select(a => string.Format(CultureInfo.InvariantCulture, " {0}={1}", a.Key, a.Value))));
                Console.WriteLine(line);
            }
        }
    }
}
