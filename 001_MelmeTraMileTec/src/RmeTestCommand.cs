/*
 * Hands the command's data, message and element set to RmeTestOnly and returns its result
 * unchanged.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MelmeTra.MileTec
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class RmeTestCommand : IExternalCommand
    {
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RmeTestOnly rmeTest = new RmeTestOnly();
            // message is passed by ref, so text the callee sets reaches Revit.
            return rmeTest.Execute(commandData, ref message, elements);
        }
    }
}
