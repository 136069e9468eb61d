namespace MelmeTra.MileTec
{
    using System;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Mechanical;
    using Autodesk.Revit.DB.Plumbing;
    using Autodesk.Revit.UI;
    using MelmeTra.RvtCommon;

    /// <summary>
    /// 管路标记：在当前视图中，所选类型（风管、管道、桥架、线管、导线）中长度不小于 SmallLength 的每段管路，
    /// 每满一个 TagSpace 放一个所选类型的标记（至少一个），沿管段均匀分布；更短的管段不标记。
    /// </summary>
    public class TagManager
    {
        private ExternalCommandData m_revit;

        public TagManager(ExternalCommandData revit)
        {
            this.m_revit = revit;
        }

        /// <summary>管路类型</summary>
        public TagType TagType { get; set; }

        /// <summary>标记间距（mm）</summary>
        public double TagSpace { get; set; }

        /// <summary>最小管段长度（mm）</summary>
        public double SmallLength { get; set; }

        /// <summary>标记族类型</summary>
        public FamilySymbol TagFamilySymbol { get; set; }

        /// <summary>
        /// Tags the runs; needs an open transaction. Returns the number of tags placed.
        /// </summary>
        public int CreateTags()
        {
            Document doc = this.m_revit.Application.ActiveUIDocument.Document;
            View view = doc.ActiveView;
            int count = 0;
            foreach (Element run in new FilteredElementCollector(doc, view.Id).OfClass(this.RunClass()).ToElements())
            {
                LocationCurve location = run.Location as LocationCurve;
                if (location == null)
                {
                    continue;
                }
                Curve curve = location.Curve;
                // Lengths in mm, rounded to 1e-6 mm so that feet do not lose a whole spacing.
                double length = Math.Round(curve.Length / ProjectConst.MilliMeter2Foot, 6);
                if (length < this.SmallLength)
                {
                    continue;
                }
                int n = this.TagSpace > 0 ? Math.Max(1, (int)Math.Floor(length / this.TagSpace)) : 1;
                for (int i = 0; i < n; i++)
                {
                    IndependentTag tag = doc.Create.NewTag(view, run, false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, curve.Evaluate((i + 0.5) / n, true));
                    if (this.TagFamilySymbol != null)
                    {
                        tag.ChangeTypeId(this.TagFamilySymbol.Id);
                    }
                    count++;
                }
            }
            return count;
        }

        private Type RunClass()
        {
            switch (this.TagType)
            {
                case TagType.Duct: return typeof(Duct);
                case TagType.Pipe: return typeof(Pipe);
                case TagType.CableTray: return typeof(CableTray);
                case TagType.Conduit: return typeof(Conduit);
                default: return typeof(Wire);
            }
        }
    }
}
