// Stand-in for Revit's API (RevitAPI.dll): what the wall-opening tools use besides the core:
// sub-transactions (a part of the open transaction, which Revit lets code start where a second
// transaction is refused) and cable tray creation.
using System;
using System.Xml.Linq;

namespace Autodesk.Revit.DB
{
    public class SubTransaction : IDisposable
    {
        readonly Document document;
        TransactionStatus status = TransactionStatus.Uninitialized;
        XElement before;

        public SubTransaction(Document document) { this.document = document; }
        public TransactionStatus GetStatus() => status;

        public TransactionStatus Start()
        {
            if (document.ActiveTransaction == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A sub-transaction can only be started inside an open transaction.");
            if (status != TransactionStatus.Uninitialized)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has already been started.");
            before = document.ToXml();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        /// <summary>Puts the model back as it was when the sub-transaction started.</summary>
        public TransactionStatus RollBack()
        {
            End(TransactionStatus.RolledBack);
            document.Load(before);
            return status;
        }

        TransactionStatus End(TransactionStatus to)
        {
            if (status != TransactionStatus.Started)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The sub-transaction has not been started.");
            return status = to;
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class CableTray
    {
        /// <summary>A cable tray between two points on the level, sized by its type.</summary>
        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            CableTray tray = MEPCurve.Make<CableTray>(document, startPoint, endPoint, document.GetElement(cableTrayType) as ElementType);
            tray.LevelId = levelId;
            return tray;
        }
    }
}
