/*
 * Revit command that lets the user pick a chain of points, draws a detail line in the active view
 * between each consecutive pair, adds up the lines' lengths in millimetres, shows the total, and
 * then deletes every line it drew. SelectPoint supplies each pick, flattened to Z = 0, and returns
 * null when a pick is cancelled, which ends the loop. The loop fills two shared locals:
 * detailCurveIds, which the final transaction deletes, and the running lengths total.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;

namespace MelmeTra.MileTec
{
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]

    public class Length : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
        {

            UIApplication uiApp = data.Application;
            UIDocument uiDoc = data.Application.ActiveUIDocument;
            Document doc = uiApp.ActiveUIDocument.Document;
            System.Collections.Generic.ICollection<ElementId> detailCurveIds = new System.Collections.Generic.List<ElementId>();
            double lengths = 0;
            try

            {
                XYZ startPoint = null, endPoint = null;

                // After the first segment, the previous end point becomes the next start point, so
                // each new segment needs only one pick. For example, picks A, B and C followed by
                // Esc draw AB and BC, and the total is |AB| + |BC|.
                while (true)
                {
                    // startPoint is null only before the first successful pick. If that first pick
                    // is cancelled, no end point is requested, endPoint stays null, and the loop
                    // exits.
                    if (startPoint == null)
                        startPoint = SelectPoint(uiDoc);
                    if (startPoint != null)
                        endPoint = SelectPoint(uiDoc);

                    // A null end point means a pick (the first or a later one) was cancelled,
                    // which ends the loop.
                    if (endPoint == null)
                    {
                        break;
                    }

                    // Disposing a transaction that did not commit (the line could not be drawn)
                    // rolls it back, so the lines drawn so far can still be deleted below.
                    using (Transaction trans = new Transaction(uiDoc.Document, "创建路径"))
                    {
                        trans.Start();
                        //创建线并且添加到文档中
                        Autodesk.Revit.DB.Curve curve = doc.Application.Create.NewLine(startPoint, endPoint, true);

                        Autodesk.Revit.DB.View acview = data.Application.ActiveUIDocument.Document.ActiveView;
                        Autodesk.Revit.DB.DetailCurve detailCurve = doc.Create.NewDetailCurve(acview, curve);
                        detailCurveIds.Add(detailCurve.Id);

                        trans.Commit();
                        startPoint = endPoint;
                        endPoint = null;
                        // Adds the length in millimetres, from the parameter's value in internal
                        // feet, whatever the project's display units and formatting.
                        lengths = lengths + detailCurve.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() / MelmeTra.RvtCommon.ProjectConst.MilliMeter2Foot;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            MessageBox.Show("路径长度为：" + lengths);
            // The detail lines serve only as on-screen feedback while picking. Deleting them in
            // this transaction means the command leaves only the message box behind.
            Transaction trans1 = new Transaction(uiDoc.Document, "创建路径");
            trans1.Start();
            doc.Delete(detailCurveIds);
            trans1.Commit();


            return Result.Succeeded;
        }

        #region 选点

        private XYZ SelectPoint(UIDocument uiDoc)
        {
            XYZ point = null;
            // The bare catch turns a cancel, or any other failure of PickPoint, into a null
            // return.
            try
            {
                Autodesk.Revit.UI.Selection.ObjectSnapTypes snapTypes = Autodesk.Revit.UI.Selection.ObjectSnapTypes.Endpoints | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Midpoints | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Nearest | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Intersections | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Perpendicular | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Tangents | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Quadrants | Autodesk.Revit.UI.Selection.ObjectSnapTypes.Points;
                point = uiDoc.Selection.PickPoint(snapTypes, "请选择一个点！");
                // Forcing Z to 0 makes every segment a plan distance, so differences in elevation
                // between snapped points do not count toward the length.
                point = new XYZ(point.X, point.Y, 0);
            }
            catch
            {
                //点击右键或者Esc键取消操作
            }
            return point;
        }
        #endregion
    }
}
