/*
 * Keeps two lists of element id strings, one for excluded walls and one for excluded MEP curves,
 * and persists both on the document's project information through RmeElementIdListSchema as a
 * single flat string list. The constructor reads that stored list once and splits it at a marker
 * entry: entries before the marker become wall ids and entries after it become MEP curve ids. The
 * Add and Remove methods edit the in-memory lists and raise a dirty flag only when a list actually
 * changes. WriteToDocument rebuilds the flat list and stores it only when that flag is set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ADWF = Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace MelmeTra.MileTec
{
    public class RmeOpeningExclude
    {
        /// <summary>
        /// Dirty flag. WriteToDocument never clears it, so once it is set, every later call to
        /// WriteToDocument stores the list again.
        /// </summary>
        bool _write;
        Document _document;
        /// <summary>
        /// Holds ids in insertion order, and they are written back in that order. Stays null until
        /// the first id is added.
        /// </summary>
        List<string> _excludedWallIdList;
        List<string> _excludedMEPCurveIdList;

        public RmeOpeningExclude(Document document)
        {
            RmeDocument = document;
            GetAllExcludedWallAndMEPCurveIdList();
            // Loading goes through AddExcludedWall and AddExcludedMEPCurve, and both of those set
            // NeedWrite. Resetting the flag here keeps an unchanged list from being written back.
            NeedWrite = false;
        }

        Document RmeDocument
        {
            get { return _document; }
            set { _document = value; }
        }

        List<string> ExcludedWallIdList
        {
            get { return _excludedWallIdList; }
            set { _excludedWallIdList = value; }
        }

        /// <summary>
        /// Returns the live list rather than a copy. Edits made through it do not set NeedWrite, so
        /// WriteToDocument may skip them.
        /// </summary>
        public List<string> RmeExcludedWallIdList
        {
            get { return _excludedWallIdList; }
        }

        List<string> ExcludedMEPCurveIdList
        {
            get { return _excludedMEPCurveIdList; }
            set { _excludedMEPCurveIdList = value; }
        }

        public List<string> RmeExcludedMEPCurveIdList
        {
            get { return _excludedMEPCurveIdList; }
        }

        /// <summary>
        /// Marks where wall ids end in the stored list. A stored id equal to this text would be
        /// read back as the marker.
        /// </summary>
        string WallAndMEPCurveSeparator
        {
            get
            {
                return "WALL@MEPCURVE";
            }
        }

        bool NeedWrite
        {
            get { return _write; }
            set { _write = value; }
        }

        void GetAllExcludedWallAndMEPCurveIdList()
        {
            if (RmeDocument != null)
            {
                ProjectInfo projectInfo = RmeDocument.ProjectInformation;
                if (projectInfo != null)
                {
                    IList<string> elementIdStringList = null;

                    // Reading the stored list runs inside a sub-transaction of the caller's open
                    // transaction (Revit starts no second transaction) that always commits, even
                    // when reading fails. A failed read leaves both lists null rather than empty.
                    using (SubTransaction t = new SubTransaction(RmeDocument))
                    {
                        try
                        {
                            t.Start();
                            RmeElementIdListSchema rmeElementIdListSchema = new RmeElementIdListSchema(projectInfo);
                            elementIdStringList = rmeElementIdListSchema.GetElementIdList();
                        }
                        catch
                        {
                            elementIdStringList = null;
                        }
                        finally
                        {
                            t.Commit();
                        }
                    }

                    // For example, the stored list ["101","102","WALL@MEPCURVE","205"] yields
                    // walls 101 and 102 and MEP curve 205. With no marker, every entry becomes a
                    // wall id. Null or empty entries are skipped, and duplicates are dropped by
                    // the Add methods.
                    if (elementIdStringList != null)
                    {
                        bool isWall = true;
                        bool isMEP = false;
                        foreach (string elementIdString in elementIdStringList)
                        {
                            if (!string.IsNullOrEmpty(elementIdString))
                            {
                                if (elementIdString == WallAndMEPCurveSeparator)
                                {//分隔符，区分排除的墙体和设备
                                    isWall = false;
                                    isMEP = true;
                                    continue;
                                }

                                if (isWall == true)
                                {
                                    AddExcludedWall(elementIdString);
                                }
                                else if (isMEP == true)
                                {
                                    AddExcludedMEPCurve(elementIdString);
                                }
                            }
                        }
                    }
                }
            }
        }

        public void AddExcludedWall(string wallId)
        {
            if (!string.IsNullOrEmpty(wallId))
            {
                if (ExcludedWallIdList == null)
                {
                    ExcludedWallIdList = new List<string>();
                }

                // The Contains check makes the list behave as a set. Adding an id that is already
                // present changes nothing and leaves NeedWrite as it was.
                if (ExcludedWallIdList != null && !ExcludedWallIdList.Contains(wallId))
                {
                    NeedWrite = true;
                    ExcludedWallIdList.Add(wallId);
                }
            }
        }

        public void RemoveExcludedWall(string wallId)
        {
            // Removing an id that is absent, or removing from a null list, is a no-op and does not
            // set the flag.
            if (!string.IsNullOrEmpty(wallId) && ExcludedWallIdList != null && ExcludedWallIdList.Contains(wallId))
            {
                NeedWrite = true;
                ExcludedWallIdList.Remove(wallId);
            }
        }

        public void RemoveAllExcludedWall()
        {
            // Clearing a list that is null or already empty does not set the flag, so no write
            // results from it.
            if (ExcludedWallIdList != null && ExcludedWallIdList.Count > 0)
            {
                NeedWrite = true;
                ExcludedWallIdList.Clear();
            }
        }

        public void AddExcludedMEPCurve(string mepCurveId)
        {
            if (!string.IsNullOrEmpty(mepCurveId))
            {
                if (ExcludedMEPCurveIdList == null)
                {
                    ExcludedMEPCurveIdList = new List<string>();
                }

                if (ExcludedMEPCurveIdList != null && !ExcludedMEPCurveIdList.Contains(mepCurveId))
                {
                    NeedWrite = true;
                    ExcludedMEPCurveIdList.Add(mepCurveId);
                }
            }
        }

        public void RemoveExcludedMEPCurve(string mepCurveId)
        {
            if (!string.IsNullOrEmpty(mepCurveId) && ExcludedMEPCurveIdList != null && ExcludedMEPCurveIdList.Contains(mepCurveId))
            {
                NeedWrite = true;
                ExcludedMEPCurveIdList.Remove(mepCurveId);
            }
        }

        public void RemoveAllExcludedMEPCurve()
        {
            if (ExcludedMEPCurveIdList != null && ExcludedMEPCurveIdList.Count > 0)
            {
                NeedWrite = true;
                ExcludedMEPCurveIdList.Clear();
            }
        }

        /// <summary>
        /// Builds the list as the wall ids, then the marker followed by the MEP ids, with that
        /// second part added only when there are MEP ids. With walls empty and MEP ids ["205"], the
        /// result is ["WALL@MEPCURVE","205"], which parses back correctly because the marker comes
        /// first.
        /// </summary>
        public void WriteToDocument()
        {
            if (RmeDocument != null)
            {
                ProjectInfo projectInfo = RmeDocument.ProjectInformation;
                if (projectInfo != null)
                {
                    List<string> elementIdStringList = new List<string>();
                    if (ExcludedWallIdList != null && ExcludedWallIdList.Count > 0)
                    {
                        elementIdStringList.AddRange(ExcludedWallIdList);
                    }
                    if (ExcludedMEPCurveIdList != null && ExcludedMEPCurveIdList.Count > 0)
                    {
                        elementIdStringList.Add(WallAndMEPCurveSeparator);
                        elementIdStringList.AddRange(ExcludedMEPCurveIdList);
                    }

                    // The list is built even when nothing has changed. If both lists were cleared,
                    // an empty list is stored, which replaces the previous contents.
                    if (NeedWrite)
                    {
                        RmeElementIdListSchema rmeElementIdListSchema = new RmeElementIdListSchema(projectInfo);
                        rmeElementIdListSchema.SetElementIdList(elementIdStringList);
                    }
                }
            }
        }
    }
}
