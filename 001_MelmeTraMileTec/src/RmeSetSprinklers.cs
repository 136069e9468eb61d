/*
 * Places sprinkler heads on a grid over a room the user picks. After the pick, a dialog supplies
 * the grid spacing (DisPoVal), the inset from the room's bounding-box edges (DisVal) and the
 * mounting height (HiVal), all in millimetres. The command walks rows down from the box's top edge
 * and columns right from its left edge. At each grid point that lies inside the room, it creates
 * an instance of the project's first sprinkler type.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MelmeTra.RvtCommon;
namespace MelmeTra.MileTec
{
    [Autodesk.Revit.Attributes.TransactionAttribute(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class RmeSetSprinklers:Autodesk.Revit.UI.IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiApp.ActiveUIDocument.Document;
            Selection sel = uiApp.ActiveUIDocument.Selection;
            // The transaction is committed in finally even on error or cancel, so any sprinklers
            // placed before a caught error are kept; on cancel Revit undoes it.
            Transaction transaction = new Transaction(doc, "布置喷淋头");
            try
            {
                transaction.Start();

            MessageBox.Show("请选择一个房间");
            Room room = doc.GetElement(sel.PickObject(ObjectType.Element, "room")) as Room;
            // The null-conditional operators let a non-room pick reach the null check below
            // instead of throwing here; roomXYZ supplies only the height for the sprinklers.
            LocationPoint roomLocation = room?.Location as LocationPoint;
            XYZ roomXYZ = roomLocation?.Point;

            // If the pick is not a room, room is null, and this check reports it.
            if (null == room)
            {
                MessageBox.Show("没有选择房间");
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            
            // The box is taken in the active view, and only its Min and Max bound the grid; the
            // room's real outline is tested per point with IsPointInRoom.
            BoundingBoxXYZ boundingBoxXYZ = room.get_BoundingBox(doc.ActiveView);
            if (!boundingBoxXYZ.Enabled)
            {
                boundingBoxXYZ.Enabled = true;
            }
            if (!boundingBoxXYZ.Enabled)
            {
                MessageBox.Show("没有选择房间");
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            XYZ max = boundingBoxXYZ.Max;
            XYZ min = boundingBoxXYZ.Min;

            // The using block disposes the dialog on every exit path, including the early returns.
            using (FrmDlg dlg = new FrmDlg())
            {
            dlg.ShowDialog();
            if (dlg.DialogResult == DialogResult.Cancel)
            {
                dlg.Close();
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            
            if (dlg.DialogResult == DialogResult.OK)
            {
                FilteredElementCollector collector = new FilteredElementCollector(uiDoc.Document);
                collector.OfCategory(BuiltInCategory.OST_Sprinklers).OfClass(typeof(FamilySymbol));
                FamilySymbol sprinklerType = null;
                // Only the first sprinkler type is used.
                foreach (Element e in collector)
                {                  
                    sprinklerType = e as FamilySymbol;
                    break;
                }
                double k = 0;
                // Both loops step by DisPoVal from mm to feet across the room's bounding box, so a
                // spacing that is not positive would never end them.
                if (System.Convert.ToDouble(dlg.DisPoVal) <= 0)
                {
                    MessageBox.Show("喷头间距必须大于0");
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
                // k is the distance down from the box's top edge and j the distance right from its
                // left edge, and each point is then moved in by DisVal on both axes. With DisVal 1
                // ft, spacing 3 ft and a box from X = 0 to 7, j takes 0, 3 and 6, giving X = 1, 4
                // and 7.
                for (k = 0; k < max.Y - min.Y; )
                {
                    double j = 0;
                    for (j = 0; j < max.X - min.X; )
                    {
                        XYZ xyz = new XYZ(min.X + j+ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal), max.Y - k -ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal), roomXYZ.Z + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.HiVal));
                        // A point is kept only if it is inside the room, more than DisVal above
                        // the box's bottom edge and more than DisVal left of its right edge, so in
                        // that example X = 7 is dropped.
                        if (room.IsPointInRoom(xyz)&& xyz.Y > min.Y + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) && xyz.X < max.X - ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal))
                        {
                            FamilyInstance instance = uiDoc.Document.Create.NewFamilyInstance(xyz, sprinklerType
                            , Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                            // The offset parameter is also set to HiVal, in feet, after the
                            // instance is created.
                            instance.get_Parameter(BuiltInParameter.RBS_OFFSET_PARAM).Set(ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.HiVal));
                        }  

                        if (xyz.Y > min.Y + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) && xyz.X < max.X - ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal)
                            && xyz.Y - min.Y > ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) / 2 && max.X - xyz.X > ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) / 2
                            && max.X - xyz.X < ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) && xyz.Y - min.Y < ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal))
                        { 
                                XYZ xyz1 = new XYZ(min.X - ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal) / 2, max.Y - k - ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisVal), roomXYZ.Z + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.HiVal));
                                uiDoc.Document.Create.NewFamilyInstance(xyz1, sprinklerType
                                , Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        }
                        j = j + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisPoVal);

                    }
                    k = k + ProjectConst.MilliMeter2Foot * System.Convert.ToDouble(dlg.DisPoVal);
                }

            }
            }
            }
            catch
            { 
                // Any exception lands here, including the one PickObject throws when the pick is
                // aborted and one from creating an instance when no sprinkler type was found; the
                // message is shown and the command still returns Succeeded.
                MessageBox.Show("操作有误请从新运行命令");
                
            }
            finally
            {
                transaction.Commit();

            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
