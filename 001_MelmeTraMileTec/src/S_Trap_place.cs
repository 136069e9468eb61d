/*
 * Places an S-shaped trap under a picked plumbing fixture and links it to a picked horizontal
 * drain in the active Revit document. Execute runs four transactions in a fixed order. The first
 * finds or loads the trap family. The second draws a one-foot vertical pipe down from the fixture
 * outlet and sets the trap at its lower end. The third turns the trap toward the drain, and the
 * fourth joins the trap to the drain through a short pipe and an elbow. The connector fields carry
 * ends from one stage to the next, and the helper methods create the pipes, the elbow and the
 * loaded family symbol.
 */
#region Namespaces
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Forms;
using Autodesk.Revit.DB.Plumbing;
#endregion

namespace MelmeTra.MileTec
{
    /// <summary>
    /// Manual transaction mode lets Execute open and commit its own four transactions. Each stage
    /// therefore reads element locations that the stage before it has already committed.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class S_Trap_place : IExternalCommand
    {
        /// <summary>
        /// These fields are shared across the stages of Execute. connector1 is the fixture outlet,
        /// connector2 and connector3 are the upper and lower ends of the vertical pipe, connector4
        /// and connector5 are the pipe end and trap end joined together, connector6 is the other
        /// trap end, and connector7 is the drain end nearer to connector6.
        /// </summary>
        Connector connector1;
        Connector connector2;
        Connector connector3;
        Connector connector4;
        Connector connector5;
        Connector connector6;
        Connector connector7;
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string messages, Autodesk.Revit.DB.ElementSet elements)
        {
            // All four transactions are declared before the try so that the catch block can find
            // whichever one is still open and roll it back.
            Autodesk.Revit.DB.Transaction trans = null, trans1 = null, trans2 = null, trans3 = null;
            try
            {
                var uiApp = commandData.Application;
                var uiDoc = uiApp.ActiveUIDocument;
                var Doc = uiApp.ActiveUIDocument.Document;
                Selection sel = uiApp.ActiveUIDocument.Selection;
                FilteredElementCollector collector = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);
                //加载存水弯族
                trans = new Autodesk.Revit.DB.Transaction(Doc, "charu");
                // The transaction is started before the search so that LoadSTrapFamilySymbol,
                // which may call LoadFamily, changes the document inside an open transaction.
                trans.Start();
                FamilySymbol fs1 = null;
                ICollection<Element> symbols = collector.OfClass(typeof(FamilySymbol)).ToElements();
                // The loop stops at the first symbol whose family carries the trap name. Without a
                // match, fs1 is left on the last symbol scanned.
                foreach (Element e in symbols)
                {
                    fs1 = e as FamilySymbol;
                    if (fs1.Category != null && ("PVC-U-S 型存水弯 - 承插 - 排水" == fs1.Family.Name))
                    {
                        //存水弯族符号
                        break;
                    }

                }
                Family family = fs1.Family;
                // This second name test tells whether the loop really found the trap. If it did
                // not, the family is looked up by name or loaded from a file, and its first symbol
                // is used.
                if (family.Name != "PVC-U-S 型存水弯 - 承插 - 排水")
                {
                    fs1 = LoadSTrapFamilySymbol(uiApp);
                }
                trans.Commit();
                trans1 = new Autodesk.Revit.DB.Transaction(Doc, "sss");
                // The second transaction covers both picks, the vertical pipe and the trap
                // placement.
                trans1.Start();
                //拾取洁具


                Autodesk.Revit.DB.FamilyInstance fixture = Doc.GetElement(sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new FamilyInsFilter(), "请选择卫浴装置")) as Autodesk.Revit.DB.FamilyInstance;
                //拾取横管
                Autodesk.Revit.DB.Plumbing.Pipe drain = Doc.GetElement(sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new PipeSelectionFilter(), "请选择水平管道")) as Autodesk.Revit.DB.Plumbing.Pipe;

                // The diameter is read as display text so the same string can be handed back to
                // SetValueString on the new pipes.
                Autodesk.Revit.DB.Parameter diameterParameter = drain.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_DIAMETER_PARAM); //获取直径参数
                string diameterText = diameterParameter.AsValueString(); //获取管道直径值
                diameterText = diameterText.Replace("mm", "");

                double r = Convert.ToDouble(diameterText);


                // The loop keeps the last fixture connector whose flow direction is Out.
                // create_straightPipe repeats the same search on its own.
                ConnectorSetIterator ccnt = fixture.MEPModel.ConnectorManager.Connectors.ForwardIterator();
                while (ccnt.MoveNext())
                {
                    Connector cct = ccnt.Current as Connector;
                    if (cct.Direction == FlowDirectionType.Out)
                    {
                        connector1 = cct;
                    }
                }
                // The pipe runs from one foot below the outlet, in Revit's internal feet, up to
                // the outlet, and it takes the drain's diameter text.
                Autodesk.Revit.DB.Plumbing.Pipe pip1 = create_straightPipe(diameterText, uiApp, fixture); //创建竖直管
                IList<XYZ> list3 = new List<XYZ>();
                IList<Connector> list4 = new List<Connector>();
                ConnectorSetIterator cst = pip1.ConnectorManager.Connectors.ForwardIterator();
                while (cst.MoveNext())
                {
                    Connector cct = cst.Current as Connector;
                    list3.Add(cct.Origin);
                    list4.Add(cct);
                }
                // The higher end meets the fixture outlet and the lower end marks where the trap
                // goes. For example, ends at Z 3 and Z 2 make connector2 the Z 3 end and
                // connector3 the Z 2 end.
                if (list3.ElementAt(0).Z < list3.ElementAt(1).Z)  //竖直管的高处连接存水弯的出口
                {
                    connector2 = list4.ElementAt(1);
                    connector3 = list4.ElementAt(0);
                }
                else
                {
                    connector2 = list4.ElementAt(0);
                    connector3 = list4.ElementAt(1);
                }
                // Joining the outlet to the upper end ties the new pipe to the fixture.
                connector1.ConnectTo(connector2);

                XYZ pt2 = connector3.Origin;      //获取竖直管低处位置
                // The trap is inserted at the pipe's lower end with no rotation yet; trans2 turns
                // it into place.
                Autodesk.Revit.DB.FamilyInstance f1 = uiApp.ActiveUIDocument.Document.Create.NewFamilyInstance(pt2, fs1, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);  //创建存水弯

                // The trap parameter is found by its name and set to half the drain diameter, as
                // text in display units. A 100 mm drain gives r = 100 and the string "50".
                Autodesk.Revit.DB.Parameter para1 = f1.get_Parameter("公称半径");    //获取管道半径
                para1.SetValueString((r/2).ToString());

                trans1.Commit();



                //进行实例与竖直管的旋转
                trans2 = new Autodesk.Revit.DB.Transaction(Doc, "ks");
                // Rotation gets its own transaction after trans1 commits, so the locations of the
                // vertical pipe and the trap read below are the placed ones.
                trans2.Start();

                LocationCurve lc1 = pip1.Location as LocationCurve;  //竖直管定位线
                LocationCurve lc2 = drain.Location as LocationCurve;     //横管定位线
                // The direction runs from the drain's first end to its second, so its sign depends
                // on the order in which the drain was drawn.
                Line drainLine = Doc.Application.Create.NewLine(lc2.Curve.GetEndPoint(0), lc2.Curve.GetEndPoint(1), true);   //横管方向向量
                // AngleTo returns a value from 0 to pi, so angle1 is the unsigned angle to +Y. A
                // drain drawn along +X gives pi/2, and one drawn along -Y gives pi.
                double angle1 = drainLine.Direction.AngleTo(new XYZ(0, 1, 0));     //横管与y轴非零向量的夹角
                // The midpoint is the Y reference that tells which side of the drain the vertical
                // pipe stands on.
                XYZ pm = Util.Midpoint(lc2.Curve.GetEndPoint(0), lc2.Curve.GetEndPoint(1));
                // Three tests choose the case: whether the vertical pipe lies on the +X side of
                // the drain's first end, whether angle1 is at most pi/2, and whether the pipe's Y
                // is below, above or equal to the midpoint's Y. The two outer X tests are exact
                // complements, so only one outer block runs.
                if (lc1.Curve.GetEndPoint(0).X > lc2.Curve.GetEndPoint(0).X)
                {
                    if (angle1 <= (Math.PI * 0.5))   //横管度数在0度到90度
                    {

                        if (lc1.Curve.GetEndPoint(0).Y < pm.Y)
                        {
                            // Each case first makes a quarter turn about a horizontal axis through
                            // pt2, then a spin about a vertical axis through pt2, so the trap's
                            // low point stays fixed. Both axes point along -Y and -Z, and an angle
                            // about a reversed axis turns the other way: -pi/2 about the -Y line
                            // equals +pi/2 about +Y.
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));  //先将存水弯族实例相对于y轴负方向旋转90度。
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, angle1);  //目标：在旋转过程中把存水弯较低的那一点作为旋转中心，以此点为旋转点旋转。angle1表示横管相对于y轴非负向量的夹角，相当于是相对于y轴正方向旋转angle1（0，Pi/2）
                        }
                        if (lc1.Curve.GetEndPoint(0).Y > pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            // Worked case: a drain along +X gives angle1 = pi/2, so the spin here
                            // is -(pi - pi/2) = -pi/2 about the -Z line.
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(Math.PI - angle1));//angle1表示横管相对于y轴非负向量的夹角，相当于是相对于y轴正方向旋转angle1（0，Pi/2）


                        }
                        if (lc1.Curve.GetEndPoint(0).Y == pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(Math.PI - angle1));//angle1表示横管相对于y轴非负向量的夹角，相当于是相对于y轴正方向旋转angle1（0，Pi/2）


                        }


                    }
                    // For drains more than 90 degrees from +Y, the spin uses pi minus angle1 or
                    // angle1 itself, depending on which Y side the pipe is on.
                    if (angle1 > (Math.PI * 0.5)) //横管度数在90度到180度
                    {

                        if (lc1.Curve.GetEndPoint(0).Y < pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(Math.PI - angle1));


                        }
                        if (lc1.Curve.GetEndPoint(0).Y > pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            // Example: a drain along -Y gives angle1 = pi, so this is a half turn
                            // about the vertical axis.
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(angle1));


                        }

                    }

                }
                // This block mirrors the one above for a pipe on the -X side of, or level in X
                // with, the drain's first end. Up to 90 degrees the spin angles match the +X side.
                // Beyond 90 degrees their signs flip.
                if (lc1.Curve.GetEndPoint(0).X <= lc2.Curve.GetEndPoint(0).X)
                {
                    if (angle1 <= (Math.PI * 0.5))   //横管度数在0度到90度
                    {

                        if (lc1.Curve.GetEndPoint(0).Y < pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, angle1);
                        }
                        if (lc1.Curve.GetEndPoint(0).Y > pm.Y)
                        {

                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(Math.PI - angle1));


                        }
                        if (lc1.Curve.GetEndPoint(0).Y == pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, -(Math.PI - angle1));
                        }


                    }
                    if (angle1 > (Math.PI * 0.5)) //横管度数在90度到180度
                    {

                        if (lc1.Curve.GetEndPoint(0).Y < pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            // For a drain along -Y, angle1 = pi, so this spin is 0 and only the
                            // quarter turn applies.
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, (Math.PI - angle1));



                        }
                        if (lc1.Curve.GetEndPoint(0).Y > pm.Y)
                        {
                            Line y = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y - 10, pt2.Z));
                            Line z = Doc.Application.Create.NewLineBound(pt2, new XYZ(pt2.X, pt2.Y, pt2.Z - 10));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, y, -(Math.PI * 0.5));
                            ElementTransformUtils.RotateElement(Doc, f1.Id, z, angle1);


                        }

                    }


                }



                // Committing here fixes the trap's turned position before its connector origins
                // are read.
                trans2.Commit();

                //链接各部分
                trans3 = new Autodesk.Revit.DB.Transaction(Doc, "lianjie");
                // The connection stage reads the committed, rotated connector origins of the
                // vertical pipe and the trap.
                trans3.Start();


                IList<XYZ> list11 = new List<XYZ>();
                IList<Connector> list12 = new List<Connector>();
                // The vertical pipe's two end connectors and their origins are gathered in the
                // same order, so each index matches between list11 and list12.
                ConnectorSetIterator ccnt1 = pip1.ConnectorManager.Connectors.ForwardIterator();
                while (ccnt1.MoveNext())
                {
                    Connector cct = ccnt1.Current as Connector;
                    list11.Add(cct.Origin);
                    list12.Add(cct);
                }
                IList<XYZ> list13 = new List<XYZ>();
                IList<Connector> list14 = new List<Connector>();
                // The code takes the trap to have two connectors, in whatever order the iterator
                // yields them. list13 and list14 keep that order side by side.
                ConnectorSetIterator ccnt2 = f1.MEPModel.ConnectorManager.Connectors.ForwardIterator();      //获取存水弯出水口的连接器
                while (ccnt2.MoveNext())
                {
                    Connector cct = ccnt2.Current as Connector;
                    list13.Add(cct.Origin);
                    list14.Add(cct);
                }
                // Each pair of end points defines an axis. The axes are made unbound so that the
                // crossing is found even if it lies outside either element's ends.
                Line l1 = Line.get_Bound(list11.ElementAt(0), list11.ElementAt(1));
                Line l2 = Line.get_Bound(list13.ElementAt(0), list13.ElementAt(1));
                l1.MakeUnbound();
                l2.MakeUnbound();
                IntersectionResultArray ira = new IntersectionResultArray();
                SetComparisonResult sr = l1.Intersect(l2, out ira);
                XYZ pts = null;
                // A crossing exists only when the unbound axes meet, and ira[0] holds that point.
                if (SetComparisonResult.Disjoint != sr && !ira.IsEmpty)
                {
                    pts = ira[0].XYZPoint;

                }
                if (pts == null)
                {
                    // connector4 to connector7 are set only inside the block below, and the elbow
                    // step after it reads connector6, so the command stops after the message.
                    System.Windows.Forms.MessageBox.Show("请确保竖直管和水平管在同一平面上！！", "提示");
                    trans3.RollBack();
                    return Autodesk.Revit.UI.Result.Failed;
                }
                //判断交点距离两个管的距离进行区分，交点距离近的连接管的连接器进行连接
                if (pts != null)
                {
                    // The vertical pipe end nearer the crossing is the one that meets the trap. On
                    // equal distances, the first connector is taken.
                    if (pts.DistanceTo(list11.ElementAt(0)) > pts.DistanceTo(list11.ElementAt(1)))
                    {
                        connector4 = list12.ElementAt(1);       //竖直管高处
                    }
                    else
                    {
                        connector4 = list12.ElementAt(0);    //竖直管低处
                    }

                    // The trap end nearer the crossing is joined to the pipe, and the far end
                    // becomes connector6, from which the link to the drain grows.
                    if (pts.DistanceTo(list13.ElementAt(0)) > pts.DistanceTo(list13.ElementAt(1)))
                    {
                        connector5 = list14.ElementAt(1);  //存水弯出口
                        connector6 = list14.ElementAt(0);    //存水弯入口
                    }
                    else
                    {
                        connector5 = list14.ElementAt(0);  //存水弯出口
                        connector6 = list14.ElementAt(1);   //存水弯入口
                    }
                    // This join ties the vertical pipe's near end to the trap in the model.
                    connector4.ConnectTo(connector5);
                    IList<XYZ> list21 = new List<XYZ>();
                    IList<Connector> list22 = new List<Connector>();
                    ConnectorSetIterator ccnt3 = drain.ConnectorManager.Connectors.ForwardIterator();
                    while (ccnt3.MoveNext())
                    {
                        Connector cct = ccnt3.Current as Connector;
                        list21.Add(cct.Origin);
                        list22.Add(cct);
                    }
                    // connector7 is the drain end nearer to connector6. For example, ends 3 ft and
                    // 8 ft away select the first end.
                    if (list21.ElementAt(0).DistanceTo(connector6.Origin) > list21.ElementAt(1).DistanceTo(connector6.Origin))
                    {
                        connector7 = list22.ElementAt(1);
                    }
                    else { connector7 = list22.ElementAt(0); };
                }



                //创建连接弯头代替水平段

                Autodesk.Revit.DB.Plumbing.Pipe p = create_pipe(diameterText, uiApp, new XYZ(connector6.Origin.X, connector6.Origin.Y, lc2.Curve.GetEndPoint(0).Z), connector6);
                // The pipe just made runs from connector6 straight up or down to the height of the
                // drain's first end, at connector6's own X and Y. The elbow then joins that pipe
                // to the drain where their axes cross.
                ConnectPipesByFitting(uiApp, drain, p);

                trans3.Commit();

                // Success is returned only after all four transactions have committed.
                return Autodesk.Revit.UI.Result.Succeeded;

            }
            catch (Exception ex)
            {
                // Any exception ends here, including a cancelled PickObject or a null connector.
                // The transaction it left open is rolled back, and the error is reported.
                messages = ex.Message;
                foreach (Autodesk.Revit.DB.Transaction t in new[] { trans, trans1, trans2, trans3 })
                {
                    if (t != null && t.GetStatus() == TransactionStatus.Started)
                    {
                        t.RollBack();
                    }
                }
                return Autodesk.Revit.UI.Result.Failed;
            }
        }
        /// <summary>
        /// 创建垂直管道
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="uiApp"></param>
        /// <param name="fixture"></param>
        /// <returns></returns>
        public static Autodesk.Revit.DB.Plumbing.Pipe create_straightPipe(string ss, Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.FamilyInstance fixture)
        {
            // The outlet search from Execute is repeated here into a local connector1, which hides
            // the field of the same name.
            FilteredElementCollector collector = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);


            Connector connector1 = null;
            ConnectorSetIterator ccnt = fixture.MEPModel.ConnectorManager.Connectors.ForwardIterator();
            while (ccnt.MoveNext())
            {
                Connector cct = ccnt.Current as Connector;
                if (cct.Direction == FlowDirectionType.Out)
                {
                    connector1 = cct;
                    Debug.Print(connector1.Origin.ToString());
                }

            }
            collector.OfClass(typeof(PipeType));

            // The collector is already filtered to pipe types, so p1 and pt below are the same
            // first element in collector order.
            PipeType p1 = collector.Cast<PipeType>().First();   //第一个管道类型

            Autodesk.Revit.DB.Plumbing.PipeType pt = collector.FirstElement() as Autodesk.Revit.DB.Plumbing.PipeType;    //获取管道类型
            // The start point is one foot below the outlet and the end point is the outlet, so the
            // pipe's curve rises from start to end.
            Autodesk.Revit.DB.Plumbing.Pipe pipe = uiApp.ActiveUIDocument.Document.Create.NewPipe(new XYZ(connector1.Origin.X, connector1.Origin.Y, connector1.Origin.Z - 1), connector1.Origin, pt);   //创建管道
            Autodesk.Revit.DB.Parameter para1 = pipe.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_DIAMETER_PARAM); //获取管径直径参数
            // The diameter is set from display text, the drain's value without its unit suffix, so
            // it is read in the document's display units.
            para1.SetValueString(ss);  //为管道直径赋值

            return pipe;

        }
        /// <summary>
        /// 创建水平管道
        /// </summary>
        /// <param name="ss"></param>
        /// <param name="uiApp"></param>
        /// <param name="pt"></param>
        /// <param name="connector1"></param>
        /// <returns></returns>
        public Autodesk.Revit.DB.Plumbing.Pipe create_pipe(string ss, Autodesk.Revit.UI.UIApplication uiApp, XYZ pt, Connector connector1)
        {

            // The pipe type is chosen as in create_straightPipe, the first one in collector order.
            FilteredElementCollector collector = new FilteredElementCollector(uiApp.ActiveUIDocument.Document);


            collector.OfClass(typeof(PipeType));
            PipeType p1 = collector.Cast<PipeType>().First();   //第一个管道类型

            Autodesk.Revit.DB.Plumbing.PipeType pt2 = collector.FirstElement() as Autodesk.Revit.DB.Plumbing.PipeType;    //获取管道类型
            // This NewPipe overload runs from a free point to an existing connector, so the new
            // pipe ends exactly at connector1's origin.
            Autodesk.Revit.DB.Plumbing.Pipe pipe2= uiApp.ActiveUIDocument.Document.Create.NewPipe(pt, connector1, pt2);   //创建管道
            Autodesk.Revit.DB.Parameter para2 = pipe2.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.RBS_PIPE_DIAMETER_PARAM); //获取管径直径参数
            // The same diameter text as the drain keeps the link pipe the drain's size.
            para2.SetValueString(ss);  //为管道直径赋值
            return pipe2;

        }
        /// <summary>
        /// 创建弯头连接垂直管与水平管
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="pipe1"></param>
        /// <param name="pipe2"></param>
        public void ConnectPipesByFitting(Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.Plumbing.Pipe pipe1, Autodesk.Revit.DB.Plumbing.Pipe pipe2)
        {
            // The method finds where the axes of the two pipes cross and fits an elbow between the
            // end of each pipe nearer that point.
            UIDocument uidoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = uiApp.ActiveUIDocument.Document;


            IList<XYZ> listpipe1 = new List<XYZ>();
            IList<Connector> listb = new List<Connector>();
            // Connectors and their origins are gathered in step so that each index matches between
            // listpipe1 and listb, and likewise for pipe2.
            ConnectorSetIterator cn1 = pipe1.ConnectorManager.Connectors.ForwardIterator();
            while (cn1.MoveNext())
            {
                Connector cnb = cn1.Current as Connector;
                listpipe1.Add(cnb.Origin);
                listb.Add(cnb);
            }
            IList<XYZ> listpipe2 = new List<XYZ>();
            IList<Connector> listc = new List<Connector>();
            ConnectorSetIterator cn2 = pipe2.ConnectorManager.Connectors.ForwardIterator();
            while (cn2.MoveNext())
            {
                Connector cnc = cn2.Current as Connector;
                listpipe2.Add(cnc.Origin);
                listc.Add(cnc);
            }


            LocationCurve p1 = pipe1.Location as LocationCurve;
            LocationCurve p2 = pipe2.Location as LocationCurve;
            // The endpoints are used as they are, so a pipe shorter than a foot, or off whole
            // feet, still gives its own axis.
            XYZ pt1 = p1.Curve.GetEndPoint(0);
            XYZ pt2 = p1.Curve.GetEndPoint(1);
            XYZ pt3 = p2.Curve.GetEndPoint(0);
            XYZ pt4 = p2.Curve.GetEndPoint(1);
            Line l1 = Line.get_Bound(pt1, pt2);
            Line l2 = Line.get_Bound(pt3, pt4);
            // Unbound axes let the crossing lie beyond the end of either pipe.
            l1.MakeUnbound();
            l2.MakeUnbound();
            IntersectionResultArray ira = new IntersectionResultArray();
            SetComparisonResult sr = l1.Intersect(l2, out ira);
            XYZ pts = null;
            if (SetComparisonResult.Disjoint != sr && !ira.IsEmpty)
            {
                pts = ira[0].XYZPoint;

            }
            if (pts == null)
            {
                System.Windows.Forms.MessageBox.Show("请确保竖直管和水平管在同一平面上！！", "提示");
            }
            //判断交点距离两个管的距离进行区分，交点距离近的连接管的连接器进行连接

            Connector connector3;
            // For example, if the crossing lies 0.2 ft from the first end and 5 ft from the
            // second, the first connector is chosen. On equal distances, the first connector is
            // taken.
            if (pts.DistanceTo(listpipe1.ElementAt(0)) > pts.DistanceTo(listpipe1.ElementAt(1)))
            {
                connector3 = listb.ElementAt(1);
            }
            else
            {
                connector3 = listb.ElementAt(0);
            }

            Connector connector4;
            if (pts.DistanceTo(listpipe2.ElementAt(0)) > pts.DistanceTo(listpipe2.ElementAt(1)))
            {
                connector4 = listc.ElementAt(1);
            }
            else
            {
                connector4 = listc.ElementAt(0);
            }

            FilteredElementCollector collector = new FilteredElementCollector(uidoc.Document);
            collector.OfClass(typeof(PipeType));
            PipeType pipetype = collector.Cast<PipeType>().First();   //第一个管道类型

            if (connector3 != null && connector4 != null)
            {
                // NewElbowFitting builds an elbow between the two chosen ends, one on each pipe.
                Doc.Create.NewElbowFitting(connector3, connector4);
            }
        }
        /// <summary>
        /// The method looks up the trap family in the document by exact name; if it is missing, it
        /// asks for an .rfa file and loads it. It returns the family's first symbol, or null when
        /// the family is neither present nor loaded, as when the dialog is cancelled. It runs
        /// inside Execute's first transaction, because LoadFamily changes the document.
        /// </summary>
        private FamilySymbol LoadSTrapFamilySymbol(Autodesk.Revit.UI.UIApplication application)
        {

            Document doc = application.ActiveUIDocument.Document;

            Family _family = null;
            FamilySymbol _familySymbol = null;
            string familyName = "PVC-U-S 型存水弯 - 承插 - 排水";
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> familyElements = collector.OfClass(typeof(Family)).ToElements();
            foreach (Element e in familyElements)
            {
                Family family = e as Family;
                if (family != null && family.Name == familyName)
                {
                    _family = family;
                    break;
                }
            }
            if (_family == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();   //获取程序集所在的地址
                // The start folder is the assembly path cut at its last backslash, which drops the
                // file name.
                string folder = assembly.Location.Remove(assembly.Location.LastIndexOf("\\"));


                // An empty result occurs when the path's only backslash is its first character,
                // and the drive root is used instead.
                if (string.IsNullOrEmpty(folder))
                {
                    folder = "c:\\";
                }
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.CheckPathExists = true;
                dialog.InitialDirectory = folder;
                dialog.Filter = "族文件 (*.rfa)|*.rfa";
                // Loading is tried only when the user confirms a file. Otherwise _family stays
                // null.
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    Family family = null;
                    TaskDialog.Show("Revit", "族文件已加载. 名字是 " + dialog.FileName);
                    // LoadFamily returns false when nothing is loaded. That leads to the second
                    // message, and _family stays null.
                    if (doc.LoadFamily(dialog.FileName, out family))
                    {
                        _family = family;
                        TaskDialog.Show("Revit", "族文件已加载. 名字是 " + family.Name);


                    }
                    else
                    {
                        TaskDialog.Show("Revit", "已经载入，不能再次加载此族文件.");
                    }

                }
            }

           
                if (_family != null)
                {
                    // Only the first symbol the family yields is taken. A family with no symbols
                    // leaves the result null.
                    foreach (FamilySymbol fs in _family.Symbols)
                    {
                        _familySymbol = fs;

                        break;
                    }
                }


            return _familySymbol;
        }
    }
}
