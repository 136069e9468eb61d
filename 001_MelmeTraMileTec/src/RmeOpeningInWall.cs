/*
 * Declares three enumerations for wall openings: the update triggers, the commands a user runs and
 * the actions a monitor runs; no logic lives here.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;


using MelmeTra.RvtCommon;
using MelmeTra.RvtCommon.core.DataBridge.Model;









namespace MelmeTra.MileTec
{
    public enum RmeUpdateType
    {
        /// <summary>
        /// As the first member it is value 0, the default of any unset field of this type.
        /// </summary>
        UnKnown,

        WallAdded,
        WallModified,
        MEPCurveAdded,
        MEPCurveModified,

        Deleted,
        UpdateAllTriggers
    };

    public enum RmeOpeningInWallUserExecuteType
    {
        UnKnown,

        CreateAll,          
        CreateActiveView,
        CreateSelectedWall,
        CreateSelectedMEPCurve,

        DeleteAll,       
        DeleteActiveView,        
    };


    public enum RmeOpeningInWallMonitorExecuteType
    {
        UnKnown,

        WallAddedOrModified,
        MEPCurveAddedOrModified,
        MEPCurveDeleted,        
    };

}
