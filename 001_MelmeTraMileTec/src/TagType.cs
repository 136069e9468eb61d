using System.Diagnostics.CodeAnalysis;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Electrical;

using MelmeTra.RvtCommon;
using MelmeTra.RvtCommon.core.DataBridge.Model;
using MelmeTra.RvtCommon.core.DataBridge.Model.Status;
using MelmeTra.RvtCommon.core;









namespace MelmeTra.MileTec
{
    /// <summary>
    /// Covers Wire and Conduit as well, which IsMEPCurve does not accept as MEP curves.
    /// </summary>
    public enum TagType
    {
        Duct,
        Pipe,
        Wire,
        Conduit,
        CableTray,
    };

}
