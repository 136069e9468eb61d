/*
 * Shows a user dialog; if confirmed, it either opens the setup window, whose confirmation passes
 * the monitor-setting change flag to the updater notification, or creates openings using the
 * user's selected execute type.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MelmeTra.MileTec
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    // 건축물에 천공하기 위한 외부 명령
    public class RmeOpeningInWallCommand : IExternalCommand
    {
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RmeOpeningUserWnd rmeOpeningUser = new RmeOpeningUserWnd();

            if (rmeOpeningUser.ShowDialog() == true)
            {
                // The setup path creates no openings and returns Succeeded even when the setup
                // dialog is cancelled.
                if (rmeOpeningUser.ShowSetup)
                {
                    RmeOpeningSetWnd rmeOpeningSet = new RmeOpeningSetWnd(commandData);

                    if (rmeOpeningSet.ShowDialog() == true)
                    {
                        RmeOpeningSetWnd.NotifyToUpdaterIfMonitorSettingHasChangedByUser(commandData.Application.ActiveUIDocument.Document, rmeOpeningSet.MonitorSettingChanged);
                    }
                    return Result.Succeeded;
                }
                else
                {
                    RmeOpeningInWall createOpeningInWall = new RmeOpeningInWall(commandData, rmeOpeningUser.UserSelectedExecuteType);
                    return createOpeningInWall.ExecuteUserSelect();
                }
            }

            // ShowDialog returns bool?, so both false and null from the first dialog end here.
            return Result.Cancelled;
        }
    }
 }
