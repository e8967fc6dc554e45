/*
 * Builds steel guardrails along a chain of beams that the user marks with a polygon pick in a
 * Tekla Structures model. Run finds the beam under each picked point, CreaterLG orders them, and
 * GetLines uses GetInsertPoint and AddPoint to trace an edge polyline with one offset per segment,
 * then offsets and trims it. Each leg then gets its own work plane, where CreaterLG, CreatLGLZ,
 * CreatLGFS and CreatLGFS2 place posts, top rails, toe plates and middle rails, and end returns
 * and corner pieces are added. All sizes are read from _Data, which GetValuesFromDialog must fill
 * first, and beams are consumed in order across legs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Tekla.Structures;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Plugins;
using TSM = Tekla.Structures.Model;


namespace WX_PKLDLL
{
    /// <summary>
    /// Registers the plugin under the name WX_PKL and ties it to a dialog of the same name. The
    /// visibility attribute sets the plugin symbol to Invisible.
    /// </summary>
    [Plugin("WX_PKL")]
    [PluginUserInterface("WX_PKL")]
    [PluginSymbolVisiblity(PluginBase.SymbolVisibility.Invisible)]
    public class WX_PKLDLL : PluginBase
    {
        #region Fields
        /// <summary>
        /// Model connection made in the constructor. Run and GetLines use it for the object
        /// selector and the work plane handler.
        /// </summary>
        private Model _Model;
        /// <summary>
        /// Attributes handed in by the framework. GetValuesFromDialog rewrites the unset fields of
        /// this same object, and later methods read fx, dist1 to dist3, ex1 and ex2 from it.
        /// </summary>
        private PluginData _Data;
        #endregion
        #region Properties
        private Model Model
        {
            get { return this._Model; }
            set { this._Model = value; }
        }
        private PluginData Data
        {
            get { return this._Data; }
            set { this._Data = value; }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Called by the framework with the dialog's attribute values. Nothing touches the model
        /// here; only the Model connection and the data reference are stored.
        /// </summary>
        public WX_PKLDLL(PluginData data)
        {
            Model = new Model();
            Data = data;
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Replaces every public instance field of _Data that IsDefaultValue reports as unset with
        /// the matching field of defdata. Only int, double and string fields are handled, and the
        /// reflection call finds fields only, not properties. Run calls this first, so an empty ex1
        /// becomes 0 and GetLines then takes the short bend at the rail start instead of the long
        /// return.
        /// </summary>
        private void GetValuesFromDialog()
        {
            #region 获取UI默认值
            // Holds the fallback values. fx, dist1, dist2, dist3, ex1 and ex2 start at 0, and any
            // other field keeps the value that a freshly built PluginData has.
            PluginData defdata = new PluginData()
            {
                fx = 0,
                dist1 = 0,
                dist2 = 0,
                dist3 = 0,
                ex1 = 0,
                ex2 = 0,
            };
            Type t = _Data.GetType();
            // The runtime type of _Data is inspected, so new public instance fields of PluginData
            // are covered without changes here.
            System.Reflection.FieldInfo[] pInfos = t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (System.Reflection.FieldInfo pInfo in pInfos)
            {
                // The type name string picks the IsDefaultValue overload. Fields of any other type
                // are left untouched.
                switch (pInfo.FieldType.ToString())
                {
                    case "System.Int32":
                        // The boxed field value is cast to its real type before the test, because
                        // IsDefaultValue has separate overloads for int, double and string.
                        if (IsDefaultValue((int)pInfo.GetValue(_Data)))
                            pInfo.SetValue(_Data, pInfo.GetValue(defdata));
                        break;
                    case "System.Double":
                        if (IsDefaultValue((double)pInfo.GetValue(_Data)))
                            pInfo.SetValue(_Data, pInfo.GetValue(defdata));
                        break;
                    case "System.String":
                        if (IsDefaultValue((string)pInfo.GetValue(_Data)))
                            pInfo.SetValue(_Data, pInfo.GetValue(defdata));
                        break;
                    default:
                        break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Copies fields from userData into _Data, but only where the current _Data value is not
        /// reported as default by IsDefaultValue. Fields still at their default in _Data keep their
        /// value. Public, non-public, instance and static fields are all visited. A null string in
        /// _Data fails the string type test and is skipped, and fields of other types are never
        /// copied.
        /// </summary>
        private void SetDValues(PluginData userData)
        {
            #region 将界面上的值设置进输入数据中
            Type t = _Data.GetType();
            System.Reflection.FieldInfo[] pInfos = t.GetFields(System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.Static |
            System.Reflection.BindingFlags.Public);
            foreach (System.Reflection.FieldInfo pi in pInfos)
            {
                // v1 decides whether the field is copied; v2 is the replacement taken from
                // userData for the same field.
                var v1 = pi.GetValue(_Data);
                var v2 = pi.GetValue(userData);
                if (v1 is double)
                {
                    if (!IsDefaultValue((double)v1))
                        pi.SetValue(_Data, v2);
                }
                if (v1 is int)
                {
                    if (!IsDefaultValue((int)v1))
                        pi.SetValue(_Data, v2);
                }
                if (v1 is string)
                {
                    if (!IsDefaultValue((string)v1))
                        pi.SetValue(_Data, v2);
                }
            }
            #endregion
        }
        // Define the input which Tekla Structures Plug-in Base will use
        // when trying to find an input to execute the Plug-in or preview this
        // Plug-in.
        public override List<InputDefinition> DefineInput()
        {
            // A single input definition is produced, and Run reads it back as Input[0].
            List<InputDefinition> inputs = new List<InputDefinition>();
            #region 选点
            Picker picker = new Picker();
            // The user picks a polygon, and the whole point list, in pick order, is stored as one
            // input, so Run receives the points in the same order.
            ArrayList picklist = picker.PickPoints(Picker.PickPointEnum.PICK_POLYGON);
            inputs.Add(new InputDefinition(picklist));
            #endregion
            return inputs;
        }

        // Determine what should happen when the user runs the Plug-in.
        public override bool Run(List<InputDefinition> Input)
        {
            // Any exception is shown to the user in a message box instead of being passed to the
            // framework. Run still returns true afterwards. The work plane is kept so that a leg
            // that fails part-way does not leave the model in that leg's plane.
            var plane = Model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            try
            {
                // Must run before anything reads _Data, so unset dialog fields already hold their
                // fallback values when GetLines and its helpers use them.
                GetValuesFromDialog();
                // The point list that DefineInput stored. Its pick order decides the order of the
                // beams and therefore of the legs.
                ArrayList picklist = Input[0].GetInput() as ArrayList;

                // Cast throws if any stored item is not a Point, and the catch below then reports
                // it.
                var pts = picklist.Cast<Point>().ToList();
                #region 显示点号
                GraphicsDrawer gp = new GraphicsDrawer();
                for (int i = 0; i < pts.Count; i++)
                {
                    // Labels each picked point with its index (0, 1, 2, ...) as temporary
                    // graphics, so the user can see the pick order that drives the beam order.
                    gp.DrawText(pts[i], i+"", new Color());
                }
                #endregion
                #region 取梁
                // Each picked point gives the first beam found there, in pick order. A point on no
                // beam adds nothing, and a point on the beam just taken adds it only once.
                var beams = new List<Beam>();
                foreach (var p in pts)
                {
                    // A zero-size box at the point returns the objects whose extent contains that
                    // point, so a pick has to land on a beam's volume to find it.
                    var objs = Model.GetModelObjectSelector().GetObjectsByBoundingBox(p, p);
                    while (objs.MoveNext())
                    {
                        var bm = objs.Current as Beam;
                        if (bm == null) continue;
                        if (beams.Count == 0 || beams[beams.Count - 1].Identifier.ID != bm.Identifier.ID)
                            beams.Add(bm);
                        // Stops at the first beam found, so where beams overlap at a point only
                        // one of them is used.
                        break;
                    }
                }
                // If no picked point hit a beam, the list is empty. GetLines then meets a null
                // polyline, and the resulting exception ends in the message box.
                CreaterLG(beams);
                #endregion
            }
            catch (Exception Exc)
            {
                Model.GetWorkPlaneHandler().SetCurrentTransformationPlane(plane);
                MessageBox.Show(Exc.ToString());
            }
            return true;
        }
        #endregion
        #region Private methods
        //重载CreaterLg
        private void CreaterLG(List<Beam> beams)
        {
            // When fx equals 1, the beam order is reversed in place, so GetInsertPoint, the offset
            // step and every leg run from the last picked beam to the first. Any other fx value
            // keeps pick order.
            if (_Data.fx == 1)
            {
                beams.Reverse();
            }

            // All geometry and part creation happens in GetLines, which consumes the list in
            // whichever order it now has.
            GetLines(beams);

        }
        /// <summary>
        /// 得到边线
        /// </summary>
        /// <param name="beams"></param>
        private void GetLines(List<Beam> beams)
        {
            // tf is the work plane that is current when GetLines starts. Each leg switches to its
            // own plane and puts tf back at its end, so each leg starts with tf as the current
            // plane.
            var tf = Model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            GraphicsDrawer gp = new GraphicsDrawer();

            #region 求边线数组
            // line collects the edge polyline and dists holds one offset per polyline segment.
            // GetInsertPoint fills both through ref, and AddPoint merges straight runs so that the
            // two lists stay paired.
            PolyLine line = null;
            List<double> dists = new List<double>();
            // A single beam has no partner. It gives a two-point polyline in the direction that fx
            // asks for, and one offset value.
            if (beams.Count == 1)
            {
                GetInsertPoint(beams[0], null, ref line, ref dists);
            }
            else
            {
                // Each adjacent pair of beams adds its corner point, if any, and the far end of
                // the second beam. Example: with three beams meeting at two corners, the points
                // become start, corner 1, corner 2, end, and dists gets three values, one per
                // segment.
                for (int i = 0; i < beams.Count-1; i++)
                {
                    var b1 = beams[i];
                    var b2 = beams[i + 1];
                    GetInsertPoint(b1, b2, ref line, ref dists);
                }
            }
            #endregion
            #region 偏移再加
            Vector vec0 = null;
            List<Point> newpts = new List<Point>();
            // Offsets each polyline segment sideways by its own distance and joins neighbouring
            // offset lines at their intersection. When all lines meet, newpts ends up with as many
            // points as the polyline.
            for (int i = 0; i < line.Points.Count - 1; i++)
            {
                var p1 = line.Points[i] as Point;
                var p2 = line.Points[i + 1] as Point;
                var vec = new Vector(p2 - p1).GetNormal();
                // side is vec turned 90 degrees counter-clockwise in plan, with its Z part
                // dropped. Example: vec (1,0,0) gives side (0,1,0), so with dists[0] = 131.5 the
                // start (0,0,0) moves to (0,131.5,0).
                var side = new Vector(-1 * vec.Y, vec.X, 0).GetNormal();
                // In reverse mode the points run the other way, and the turned normal keeps the
                // guardrail on the same side of the beams.
                if (_Data.fx == 1) side *= -1;
                if (vec0 == null)
                {
                    // The first segment has no earlier line to meet, so its start is simply
                    // shifted. With only two polyline points, its end is shifted as well and the
                    // loop ends.
                    newpts.Add(p1 + side * dists[i]);
                    if (line.Points.Count == 2)
                        newpts.Add(p2 + side * dists[i]);
                }
                else
                {
                    // When each earlier step added one point, newpts[i - 1] is the last point
                    // added so far, and the previous offset line runs through it along vec0.
                    Line line1 = new Line(newpts[i - 1], vec0);
                    Line line2 = new Line(p1 + side * dists[i], vec);
                    // LineToLine returns the shortest segment between the two lines; for lines
                    // that meet, its Point1 is the joint of the two offset edges. Parallel lines
                    // give null and add no point for this vertex.
                    var seg = Intersection.LineToLine(line1, line2);
                    if (seg != null)
                    {
                        newpts.Add(seg.Point1);
                    }
                    if (i == line.Points.Count - 2)
                    {
                        // The last segment's end is shifted by the last offset value, which closes
                        // newpts.
                        newpts.Add(p2 + side * dists[dists.Count - 1]);
                    }
                }
                // vec0 keeps this segment's direction for the next joint.
                vec0 = new Vector(vec);
            }
            #endregion
            #region 延长线偏移
            // Only a positive dist1 has an effect: the first point slides along the first segment
            // toward the second. Example: (0,131.5) to (5000,131.5) with dist1 = 100 moves the
            // start to (100,131.5).
            if (_Data.dist1 > 0)
            {
                var p1 = newpts[0];
                var p2 = newpts[1];
                var vec1 = new Vector(p2 - p1).GetNormal() * _Data.dist1;
                newpts[0] = p1 + vec1;
            }
            // Only a positive dist2 has an effect: the last point slides back along the last
            // segment by dist2, shortening the final leg at its end.
            if (_Data.dist2 > 0)
            {
                var p1 = newpts[newpts.Count - 2];
                var p2 = newpts[newpts.Count - 1];
                var vec1 = new Vector(p2 - p1).GetNormal() * _Data.dist2;
                newpts[newpts.Count - 1] = p2 - vec1;
            }
            #endregion
            #region 栏杆
            // j indexes the beam list and is shared by all legs. Each leg takes beams from j
            // onward until one no longer lies along it, and the next leg resumes at that beam. b0
            // carries the previous leg's last toe plate to the corner step.
            int j = 0;
            Beam b0 = null;
            // One leg per pair of consecutive offset points. i also indexes dists, so leg i uses
            // segment i's offset.
            for (int i = 0; i < newpts.Count - 1; i++)
            {
                var p1 = newpts[i];
                var p2 = newpts[i + 1];
                var ori = p1;
                // The direction is taken in plan only. Z is dropped so local X stays horizontal
                // even when the two points differ in height.
                var vec1 = new Vector(new Point(p2.X, p2.Y, 0) - new Point(p1.X, p1.Y, 0)).GetNormal();
                #region 反方向反转
                // When fx equals 1, the points run against pick order, so the axis is flipped and
                // the origin moved to p2. Local X then runs from p2 back to p1, which follows pick
                // order.
                if (_Data.fx == 1)
                {
                    vec1 *= -1;
                    ori = p2;
                }
                #endregion
                var vec2 = new Vector(-1 * vec1.Y, vec1.X, 0).GetNormal();
                // vec2 is vec1 turned 90 degrees counter-clockwise in plan, so local Z, the cross
                // product of X and Y, points up. Every height offset below (175, 1583, 457, 917,
                // 1369) is measured along it.
                var cs = new CoordinateSystem(ori, vec1, vec2);
                // From here until tf is restored, points read from or given to model objects are
                // in this leg's local system: X along the leg from ori, Y across it, Z up.
                Model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(cs));

                // The leg's length in plan view, the extent of the horizontal local X axis.
                var dist = Distance.PointToPoint(new Point(p1.X, p1.Y, 0), new Point(p2.X, p2.Y, 0));
                // This is the same value that shifted this leg's edge, so the beams of this leg
                // run about offset away from local X.
                var offset = dists[i];//偏移量
                List<Beam> bmlocals = new List<Beam>();
                // Continues from where the previous leg stopped. The loop ends at the end of the
                // list or at the first beam that leaves this leg.
                for (; j < beams.Count; j++)
                {
                    var b = beams[j];
                    // Select re-reads the beam so that its StartPoint and EndPoint come back in
                    // this leg's local coordinates, which the Y test below needs.
                    b.Select();

                    //判断弧度
                    if (Math.Abs(b.StartPoint.Y) > offset * 2 || Math.Abs(b.EndPoint.Y) > offset * 2) break;

                    // Gets the beam's usable length in local coordinates, pulled in from bolt
                    // positions and by 190.5 at each end.
                    var ls = GetMaxLengthPoint(b);
                    // Orders the ends so that Point1 has the smaller X, which the clamps and the
                    // post spacing in CreaterLG rely on.
                    if (ls.Point1.X > ls.Point2.X)
                    {
                        ls = new LineSegment(ls.Point2, ls.Point1);

                    }
                    // Clamping is done per beam, so it only affects a beam that reaches within 200
                    // of the leg start or within 300 of the leg end.
                    if (ls.Point1.X < 200) ls.Point1.X = 200;//20190929起点距离为200
                    if (ls.Point2.X > dist - 300) ls.Point2.X = dist - 300;//20190929终点距离为300
                    // Projects the segment onto local X. CreaterLG then lowers both ends by 175,
                    // so the posts start 175 below the origin's height.
                    ls.Point1.Y = ls.Point1.Z = 0;
                    ls.Point2.Y = ls.Point2.Z = 0;
                    // Posts from every beam on this leg are appended in beam order; within one
                    // beam they run by increasing X.
                    var lst = CreaterLG(b, ls);
                    bmlocals = bmlocals.Concat(lst).ToList();
                }
                //创建栏杆踢脚
                var railStart = new Point(bmlocals[0].EndPoint);
                if (i != 0) railStart.X = 80;
                // Non-final legs end 80 before the leg's far end, at the same height. The final
                // leg ends at the top of its last post.
                var railEnd = new Point(dist - 80, 0, railStart.Z);
                if (i == newpts.Count - 2)
                {
                    railEnd = new Point(bmlocals[bmlocals.Count - 1].EndPoint);
                }
                // Top points of the posts. CreatLGFS uses them to place rail splices midway
                // between two posts.
                var bmlocal_pts = bmlocals.Select(s => s.EndPoint).ToList();
                //定位水撑
                var topRails = new List<Beam>();
                var toePlates = new List<Beam>();
                // This creates the top rails (returned in topRails) and the toe plates
                // (returned in toePlates), and returns the points where the rail is split. Those
                // points include both ends.
                var splicePts = CreatLGFS(railStart, railEnd, bmlocal_pts, ref topRails, ref toePlates);
                //去两端水撑
                if (splicePts.Count >= 2)
                {
                    splicePts.RemoveAt(0);
                    splicePts.RemoveAt(splicePts.Count - 1);
                }
                var middleRails = new List<Beam>();
                var unusedRails = new List<Beam>();
                // Lays middle rails between each pair of adjacent posts on this leg. With fewer
                // than two posts the loop does nothing.
                for (int k = 0; k < bmlocals.Count - 1; k++)
                {

                    var b1 = bmlocals[k];
                    var b2 = bmlocals[k + 1];
                    if (splicePts.Count > 0)
                    {//竖栏与水撑距离小于500不出横栏
                        // Midpoint of the two post tops. Example: tops at X 1200 and 2200 give
                        // 1700, and a splice at 1800 is 100 away, under 500, so the middle rails
                        // are split there.
                        var pt = new Vector(b1.EndPoint + b2.EndPoint) * 0.5;
                        var splicePt = splicePts.OrderBy(s => Distance.PointToPoint(s, pt)).First();
                        var dis = Distance.PointToPoint(splicePt, pt);
                        if (dis < 500)
                        {
                            // The first call runs from post b1 to the splice point and the second
                            // from the splice point to post b2, so only the posts, not the splice,
                            // get connections.
                            CreatLGFS2(b1, null, null, splicePt, true, ref middleRails, ref unusedRails);
                            CreatLGFS2(null, b2, splicePt, null, false, ref middleRails, ref unusedRails);
                            continue;
                        }
                    }
                    // With no splice nearby, one pair of middle rails runs straight from post to
                    // post.
                    CreatLGFS2(b1, b2, null, null, false, ref middleRails, ref unusedRails);
                    // Legs after the first also close the gap from railStart at X = 80 to their
                    // first post. This is only reached when the first pair was not split at a
                    // splice.
                    if (i != 0 && k == 0)
                    {
                        CreatLGFS2(null, b1, railStart, null, false, ref middleRails, ref unusedRails);
                    }
                    // On every leg except the final one, the last pair also gets rails from the
                    // last post out to railEnd, which is 80 before the leg's far end.
                    if (k == bmlocals.Count - 2 && i < newpts.Count - 2)
                    {
                        if (i < newpts.Count - 2)
                            CreatLGFS2(b2, null, null, railEnd, true, ref middleRails, ref unusedRails);
                        else
                            CreatLGFS2(b2, null, null, railEnd, false, ref middleRails, ref unusedRails);
                    }
                }
                // Start of the whole run. If ex1 is greater than 50, a bent return is hung from
                // the first top rail, ex1 beyond its start. Otherwise the rail start is simply
                // turned down by 80 into the first post.
                if (i == 0)
                {
                    // bs is the first top-rail piece. topRails must not be empty here.
                    var bs = topRails[0];
                    var pt1 = new Point(bs.StartPoint);
                    // newpt1 lies ex1 back along local X from the rail start, so vec11 is (-1,0,0)
                    // whenever ex1 is positive.
                    var newpt1 = new Point(pt1.X - _Data.ex1, pt1.Y, pt1.Z);
                    var vec11 = new Vector(newpt1 - pt1).GetNormal();
                    var newVec = new Vector(0, 0, 1);

                    if (_Data.ex1 > 50)
                    {
                        // The return drops 80 + 757 + 80 = 917 below the rail start, so newpt1_6
                        // ends level with newpt_start and the closing beam nb1 is horizontal.
                        // Example: ex1 = 300 puts the bend at X - 300 and starts the horizontal at
                        // X - 220.
                        var newpt1_1 = newpt1 - vec11 * 80;
                        var newpt1_2 = newpt1;
                        var newpt1_3 = newpt1 - newVec * 80;
                        var newpt1_4 = newpt1_3 - newVec * 757;
                        var newpt1_5 = newpt1_4 - newVec * 80;
                        var newpt1_6 = newpt1_5 - vec11 * 80;
                        var newpt_start = pt1 - newVec * 917;
                        //封口
                        var ybpbb = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        // Upper bend: it starts 80 in from newpt1, rounds the corner at newpt1
                        // with a rounding chamfer of 75, then runs 80 down.
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_1, new Chamfer()));
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_2, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_3, new Chamfer()));
                        if (ybpbb.Insert())
                        {
                            // Each return piece is shop-welded to the first top rail, but only if
                            // its insert succeeded.
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = bs,
                                SecondaryObject = ybpbb
                            };
                            w.Insert();
                        }
                        var nb0 = new Beam()
                        {
                            Name = "栏杆",
                            StartPoint = newpt1_3,
                            EndPoint = newpt1_4,
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        if (nb0.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = bs,
                                SecondaryObject = nb0
                            };
                            w.Insert();
                        }
                        var ybpbb2 = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_4, new Chamfer()));
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_5, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_6, new Chamfer()));
                        if (ybpbb2.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = bs,
                                SecondaryObject = ybpbb2
                            };
                            w.Insert();
                        }
                        var nb1 = new Beam()
                        {
                            Name = "栏杆",
                            StartPoint = newpt1_6,
                            EndPoint = newpt_start,
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        if (nb1.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = bs,
                                SecondaryObject = nb1
                            };
                            w.Insert();
                        }
                        // The top rail is extended back to newpt1_1 so it meets the upper bend.
                        // The change reaches the model through bs.Modify after the branch.
                        bs.StartPoint = newpt1_1;
                        // toePlates[0] is the first toe plate of this first leg, so toePlates must
                        // not be empty here.
                        var bm = toePlates[0];
                        // The first toe plate is lengthened at its start by ex1, in the same
                        // direction as the return.
                        bm.StartPoint += vec11 * _Data.ex1;
                        bm.Modify();
                    }
                    else
                    {

                        // In this short case vec11 is set directly to (-1,0,0). The rail start
                        // moves 80 forward to tmpstart, and a bend runs from there through the old
                        // start, rounded by 75, down 80 to tmpnewpt, linking the rail to the first
                        // post.
                        vec11 = new Vector(-1, 0, 0);
                        Point tmppt = new Point(bs.StartPoint);
                        var tmpstart = new Point(bs.StartPoint) - vec11 * 80;
                        var tmpnewpt = new Point(bs.StartPoint) - newVec * 80;
                        bs.StartPoint = tmpstart;
                        var ybpbb = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        ybpbb.AddContourPoint(new ContourPoint(tmpstart, new Chamfer()));
                        ybpbb.AddContourPoint(new ContourPoint(tmppt, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb.AddContourPoint(new ContourPoint(tmpnewpt, new Chamfer()));
                        if (ybpbb.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = bs,
                                SecondaryObject = ybpbb
                            };
                            w.Insert();
                        }
                        // bmlocals[0] is the first post of the first leg.
                        var bm = bmlocals[0];
                        // The first post's top is lowered by 80 to tmpnewpt, where the bend ends.
                        bm.EndPoint -= newVec * 80;
                        bm.Modify();
                    }
                    // Writes the changed start point of the first top rail to the model in both
                    // branches.
                    bs.Modify();
                }
                // End of the whole run, mirroring the start. An ex2 above 50 gives a bent return
                // beyond the last top rail's end; otherwise the end is turned down by 80 into the
                // last post. On a one-leg run both blocks act on the same leg.
                if (i == newpts.Count - 2)
                {
                    // be is the last top-rail piece of the final leg, so topRails must not be
                    // empty here.
                    var be = topRails[topRails.Count - 1];
                    var pt1 = new Point(be.EndPoint);
                    var newpt1 = new Point(pt1.X + _Data.ex2, pt1.Y, pt1.Z);
                    var vec11 = new Vector(newpt1 - pt1).GetNormal();
                    var newVec = new Vector(0, 0, 1);


                    if (_Data.ex2 > 50)
                    {
                        // Same shape as the start return, with vec11 = (1,0,0). It drops 917 in
                        // total, and nb1 runs horizontally from 80 short of newpt1 back to below
                        // the old rail end.
                        var newpt1_1 = newpt1 - vec11 * 80;
                        var newpt1_2 = newpt1;
                        var newpt1_3 = newpt1 - newVec * 80;
                        var newpt1_4 = newpt1_3 - newVec * 757;
                        var newpt1_5 = newpt1_4 - newVec * 80;
                        var newpt1_6 = newpt1_5 - vec11 * 80;
                        var newpt_end = pt1 - newVec * 917;
                        //封口
                        var ybpbb = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_1, new Chamfer()));
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_2, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb.AddContourPoint(new ContourPoint(newpt1_3, new Chamfer()));
                        if (ybpbb.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = be,
                                SecondaryObject = ybpbb
                            };
                            w.Insert();
                        }
                        var nb1_0 = new Beam()
                        {
                            Name = "栏杆",
                            StartPoint = newpt1_3,
                            EndPoint = newpt1_4,
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        if (nb1_0.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = be,
                                SecondaryObject = nb1_0
                            };
                            w.Insert();
                        }
                        var ybpbb2 = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_4, new Chamfer()));
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_5, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb2.AddContourPoint(new ContourPoint(newpt1_6, new Chamfer()));
                        if (ybpbb2.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = be,
                                SecondaryObject = ybpbb2
                            };
                            w.Insert();
                        }
                        var nb1 = new Beam()
                        {
                            Name = "栏杆",
                            StartPoint = newpt1_6,
                            EndPoint = newpt_end,
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        if (nb1.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = be,
                                SecondaryObject = nb1
                            };
                            w.Insert();
                        }
                        // Moves the top rail end to newpt1_1, ex2 - 80 past its old end. Example:
                        // ex2 = 300 adds 220.
                        be.EndPoint.X += _Data.ex2 - 80;
                        var bm = toePlates[toePlates.Count - 1];
                        // The last toe plate is lengthened at its end by ex2.
                        bm.EndPoint += vec11 * _Data.ex2;
                        bm.Modify();
                    }
                    else
                    {
                        // Here vec11 is (1,0,0). The rail end moves 80 back to tmpend, and the
                        // bend runs from there through the old end, rounded by 75, down 80 to
                        // tmpnewpt.
                        vec11 = new Vector(1, 0, 0);
                        Point tmppt = new Point(be.EndPoint);
                        var tmpend = new Point(be.EndPoint) - vec11 * 80;
                        var tmpnewpt = new Point(be.EndPoint) - newVec * 80;
                        be.EndPoint = tmpend;
                        var ybpbb = new PolyBeam()
                        {
                            Name = "栏杆",
                            Profile = { ProfileString = "PD48*3.5" },
                            AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                            PartNumber = { Prefix = "L", StartNumber = 1 },
                            Material = { MaterialString = "Q355B镀锌" },
                            Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                            Class = "5"
                        };
                        ybpbb.AddContourPoint(new ContourPoint(tmpend, new Chamfer()));
                        ybpbb.AddContourPoint(new ContourPoint(tmppt, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                        ybpbb.AddContourPoint(new ContourPoint(tmpnewpt, new Chamfer()));
                        if (ybpbb.Insert())
                        {
                            var w = new Weld()
                            {
                                ShopWeld = true,
                                MainObject = be,
                                SecondaryObject = ybpbb
                            };
                            w.Insert();
                        }
                        var bm = bmlocals[bmlocals.Count - 1];
                        // The last post's top is set to tmpnewpt so that it meets the bend.
                        bm.EndPoint = tmpnewpt;
                        bm.Modify();
                    }
                    be.Modify();
                }
                // Corner between this leg and the previous one, built only when the previous leg
                // produced a toe plate. The pieces bend at the leg origin and reach 80 back along
                // the previous toe plate.
                if (i != 0 && b0 != null)
                {
                    // b0 was created in the previous leg's plane; Select re-reads its points in
                    // this leg's local coordinates.
                    b0.Select();
                    // firstB is this leg's first toe plate, so toePlates must not be empty here.
                    var firstB = toePlates[0];
                    // The shorter of the previous leg's last toe plate and this leg's first one
                    // becomes the main part of every corner weld.
                    var b2 = Distance.PointToPoint(b0.StartPoint, b0.EndPoint) <
                        Distance.PointToPoint(firstB.EndPoint, firstB.StartPoint) ? b0 : firstB;
                    var pt = firstB.StartPoint;
                    // newpt1 is the local origin, the corner itself, at toe plate height. armEnd
                    // is 80 from it, back along the direction of the previous toe plate.
                    var newpt1 = new Point(0, 0, pt.Z);
                    var vec11 = new Vector(b0.StartPoint - b0.EndPoint).GetNormal();
                    var armEnd = newpt1 + vec11 * 80;
                    var ybpbb = new PolyBeam()
                    {
                        Name = "踢脚板",
                        Profile = { ProfileString = "PL4*100" },
                        AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                        PartNumber = { Prefix = "L", StartNumber = 1 },
                        Material = { MaterialString = "Q355B镀锌" },
                        Position = { Depth = Position.DepthEnum.FRONT, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.RIGHT, PlaneOffset = 25.5 },
                        Class = "5"
                    };
                    // Toe plate corner: armEnd, then the origin rounded by 75, then the start of
                    // this leg's first toe plate.
                    ybpbb.AddContourPoint(new ContourPoint(armEnd, new Chamfer()));
                    ybpbb.AddContourPoint(new ContourPoint(newpt1, new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                    ybpbb.AddContourPoint(new ContourPoint(pt, new Chamfer()));
                    if (ybpbb.Insert())
                    {
                        var w = new Weld()
                        {
                            ShopWeld = true,
                            MainObject = b2,
                            SecondaryObject = ybpbb
                        };
                        w.Insert();
                    }
                    //斜栏杆1
                    var ybpbb2 = new PolyBeam()
                    {
                        Name = "栏杆",
                        Profile = { ProfileString = "PD48*3.5" },
                        AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                        PartNumber = { Prefix = "L", StartNumber = 1 },
                        Material = { MaterialString = "Q355B镀锌" },
                        Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                        Class = "5"
                    };
                    // The same path lifted by 1369, the gap between toe plate and top rail in
                    // CreatLGFS, so this piece lines up with the top rails.
                    ybpbb2.AddContourPoint(new ContourPoint(armEnd + new Vector(0, 0, 1369), new Chamfer()));
                    ybpbb2.AddContourPoint(new ContourPoint(newpt1 + new Vector(0, 0, 1369), new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                    ybpbb2.AddContourPoint(new ContourPoint(pt + new Vector(0, 0, 1369), new Chamfer()));
                    if (ybpbb2.Insert())
                    {
                        var w = new Weld()
                        {
                            ShopWeld = true,
                            MainObject = b2,
                            SecondaryObject = ybpbb2
                        };
                        w.Insert();
                    }
                    //斜栏杆2
                    var ybpbb3 = new PolyBeam()
                    {
                        Name = "栏杆",
                        Profile = { ProfileString = "PD42*3.5" },
                        AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                        PartNumber = { Prefix = "L", StartNumber = 1 },
                        Material = { MaterialString = "Q355B镀锌" },
                        Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                        Class = "5"
                    };
                    // Lifted by 452, which is 1369 - 917: the height of the lower middle rail laid
                    // by CreatLGFS2.
                    ybpbb3.AddContourPoint(new ContourPoint(armEnd + new Vector(0, 0, 452), new Chamfer()));
                    ybpbb3.AddContourPoint(new ContourPoint(newpt1 + new Vector(0, 0, 452), new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                    ybpbb3.AddContourPoint(new ContourPoint(pt + new Vector(0, 0, 452), new Chamfer()));
                    if (ybpbb3.Insert())
                    {
                        var w = new Weld()
                        {
                            ShopWeld = true,
                            MainObject = b2,
                            SecondaryObject = ybpbb3
                        };
                        w.Insert();
                    }
                    //斜栏杆3
                    var ybpbb4 = new PolyBeam()
                    {
                        Name = "栏杆",
                        Profile = { ProfileString = "PD42*3.5" },
                        AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                        PartNumber = { Prefix = "L", StartNumber = 1 },
                        Material = { MaterialString = "Q355B镀锌" },
                        Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                        Class = "5"
                    };
                    // Lifted by 912, which is 1369 - 457: the height of the upper middle rail.
                    ybpbb4.AddContourPoint(new ContourPoint(armEnd + new Vector(0, 0, 912), new Chamfer()));
                    ybpbb4.AddContourPoint(new ContourPoint(newpt1 + new Vector(0, 0, 912), new Chamfer(75, 0, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING)));
                    ybpbb4.AddContourPoint(new ContourPoint(pt + new Vector(0, 0, 912), new Chamfer()));
                    if (ybpbb4.Insert())
                    {
                        var w = new Weld()
                        {
                            ShopWeld = true,
                            MainObject = b2,
                            SecondaryObject = ybpbb4
                        };
                        w.Insert();
                    }
                }
                // Keeps this leg's last toe plate for the next leg's corner. A leg with no toe
                // plates leaves b0 as it was.
                if (toePlates.Count > 0) b0 = toePlates[toePlates.Count - 1];
                //横栏杆定位竖水撑
                for (int p = 0; p < topRails.Count; p++)
                {
                    var bs1 = topRails[p];
                    var ls1 = new LineSegment(bs1.StartPoint, bs1.EndPoint);
                    for (int q = 0; q < bmlocals.Count; q++)
                    {
                        var bm = bmlocals[q];
                        // The distance is measured to the finite rail segment, so a post beyond
                        // either end of a rail piece connects only if it is within 100 of that
                        // end.
                        var distToRail = Distance.PointToLineSegment(bm.EndPoint, ls1);
                        if (distToRail < 100)
                        {
                            var jh = new Connection
                            {
                                Number = 23,
                                Class = 99,
                            };
                            jh.SetPrimaryObject(bs1);
                            jh.SetSecondaryObject(bm);
                            jh.LoadAttributesFromFile("1");
                            jh.Insert();
                        }
                    }
                }
                #endregion
                // Leaves the leg's plane before the next leg computes its coordinate system.
                Model.GetWorkPlaneHandler().SetCurrentTransformationPlane(tf);

            }
        }
        //加性栅栏
        private List<Beam> CreaterLG(Beam b1, LineSegment ls1)
        {
            #region 求竖栏杆坐标
            // Chooses the X positions of the posts along one beam's segment ls1 and inserts them
            // through CreatLGLZ. Posts start about 1000 apart, stay clear of plates on the beam's
            // assembly and end at ls1.Point2. ls1 is changed in place, and its Point1.X may move
            // forward.
            ls1.Point1.Y = 0;
            ls1.Point2.Y = 0;
            // Both ends drop by 175, so each post starts 175 below local Z = 0.
            ls1.Point1.Z -= 175;
            ls1.Point2.Z -= 175;
            //1检查范围中是否存在洞口
            var asspbetween = b1.GetAssembly().GetSecondaries().Cast<Part>().ToList();
            var xIndex = asspbetween
                .Where(s => s is ContourPlate && s.Name != "水撑加劲板")
                .Select(s => s.GetCoordinateSystem().Origin.X).OrderBy(x => x)
                .Select(x => Math.Round(x, 0)).ToList();
            xIndex = xIndex.Distinct().ToList();
            //2重新计算X轴坐标，得到新的X坐标数组
            double dx = 1000;
            List<double> dxs = new List<double>();
            // X of the obstacle nearest the first post. With no plates this is 0, which only
            // matters for a post within 120 of the local origin.
            var dx2 = xIndex.Count > 0 ? xIndex.OrderBy(s => Math.Abs(s - ls1.Point1.X)).First() : 0;//计算与点1最接近的x坐标
            // Steps the first post forward by 10 until it is at least 120 from that obstacle.
            // Example: a plate at 1250 and Point1.X at 1200 end with the post at 1370.
            while (Math.Abs(ls1.Point1.X - dx2) < 120)
            {
                ls1.Point1.X += 10;
            }
            dxs.Add(ls1.Point1.X);
            // Adds posts until the last one is within 500 of the segment end. A segment of 500 or
            // less gets only the first post.
            while (dxs[dxs.Count - 1] < ls1.Point2.X - 500)
            {
                var dx1 = dxs[dxs.Count - 1] + dx;
                 dx2 = xIndex.Count > 0 ? xIndex.OrderBy(s => Math.Abs(s - dx1)).First() : 0;//计算与点1最接近的x坐标
                // Pulls the candidate back by 10 until it is at least 120 from its nearest plate,
                // so this step can only shorten the spacing.
                while (Math.Abs(dx1 - dx2) < 120)
                {
                    dx1 -= 10;
                }
                double dxq = dxs[dxs.Count - 1];
                // A remaining gap over 1020 and up to 2000 is split by a post at its middle and
                // closed by a post at the end, which also ends the loop. Example: last post at
                // 1000 and end at 2800 give posts at 1900 and 2800.
                if (ls1.Point2.X - dxq > 1020 && ls1.Point2.X - dxq <= 2000)
                {
                    double dxz = (ls1.Point2.X + dxq) * 0.5;
                     dx2 = xIndex.Count > 0 ? xIndex.OrderBy(s => Math.Abs(s - dxz)).First() : 0;//计算与点1最接近的x坐标
                    // The middle post moves in steps of 50 away from its nearest plate until it is
                    // at least 140 from it.
                    while (Math.Abs(dxz - dx2) < 140)
                    {
                        if (dxz > dx2)
                            dxz += 50;
                        else
                            dxz -= 50;
                    }
                    dxs.Add(dxz);
                    dxs.Add(ls1.Point2.X);
                }
                else
                {
                    // Otherwise the end becomes a post once the candidate is within 1010 of it.
                    // Example: start 1000 and end 4500 give 1000, 2000, 3000, after which the 1500
                    // gap splits into 3750 and 4500.
                    if (ls1.Point2.X - dx1 <= 1010)
                    { dxs.Add(ls1.Point2.X); }
                    else
                        dxs.Add(dx1);
                }
            }
            //3计算坐标数组
            var lqzpts = new List<Point>();
            for (int i = 0; i < dxs.Count; i++)
            {
                var pplqz = new Point(dxs[i], 0);//插入栏杆的坐标
                // Intersects ls1's line with the plane X = dxs[i]. Because ls1 lies on local X at
                // Z = -175, each point is (dxs[i], 0, -175).
                pplqz = Intersection.LineToPlane(new Line(ls1), new GeometricPlane(pplqz, new Vector(1, 0, 0)));
                lqzpts.Add(pplqz);
            }
            // Returns only the posts that were actually inserted.
            var lzbmList = CreatLGLZ(b1, lqzpts);

            #endregion
            return lzbmList;
        }
        /// <summary>
        /// 创建栅栏立柱
        /// </summary>
        /// <param name="b1">主梁</param>
        /// <param name="pts">插入点列表</param>
        private List<Beam> CreatLGLZ(Beam b1, List<Point> pts)
        {
            // Inserts one vertical post, 1583 tall along local Z, for each point, and ties each
            // inserted post to the beam b1 with a custom component. A post whose insert fails is
            // left out of the returned list and gets no component.
            List<Beam> bms = new List<Beam>();
            for (int i = 0; i < pts.Count; i++)
            {
                Point pt1 = pts[i];
                // Top of the post. Later code treats a post's EndPoint as its top for rails,
                // splices and end bends.
                Point pt2 = pt1 + new Point(0, 0, 1583);
                var bm = new Beam()
                {
                    Name = "栏杆",
                    StartPoint = pt1,
                    EndPoint = pt2,
                    Profile = { ProfileString = "PD51*6" },
                    AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                    PartNumber = { Prefix = "L", StartNumber = 1 },
                    Material = { MaterialString = "Q355B镀锌" },
                    Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                    Class = "5"
                };
                if (bm.Insert())
                {
                    bms.Add(bm);
                    //焊接竖栏杆
                    var con = new Connection()
                    {
                        Name = "栏杆",
                        Number = -1,
                        Class = 88,
                        Code = "99",
                        PositionType = PositionTypeEnum.MIDDLE_PLANE
                    };
                    // Number -1 makes this a custom component found by its Name. b1 is the primary
                    // part and the post is the secondary, with attributes loaded from file 1
                    // before any override.
                    con.SetPrimaryObject(b1);
                    con.SetSecondaryObject(bm);
                    con.LoadAttributesFromFile("1");
                    // A positive dist3 overrides attribute P4 of that component; zero or less
                    // keeps the value from file 1.
                    if (_Data.dist3 > 0)
                    {
                        con.SetAttribute("P4", _Data.dist3);
                    }
                    con.Insert();
                }
            }
            return bms;
        }
        /// <summary>
        /// 创建水撑
        /// </summary>
        /// <param name="pt1">起点</param>
        /// <param name="pt2">终点</param>
        /// <param name="ptslz">竖栏杆点数组</param>
        /// <returns>水撑插入点数组</returns>
        private List<Point> CreatLGFS(Point pt1, Point pt2, List<Point> ptslz,ref List<Beam> fss,ref List<Beam> tjs)
        {
            #region 计算
            // Splits the top rail from pt1 to pt2 into spans of roughly 4000, inserts a tube top
            // rail and, 1369 below it, a toe plate for each span, and welds each pair. Each
            // interior split goes midway between the two posts nearest its target, so ptslz must
            // hold at least two points. The returned list holds every split point, both ends
            // included.
            var length = Distance.PointToPoint(pt1, pt2);
            var kj = 4000;//开间4米
            var vec1 = new Vector(pt2 - pt1).GetNormal();
            var sz = new List<Point>() { pt1 };
            // Keeps adding splits until the last one is within 100 of the full length, measured
            // from pt1.
            while (Distance.PointToPoint(sz[sz.Count - 1], pt1) < length - 100)
            {
                // Target for the next split: one 4000 span beyond the last split, along the rail
                // direction.
                var pt3 = sz[sz.Count - 1] + vec1 * kj;
                // Near the end the step changes: inside the last 9000 (two spans plus 1000) the
                // split goes halfway to pt2, and inside the last 1000 pt2 itself is added.
                // Example: a length of 12000 gives targets 6000, then about 9000, then 12000.
                if (Distance.PointToPoint(pt3, pt1) > length - (kj * 2 + 1000))
                {
                    if(Distance.PointToPoint(pt3, pt1) > length - 1000)
                    {
                        // Close to the end, pt2 is added as the last split without snapping to
                        // posts, and the loop stops.
                        sz.Add(pt2);
                        break;
                    }
                    else
                        pt3 = new Vector(sz[sz.Count - 1] + pt2) * 0.5;
                }
                // Sorts a local copy of the post tops by distance to the target, so the caller's
                // list keeps its order.
                ptslz = ptslz.OrderBy(s => Distance.PointToPoint(s, pt3)).ToList();
                // The split moves to the midpoint between the two nearest post tops, so a splice
                // falls between posts rather than on one.
                pt3 = new Vector(ptslz[0] + ptslz[1]) * 0.5;
                sz.Add(pt3);
            }
            #endregion
            for (int i = 0; i < sz.Count - 1; i++)
            {
                Point ptz1 = new Point(sz[i]);
                Point ptz2 = new Point(sz[i + 1]);
                #region 水撑
                var b1 = new Beam()
                {
                    Name = "栏杆",
                    StartPoint = ptz1,
                    EndPoint = ptz2,
                    Profile = { ProfileString = "PD48*3.5" },
                    AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                    PartNumber = { Prefix = "L", StartNumber = 1 },
                    Material = { MaterialString = "Q355B镀锌" },
                    Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                    Class = "5"
                };
                // Only top rails that were inserted are returned in fss.
                if (b1.Insert()) fss.Add(b1);
                #endregion
                #region 底横栏杆
                // The toe plate is the same span moved 1369 down.
                Point ptz3 = ptz1 - new Point(0, 0, 1369);
                Point ptz4 = ptz2 - new Point(0, 0, 1369);
                var b2 = new Beam()
                {
                    Name = "踢脚板",
                    StartPoint = ptz3,
                    EndPoint = ptz4,
                    Profile = { ProfileString = "PL4*100" },
                    AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                    PartNumber = { Prefix = "L", StartNumber = 1 },
                    Material = { MaterialString = "Q355B镀锌" },
                    Position = { Depth = Position.DepthEnum.FRONT, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.RIGHT, PlaneOffset = 25.5 },
                    Class = "5"
                };
                b2.Insert();
                //焊接横水撑
                var w = new Weld()
                {
                    ShopWeld = true,
                    MainObject = b1,
                    SecondaryObject = b2
                };
                // A shop weld with the top rail as the main part, so each span's rail and toe
                // plate form one assembly.
                w.Insert();
                // Added to tjs whether or not its insert succeeded. GetLines takes the first and
                // last of these for the end extensions and the corners.
                tjs.Add(b2);
                #endregion
            }
            return sz;
        }

        /// <summary>
        /// Lays the two middle rails between b1 and b2, or between a post and a given point. The
        /// rails sit 457 and 917 below the top points. Each rail is connected to whichever posts
        /// are given. Pairs shorter than 50 are skipped. Both rails go into rails; unusedRails is
        /// left as given.
        /// </summary>
        private void CreatLGFS2(Beam b1, Beam b2,Point pt1,Point pt2,bool tt, ref List<Beam> rails,ref List<Beam> unusedRails)
        {
            // A missing post is replaced by the given point, and a missing point by the post's
            // top, so b1 or pt1 and b2 or pt2 must each supply one.
            if (pt1 == null) pt1=new Point(b1.EndPoint);
            if (pt2 == null) pt2 = new Point(b2.EndPoint);
            // Copies are taken so that lowering Z does not change splicePt, railStart or railEnd,
            // which GetLines still holds.
            pt1 = new Point(pt1);
            pt2 = new Point(pt2);
            pt1.Z -= 457;
            pt2.Z -= 457;
            // Skips a pair whose ends are under 50 apart, such as a splice point almost on a post.
            // Nothing is inserted or added in that case.
            if (Distance.PointToPoint(pt1, pt2) < 50) return;
            var b11 = new Beam()
            {
                Name = "栏杆",
                StartPoint = pt1,
                EndPoint = pt2,
                Profile = { ProfileString = "PD42*3.5" },
                AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                PartNumber = { Prefix = "L", StartNumber = 1 },
                Material = { MaterialString = "Q355B镀锌" },
                Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                Class = "5"
            };
            b11.Insert();
            pt1.Z -= 460;
            pt2.Z -= 460;
            var b22 = new Beam()
            {
                Name = "栏杆",
                StartPoint = pt1,
                EndPoint = pt2,
                Profile = { ProfileString = "PD42*3.5" },
                AssemblyNumber = { Prefix = "LG-", StartNumber = 1 },
                PartNumber = { Prefix = "L", StartNumber = 1 },
                Material = { MaterialString = "Q355B镀锌" },
                Position = { Depth = Position.DepthEnum.MIDDLE, Rotation = Position.RotationEnum.TOP, Plane = Position.PlaneEnum.MIDDLE },
                Class = "5"
            };
            b22.Insert();
            // Each given post gets two component 23 connections, one per rail, with the post as
            // the primary part and attributes from file 1.
            if (b1 != null)
            {
                var jh = new Connection
                {
                    Number = 23,
                    Class = 99,
                };
                jh.SetPrimaryObject(b1);
                jh.SetSecondaryObject(b11);
                jh.LoadAttributesFromFile("1");
                jh.Insert();
                var jh2 = new Connection
                {
                    Number = 23,
                    Class = 99,
                };
                jh2.SetPrimaryObject(b1);
                jh2.SetSecondaryObject(b22);
                jh2.LoadAttributesFromFile("1");
                jh2.Insert();
            }
            if (b2 != null)
            {
                var jh = new Connection
                {
                    Number = 23,
                    Class = 99,
                };
                jh.SetPrimaryObject(b2);
                jh.SetSecondaryObject(b11);
                jh.LoadAttributesFromFile("1");
                jh.Insert();
                var jh2 = new Connection
                {
                    Number = 23,
                    Class = 99,
                };
                jh2.SetPrimaryObject(b2);
                jh2.SetSecondaryObject(b22);
                jh2.LoadAttributesFromFile("1");
                jh2.Insert();
            }
            rails.Add(b11);
            rails.Add(b22);
        }
        /// <summary>
        /// 得到最长部分
        /// </summary>
        /// <param name="b1"></param>
        /// <returns></returns>
        private LineSegment GetMaxLengthPoint(Beam b1)
        {
            // Returns the part of the beam's centre line that is left free for posts: each end is
            // pulled in to the nearest qualifying bolt, then both ends move 190.5 inward. Select
            // comes first so the points are in the current leg's coordinates.
            b1.Select();
            var b1sys = b1.GetCoordinateSystem();
            // ptm is the beam's midpoint; bolts and ends are judged by their distance to it.
            var ptm = new Vector(b1.StartPoint + b1.EndPoint) * 0.5;
            b1sys.Origin = ptm;
            var m0 = MatrixFactory.ToCoordinateSystem(b1sys);
            // ls0 starts as the full centre line between the beam's end points in current
            // coordinates.
            var ls0 = new LineSegment(b1.StartPoint, b1.EndPoint);

            #region 求腹高、翼高、腹厚、翼厚
            double h = 0;//腹高
            double b = 0;//翼缘宽
            double tw = 0;//腹厚
            double tf = 0;//翼厚
            // h, b, tw and tf come from indeesd.getHPro. Only tw is used below, to set the bolt
            // tolerance.
            indeesd.getHPro(b1, out h, out b, out tw, out tf);
            #endregion

            var bolts = b1.GetBolts();
            // Plane through the midpoint, spanned by the beam's local X and Y axes.
            var pl = new GeometricPlane(b1sys);
            while (bolts.MoveNext())
            {
                var bl = bolts.Current as BoltGroup;
                if (bl == null) continue;
                // Only bolt groups made by a component count. Groups whose component is named 栏杆,
                // the name the post components carry, are ignored.
                var fa = bl.GetFatherComponent();
                if (fa == null) continue;
                if (fa.Name != "栏杆")
                {
                    var ptss = bl.BoltPositions.Cast<Point>().ToList();
                    // Keeps bolts within 1.5 times tw of that plane and sorts them so that the one
                    // nearest the midpoint comes first.
                    ptss = ptss.Where(p => Distance.PointToPlane(p, pl) < tw * 1.5)
                    .OrderBy(p => Distance.PointToPoint(ptm, p))
                    .ToList();
                    Point pt1 = null;
                    if (ptss != null)
                    {
                        if (ptss.Count > 0)
                        {
                            // Only the bolt nearest the midpoint in each group is considered.
                            pt1 = ptss[0];
                            // That bolt trims the end it is closer to, and only if it lies nearer
                            // the midpoint than that end already does, so each end can only move
                            // inward. Example: in a 6000 beam, a bolt 400 from the start moves
                            // Point1 in by 400.
                            if (Distance.PointToPoint(pt1, b1.StartPoint) < Distance.PointToPoint(pt1, b1.EndPoint))
                            {
                                if (Distance.PointToPoint(ptm, pt1) < Distance.PointToPoint(ls0.Point1, ptm))
                                    ls0.Point1 = pt1;
                            }
                            else
                            {
                                if (Distance.PointToPoint(ptm, pt1) < Distance.PointToPoint(ls0.Point2, ptm))
                                    ls0.Point2 = pt1;
                            }
                        }
                    }
                }
            }
            //垂直方向缩短螺栓距离,x距离

            var movedist = 190.5;
            // Both ends move 190.5 inward. Example: a 6000 beam with no bolts gives 6000 - 2 ×
            // 190.5 = 5619.
            var movev = ls0.GetDirectionVector().GetNormal() * movedist;
            ls0.Point1 += movev;
            ls0.Point2 -= movev;

            return ls0;
        }
        /// <summary>
        /// 求插入点
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <param name="polyline"></param>
        /// <param name="dists"></param>
        private void GetInsertPoint(Beam b1, Beam b2, ref PolyLine polyline, ref List<double> dists)
        {
            // Adds the points for beam b1 and, if given, its neighbour b2 to the edge polyline,
            // along with the offsets for the new segments. Each offset is half the WIDTH report
            // property plus 31.5, rounded to 0.1. Example: a WIDTH of 200 gives 131.5.
            double wid1 = 0, wid2 = 0;
            b1.GetReportProperty("WIDTH", ref wid1);
            wid1 = Math.Round(wid1 * 0.5 + 31.5, 1);
            var cs1 = b1.GetCoordinateSystem();
            // Each beam's direction comes from its coordinate system's X axis and is only used for
            // the angle test.
            var vec1 = cs1.AxisX;

            // A single beam comes in with a null b2. Its points run from start to end, or from end
            // to start in reverse mode.
            if (b2 == null)
            {
                if (_Data.fx == 1)
                {
                    AddPoint(b1.EndPoint, ref polyline);
                    AddPoint(b1.StartPoint, ref polyline);
                }
                else
                {
                    AddPoint(b1.StartPoint, ref polyline);
                    AddPoint(b1.EndPoint, ref polyline);
                }
                dists.Add(wid1);
            }
            else
            {
                b2.GetReportProperty("WIDTH", ref wid2);
                wid2 = Math.Round(wid2 * 0.5 + 31.5, 1);
                var cs2 = b2.GetCoordinateSystem();
                var vec2 = cs2.AxisX;

                var angle = vec1.GetAngleBetween(vec2);
                // pt0 is b2's midpoint; the end of b1 farther from it is the free end of the pair.
                var pt0 = new Vector(b2.StartPoint + b2.EndPoint) * 0.5;

                var pt11 = Distance.PointToPoint(b1.StartPoint, pt0) > Distance.PointToPoint(b1.EndPoint, pt0) ? b1.StartPoint : b1.EndPoint;

                // Only the first pair seeds the polyline and the first offset. Later pairs
                // continue from the points already there.
                if(polyline==null)
                AddPoint(pt11, ref polyline);

                if(dists.Count==0)
                dists.Add(wid1);

                // An angle strictly between 0.1415925 and 3 radians counts as a corner: the
                // intersection of the two beam lines becomes a vertex, and b2's offset starts a
                // new segment. For later pairs, AddPoint replaces the previous far end when the
                // intersection lies within 10 of the line through the last two points.
                if (angle > 0.1415925 && angle < 3)
                {
                    var segm = Intersection.LineToLine(new Line(b1.StartPoint, b1.EndPoint), new Line(b2.StartPoint, b2.EndPoint));
                    if (segm != null)
                    {
                        AddPoint(segm.Point1, ref polyline);
                        dists.Add(wid2);
                    }
                }
                else
                {
                    // Beams that run on in line, or nearly so, share one segment, whose offset
                    // becomes the largest of the current value and both widths.
                    var d1 = dists[dists.Count - 1];
                    dists[dists.Count - 1] = Math.Max(d1, Math.Max(wid1, wid2));
                }

                // The end of b2 farther from pt11 is added last. The next pair's corner or end
                // replaces it when that point lies on the same line.
                var pt21 = Distance.PointToPoint(b2.StartPoint, pt11) > Distance.PointToPoint(b2.EndPoint, pt11) ? b2.StartPoint : b2.EndPoint;
                AddPoint(pt21, ref polyline);
            }
        }
        /// <summary>
        /// 在没有overlap的情况下第一个点不与最后2个点偏移在10以内就把最后一个点替换，否则就添加新点。
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="polyline"></param>
        public bool AddPoint(Point pt, ref PolyLine polyline)
        {
            // Appends pt to the polyline, creating the polyline when it is null. With two or more
            // points, a pt within 10 of the infinite line through the last two points replaces the
            // last point instead, extending a straight run; the return value tells whether that
            // happened. Example: last points (0,0,0) and (1000,0,0) and pt (2000,5,0) give a
            // distance of 5, so (1000,0,0) becomes (2000,5,0).
            bool replaced = false;
            if (polyline == null)
            {
                var pts = new ArrayList() { pt };
                polyline = new PolyLine(pts);
            }
            else if (polyline.Points.Count <= 1)
            {
                // With a single point there is no line to test, so pt is always appended.
                polyline.Points.Add(pt);
            }
            else if (polyline.Points.Count > 1)
            {
                var pt1 = polyline.Points[polyline.Points.Count - 2] as Point;
                var pt2 = polyline.Points[polyline.Points.Count - 1] as Point;
                // The line is unbounded, so a point behind the last two points on the same line
                // also replaces the last point.
                var dist = Distance.PointToLine(pt, new Line(pt1, pt2));
                if (dist < 10)
                {
                    polyline.Points[polyline.Points.Count - 1] = pt;
                    replaced = true;
                }
                else
                {
                    polyline.Points.Add(pt);
                }
            }
            return replaced;
        }
        #endregion
    }
}
