/*
 * Decides whether a Revit element counts as an MEP curve, using stateless type tests only.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using MelmeTra.RvtCommon;
using MelmeTra.RvtCommon.core.DataBridge.Model.Status;
using MelmeTra.RvtCommon.core.DataBridge.Model;




namespace MelmeTra.MileTec
{
    public class RmeMEPCurve
    {

        public static bool IsMEPCurve(Element element)
        {
            // Only ducts, pipes and cable trays pass; wires, conduits and null return false.
            return ((element is Duct)
                    || (element is Pipe)
                    || (element is CableTray));
        }
    }
}
