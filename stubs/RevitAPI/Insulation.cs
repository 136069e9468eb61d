// Stand-in for Revit's API (RevitAPI.dll): pipe and duct insulation types, and pipe insulation on a
// pipe, flex pipe or pipe fitting/accessory. The host's RBS_REFERENCE_INSULATION_THICKNESS reads
// the thickness of the insulation on it (0 when none); insulation is deleted with its host.
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public abstract class InsulationLiningBase : Element
    {
        internal ElementId HostId = ElementId.InvalidElementId;
        internal double ThicknessValue;
        public ElementId HostElementId => HostId;
        public double Thickness => ThicknessValue;
        internal override ElementId DependsOn => HostId;
        internal override void Read(XElement x)
        {
            base.Read(x);
            HostId = new ElementId((int)x.Attribute("host"));
            ThicknessValue = (double)x.Attribute("thickness") / Units.MillimetresPerFoot;
        }
        internal override XElement Write()
        {
            XElement x = base.Write();
            x.SetAttributeValue("host", HostId.IntegerValue);
            x.SetAttributeValue("thickness", System.Math.Round(ThicknessValue * Units.MillimetresPerFoot, 6));
            return x;
        }
    }

    public partial class Element
    {
        internal const string InsulationParameter = "RBS_REFERENCE_INSULATION_THICKNESS";
        /// <summary>Pipes, flex pipes and pipe fittings/accessories can be insulated and carry the thickness parameter.</summary>
        internal bool TakesPipeInsulation =>
            this is Pipe || this is FlexPipe || (this is FamilyInstance && (Category?.BuiltIn == BuiltInCategory.OST_PipeFitting || Category?.BuiltIn == BuiltInCategory.OST_PipeAccessory));
        internal double InsulationThickness =>
            Document?.Elements.Values.OfType<InsulationLiningBase>().FirstOrDefault(i => i.HostId == Id)?.ThicknessValue ?? 0;
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeInsulationType : ElementType { }

    public class PipeInsulation : InsulationLiningBase
    {
        internal override BuiltInCategory DefaultCategory => BuiltInCategory.OST_PipeInsulations;

        /// <summary>Insulation of the given type and thickness (feet) on a pipe, flex pipe or pipe fitting that has none yet.</summary>
        public static PipeInsulation Create(Document document, ElementId pipeOrContentElementId, ElementId pipeInsulationTypeId, double Thickness)
        {
            Element host = document.GetElement(pipeOrContentElementId);
            if (host == null || !host.TakesPipeInsulation || host.InsulationThickness != 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element can't be insulated or is insulated already.");
            if (!(document.GetElement(pipeInsulationTypeId) is PipeInsulationType))
                throw new Autodesk.Revit.Exceptions.ArgumentException("pipeInsulationTypeId is not a pipe insulation type.");
            if (!(Thickness > 0)) throw new Autodesk.Revit.Exceptions.ArgumentException("The thickness must be positive.");
            PipeInsulation p = new PipeInsulation { HostId = host.Id, ThicknessValue = Thickness, TypeIdValue = pipeInsulationTypeId, LevelId = host.LevelId };
            return document.AddElement(p);
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctInsulationType : ElementType { }
}
