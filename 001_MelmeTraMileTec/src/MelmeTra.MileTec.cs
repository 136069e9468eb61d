/*
 * Provides two Revit external commands, each managing its own transaction. The first has the user
 * drag a box in the active view and enter a height in a dialog. It then creates an isometric 3D
 * view whose section box covers the dragged plan extent, from the active view's level elevation up
 * to that height, and switches to the new view. The second lets the user pick an .rfa file,
 * starting in the "Imperial Library" path or the C drive root, loads it, and reports the outcome
 * in a task dialog.
 */
namespace MelmeTra.MileTec
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;          

    // 局部剖视图
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class RmeViewSection : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            Autodesk.Revit.UI.UIApplication uiApp = commandData.Application;

            Autodesk.Revit.UI.UIDocument uDocument = uiApp.ActiveUIDocument;

            Document doc = uDocument.Document;

            // Stays null unless the dialog returns OK and the view is created, which decides later
            // whether the active view is switched.
            View3D v3D = null;//新剖视图名

            Transaction transaction = new Transaction(doc, "局部剖视图");

            try
            {
                transaction.Start();
                // 框选的边界范围
                Autodesk.Revit.UI.Selection.PickedBox pickedBox = uDocument.Selection.PickBox(Autodesk.Revit.UI.Selection.PickBoxStyle.Directional);                          

                frm_ViewSection frm1 = new frm_ViewSection();

                frm1.ShowDialog();

                if (frm1.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    frm1.Close();
                }

                if (frm1.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    BoundingBoxXYZ myBox = new BoundingBoxXYZ();

                    Autodesk.Revit.DB.Level buildLevel = doc.ActiveView.GenLevel;

                    double X_max = 0, Y_max = 0, X_min = 0, Y_min = 0;//X最大值,X最小值

                    // Sorts the corners into minimum and maximum per axis; for example, dragging
                    // from X=10 to X=2 gives Max.X=2 and Min.X=10, so X_min becomes 2 and X_max
                    // becomes 10.
                    if (pickedBox.Max.X < pickedBox.Min.X)
                    {
                        X_min = pickedBox.Max.X;
                        X_max = pickedBox.Min.X;
                    }
                    if (pickedBox.Max.X > pickedBox.Min.X)
                    {
                        X_max = pickedBox.Max.X;
                        X_min = pickedBox.Min.X;
                    }

                    if (pickedBox.Max.Y < pickedBox.Min.Y)
                    {
                        Y_min = pickedBox.Max.Y;
                        Y_max = pickedBox.Min.Y;
                    }
                    if (pickedBox.Max.Y > pickedBox.Min.Y)
                    {
                        Y_max = pickedBox.Max.Y;
                        Y_min = pickedBox.Min.Y;
                    }

                    // The dialog height is scaled by Meter2Foot before being added to the
                    // elevation; Revit's internal lengths are in feet. If the value cannot be
                    // converted, the exception reaches the catch, which shows the message and
                    // returns Failed.
                    myBox.Max = new XYZ(X_max, Y_max, buildLevel.Elevation + MelmeTra.RvtCommon.ProjectConst.Meter2Foot * Convert.ToDouble(frm1.HeightVal));
                    myBox.Min = new XYZ(X_min, Y_min, buildLevel.Elevation);// buildLevel.Elevation= 建筑基面标高
                    if (myBox == null)
                    {
                        throw new Exception("No BoundingBoxXYZ instance found.");
                    }
                    //向量
                    XYZ viewDirection = new XYZ(-1, 1, -1);

                    // Holds an invalid id until the loop finds a family type; the first
                    // ViewFamilyType whose family is ThreeDimensional is used.
                    ElementId id = new ElementId(-1);

                    IList<Element> allViewFamilyTypes = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).ToElements();

                    foreach (Element viewFamilyType in allViewFamilyTypes)
                    {
                        ViewFamilyType aFamilyType = viewFamilyType as ViewFamilyType;
                        if (null != aFamilyType && ViewFamily.ThreeDimensional == aFamilyType.ViewFamily)
                        {
                            id = viewFamilyType.Id;
                            break;
                        }
                    }

                    v3D = View3D.CreateIsometric(doc, id);

                    // Setting the section box crops the new isometric view to the picked plan area
                    // and the level-to-height range.
                    v3D.SectionBox = myBox;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return Result.Failed;
            }
            finally
            {
                // The commit runs on every path; when the catch has returned Failed, Revit undoes
                // it.
                transaction.Commit();
            }

            // The view is activated only after the transaction has been committed in the finally
            // block, because Revit does not allow changing the active view while a transaction is
            // open.
            if (v3D != null)
            {
                uDocument.ActiveView = v3D;
            }
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// 导入族文件
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual), Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class LoadFamily : IExternalCommand
    {
        /// <summary>
        /// 导入族方法
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData,
          ref string message, ElementSet elements)
        {
            UIApplication app = commandData.Application;
            UIDocument uidoc = app.ActiveUIDocument;
            Document doc = uidoc.Document;

            string relativeFamilyPath = "";
            // When the key is absent, the out value is left null, and the check below replaces
            // null or empty with the C drive root.
            app.Application.GetLibraryPaths().TryGetValue("Imperial Library", out relativeFamilyPath);

            //如果没有添加到库文件路径，则用C盘根目录
            if (string.IsNullOrEmpty(relativeFamilyPath))
            {
                relativeFamilyPath = @"c:\";
            }

            //创建族文件打开选择框
            System.Windows.Forms.OpenFileDialog openFileDlg = new System.Windows.Forms.OpenFileDialog();

            //设置打开的文件是否已存在
            openFileDlg.CheckPathExists = true;
            //设置族文件打开初始路径
            openFileDlg.InitialDirectory = relativeFamilyPath;
            //设置族文件打开过滤器
            openFileDlg.Filter = "族文件 (*.rfa)|*.rfa";

            // A cancelled file dialog skips loading entirely and the command still returns
            // Succeeded.
            if (System.Windows.Forms.DialogResult.OK == openFileDlg.ShowDialog())
            {
                Family loadedfamily = null;
                // Loading changes the document, so it runs in a transaction of its own.
                Transaction trans = new Transaction(doc, "载入族");
                trans.Start();

                //加载族文件并返回族
                if (doc.LoadFamily(openFileDlg.FileName, out loadedfamily))
                {
                    //获取已加载族文件名
                    string familyName = loadedfamily.Name;
                    TaskDialog.Show("Revit", "族文件已加载. 名字是 " + familyName);
                }
                else//族已经存在
                {
                    TaskDialog.Show("Revit", "已经载入，不能再次加载此族文件.");
                }
                // Commits on both branches, including when nothing was loaded.
                trans.Commit();
            }
            return Result.Succeeded;

        }
    }
}
