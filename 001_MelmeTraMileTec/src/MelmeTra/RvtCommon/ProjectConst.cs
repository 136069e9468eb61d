namespace MelmeTra.RvtCommon
{
    /// <summary>
    /// Unit factors to Revit's internal unit, the foot.
    /// </summary>
    public static class ProjectConst
    {
        public const double Meter2Foot = 1 / 0.3048;
        public const double MilliMeter2Foot = 1 / 304.8;
    }
}

namespace MelmeTra.RvtCommon.core { }
namespace MelmeTra.RvtCommon.core.DataBridge.Model { }
namespace MelmeTra.RvtCommon.core.DataBridge.Model.Status { }
