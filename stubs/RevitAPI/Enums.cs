// Stand-in for Revit's API (RevitAPI.dll): the built-in categories and parameters the add-in
// names, attributes and exceptions. Values are the stand-in's own.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Levels = -2000100, OST_Views, OST_ProjectInformation, OST_Lines, OST_Walls, OST_Rooms,
        OST_PipeCurves, OST_FlexPipeCurves, OST_PipeFitting, OST_PipeAccessory, OST_PipeInsulations,
        OST_DuctCurves, OST_DuctFitting, OST_DuctInsulations, OST_CableTray, OST_CableTrayFitting,
        OST_Conduit, OST_Wire, OST_Sprinklers, OST_PlumbingFixtures, OST_MechanicalEquipment,
        OST_SWallRectOpening, OST_GenericModel,
        OST_PipeTags, OST_DuctTags, OST_CableTrayTags, OST_ConduitTags, OST_ElectricalCircuitTags, OST_WireTags,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        LEVEL_ELEV = -1000100, PROJECT_NAME, CURVE_ELEM_LENGTH,
        RBS_PIPE_DIAMETER_PARAM, RBS_CURVE_DIAMETER_PARAM, RBS_CURVE_WIDTH_PARAM, RBS_CURVE_HEIGHT_PARAM,
        RBS_CABLETRAY_WIDTH_PARAM, RBS_CABLETRAY_HEIGHT_PARAM, RBS_CONDUIT_DIAMETER_PARAM,
        RBS_OFFSET_PARAM, RBS_REFERENCE_INSULATION_THICKNESS,
        WALL_USER_HEIGHT_PARAM, WALL_BASE_OFFSET, WALL_ATTR_WIDTH_PARAM,
    }

    /// <summary>What Revit passes to a picked element: its id and the point picked on it.</summary>
    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; internal set; }
    }
}

namespace Autodesk.Revit.Attributes
{
    using System;
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        /// <summary>
        /// The mode is dropped here, while Revit's attribute keeps it in a Mode property.
        /// </summary>
        public JournalingAttribute(JournalingMode mode) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException { public ApplicationException(string m) : base(m) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException(string m) : base(m) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
    public class ArgumentException : ApplicationException { public ArgumentException(string m) : base(m) { } }
    public class ArgumentNullException : ArgumentException { public ArgumentNullException(string m) : base(m) { } }
    public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string m) : base(m) { } }
    /// <summary>Thrown by a pick that the user cancels (Esc; in the stand-in's terminal, an empty answer).</summary>
    public class OperationCanceledException : ApplicationException { public OperationCanceledException(string m) : base(m) { } }
}
