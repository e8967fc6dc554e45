// Stand-in for the Tekla Structures Open API (Tekla.Structures and Tekla.Structures.Model), which
// needs a running Tekla Structures. The model is one host-wide store of inserted objects, kept in
// global coordinates; points are given and read back in the current work plane.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID { get; set; }
    }

    /// <summary>
    /// Only MIDDLE_PLANE is defined here, whereas the PositionTypeEnum of Tekla Structures has
    /// further members.
    /// </summary>
    public enum PositionTypeEnum
    {
        MIDDLE_PLANE,
    }
}

namespace Tekla.Structures.Model
{
    public class Model
    {
        // Every inserted object by its id, with its points in global coordinates.
        internal static readonly SortedDictionary<int, ModelObject> Objects = new SortedDictionary<int, ModelObject>();
        // For each part, the id of its assembly's main part.
        internal static readonly Dictionary<int, int> AssemblyOf = new Dictionary<int, int>();
        internal static TransformationPlane CurrentPlane = new TransformationPlane(new CoordinateSystem());
        internal static int LastId;

        public WorkPlaneHandler GetWorkPlaneHandler() { return new WorkPlaneHandler(); }
        public ModelObjectSelector GetModelObjectSelector() { return new ModelObjectSelector(); }

        // The stored object as read in the current work plane.
        internal static ModelObject Read(int id) { return Objects[id].Copy(CurrentPlane.TransformationMatrixToLocal); }

        internal static bool IsInsertedPart(ModelObject modelObject)
        {
            return modelObject != null && AssemblyOf.ContainsKey(modelObject.Identifier.ID);
        }
    }

    public class WorkPlaneHandler
    {
        public TransformationPlane GetCurrentTransformationPlane() { return Model.CurrentPlane; }
        public bool SetCurrentTransformationPlane(TransformationPlane plane) { Model.CurrentPlane = plane; return true; }
    }

    public class TransformationPlane
    {
        internal readonly Matrix TransformationMatrixToGlobal;
        internal readonly Matrix TransformationMatrixToLocal;

        public TransformationPlane(CoordinateSystem coordinateSystem)
        {
            TransformationMatrixToGlobal = MatrixFactory.FromCoordinateSystem(coordinateSystem);
            TransformationMatrixToLocal = MatrixFactory.ToCoordinateSystem(coordinateSystem);
        }
    }

    public abstract class ModelObject
    {
        public Identifier Identifier { get; set; } = new Identifier();

        /// <summary>Stores the object, its points taken as given in the current work plane.</summary>
        public virtual bool Insert()
        {
            Identifier = new Identifier { ID = ++Model.LastId };
            Model.Objects[Identifier.ID] = Copy(Model.CurrentPlane.TransformationMatrixToGlobal);
            return true;
        }

        /// <summary>Reads the stored object back into this one, in the current work plane.</summary>
        public bool Select()
        {
            if (!Model.Objects.ContainsKey(Identifier.ID)) return false;
            var stored = Model.Read(Identifier.ID);
            for (var type = GetType(); type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(this, field.GetValue(stored));
            return true;
        }

        public bool Modify()
        {
            if (!Model.Objects.ContainsKey(Identifier.ID)) return false;
            Model.Objects[Identifier.ID] = Copy(Model.CurrentPlane.TransformationMatrixToGlobal);
            return true;
        }

        // A copy that shares nothing changeable with this object, its points taken through the matrix.
        internal ModelObject Copy(Matrix matrix)
        {
            var copy = (ModelObject)MemberwiseClone();
            copy.Identifier = new Identifier { ID = Identifier.ID };
            copy.Detach(matrix);
            return copy;
        }

        internal virtual void Detach(Matrix matrix) { }
    }

    public class Profile
    {
        public string ProfileString { get; set; } = "";
    }

    public class Material
    {
        public string MaterialString { get; set; } = "";
    }

    public class NumberingSeries
    {
        public string Prefix { get; set; } = "";
        public int StartNumber { get; set; }
    }

    public class Position
    {
        /// <summary>
        /// These enums hold only the members this project names; Tekla Structures also defines
        /// others, such as BEHIND for depth, FRONT and BACK for rotation and LEFT for plane.
        /// </summary>
        public enum DepthEnum { MIDDLE, FRONT }
        public enum RotationEnum { TOP }
        public enum PlaneEnum { MIDDLE, RIGHT }

        public DepthEnum Depth { get; set; }
        public RotationEnum Rotation { get; set; }
        public PlaneEnum Plane { get; set; }
        public double PlaneOffset { get; set; }
    }

    public class Chamfer
    {
        /// <summary>
        /// Tekla Structures has more chamfer types than these two, CHAMFER_LINE among them.
        /// </summary>
        public enum ChamferTypeEnum { CHAMFER_NONE, CHAMFER_ROUNDING }

        internal double X, Y;
        internal ChamferTypeEnum Type;

        public Chamfer() { }
        public Chamfer(double x, double y, ChamferTypeEnum type) { X = x; Y = y; Type = type; }
    }

    public class ContourPoint : Point
    {
        internal Chamfer Chamfer;

        public ContourPoint(Point point, Chamfer chamfer) : base(point) { Chamfer = chamfer; }
    }

    public class Contour
    {
        public ArrayList ContourPoints { get; set; } = new ArrayList();

        internal Contour Transform(Matrix matrix)
        {
            var points = ContourPoints.Cast<ContourPoint>().Select(p => new ContourPoint(matrix.Transform(p), p.Chamfer));
            return new Contour { ContourPoints = new ArrayList(points.ToList()) };
        }
    }

    public class Assembly
    {
        private readonly int mainPartId;

        internal Assembly(int mainPartId) { this.mainPartId = mainPartId; }

        /// <summary>The assembly's parts other than its main part, read in the current work plane.</summary>
        public ArrayList GetSecondaries()
        {
            var ids = Model.AssemblyOf.Where(e => e.Value == mainPartId && e.Key != mainPartId).Select(e => e.Key).OrderBy(id => id);
            return new ArrayList(ids.Select(Model.Read).ToList());
        }
    }

    public abstract class Part : ModelObject
    {
        private static readonly string[] ReportDimensions = { "HEIGHT", "WIDTH", "PROFILE.WEB_THICKNESS", "PROFILE.FLANGE_THICKNESS" };
        private static readonly Regex DimensionsProfile = new Regex(@"^[A-Za-z]+(\d+(?:\.\d+)?)\*(\d+(?:\.\d+)?)\*(\d+(?:\.\d+)?)\*(\d+(?:\.\d+)?)$");

        public string Name { get; set; } = "";
        public string Class { get; set; } = "";
        public Profile Profile { get; set; } = new Profile();
        public Material Material { get; set; } = new Material();
        public Position Position { get; set; } = new Position();
        public NumberingSeries PartNumber { get; set; } = new NumberingSeries();
        public NumberingSeries AssemblyNumber { get; set; } = new NumberingSeries();

        internal abstract IList<Point> ReferencePoints { get; }

        /// <summary>A new part is the main part of an assembly of its own.</summary>
        public override bool Insert()
        {
            base.Insert();
            Model.AssemblyOf[Identifier.ID] = Identifier.ID;
            return true;
        }

        /// <summary>Origin at the first reference point, X towards the next, Y up (square to X).</summary>
        public CoordinateSystem GetCoordinateSystem()
        {
            var points = ReferencePoints;
            var axisX = new Vector(points[1] - points[0]).GetNormal();
            var up = Math.Abs(axisX.Z) > 0.999999 ? new Vector(1, 0, 0) : new Vector(0, 0, 1);
            var axisY = new Vector(up - axisX * Vector.Dot(up, axisX)).GetNormal();
            return new CoordinateSystem(new Point(points[0]), axisX, axisY);
        }

        /// <summary>HEIGHT, WIDTH, PROFILE.WEB_THICKNESS and PROFILE.FLANGE_THICKNESS of a profile
        /// written as letters and then h*b*tw*tf; false for other names and profiles.</summary>
        public bool GetReportProperty(string name, ref double value)
        {
            // Tekla Structures reads report properties from the model and its profile catalog and
            // knows many more names; this stub only parses the four numbers out of the profile
            // string.
            var match = DimensionsProfile.Match(Profile.ProfileString ?? "");
            var index = Array.IndexOf(ReportDimensions, name);
            if (!match.Success || index < 0) return false;
            value = double.Parse(match.Groups[index + 1].Value, CultureInfo.InvariantCulture);
            return true;
        }

        public Assembly GetAssembly()
        {
            int mainPartId;
            return new Assembly(Model.AssemblyOf.TryGetValue(Identifier.ID, out mainPartId) ? mainPartId : Identifier.ID);
        }

        /// <summary>The bolt groups of this part. Nothing in this stand-in makes bolt groups, so there are none.</summary>
        public ModelObjectEnumerator GetBolts() { return new ModelObjectEnumerator(new ModelObject[0]); }

        internal override void Detach(Matrix matrix)
        {
            Profile = new Profile { ProfileString = Profile.ProfileString };
            Material = new Material { MaterialString = Material.MaterialString };
            Position = new Position { Depth = Position.Depth, Rotation = Position.Rotation, Plane = Position.Plane, PlaneOffset = Position.PlaneOffset };
            PartNumber = new NumberingSeries { Prefix = PartNumber.Prefix, StartNumber = PartNumber.StartNumber };
            AssemblyNumber = new NumberingSeries { Prefix = AssemblyNumber.Prefix, StartNumber = AssemblyNumber.StartNumber };
        }
    }

    public class Beam : Part
    {
        public Point StartPoint { get; set; } = new Point();
        public Point EndPoint { get; set; } = new Point();

        internal override IList<Point> ReferencePoints { get { return new[] { StartPoint, EndPoint }; } }

        internal override void Detach(Matrix matrix)
        {
            base.Detach(matrix);
            StartPoint = matrix.Transform(StartPoint);
            EndPoint = matrix.Transform(EndPoint);
        }
    }

    public class PolyBeam : Part
    {
        public Contour Contour { get; set; } = new Contour();

        public bool AddContourPoint(ContourPoint contourPoint) { Contour.ContourPoints.Add(contourPoint); return true; }

        internal override IList<Point> ReferencePoints { get { return Contour.ContourPoints.Cast<Point>().ToList(); } }

        internal override void Detach(Matrix matrix) { base.Detach(matrix); Contour = Contour.Transform(matrix); }
    }

    public class ContourPlate : Part
    {
        public Contour Contour { get; set; } = new Contour();

        public bool AddContourPoint(ContourPoint contourPoint) { Contour.ContourPoints.Add(contourPoint); return true; }

        internal override IList<Point> ReferencePoints { get { return Contour.ContourPoints.Cast<Point>().ToList(); } }

        internal override void Detach(Matrix matrix) { base.Detach(matrix); Contour = Contour.Transform(matrix); }
    }

    public abstract class BoltGroup : ModelObject
    {
        public ArrayList BoltPositions { get; set; } = new ArrayList();

        /// <summary>The component that made the bolts; none here.</summary>
        public BaseComponent GetFatherComponent() { return null; }
    }

    public class Weld : ModelObject
    {
        public ModelObject MainObject { get; set; }
        public ModelObject SecondaryObject { get; set; }
        public bool ShopWeld { get; set; }

        /// <summary>Joins two inserted parts; a shop weld moves the secondary's whole assembly into
        /// the main part's assembly.</summary>
        public override bool Insert()
        {
            if (!Model.IsInsertedPart(MainObject) || !Model.IsInsertedPart(SecondaryObject)) return false;
            base.Insert();
            if (ShopWeld)
            {
                var from = Model.AssemblyOf[SecondaryObject.Identifier.ID];
                var to = Model.AssemblyOf[MainObject.Identifier.ID];
                foreach (var id in Model.AssemblyOf.Where(e => e.Value == from).Select(e => e.Key).ToList())
                    Model.AssemblyOf[id] = to;
            }
            return true;
        }
    }

    public abstract class BaseComponent : ModelObject
    {
        public string Name { get; set; } = "";
        public int Number { get; set; }
    }

    /// <summary>Records what it is given; the host reads back the attribute file and attributes.</summary>
    public class Connection : BaseComponent
    {
        private ModelObject primaryObject;
        private ModelObject secondaryObject;

        public int Class { get; set; }
        public string Code { get; set; } = "";
        public PositionTypeEnum PositionType { get; set; }
        public string AttributesFile { get; private set; }
        public IDictionary<string, double> Attributes { get; private set; } = new SortedDictionary<string, double>();

        public bool SetPrimaryObject(ModelObject modelObject) { primaryObject = modelObject; return true; }
        public bool SetSecondaryObject(ModelObject modelObject) { secondaryObject = modelObject; return true; }
        public ModelObject GetPrimaryObject() { return primaryObject; }
        public ArrayList GetSecondaryObjects() { return new ArrayList { secondaryObject }; }
        /// <summary>
        /// Only the file name is recorded here; Tekla Structures reads the component's attribute
        /// values from that file, whereas this stub leaves Attributes unchanged.
        /// </summary>
        public bool LoadAttributesFromFile(string fileName) { AttributesFile = fileName; return true; }
        public void SetAttribute(string name, double value) { Attributes[name] = value; }

        public override bool Insert()
        {
            if (!Model.IsInsertedPart(primaryObject) || !Model.IsInsertedPart(secondaryObject)) return false;
            return base.Insert();
        }

        internal override void Detach(Matrix matrix) { Attributes = new SortedDictionary<string, double>(Attributes); }
    }

    public class ModelObjectSelector
    {
        /// <summary>Every object in the model, read in the current work plane.</summary>
        public ModelObjectEnumerator GetAllObjects()
        {
            return new ModelObjectEnumerator(Model.Objects.Keys.Select(Model.Read));
        }

        /// <summary>The parts whose box (reference points grown by half the larger of the profile's
        /// height and width) meets the box between the two points of the current work plane.</summary>
        public ModelObjectEnumerator GetObjectsByBoundingBox(Point minPoint, Point maxPoint)
        {
            var parts = Model.Objects.Values.OfType<Part>().Select(p => (Part)Model.Read(p.Identifier.ID));
            return new ModelObjectEnumerator(parts.Where(p => Meets(p, minPoint, maxPoint)));
        }

        private static bool Meets(Part part, Point point1, Point point2)
        {
            double height = 0, width = 0;
            part.GetReportProperty("HEIGHT", ref height);
            part.GetReportProperty("WIDTH", ref width);
            var grow = Math.Max(height, width) / 2;
            var points = part.ReferencePoints;
            Func<Func<Point, double>, bool> overlaps = axis =>
                points.Min(axis) - grow <= Math.Max(axis(point1), axis(point2)) &&
                points.Max(axis) + grow >= Math.Min(axis(point1), axis(point2));
            return points.Count > 0 && overlaps(p => p.X) && overlaps(p => p.Y) && overlaps(p => p.Z);
        }
    }

    public class ModelObjectEnumerator : IEnumerator
    {
        private readonly List<ModelObject> objects;
        private int index = -1;

        internal ModelObjectEnumerator(IEnumerable<ModelObject> objects) { this.objects = objects.ToList(); }

        public ModelObject Current { get { return objects[index]; } }
        object IEnumerator.Current { get { return Current; } }

        public bool MoveNext() { return ++index < objects.Count; }
        public void Reset() { index = -1; }
    }
}
