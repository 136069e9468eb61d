/*
 * Builds small MEP test layouts in the active Revit document from a choice made in a task dialog.
 * Execute stores the application and document in fields, offers four options, and when one is
 * chosen it runs a single transaction that first draws a wall. It then either places a sprinkler
 * with a vertical pipe, or lays out ducts that meet at one point and joins them with an elbow, tee
 * or cross fitting. CreateWall reads the stored fields, so Execute must have set them and a
 * transaction must be open. LoadPTrapFamilySymbol finds a family by name or loads one the user
 * picks, in a transaction of its own.
 */
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// 临时测试工具
    /// </summary>

    public class RmeTestOnly
    {
        /// <summary>
        /// Set only by Execute; CreateWall and LoadPTrapFamilySymbol read them through the
        /// properties below, so they hold null until Execute has run.
        /// </summary>
        private Autodesk.Revit.DB.Document _document;
        private Autodesk.Revit.ApplicationServices.Application _application;

        private Autodesk.Revit.ApplicationServices.Application RmeApplication
        {
            get
            {
                return _application;
            }
        }

        private Autodesk.Revit.DB.Document RmeDocument
        {
            get
            {
                return _document;
            }
        }

        /// <summary>
        /// Entry point of the command. It reports Succeeded, also when the dialog is closed, and
        /// Failed with the error when a creation step throws.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {

            _application = commandData.Application.Application;
            _document = commandData.Application.ActiveUIDocument.Document;

            // Four command links map to the four layouts: elbow, tee, cross and sprinkler
            // connection; Close is the default and runs nothing.
            Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog("Link");
                mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink1, "弯头");
                mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink2, "T型三通");
                mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink3, "四通");
                mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink4, "喷淋头连接");
                mainDialog.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Close;
                mainDialog.DefaultButton = Autodesk.Revit.UI.TaskDialogResult.Close;

            Autodesk.Revit.UI.TaskDialogResult type= mainDialog.Show();
            if (type != Autodesk.Revit.UI.TaskDialogResult.Close)
            {
                // The same active document that was stored in _document, so CreateWall and the
                // code below work on one document inside this one transaction.
                Autodesk.Revit.DB.Document revitDoc = commandData.Application.ActiveUIDocument.Document;
                using (Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction(revitDoc, "MelmeTra_RmeTest"))

                {
                    try
                    {
                        t.Start();
                        // The wall is built for every option, before any MEP element, and shares
                        // the transaction with them.
                        CreateWall();
                        if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink4)//喷淋头连接
                        {//根据族草图.rfa测试得出 Spriklers连接件 loc（0，0，0）この位置に　リンク先の鋼管端部 できる loc（0，0，10）　位置　鋼管
                            // Stays null unless a type in the sprinkler category is found below.
                            FamilySymbol sprinklerSymbol = null;
                            FilteredElementCollector coll = new FilteredElementCollector(revitDoc);
                            ICollection<Autodesk.Revit.DB.Element> list = coll.OfCategory(BuiltInCategory.OST_Sprinklers).ToElements();
                            //查找「喷淋头」family symbol
                            foreach (Element elem in list)
                            {
                                // The collector also returns placed sprinkler instances; the cast
                                // gives null for those, so only a family type can be chosen, and
                                // the loop stops at the first one.
                                FamilySymbol symbol = elem as FamilySymbol;// as　キャスト
                                if (symbol != null && symbol.Category != null)
                                {
                                    sprinklerSymbol = symbol;
                                    break;
                                }
                            }
                           
                            Connector conn = null;
                            // The sprinkler goes at the origin, the point the connector location
                            // noted above was measured from.
                            Autodesk.Revit.DB.FamilyInstance ins = revitDoc.Create.NewFamilyInstance(new XYZ(0, 0, 0), sprinklerSymbol, StructuralType.NonStructural);
                            if (ins != null && ins.MEPModel != null)
                            {
                                // There is no break, so when the family has several end
                                // connectors, the one enumerated last is used.
                                foreach (Connector c in ins.MEPModel.ConnectorManager.Connectors)
                                {
                                    if (c.ConnectorType != ConnectorType.Curve)
                                    {
                                        conn = c;
                                    }
                                }
                            }
                            FilteredElementCollector c2 = new FilteredElementCollector(revitDoc);
                            c2.OfClass(typeof(Autodesk.Revit.DB.Plumbing.PipeType));
                            // The first pipe type in the document is used; if there is none, the
                            // sprinkler stays in place without a pipe.
                            Autodesk.Revit.DB.Plumbing.PipeType pipeType = c2.FirstElement() as Autodesk.Revit.DB.Plumbing.PipeType;
                            if (pipeType != null)
                            {
                                XYZ end = new XYZ(0, 0, 10);
                                // The pipe runs from the sprinkler connector to (0,0,10), 10 units
                                // straight up the Z axis.
                                revitDoc.Create.NewPipe(end, conn, pipeType);  //新建管道(终点,连接件,　管道类型)
                               
                            }
                        }

                        
                       else   //弯头　T型三通　四通
                        {

                        // The first duct type in the document is used for every duct of the
                        // layout.
                        Autodesk.Revit.DB.FilteredElementCollector coll = new Autodesk.Revit.DB.FilteredElementCollector(revitDoc);
                        coll.OfClass(typeof(Autodesk.Revit.DB.Mechanical.DuctType));
                        Autodesk.Revit.DB.Mechanical.DuctType ductType = coll.FirstElement() as Autodesk.Revit.DB.Mechanical.DuctType;

                        //创建风管
                        double width = 0.0;   //属性を設定する際に使用（今の時点では不使用）
                        Autodesk.Revit.DB.Connector connector1 = null;
                        Autodesk.Revit.DB.Connector connector2 = null;
                        Autodesk.Revit.DB.Connector connector3 = null;
                        Autodesk.Revit.DB.Connector connector4 = null;
                        Autodesk.Revit.DB.Mechanical.Duct duct1 = null;
                        Autodesk.Revit.DB.Mechanical.Duct duct2 = null;
                        Autodesk.Revit.DB.Mechanical.Duct duct3 = null;
                        Autodesk.Revit.DB.Mechanical.Duct duct4 = null;
                        // With width at 0 all ducts meet at (10,0,0): duct1 runs (0,0,0)-(10,0,0),
                        // duct2 (10,0,0)-(10,10,0), duct3 (10,0,0)-(20,0,0) and duct4
                        // (10,0,0)-(10,-10,0); a nonzero width would open a gap of that size at
                        // the junction.
                        XYZ startPoint1 = new XYZ(0, 0, 0);
                        XYZ endPoint1 = new XYZ(0 + 10 * 1, 0, 0);
                        duct1 = revitDoc.Create.NewDuct(startPoint1, endPoint1, ductType);
                        XYZ startPoint2 = new XYZ(0 + 10 * 1 + width * 1, width * 1, 0);//第1个duct和第二个duct的间隔　宽度
                        XYZ endPoint2 = new XYZ(0 + 10 * 1 + width * 1, 10 * 1, 0);
                        duct2 = revitDoc.Create.NewDuct(startPoint2, endPoint2, ductType);
                        XYZ startPoint3 = new XYZ(0 + 10 * 1 + 2 * width, 0, 0);
                        XYZ endPoint3 = new XYZ(0 + 10 * 1 + 10 * 1 + 2 * width, 0, 0);

                        // The third duct, continuing along X, is only needed for the tee and the
                        // cross.
                        if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink2 || type == Autodesk.Revit.UI.TaskDialogResult.CommandLink3)
                        {
                            duct3 = revitDoc.Create.NewDuct(startPoint3, endPoint3, ductType);
                        }
                        XYZ startPoint4 = new XYZ(0 + 10 * 1 + width * 1, -1 * width, 0);
                        XYZ endPoint4 = new XYZ(0 + 10 * 1 + width * 1, -1 * 10, 0);


                        // The fourth duct, pointing along -Y, is only needed for the cross.
                        if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink3)
                        {
                            duct4 = revitDoc.Create.NewDuct(startPoint4, endPoint4, ductType);
                        }
                        //取得风管的ｘ面上面的ｘconnector
                        if (duct1 != null)
                        {
                            // Only end connectors are kept, and only the one at the junction end
                            // of each duct: the end point for duct1 and the start point for the
                            // others. IsAlmostEqualTo compares within a tolerance, so small
                            // rounding in the connector origin still matches.
                            foreach (Autodesk.Revit.DB.Connector cn in duct1.ConnectorManager.Connectors)
                            {
                                if (cn.ConnectorType != ConnectorType.Curve)
                                {
                                    if (cn.Origin.IsAlmostEqualTo(endPoint1))
                                    {
                                        connector1 = cn;
                                    }
                                }
                            }
                        }

                        if (duct2 != null)
                        {
                            foreach (Autodesk.Revit.DB.Connector cn in duct2.ConnectorManager.Connectors)
                            {
                                if (cn.ConnectorType != ConnectorType.Curve)
                                {
                                    if (cn.Origin.IsAlmostEqualTo(startPoint2))
                                    {
                                        connector2 = cn;
                                    }
                                }
                            }
                        }

                        if (duct3 != null)
                        {
                            foreach (Autodesk.Revit.DB.Connector cn in duct3.ConnectorManager.Connectors)
                            {
                                if (cn.ConnectorType != ConnectorType.Curve)
                                {
                                    if (cn.Origin.IsAlmostEqualTo(startPoint3))
                                    {
                                        connector3 = cn;
                                    }
                                }
                            }
                        }

                        if (duct4 != null)
                        {
                            foreach (Autodesk.Revit.DB.Connector cn in duct4.ConnectorManager.Connectors)
                            {
                                if (cn.ConnectorType != ConnectorType.Curve)
                                {
                                    if (cn.Origin.IsAlmostEqualTo(startPoint4))
                                    {
                                        connector4 = cn;
                                    }
                                }
                            }
                        }
                        if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink1)//弯头
                        {
                            // When a connector was not found the fitting is skipped silently, and
                            // the ducts stay unjoined.
                            if (connector1 != null && connector2 != null)
                            {
                                revitDoc.Create.NewElbowFitting(connector1, connector2);
                            }
                        }
                        else if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink2)//T型三通
                        {
                            if (connector1 != null && connector2 != null && connector3 != null)
                            {
                                // connector1 and connector3 lie on one line along X and form the
                                // main run; connector2 along +Y is passed last as the branch.
                                revitDoc.Create.NewTeeFitting(connector1, connector3, connector2);
                            }
                        }
                        else if (type == Autodesk.Revit.UI.TaskDialogResult.CommandLink3)//四通
                        {
                            if (connector1 != null && connector2 != null && connector3 != null && connector4 != null)
                            {

                                // The two collinear pairs go in order: connector1 and connector3
                                // along X, then connector2 and connector4 along Y.
                                revitDoc.Create.NewCrossFitting(connector1, connector3, connector2, connector4);

                            }
                        }

                        }


                    }

                    catch (System.Exception ex)
                    {
                        // The text goes back to Revit through the ref parameter together with the
                        // Failed result.
                        message = ex.Message;
                        return Autodesk.Revit.UI.Result.Failed;
                    }

                    finally
                    {
                        // The commit runs whether or not a step above threw; after an exception
                        // the command reports Failed, and Revit undoes what was created.
                        t.Commit();
                    }
                }


            }
            // Reached when the dialog is closed, or when the transaction block finished without an
            // exception.
            return Autodesk.Revit.UI.Result.Succeeded;
        }


        /// <summary>
        /// 创建墙
        /// </summary>

        private void CreateWall()
        {
            // A 100-unit bound line along X from the origin, under the duct layout, which reaches
            // x = 20 at most.
            Autodesk.Revit.DB.Line line = RmeApplication.Create.NewLine(new XYZ(0.0, 0.0, 0.0), new XYZ(100.0, 0.0, 0.0), true);
            FilteredElementCollector coll = new FilteredElementCollector(RmeDocument);
            // The first level the collector returns hosts the wall; if the document has none,
            // level.Id throws and Execute's catch reports the message.
            Autodesk.Revit.DB.Element elem = coll.OfClass(typeof(Level)).FirstElement();

            Level level = elem as Level;
            // The false argument makes the wall non-structural.
            Autodesk.Revit.DB.Wall.Create(
            RmeDocument,
            line,
            level.Id,
            false
            );
        }

        /// <summary>
        /// Opens its own transaction, so it has to be called while no other transaction is open on
        /// the document.
        /// </summary>
        private void LoadPTrapFamilySymbol()
        {
            Family loadFamily = null;
            string familyName = "PVC-U-P 型存水弯- 承插 - 排水";
            FilteredElementCollector coll = new FilteredElementCollector(RmeDocument);
            // The family name has to match exactly; the first match ends the search.
            IList<Element> list = coll.OfClass(typeof(Family)).ToElements();
            foreach (Element e in list)
            {
                Family f = e as Family;
                if (f != null && f.Name == familyName)
                {
                    loadFamily = f;
                    break;
                }
            }
            if (loadFamily == null)
            {
                // Only when the family is not in the document yet is the user asked for an .rfa
                // file; cancelling the dialog leaves loadFamily null.
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.CheckPathExists = true;
                // set filter for binary Revit family files (.rfa)
                openFileDialog.Filter = "族文件 (*.rfa)|*.rfa";

                if (System.Windows.Forms.DialogResult.OK == openFileDialog.ShowDialog())
                {
                    // Disposing the transaction rolls it back when loading throws.
                    using (Transaction T = new Transaction(RmeDocument, "charu"))
                    {
                        T.Start();
                        Family family = null;
                        // LoadFamily returns false when the family is already in the document,
                        // which is what the second message reports.
                        if (RmeDocument.LoadFamily(openFileDialog.FileName, out family))
                        {
                            loadFamily = family;
                            Autodesk.Revit.UI.TaskDialog.Show("Revit", "族文件已加载. 名字是 " + family.Name);
                        }
                        else
                        {
                            Autodesk.Revit.UI.TaskDialog.Show("Revit", "已经载入，不能再次加载此族文件.");
                        }
                        // The transaction is committed in both branches.
                        T.Commit();
                    }

                }
            }
            if (loadFamily != null)
            {
                foreach (FamilySymbol familySymbol in loadFamily.Symbols)
                {
                    break;
                }
            }
        }


    }
}
