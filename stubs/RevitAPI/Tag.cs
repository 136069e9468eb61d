// Stand-in for Revit's API (RevitAPI.dll): tags of elements in a view. A tag lies in its view at
// its head point, has a tag type (a family symbol of a *Tags category) and is deleted with the
// element it tags; the model file keeps it as <IndependentTag view="" tagged="" head="" type="" />.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public enum TagMode { TM_ADDBY_CATEGORY, TM_ADDBY_MULTICATEGORY, TM_ADDBY_MATERIAL }
    public enum TagOrientation { Horizontal, Vertical }

    public class IndependentTag : Element
    {
        internal ElementId TaggedId = ElementId.InvalidElementId;
        public ElementId TaggedLocalElementId => TaggedId;
        public XYZ TagHeadPosition { get; internal set; } = XYZ.Zero;
        public bool HasLeader { get; internal set; }
        public TagOrientation TagOrientation { get; internal set; }
        internal override ElementId DependsOn => TaggedId;

        /// <summary>The tag category that tags an element of each category (tag by category).</summary>
        internal static readonly Dictionary<BuiltInCategory, BuiltInCategory> TagCategories = new Dictionary<BuiltInCategory, BuiltInCategory>
        {
            { BuiltInCategory.OST_PipeCurves, BuiltInCategory.OST_PipeTags }, { BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_DuctTags },
            { BuiltInCategory.OST_CableTray, BuiltInCategory.OST_CableTrayTags }, { BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitTags },
            { BuiltInCategory.OST_Wire, BuiltInCategory.OST_WireTags },
        };

        internal override void Read(XElement x)
        {
            base.Read(x);
            TaggedId = new ElementId((int)x.Attribute("tagged"));
            TagHeadPosition = XYZ.Parse((string)x.Attribute("head"));
            HasLeader = (bool?)x.Attribute("leader") ?? false;
            if (x.Attribute("orientation") != null) TagOrientation = (TagOrientation)System.Enum.Parse(typeof(TagOrientation), (string)x.Attribute("orientation"));
        }
        internal override XElement Write()
        {
            XElement x = base.Write();
            x.SetAttributeValue("tagged", TaggedId.IntegerValue);
            x.SetAttributeValue("head", TagHeadPosition.ToText());
            if (HasLeader) x.SetAttributeValue("leader", true);
            if (TagOrientation != TagOrientation.Horizontal) x.SetAttributeValue("orientation", TagOrientation.ToString());
            return x;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public partial class Document
    {
        /// <summary>
        /// A tag of the element in the view, its head at the point, of the element's tag category
        /// and the first tag type loaded for it (none loaded: no type until ChangeTypeId).
        /// </summary>
        public IndependentTag NewTag(View view, Element elemToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            if (view == null || elemToTag == null || pnt == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException(view == null ? "view" : elemToTag == null ? "elemToTag" : "pnt");
            if (elemToTag.Category == null || !IndependentTag.TagCategories.TryGetValue(elemToTag.Category.BuiltIn, out BuiltInCategory tags))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element can't be tagged.");
            IndependentTag tag = new IndependentTag
            {
                CategoryId = tags, OwnerViewId = view.Id, TaggedId = elemToTag.Id, TagHeadPosition = pnt,
                HasLeader = addLeader, TagOrientation = tagOrientation,
            };
            tag.TypeIdValue = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(tags).FirstElementId();
            return doc.AddElement(tag);
        }
    }
}
