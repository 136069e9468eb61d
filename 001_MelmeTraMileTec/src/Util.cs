using Autodesk.Revit.DB;

namespace MelmeTra.MileTec
{
    public static class Util
    {
        /// <summary>The point halfway between p and q.</summary>
        public static XYZ Midpoint(XYZ p, XYZ q)
        {
            return 0.5 * (p + q);
        }
    }
}
