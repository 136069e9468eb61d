using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// 开洞监控: keeps the wall openings current as walls and runs are added, changed or deleted,
    /// following the changes OpeningMonitorSetting turns on. Renaming the project information to
    /// NotifyMonitorSettingChangedByUser (what RmeOpeningSetWnd does after the flags changed) makes
    /// it rebuild its triggers and put the saved name (ProjectInfoName) back.
    /// </summary>
    public class RmeOpeningUpdater : IUpdater
    {
        readonly UpdaterId _updaterId;

        public RmeOpeningUpdater(AddInId addInId)
        {
            _updaterId = new UpdaterId(addInId, new Guid("5C0B3F7E-2A41-4D6B-9E83-6A1F0C2D7B14"));
            OpeningMonitorSetting = new RmeOpeningMonitorSetting();
        }

        public RmeOpeningMonitorSetting OpeningMonitorSetting { get; set; }

        /// <summary>The project's name while the marker stands in for it.</summary>
        public string ProjectInfoName { get; set; }

        public string NotifyMonitorSettingChangedByUser
        {
            get { return "MelmeTra_RmeOpeningMonitorSettingChanged"; }
        }

        public UpdaterId GetUpdaterId() { return _updaterId; }
        public string GetUpdaterName() { return "RmeOpeningUpdater"; }
        public string GetAdditionalInformation() { return "穿墙洞口随墙体和管线更新"; }
        public ChangePriority GetChangePriority() { return ChangePriority.DoorsOpeningsWindows; }

        /// <summary>A trigger for each monitor flag that is on, and always one for the project's name.</summary>
        public void AddAllTriggers()
        {
            RmeOpeningMonitorSetting s = OpeningMonitorSetting;
            ChangeType added = Element.GetChangeTypeElementAddition(), changed = Element.GetChangeTypeGeometry(), deleted = Element.GetChangeTypeElementDeletion();
            AddTrigger(s.MonitorWallAdded, typeof(Wall), added);
            AddTrigger(s.MonitorWallModified, typeof(Wall), changed);
            AddTrigger(s.MonitorOpeningDeleted, typeof(Opening), deleted);
            AddTrigger(s.MonitorDuctAdded, typeof(Duct), added);
            AddTrigger(s.MonitorDuctModified, typeof(Duct), changed);
            AddTrigger(s.MonitorDuctDeleted, typeof(Duct), deleted);
            AddTrigger(s.MonitorPipeAdded, typeof(Pipe), added);
            AddTrigger(s.MonitorPipeModified, typeof(Pipe), changed);
            AddTrigger(s.MonitorPipeDeleted, typeof(Pipe), deleted);
            AddTrigger(s.MonitorCableTrayAdded, typeof(CableTray), added);
            AddTrigger(s.MonitorCableTrayModified, typeof(CableTray), changed);
            AddTrigger(s.MonitorCableTrayDeleted, typeof(CableTray), deleted);
            UpdaterRegistry.AddTrigger(_updaterId, new ElementCategoryFilter(BuiltInCategory.OST_ProjectInformation),
                Element.GetChangeTypeParameter(new ElementId(BuiltInParameter.PROJECT_NAME)));
        }

        void AddTrigger(bool on, Type type, ChangeType change)
        {
            if (on) UpdaterRegistry.AddTrigger(_updaterId, new ElementClassFilter(type), change);
        }

        public void Execute(UpdaterData data)
        {
            Document document = data.GetDocument();
            ProjectInfo projectInfo = document.ProjectInformation;
            if (projectInfo != null && projectInfo.Name == NotifyMonitorSettingChangedByUser && data.GetModifiedElementIds().Contains(projectInfo.Id))
            {
                UpdaterRegistry.RemoveAllTriggers(_updaterId);
                AddAllTriggers();
                projectInfo.Name = ProjectInfoName ?? "";
            }

            List<ElementId> changed = data.GetAddedElementIds().Concat(data.GetModifiedElementIds()).ToList();
            List<ElementId> walls = changed.Where(id => document.GetElement(id) is Wall).ToList();
            List<ElementId> runs = changed.Where(id => RmeMEPCurve.IsMEPCurve(document.GetElement(id))).ToList();
            ICollection<ElementId> deleted = data.GetDeletedElementIds();
            if (walls.Count + runs.Count + deleted.Count == 0) return;

            RmeOpeningInWall openingInWall = new RmeOpeningInWall(document);
            if (walls.Count > 0) openingInWall.ExecuteMonitor(RmeOpeningInWallMonitorExecuteType.WallAddedOrModified, walls);
            if (runs.Count > 0) openingInWall.ExecuteMonitor(RmeOpeningInWallMonitorExecuteType.MEPCurveAddedOrModified, runs);
            if (deleted.Count > 0) openingInWall.ExecuteMonitor(RmeOpeningInWallMonitorExecuteType.MEPCurveDeleted, deleted);
        }
    }
}
