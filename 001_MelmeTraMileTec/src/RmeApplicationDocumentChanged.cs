/*
 * Registers the opening updater when Revit starts and unregisters it when Revit shuts down.
 * Startup reads the opening settings, builds the updater with the add-in id, hands it those
 * settings, registers it and adds its triggers; any exception there makes startup report Failed.
 * The updater sits in a static field so OnShutdown, and other code through OpeningUpdater, reach
 * the same instance.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace MelmeTra.MileTec
{
    public class RmeApplicationDocumentChanged : IExternalApplication
    {
        private static RmeOpeningUpdater _rmeOpeningUpdater;

        public static RmeOpeningUpdater OpeningUpdater { get { return _rmeOpeningUpdater; } }

        Result IExternalApplication.OnStartup(UIControlledApplication application)
        {
            try
            {
                var openingSetting = new RmeOpeningSetting();
                openingSetting.ReadFromSettingFile();

                _rmeOpeningUpdater = new RmeOpeningUpdater(application.ActiveAddInId);
                // Settings are handed over before registration, so the updater has them before any
                // trigger can fire.
                OpeningUpdater.OpeningMonitorSetting = openingSetting.OpeningMonitorSetting;
                // 注册
                UpdaterRegistry.RegisterUpdater(OpeningUpdater);
                OpeningUpdater.AddAllTriggers();

            }
            catch (Exception)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        Result IExternalApplication.OnShutdown(UIControlledApplication application)
        {
            // This uses the static instance set in OnStartup. If startup threw before the instance
            // was created, it is still null here and there is nothing to unregister.
            if (OpeningUpdater != null)
            {
                UpdaterRegistry.UnregisterUpdater(OpeningUpdater.GetUpdaterId());
            }
            return Result.Succeeded;
        }


    }
}
