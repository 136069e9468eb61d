using System;
using System.IO;
using System.Reflection;
using MelmeTra.RvtCommon;

namespace MelmeTra.MileTec
{
    /// <summary>
    /// 洞口设置: the distance between a run and its opening's edge, the distance under which two
    /// openings merge (both in millimetres) and the monitor flags. Kept in the INI file
    /// RmeOpeningSetting.ini beside config.xml in %APPDATA%\FENVIRIX\Revit MEP AddIn MelmeTra_2014\;
    /// what the file lacks keeps its default.
    /// </summary>
    public class RmeOpeningSetting
    {
        const string Section = "Opening";
        const string MonitorSection = "Monitor";

        public int ExpandValueInMillimeter { get; set; } = 50;
        public int MinMergeValueInMillimeter { get; set; } = 100;
        public RmeOpeningMonitorSetting OpeningMonitorSetting { get; set; } = new RmeOpeningMonitorSetting();

        public static string SettingFilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "FENVIRIX", "Revit MEP AddIn MelmeTra_2014", "RmeOpeningSetting.ini");
            }
        }

        public void ReadFromSettingFile()
        {
            INIClass ini = new INIClass(SettingFilePath);
            int value;
            if (int.TryParse(ini.IniReadValue(Section, "ExpandValueInMillimeter"), out value)) ExpandValueInMillimeter = value;
            if (int.TryParse(ini.IniReadValue(Section, "MinMergeValueInMillimeter"), out value)) MinMergeValueInMillimeter = value;
            foreach (PropertyInfo flag in RmeOpeningMonitorSetting.Flags)
            {
                string text = ini.IniReadValue(MonitorSection, flag.Name);
                if (text != "") flag.SetValue(OpeningMonitorSetting, text == "1");
            }
        }

        public void WriteToSettingFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingFilePath));
            INIClass ini = new INIClass(SettingFilePath);
            ini.IniWriteValue(Section, "ExpandValueInMillimeter", ExpandValueInMillimeter.ToString());
            ini.IniWriteValue(Section, "MinMergeValueInMillimeter", MinMergeValueInMillimeter.ToString());
            foreach (PropertyInfo flag in RmeOpeningMonitorSetting.Flags)
                ini.IniWriteValue(MonitorSection, flag.Name, (bool)flag.GetValue(OpeningMonitorSetting) ? "1" : "0");
        }
    }

    /// <summary>
    /// 监控设置: which changes the opening updater follows (墙体 新增/修改, 洞口 删除, and 新增/修改/删除
    /// of 风管, 管道 and 电缆桥架). All on by default.
    /// </summary>
    public class RmeOpeningMonitorSetting
    {
        public bool MonitorWallAdded { get; set; } = true;
        public bool MonitorWallModified { get; set; } = true;
        public bool MonitorOpeningDeleted { get; set; } = true;
        public bool MonitorDuctAdded { get; set; } = true;
        public bool MonitorDuctModified { get; set; } = true;
        public bool MonitorDuctDeleted { get; set; } = true;
        public bool MonitorPipeAdded { get; set; } = true;
        public bool MonitorPipeModified { get; set; } = true;
        public bool MonitorPipeDeleted { get; set; } = true;
        public bool MonitorCableTrayAdded { get; set; } = true;
        public bool MonitorCableTrayModified { get; set; } = true;
        public bool MonitorCableTrayDeleted { get; set; } = true;

        internal static PropertyInfo[] Flags
        {
            get { return typeof(RmeOpeningMonitorSetting).GetProperties(); }
        }
    }
}
