/*
 * Lays out sprinkler piping in Revit. For each picked sprinkler head it draws a riser up from the
 * head's connector, a short branch offset sideways toward a picked point, and a main segment
 * joining this branch end to the previous one, then joins them with elbow and tee fittings.
 * Execute asks for settings in a dialog and runs one of two modes: a rectangle pick that gets past
 * the second head only on rows parallel to the X or Y axis, or a one-by-one pick that also draws
 * slanted mains. A loop carries each joint's state to the next head through fields: p2, pipe4 and
 * pipe5. GetPipeType resolves the chosen pipe type by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows.Forms;
using MelmeTra.RvtCommon;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// Manual transaction mode lets Execute create, start and commit its own Transaction. The
    /// command starts it only after picking, sorting and direction checks, so returns taken before
    /// that point leave the model unchanged.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ConnctorTo_OffSet : IExternalCommand
    {
        /// <summary>
        /// Pipe type name copied from the dialog's combo box text and passed to GetPipeType, which
        /// needs an exact name match and otherwise yields null.
        /// </summary>
        private string typename;
        /// <summary> 
        /// 主窗体ui 
        /// </summary>
        private UIDocument uidoc;
        /// <summary> 
        /// 数据库 
        /// </summary>
        private Document doc;
        /// <summary> 
        /// 选择管理器 
        /// </summary>
        private Selection sel;
        /// <summary> 
        /// 此坐标点记录生成管道时起始点和终点的的值 
        /// </summary>
        private XYZ p1;
        /// <summary>
        /// End of the previous head's offset branch. It stays null until the first head has been
        /// processed. A non-null p2 is what makes the loop draw a main segment from it to the
        /// current branch end p4, and at the end of every pass it takes p4's value.
        /// </summary>
        private XYZ p2;
        /// <summary>
        /// Split point of a main segment that crosses the picked point. Depending on the case it is
        /// the midpoint of p2–p4, or the picked point's X or Y placed on the main's axis.
        /// </summary>
        private XYZ p3;
        /// <summary>
        /// End of the current head's offset branch, at riser height and shifted by the scaled
        /// offset toward the picked point's side. After the loop it still holds the last head's
        /// branch end, where the closing elbow is placed.
        /// </summary>
        private XYZ p4;
        /// <summary>
        /// Point derived in the one-by-one mode from the picked point, pt and the row slope. It is
        /// computed only while p2 is still null, that is, for the first head.
        /// </summary>
        private XYZ p5;
        /// <summary>
        /// In the slanted cases of the one-by-one mode, the first reference head lp1 shifted by the
        /// same offset and height as the current branch.
        /// </summary>
        private XYZ pt;


        /// <summary>
        /// 本条件记录新管道和喷淋头的坐标点情况
        /// </summary>
        private LocationCurve lc;
        /// <summary>
        /// Curve of pipe4, the main segment that reaches the current joint. It is refreshed
        /// whenever pipe4 is reassigned at the end of a loop pass.
        /// </summary>
        private LocationCurve lc1;
        /// <summary>
        /// Curve of pipe5, the previous head's branch. Its endpoint 1 is that branch's far end,
        /// which coincides with p2, and it is where conn4 and the closing conn6 are looked up.
        /// </summary>
        private LocationCurve lc2;
        /// <summary>
        /// Curve of the current head's branch pipe6, taken right after pipe6 is created in each
        /// orientation case.
        /// </summary>
        private LocationCurve lc3;
        /// <summary>
        /// First reference head of the one-by-one mode. For a slanted row it is the leftmost head
        /// after sorting; for an axis-parallel row it is the first head of the same ordering the
        /// rectangle mode uses.
        /// </summary>
        private LocationPoint lp1;
        /// <summary>
        /// Second reference head of the one-by-one mode: the second-leftmost head for a slanted
        /// row, or the last head of the sorted order for an axis-parallel row. The row slope tan is
        /// measured from lp1 to lp2.
        /// </summary>
        private LocationPoint lp2;

        /// <summary> 
        /// 在控制盒中创建2条管道 
        ///pipe2, pipe3为偏移管道 
        /// </summary>
        private Pipe pipe2, pipe3, pipe4, pipe5, pipe6, pipe7, pipe8;

        /// <summary> 
        /// 根据选择的喷淋头获取的参数获取管道的v1 
        /// </summary>
        private Connector conn1, conn2, conn3, conn4, conn5, conn6, conn7;

        /// <summary>
        /// Scratch handle to the diameter parameter of the main pipe being sized, reassigned before
        /// each SetValueString call.
        /// </summary>
        private Parameter parameter2;
        /// <summary>
        /// Main pipe diameters as strings, one per row of the diameter table, taken from column
        /// index 1 in table order. Mains on the near side of the picked point read arr[t-1], and
        /// mains on the far side read arr[count-t-1].
        /// </summary>
        private List<string> arr = new List<string>();
        /// <summary>
        /// Used in the rectangle mode only: the number of heads other than the first that lie right
        /// of the picked point (larger X) or below it (smaller Y). It starts at the field default
        /// 0, and it and count - b are compared with the table's row count.
        /// </summary>
        int b;
        /// <summary>
        /// Index of the current main segment: 1 for the main drawn at the second head, rising by
        /// one per main. It picks the diameters arr[t-1] and arr[count-t-1]. It is set to 0 once it
        /// equals count, which first happens after the last head's main has been sized.
        /// </summary>
        int t = 1;
        /// <summary>
        /// 运行
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //获得UIApplication对象  
            uidoc = commandData.Application.ActiveUIDocument;
            // Execute works on the active document and its selection. It shows the settings dialog
            // and returns Cancelled if the user closes it with Cancel, before anything is picked
            // or changed. frmDiameter is created here but read only after the transaction starts.
            doc = commandData.Application.ActiveUIDocument.Document;
            sel = commandData.Application.ActiveUIDocument.Selection;
            frm_PipeDiameter frmDiameter = new frm_PipeDiameter();
            ConnctorTo_FrmDlg cft = new ConnctorTo_FrmDlg(commandData);
            cft.ShowDialog();
            if (cft.DialogResult == DialogResult.Cancel)
            {
                return Result.Cancelled;
            }
            // The transaction is only constructed here. Pipes and fittings are created after
            // trans.Start() further down, and the finally block inspects its status to decide
            // whether to commit.
            Transaction trans = new Transaction(doc, "布置喷淋头");
            {
                try
                {
                    // Rectangle mode: heads are picked by rectangle, pre-selected heads are added,
                    // and the list is sorted along the row and processed in that order. Branch
                    // offsets are computed for vertical, horizontal and slanted rows, but a main
                    // that is neither horizontal nor vertical stops the command at the second
                    // head.
                    if (cft.radioButton1.Checked)
                    {
                        //设置管道点型管道类型  

                        IList<Element> pickList;
                        // Rectangle selection with SprinklerSelectionFilter. The picked point that follows
                        // decides which side of the row the offset branches go to.
                        pickList = sel.PickElementsByRectangle(new SprinklerSelectionFilter(), "请框选喷头：");
                        // Only the X and Y of this point are read later: for the side tests, the
                        // direction check, the diameter side and the split position. Its Z plays
                        // no part.
                        XYZ pos = uidoc.Selection.PickPoint();
                        // Elements already selected before the command are appended to the
                        // rectangle pick, unless the rectangle already holds them.
                        foreach (Element e in sel.Elements)
                        {
                            if (e is FamilyInstance && !pickList.Any(p => p.Id.IntegerValue == e.Id.IntegerValue))
                            {
                                pickList.Add(e);
                            }
                        }
                        // An empty list is rejected here before any indexing, so the ElementAt(0)
                        // and ElementAt(count - 1) reads below always have an element.
                        int count = pickList.Count;
                        if (count == 0)
                        {
                            MessageBox.Show("没有选中对象");
                            return Result.Failed;
                        }
                        Element tempObject = null;
                        // Bubble pass that moves an element in front of its neighbour when it has
                        // a smaller X or a larger Y. A horizontal row ends up in ascending X, and
                        // a vertical row in descending Y. Example: heads at X = 5, 1, 3 on one Y
                        // are ordered 1, 3, 5. Each head must have a LocationPoint, or the Point
                        // access throws and the catch block fails the command.
                        for (int i = 1; i < count; i++)
                        {
                            for (int j = count - 1; j >= i; j--)
                            {
                                LocationPoint pointObject1 = pickList.ElementAt(j).Location as LocationPoint;
                                LocationPoint pointObject2 = pickList.ElementAt(j - 1).Location as LocationPoint;
                                if ((pointObject1.Point.X < pointObject2.Point.X) 
                                    || (pointObject1.Point.Y > pointObject2.Point.Y))
                                {

                                    tempObject = pickList[j];
                                    pickList[j] = pickList[j - 1];
                                    pickList[j - 1] = tempObject;
                                }

                            }
                        }
                        // The first and last heads of the sorted row define its direction, and tan
                        // is their slope. For a vertical row the X difference is 0, so tan is an
                        // infinity; for a single head it is 0/0, which is NaN.
                        LocationPoint pointObject3 = pickList.ElementAt(0).Location as LocationPoint;
                        LocationPoint pointObject4 = pickList.ElementAt(count - 1).Location as LocationPoint;
                        double tan = (pointObject4.Point.Y - pointObject3.Point.Y) / (pointObject4.Point.X - pointObject3.Point.X);
                        // Rejects a picked point that lies on the row's own line, since it names
                        // no side for the offset. The test is an exact double comparison, so only
                        // an exactly collinear point trips it, and with tan = NaN the comparison
                        // is always false.
                        if ((pointObject4.Point.Y - pos.Y) / (pointObject4.Point.X - pos.X) == tan)
                        {
                            MessageBox.Show("有偏移量的偏移支管必须确定方向");
                            return Result.Failed;
                        }
                        // Counts heads after index 0 that lie right of or below the picked point.
                        // Example: a row at Y = 0 with X = 0, 2, 4, 6 and pos = (3, -1): pos.Y >
                        // head.Y never holds, pos.X < head.X holds for 4 and 6, so b = 2 and count
                        // - b = 2. If pos were above the row, every head after the first would
                        // count.
                        for (int i = 1; i < count; i++)
                        {
                            LocationPoint pointObject5 = pickList.ElementAt(i).Location as LocationPoint;
                            if (pos.X < pointObject5.Point.X || pos.Y > pointObject5.Point.Y)
                            {
                                b++;
                            }
                        }
                        //启动一个事务
                        trans.Start();
                        // The combo box text is read after trans.Start(), so a failed lookup or
                        // later failure still ends in the finally block.
                        typename = cft.comboBox1.Text;
                        PipeType selPipeType = GetPipeType(typename);
                        // A Cancel has already ended the command right after the dialog, so only
                        // OK reaches this point.
                        if (cft.DialogResult == DialogResult.Cancel)
                        {
                            cft.Close();
                            return Result.Failed;
                        }
                        else if (cft.DialogResult == DialogResult.OK)
                        {
                            // readxml fills frmDiameter.dataGridView2, and the loop copies column
                            // 1 of each row into arr as text. A row whose cell value is null
                            // throws on ToString, and the catch block fails the command.
                            frmDiameter.readxml();
                            for (int i1 = 0; i1 < frmDiameter.dataGridView2.Rows.Count; i1++)
                            {
                                arr.Add(frmDiameter.dataGridView2.Rows[i1].Cells[1].Value.ToString());
                            }
                            // Requires a non-empty table with at least b rows and at least count -
                            // b rows. With count = 4 and b = 2, a two-row table passes and a
                            // one-row table fails. This failure comes after trans.Start(), so it
                            // also passes through the finally block.
                            if (arr.Count == 0 || b > frmDiameter.dataGridView2.Rows.Count 
                                || count - b > frmDiameter.dataGridView2.Rows.Count)
                            {
                                MessageBox.Show("喷头个数与管径配置表哦恩头个数不符");
                                return Result.Failed;
                            }
                        }
                        // Per head, in sorted order: a riser from the head connector up to p1, a
                        // branch from p1 to p4, then, from the second head on, a main from the
                        // previous branch end p2 to p4, followed by fittings at p1 and p2. The
                        // foreach casts every list element to FamilyInstance.
                        foreach (FamilyInstance fi in pickList)
                        {
                            if (null != fi && null != fi.MEPModel)
                            {
                                // The last non-logical connector in the head's connector set
                                // becomes the riser's start. A head without an MEPModel leaves
                                // conn1 holding its previous value.
                                foreach (Connector con in fi.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical)
                                    {
                                        conn1 = con;
                                    }
                                }
                            }
                            //获取族中的点  
                            LocationPoint tempPoint = fi.Location as LocationPoint;
                            XYZ tempXyz = tempPoint.Point;
                            //根据族所在的点，获取新创建的管道起始位置的点  
                            p1 = new XYZ(tempXyz.X, tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot
                               * Convert.ToDouble(cft.LengthVal));
                            // NewPipe with a point and a connector draws the riser from the head's
                            // connector to p1 and attaches it there. The text "25" is parsed by
                            // SetValueString in the project's display units for pipe diameter, as
                            // for every branch below.
                            Pipe newPipe = doc.Create.NewPipe(p1, conn1, selPipeType);
                            Parameter riserDiameter = newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                            riserDiameter.SetValueString("25");

                            // Vertical row (first and last heads share X within 1e-10): the branch
                            // runs along X by the scaled offset, toward +X when the picked point
                            // lies right of the head and toward -X otherwise. Y is unchanged, and
                            // Z stays at riser height, so the branch is level.
                            if (Math.Abs(pointObject3.Point.X - pointObject4.Point.X) < 1e-10)
                            {
                                if (p1.X < pos.X)
                                {
                                    p4 = new XYZ(tempXyz.X + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X - ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }

                                // The branch starts at p1, where the riser ends. Its p1 connector
                                // is later joined to the riser's top by an elbow.
                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // The row is horizontal, so the offset branch runs along Y, toward the
                            // side of the picked point. A single head counts as a vertical row above.
                            else if (Math.Abs(pointObject3.Point.Y - pointObject4.Point.Y) < 1e-10)
                            {
                                if (p1.Y < pos.Y)
                                {
                                    p4 = new XYZ(tempXyz.X, tempXyz.Y + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                         tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X, tempXyz.Y - ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // Slanted row whose first head is right of its last. The side test
                            // evaluates the line through the picked point with slope tan at the
                            // head's X: if that line passes above the head, the branch moves
                            // toward +Y, otherwise toward -Y. The shifts are sqrt(d·tan²/(tan²+1))
                            // in X and sqrt(d/(tan²+1)) in Y, where d is the scaled offset; those
                            // two fractions are sin² and cos² of the row angle.
                            if (Math.Abs(pointObject3.Point.Y - pointObject4.Point.Y) > 1e-10 && Math.Abs(pointObject3.Point.X - pointObject4.Point.X) > 1e-10
                            && pointObject3.Point.X > pointObject4.Point.X)
                            {
                                if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                {
                                    p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot
                                        * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                   Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    / (tan * tan + 1.0)) + tempXyz.Y,
                                   tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));

                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X + Math.Sqrt((ProjectConst.MilliMeter2Foot
                                        * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                   tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    / (tan * tan + 1.0)),
                                   tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }

                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // Same construction for a row whose first head is left of its last. On
                            // each side only the sign of the X shift is flipped relative to the
                            // case above, while the Y shift keeps the same direction.
                            if (Math.Abs(pointObject3.Point.Y - pointObject4.Point.Y) > 1e-10 && Math.Abs(pointObject3.Point.X - pointObject4.Point.X) > 1e-10
                                && pointObject3.Point.X < pointObject4.Point.X)
                            {
                                if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                {
                                    p4 = new XYZ(tempXyz.X + Math.Sqrt((ProjectConst.MilliMeter2Foot
                                        * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    / (tan * tan + 1.0)) + tempXyz.Y,
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot
                                        * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    / (tan * tan + 1.0)),
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }

                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }

                            // From the second head on, the main pipe2 runs from p2 to p4, so
                            // endpoint 0 is p2. For a horizontal main, a start left of the picked
                            // point takes arr[t-1] and any other start takes arr[count-t-1].
                            // Example with count = 4: t = 1, 2, 3 gives arr[0], arr[1], arr[2] on
                            // the left and arr[2], arr[1], arr[0] on the right, so along a row
                            // sorted by ascending X the index grows toward the picked point.
                            if (p2 != null)
                            {
                                if (Math.Abs(p2.Y - p4.Y) < 1e-10)
                                {
                                    pipe2 = doc.Create.NewPipe(p2, p4, selPipeType);
                                    lc = pipe2.Location as LocationCurve;
                                    if (lc.Curve.get_EndPoint(0).X < pos.X)
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[t - 1]);
                                    }
                                    else
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[count - t - 1]);
                                    }

                                }
                                // Vertical main: the row is sorted by descending Y, so a start
                                // above the picked point takes arr[t-1] and a start below takes
                                // arr[count-t-1]. The index again grows toward the picked point.
                                if (Math.Abs(p2.X - p4.X) < 1e-10)
                                {
                                    pipe2 = doc.Create.NewPipe(p2, p4, selPipeType);
                                    lc = pipe2.Location as LocationCurve;
                                    if (lc.Curve.get_EndPoint(0).Y > pos.Y)
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[t - 1]);
                                    }
                                    else
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[count - t - 1]);
                                    }
                                }
                                // A main that differs in both X and Y stops the command with
                                // Failed. In this mode every slanted row reaches this at its
                                // second head; the one-by-one mode draws such mains.
                                if (Math.Abs(p2.X - p4.X) > 1e-10 && Math.Abs(p2.Y - p4.Y) > 1e-10)
                                {

                                    MessageBox.Show("请使用点选");
                                    return Result.Failed;
                                }
                                // This case and the next need the main to straddle the picked
                                // point in X and in Y at once. They replace it by two halves
                                // meeting at its midpoint p3.
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).X < pos.X 
                                    && lc.Curve.get_EndPoint(0).X > pos.X&&lc.Curve.get_EndPoint(1).Y < pos.Y
                                    && lc.Curve.get_EndPoint(0).Y > pos.Y)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ((p2.X + p4.X) / 2.0, (p2.Y + p4.Y) / 2.0, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).X > pos.X
                                    && lc.Curve.get_EndPoint(0).X < pos.X && lc.Curve.get_EndPoint(1).Y < pos.Y
                                    && lc.Curve.get_EndPoint(0).Y > pos.Y)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ((p2.X + p4.X) / 2.0, (p2.Y + p4.Y) / 2.0, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // A horizontal main that runs left to right across the picked
                                // point is replaced by two pipes meeting at p3 = (pos.X, p2.Y), so
                                // each half gets its own diameter. pipe7 runs p2→p3 with arr[t-1];
                                // pipe8 is drawn from p4 to pipe7's connector at p3, attaching
                                // there, with arr[count-t-1]. Example: p2 = (0, 5), p4 = (10, 5),
                                // pos.X = 4 gives 0→4 and 10→4. Setting pipe2 to null keeps the
                                // later cases off the deleted pipe, so at most one split happens.
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).X > pos.X
                                    && lc.Curve.get_EndPoint(0).X < pos.X)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ(pos.X, p2.Y, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            // Finds pipe7's end at p3, which is the connector
                                            // pipe8 is drawn to and attached at.
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // A vertical main that runs from above to below the picked point
                                // is split the same way, at p3 = (p2.X, pos.Y). The upper half
                                // takes arr[t-1] and the lower half arr[count-t-1].
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).Y < pos.Y
                                    && lc.Curve.get_EndPoint(0).Y > pos.Y)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ(p2.X, pos.Y, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // t advances once per main that was drawn, whether the main was
                                // split or not, so the next head's main reads the next table rows.
                                t++;
                                if (t == count)
                                {
                                    t = 0;
                                }
                            }
                            // With this head's pipes drawn, the connectors at each joint are found
                            // by position, with IsAlmostEqualTo comparing connector origins to p1,
                            // p2 or p4 within Revit's tolerance. conn1 now becomes the riser's top
                            // end at p1, replacing the head connector used to draw the riser.
                            if (newPipe != null)
                            {
                                foreach (Connector con in newPipe.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p1))
                                    {
                                        conn1 = con;
                                    }
                                }
                            }
                            if (pipe2 != null)
                            {
                                foreach (Connector con in pipe2.ConnectorManager.Connectors)
                                {
                                    // conn2 is the unsplit main's start at p2. It stays null when
                                    // the main was split or not drawn, because conn2 is cleared at
                                    // the end of every pass.
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc.Curve.get_EndPoint(0)))
                                    {
                                        conn2 = con;
                                    }
                                }
                            }
                            if (pipe3 != null)
                            {
                                foreach (Connector con in pipe3.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p4))
                                    {
                                        conn5 = con;
                                    }
                                }
                            }
                            if (pipe4 != null)
                            {
                                foreach (Connector con in pipe4.ConnectorManager.Connectors)
                                {
                                    // conn3 is the previous main segment's (pipe4's) end at the
                                    // previous joint p2; a split main's second half starts there.
                                    // It is non-null only once a main already reaches the previous
                                    // joint, and then the joint needs a tee rather than an elbow.
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p2))
                                    {
                                        conn3 = con;
                                    }
                                }
                            }
                            // conn4 is the previous branch's far end at p2. Unlike conn2 and conn7
                            // it is not cleared between passes, but it is null at the first head
                            // because pipe5 has not been set yet.
                            if (pipe5 != null)
                            {
                                foreach (Connector con in pipe5.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc2.Curve.get_EndPoint(1)))
                                    {
                                        conn4 = con;
                                    }
                                }
                            }
                            if (pipe6 != null)
                            {
                                foreach (Connector con in pipe6.ConnectorManager.Connectors)
                                {
                                    // conn6 is the current branch's start at p1, the partner of
                                    // the riser's top end.
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p1))
                                    {
                                        conn6 = con;
                                    }
                                }
                            }
                            // For a split main, conn7 is re-pointed here from pipe7's p3 end, used
                            // to attach pipe8, to its p2 end, which meets the previous branch.
                            if (pipe7 != null)
                            {
                                foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p2))
                                    {
                                        conn7 = con;
                                    }
                                }
                            }
                            // The elbow joins the riser top and the branch start at p1, making the
                            // vertical-to-horizontal turn of this head.
                            if (null != conn1 && null != conn6)
                            {
                                doc.Create.NewElbowFitting(conn1, conn6);
                            }
                            // At p2 the previous branch end conn4 meets the new main (conn2, or
                            // conn7 for a split main). At the second head there is no earlier
                            // main, so conn3 is null; two pipes meet and get an elbow.
                            if (null != conn4 && null != conn7 && conn3 == null)
                            {
                                doc.Create.NewElbowFitting(conn4, conn7);
                            }
                            if (null != conn4 && null != conn2 && conn3 == null)
                            {
                                doc.Create.NewElbowFitting(conn4, conn2);
                            }

                            // From the third head on, conn3, the earlier main's end at p2, is
                            // present, so three pipes meet. NewTeeFitting takes the two run
                            // connectors first, here the earlier and the new main, and the branch
                            // connector conn4 last.
                            if (null != conn4 && null != conn2 && null != conn3)
                            {
                                doc.Create.NewTeeFitting(conn3, conn2, conn4);
                            }
                            if (null != conn4 && null != conn7 && null != conn3)
                            {
                                doc.Create.NewTeeFitting(conn3, conn7, conn4);
                            }
                            // The main segment just drawn becomes "previous main" for the next
                            // head. For a split main, that is the second half, which runs from p4
                            // to the split point.
                            if (pipe2 != null || pipe8 != null)
                            {
                                if (pipe8 == null)
                                {
                                    pipe4 = pipe2;
                                    lc1 = pipe4.Location as LocationCurve;
                                }
                                else
                                {
                                    pipe4 = pipe8;
                                    lc1 = pipe4.Location as LocationCurve;
                                }
                            }
                            // The current branch becomes the previous branch and p4 becomes p2 for
                            // the next head. pipe7, pipe8, conn2 and conn7 are cleared so the next
                            // head cannot reuse this head's main connectors in its fitting tests.
                            pipe5 = pipe6;
                            lc2 = pipe5.Location as LocationCurve;
                            p2 = p4;
                            pipe7 = null;
                            pipe8 = null;
                            conn2 = null;
                            conn7 = null;
                        }
                        // Closing joint at the last head: the last main (pipe4) ends at p4, the
                        // last branch end, where the branch's far end (pipe5's endpoint 1) also
                        // lies, so an elbow joins them. With a single head pipe4 stays null and no
                        // closing elbow is made.
                        if (pipe4 != null)
                        {
                            foreach (Connector con in pipe4.ConnectorManager.Connectors)
                            {
                                if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p4))
                                {
                                    conn3 = con;
                                }
                            }
                        }
                        if (pipe5 != null)
                        {
                            foreach (Connector con in pipe5.ConnectorManager.Connectors)
                            {
                                if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc2.Curve.get_EndPoint(1)))
                                {
                                    conn6 = con;
                                }
                            }
                        }
                        // conn6 is reused here for the last branch's far end, not its start. Both
                        // connectors must have been found at that point for the elbow.
                        if (null != conn6 && null != conn3)
                        {
                            doc.Create.NewElbowFitting(conn6, conn3);
                        }
                    }
                    // One-by-one mode: heads are reordered from pick order along the row, and the
                    // layout is the same as in the rectangle mode. In addition, slanted rows get
                    // slanted mains, which are split at their midpoint when they cross the picked
                    // point.
                    if (cft.radioButton2.Checked)
                    {
                        MessageBox.Show("此功能不能框选必须一个一个的选喷头");
                        IList<Reference> pickList2;
                        // PickObjects returns references in pick order. Each one is resolved
                        // against the active document, and non-FamilyInstance elements are
                        // dropped.
                        pickList2 = sel.PickObjects(Autodesk.Revit.UI.Selection.ObjectType.Element,
                            new SprinklerSelectionFilter(), "选择喷头");
                        XYZ pos = uidoc.Selection.PickPoint();
                        List<Element> heads = new List<Element>();
                        foreach (Reference c in pickList2)
                        {
                            Element head = uidoc.Document.GetElement(c);
                            if (head is FamilyInstance)
                            {
                                heads.Add(head);
                            }
                        }
                        // count is the filtered head count. It drives the sort bounds, the table
                        // indices count-t-1, and the point at which t is set to 0.
                        int count = heads.Count;
                        if (count == 0)
                        {
                            MessageBox.Show("没有选中对象");
                            return Result.Failed;
                        }
                        lp1 = heads[0].Location as LocationPoint;
                        // Reading heads[1] requires at least two picked heads. A single head makes
                        // this index throw, and the command ends through the catch block.
                        lp2 = heads[1].Location as LocationPoint;
                        double tan;
                        // When the first two picked heads differ in both X and Y, the row is
                        // treated as slanted. The heads are bubble-sorted by ascending X, and lp1
                        // and lp2 become the two leftmost, so tan is the slope between
                        // neighbouring heads rather than between the row's ends.
                        if (Math.Abs(lp1.Point.Y - lp2.Point.Y) > 1e-10 && Math.Abs(lp1.Point.X - lp2.Point.X) > 1e-10)
                        {
                            Element swapObject = null;
                            for (int m = 0; m < count; m++)
                            {
                                for (int n = 0; n < count - m - 1; n++)
                                {
                                    LocationPoint pointLeft = heads[n].Location as LocationPoint;
                                    LocationPoint pointRight = heads[n + 1].Location as LocationPoint;
                                    if (pointLeft.Point.X > pointRight.Point.X)
                                    {
                                        swapObject = heads[n];
                                        heads[n] = heads[n + 1];
                                        heads[n + 1] = swapObject;
                                    }
                                }
                            }
                            lp1 = heads[0].Location as LocationPoint;
                            lp2 = heads[1].Location as LocationPoint;
                        }
                        // An axis-parallel reference pair uses the rectangle mode's ordering
                        // (ascending X, or descending Y for a vertical row). lp1 and lp2 then
                        // become the first and last head.
                        if (Math.Abs(lp1.Point.Y - lp2.Point.Y) < 1e-10 || Math.Abs(lp1.Point.X - lp2.Point.X) < 1e-10)
                        {
                            Element tempObject = null;
                            for (int i = 1; i < count; i++)
                            {
                                for (int j = count - 1; j >= i; j--)
                                {
                                    LocationPoint pointObject1 = heads.ElementAt(j).Location as LocationPoint;
                                    LocationPoint pointObject2 = heads.ElementAt(j - 1).Location as LocationPoint;
                                    if (pointObject1.Point.X < pointObject2.Point.X
                                        || pointObject1.Point.Y > pointObject2.Point.Y)
                                    {

                                        tempObject = heads[j];
                                        heads[j] = heads[j - 1];
                                        heads[j - 1] = tempObject;
                                    }

                                }
                            }
                            lp1 = heads.ElementAt(0).Location as LocationPoint;
                            lp2 = heads.ElementAt(count - 1).Location as LocationPoint;
                        }
                        // Slope of the reference pair. A vertical pair gives an infinite tan and a
                        // horizontal one gives 0.
                        tan = (lp2.Point.Y - lp1.Point.Y) / (lp2.Point.X - lp1.Point.X);
                        //启动一个事务
                        trans.Start();
                        typename = cft.comboBox1.Text;
                        PipeType selPipeType = GetPipeType(typename);
                        if (cft.DialogResult == DialogResult.Cancel)
                        {
                            cft.Close();
                            return Result.Failed;
                        }
                        else if (cft.DialogResult == DialogResult.OK)
                        {
                            // Same table read as in the rectangle mode. Here only an empty table
                            // is rejected; there is no comparison with the head count.
                            frmDiameter.readxml();
                            for (int i1 = 0; i1 < frmDiameter.dataGridView2.Rows.Count; i1++)
                            {
                                arr.Add(frmDiameter.dataGridView2.Rows[i1].Cells[1].Value.ToString());
                            }
                            if (arr.Count == 0)
                            {
                                MessageBox.Show("喷头个数与管径配置表喷头个数不符");
                                return Result.Failed;
                            }
                        }
                        // Exact-equality direction check against lp2, as in the rectangle mode. It
                        // runs after trans.Start(), so its failure return passes through the
                        // finally block.
                        if ((lp2.Point.Y - pos.Y) / (lp2.Point.X - pos.X) == tan)
                        {
                            MessageBox.Show("有偏移量的偏移支管必须确定方向");
                            return Result.Failed;
                        }
                        foreach (FamilyInstance fi in heads)
                        {
                            if (null != fi && null != fi.MEPModel)
                            {
                                foreach (Connector con in fi.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical)
                                    {
                                        conn1 = con;
                                    }
                                }
                            }

                            //获取族中的点  
                            LocationPoint tempPoint = fi.Location as LocationPoint;
                            XYZ tempXyz = tempPoint.Point;
                            // Rejects a head lying exactly on the line through the picked point
                            // with slope -tan. Like the other slope tests, it is an exact double
                            // comparison.
                            if ((tempXyz.Y - pos.Y) / (tempXyz.X - pos.X) == -tan)
                            {
                                MessageBox.Show("主管只可以接在两个喷头之间");
                                return Result.Failed;
                            }
                            p1 = new XYZ(tempXyz.X, tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                            Pipe newPipe = doc.Create.NewPipe(p1, conn1, selPipeType);
                            Parameter riserDiameter = newPipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                            riserDiameter.SetValueString("25");

                            // Vertical and horizontal reference pairs shift the branch along X or
                            // Y toward the picked point, as in the rectangle mode.
                            if (Math.Abs(lp1.Point.X - lp2.Point.X) < 1e-10)
                            {
                                if (p1.X < pos.X)
                                {
                                    p4 = new XYZ(tempXyz.X + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X - ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Y, tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }

                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            if (Math.Abs(lp1.Point.Y - lp2.Point.Y) < 1e-10)
                            {
                                if (p1.Y < pos.Y)
                                {
                                    p4 = new XYZ(tempXyz.X, tempXyz.Y + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                         tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                else
                                {
                                    p4 = new XYZ(tempXyz.X, tempXyz.Y - ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal),
                                        tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                }
                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // Slanted pair with lp1 right of lp2; the Y order of lp1 and lp2 picks
                            // the sign pattern of the shifts. Here d is squared inside the roots,
                            // so the shifts are d·|sin| and d·|cos| of the row angle and the
                            // branch is d long. For tan = 1 each shift is about 0.707·d.
                            if (Math.Abs(lp1.Point.Y - lp2.Point.Y) > 1e-10 && Math.Abs(lp1.Point.X - lp2.Point.X) > 1e-10
                            && lp1.Point.X > lp2.Point.X)
                            {
                                if (lp1.Point.Y > lp2.Point.Y)
                                {
                                    if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                    {
                                        p4 = new XYZ(tempXyz.X + Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                    Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)) + tempXyz.Y,
                                    tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        // pt applies the same shift to lp1 instead of the current
                                        // head.
                                        pt = new XYZ(lp1.Point.X + Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) * tan * tan / (tan * tan + 1.0)),
                                  Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) / (tan * tan + 1.0)) + lp1.Point.Y,
                                  lp1.Point.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));

                                    }
                                    else
                                    {
                                        p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                    tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                    tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  lp1.Point.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                  lp1.Point.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    // p5 is computed only while p2 is null, that is, at the first
                                    // head. Its denominator tan² - 1 is zero for a row at 45°,
                                    // where double division yields an infinity or NaN rather than
                                    // an exception.
                                    if (p2 == null)
                                    {
                                        p5 = new XYZ((tan * (pos.Y - pt.Y) - pos.X - tan * tan * pt.X) / (tan * tan - 1.0),
                                (tan * (pos.X + pt.X) + pt.Y + tan * tan * pos.Y) / (tan * tan - 1.0),
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                }
                                if (lp1.Point.Y < lp2.Point.Y)
                                {
                                    if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                    {
                                        p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                   Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)) + tempXyz.Y,
                                   tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)) + lp1.Point.Y,
                                  tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    else
                                    {
                                        p4 = new XYZ(tempXyz.X + Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                    tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                    tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X + Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  lp1.Point.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                  tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    if (p2 == null)
                                    {
                                        p5 = new XYZ((tan * (pos.Y - pt.Y) - pos.X + tan * tan * pt.X) / (tan * tan - 1.0),
                                (tan * (pos.X - pt.X) + pt.Y - tan * tan * pos.Y) / (1.0 - tan * tan),
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }


                                }



                                // Whichever sign case ran, the branch is drawn from the riser top
                                // p1 to p4 at riser height.
                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // Slanted pair with lp1 left of lp2, the order the ascending-X sort
                            // produces. A falling row (lp1.Y > lp2.Y, tan < 0) shifts by (+,+)
                            // when the head is below the line through the picked point, or by
                            // (-,-) otherwise; a rising row uses (-,+) or (+,-). Both shifts are
                            // perpendicular to the row: with tan = 0.5 and d = 1, the shift is
                            // (-0.447, 0.894), and its dot product with (1, 0.5) is 0.
                            if (Math.Abs(lp1.Point.Y - lp2.Point.Y) > 1e-10 && Math.Abs(lp1.Point.X - lp2.Point.X) > 1e-10
                                && lp1.Point.X < lp2.Point.X)
                            {
                                if (lp1.Point.Y > lp2.Point.Y)
                                {
                                    if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                    {
                                        p4 = new XYZ(tempXyz.X + Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) * tan * tan / (tan * tan + 1.0)),
                                Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) / (tan * tan + 1.0)) + tempXyz.Y,
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X + Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) * tan * tan / (tan * tan + 1.0)),
                                Math.Sqrt(Math.Pow(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal), 2) / (tan * tan + 1.0)) + lp1.Point.Y,
                                lp1.Point.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    else
                                    {
                                        p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                    tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                    tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  lp1.Point.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                  lp1.Point.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }

                                    if (p2 == null)
                                    {
                                        p5 = new XYZ((tan * (pos.Y - pt.Y) + pos.X + tan * tan * pt.X) / (tan * tan - 1.0),
                                (tan * (pos.X + pt.X) + pt.Y + tan * tan * pos.Y) / (tan * tan - 1.0),
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }

                                }
                                if (lp1.Point.Y < lp2.Point.Y)
                                {
                                    if (tan * (tempXyz.X - pos.X) + pos.Y > tempXyz.Y)
                                    {
                                        p4 = new XYZ(tempXyz.X - Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                   Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)) + tempXyz.Y,
                                   tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)) + lp1.Point.Y,
                                  tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    else
                                    {
                                        p4 = new XYZ(tempXyz.X + Math.Sqrt((ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal))
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                    tempXyz.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)
                                    * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                    tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                        pt = new XYZ(lp1.Point.X + Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) * tan * tan / (tan * tan + 1.0)),
                                  lp1.Point.Y - Math.Sqrt(ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal) * (ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.OffSetVal)) / (tan * tan + 1.0)),
                                  tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }
                                    if (p2 == null)
                                    {
                                        p5 = new XYZ((tan * (pos.Y - pt.Y) - pos.X + tan * tan * pt.X) / (tan * tan - 1.0),
                                (tan * (pos.X - pt.X) + pt.Y - tan * tan * pos.Y) / (1.0 - tan * tan),
                                tempXyz.Z + ProjectConst.MilliMeter2Foot * Convert.ToDouble(cft.LengthVal));
                                    }

                                }


                                pipe6 = doc.Create.NewPipe(p1, p4, selPipeType);
                                lc3 = pipe6.Location as LocationCurve;
                                Parameter branchDiameter = pipe6.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                branchDiameter.SetValueString("25");
                            }
                            // Mains are drawn as in the rectangle mode. A main that differs in
                            // both X and Y is also drawn here from p2 to p4 and sized by whether
                            // its start is left of the picked point, instead of stopping the
                            // command.
                            if (p2 != null)
                            {
                                if (Math.Abs(p2.Y - p4.Y) < 1e-10)
                                {
                                    pipe2 = doc.Create.NewPipe(p2, p4, selPipeType);
                                    lc = pipe2.Location as LocationCurve;
                                    if (lc.Curve.get_EndPoint(0).X < pos.X)
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[t - 1]);
                                    }
                                    else
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[count - t - 1]);
                                    }

                                }
                                if (Math.Abs(p2.X - p4.X) < 1e-10)
                                {
                                    pipe2 = doc.Create.NewPipe(p2, p4, selPipeType);
                                    lc = pipe2.Location as LocationCurve;
                                    if (lc.Curve.get_EndPoint(0).Y > pos.Y)
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[t - 1]);
                                    }
                                    else
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[count - t - 1]);
                                    }
                                }
                                if (Math.Abs(p2.X - p4.X) > 1e-10 && Math.Abs(p2.Y - p4.Y) > 1e-10)
                                {
                                    pipe2 = doc.Create.NewPipe(p2, p4, selPipeType);
                                    lc = pipe2.Location as LocationCurve;
                                    if (lc.Curve.get_EndPoint(0).X < pos.X)
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[t - 1]);
                                    }
                                    else
                                    {
                                        parameter2 = pipe2.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                        parameter2.SetValueString(arr[count - t - 1]);
                                    }


                                }
                                // A slanted main whose X range contains the picked point is split
                                // at its midpoint p3, not at the picked point. Example: p2 = (0,
                                // 0), p4 = (4, 2), pos.X = 1 gives pipe7 (0,0)→(2,1) with arr[t-1]
                                // and pipe8 (4,2)→(2,1) with arr[count-t-1].
                                if (null != pipe2 && Math.Abs(p2.X - p4.X) > 1e-10 && Math.Abs(p2.Y - p4.Y) > 1e-10 
                                    && lc.Curve.get_EndPoint(1).X > pos.X
                                    && lc.Curve.get_EndPoint(0).X < pos.X)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ((p2.X + p4.X) / 2.0, (p2.Y + p4.Y) / 2.0, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // Same midpoint split for a slanted main whose start is right of
                                // the picked point and whose end is left of it.
                                if (null != pipe2 && Math.Abs(p2.X - p4.X) > 1e-10 && Math.Abs(p2.Y - p4.Y) > 1e-10 
                                    && lc.Curve.get_EndPoint(1).X < pos.X
                                    && lc.Curve.get_EndPoint(0).X > pos.X)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ((p2.X + p4.X) / 2.0, (p2.Y + p4.Y) / 2.0, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // Horizontal and vertical crossings split at the picked point's X
                                // or Y, as in the rectangle mode. The extra endpoint-equality
                                // tests restrict these two cases to axis-parallel mains, because
                                // slanted ones were handled above.
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).X > pos.X
                                    && lc.Curve.get_EndPoint(0).X < pos.X
                                    && Math.Abs(lc.Curve.get_EndPoint(0).Y - lc.Curve.get_EndPoint(1).Y) < 1e-10)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ(pos.X, p2.Y, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                if (null != pipe2 && lc.Curve.get_EndPoint(1).Y < pos.Y
                                    && lc.Curve.get_EndPoint(0).Y > pos.Y
                                    && Math.Abs(lc.Curve.get_EndPoint(0).X - lc.Curve.get_EndPoint(1).X) < 1e-10)
                                {
                                    doc.Delete(pipe2);
                                    pipe2 = null;
                                    p3 = new XYZ(p2.X, pos.Y, p2.Z);
                                    pipe7 = doc.Create.NewPipe(p2, p3, selPipeType);
                                    parameter2 = pipe7.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[t - 1]);
                                    if (null != pipe7)
                                    {
                                        //获得管道两个端点处的连接件对象   
                                        foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                        {
                                            if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p3))
                                            {
                                                conn7 = con;
                                            }
                                        }
                                    }
                                    pipe8 = doc.Create.NewPipe(p4, conn7, selPipeType);
                                    parameter2 = pipe8.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);
                                    parameter2.SetValueString(arr[count - t - 1]);
                                }
                                // t advances once per main here too, keeping the two table indices
                                // in step with the heads.
                                t++;
                                if (t == count)
                                {
                                    t = 0;
                                }
                            }
                            // Connector collection, fittings and the hand-off to the next head
                            // repeat the rectangle mode's steps, with the same rule at p2: an
                            // elbow when no earlier main reaches it, and a tee when one does.
                            if (newPipe != null)
                            {
                                foreach (Connector con in newPipe.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p1))
                                    {
                                        conn1 = con;
                                    }
                                }
                            }
                            if (pipe2 != null)
                            {
                                foreach (Connector con in pipe2.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc.Curve.get_EndPoint(0)))
                                    {
                                        conn2 = con;
                                    }
                                }
                            }
                            if (pipe3 != null)
                            {
                                foreach (Connector con in pipe3.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p4))
                                    {
                                        conn5 = con;
                                    }
                                }
                            }
                            if (pipe4 != null)
                            {
                                foreach (Connector con in pipe4.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p2))
                                    {
                                        conn3 = con;
                                    }
                                }
                            }
                            if (pipe5 != null)
                            {
                                foreach (Connector con in pipe5.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc2.Curve.get_EndPoint(1)))
                                    {
                                        conn4 = con;
                                    }
                                }
                            }
                            if (pipe6 != null)
                            {
                                foreach (Connector con in pipe6.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p1))
                                    {
                                        conn6 = con;
                                    }
                                }
                            }
                            if (pipe7 != null)
                            {
                                foreach (Connector con in pipe7.ConnectorManager.Connectors)
                                {
                                    if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p2))
                                    {
                                        conn7 = con;
                                    }
                                }
                            }
                            // Riser-to-branch elbow at p1 for this head.
                            if (null != conn1 && null != conn6)
                            {
                                doc.Create.NewElbowFitting(conn1, conn6);
                            }
                            if (null != conn4 && null != conn7 && conn3 == null)
                            {
                                doc.Create.NewElbowFitting(conn4, conn7);
                            }
                            if (null != conn4 && null != conn2 && conn3 == null)
                            {
                                doc.Create.NewElbowFitting(conn4, conn2);
                            }
                            // Tee at p2 once an earlier main (conn3) exists. Its run connectors
                            // are the earlier main and the new main, and its branch connector is
                            // the previous branch end.
                            if (null != conn4 && null != conn2 && null != conn3)
                            {
                                doc.Create.NewTeeFitting(conn3, conn2, conn4);
                            }
                            if (null != conn4 && null != conn7 && null != conn3)
                            {
                                doc.Create.NewTeeFitting(conn3, conn7, conn4);
                            }
                            if (pipe2 != null || pipe8 != null)
                            {
                                if (pipe8 == null)
                                {
                                    pipe4 = pipe2;
                                    lc1 = pipe4.Location as LocationCurve;
                                }
                                else
                                {
                                    pipe4 = pipe8;
                                    lc1 = pipe4.Location as LocationCurve;
                                }
                            }
                            // Hand-off to the next head: the current branch becomes pipe5 and p4
                            // becomes p2. The per-head main state is cleared.
                            pipe5 = pipe6;
                            lc2 = pipe5.Location as LocationCurve;
                            p2 = p4;
                            pipe7 = null;
                            pipe8 = null;
                            conn2 = null;
                            conn7 = null;
                        }
                        // Closing elbow between the last main and the last branch's far end at p4,
                        // as in the rectangle mode; a single picked head never gets this far.
                        if (pipe4 != null)
                        {
                            foreach (Connector con in pipe4.ConnectorManager.Connectors)
                            {
                                if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(p4))
                                {
                                    conn3 = con;
                                }
                            }
                        }
                        if (pipe5 != null)
                        {
                            foreach (Connector con in pipe5.ConnectorManager.Connectors)
                            {
                                if (con.ConnectorType != ConnectorType.Logical && con.Origin.IsAlmostEqualTo(lc2.Curve.get_EndPoint(1)))
                                {
                                    conn6 = con;
                                }
                            }
                        }
                        if (null != conn6 && null != conn3)
                        {
                            doc.Create.NewElbowFitting(conn6, conn3);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception that stopped the layout partway is the command's failure, which
                    // Revit undoes.
                    message = ex.Message;
                    return Result.Failed;
                }
                finally
                {
                    // This commit also runs on every early return taken after trans.Start(), for
                    // example on a short diameter table or on "请使用点选". Those return Failed, so
                    // Revit undoes what was built up to that point. Returns taken before Start leave
                    // the transaction unstarted, so nothing is committed.
                    if (trans.GetStatus() == TransactionStatus.Started)
                    {
                        trans.Commit();
                    }
                }
                // Reached when no exception was thrown and no branch returned early. This includes
                // the case where neither radio button is checked, in which the transaction was
                // never started and nothing is committed.
                return Result.Succeeded;
            }
        }


        /// <summary>
        /// 选择管道类型
        /// </summary>
        /// <param name="typename"></param>
        /// <returns></returns>
        private PipeType GetPipeType(string typename)
        {
            // Scans every PipeType element in the document and returns the first whose Name equals
            // typename under ordinal, case-sensitive string equality. The loop stops at the first
            // match. When no type matches, including when the document has no pipe types, it
            // returns null.
            PipeType pipeType = null;
            FilteredElementCollector elementCollector = new FilteredElementCollector(uidoc.Document);
            ICollection<Element> elements = elementCollector.OfClass(typeof(PipeType)).ToElements();
            foreach (Element element in elements)
            {
                if (element.Name == typename)
                {
                    pipeType = element as PipeType;
                    break;
                }
            }
            return pipeType;
        }
    }
}
