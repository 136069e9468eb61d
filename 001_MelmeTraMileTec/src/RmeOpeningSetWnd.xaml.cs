/*
 * Edits the settings for openings and manages two lists of elements excluded from them. The
 * distance values and twelve monitor check boxes are loaded from a settings file through
 * RmeOpeningSetting, and written back only when something changed. The excluded wall and MEP curve
 * ids are stored in the Revit document through RmeOpeningExclude. Every add or remove runs inside
 * its own transaction and is followed by FillExcludedListBoxs, so both list boxes always show what
 * the document holds. Choosing a list entry mirrors it into the Revit selection to highlight it,
 * and DeHighlight empties that selection again after edits and on close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;

using RvtDb = Autodesk.Revit.DB;
using RvtUi = Autodesk.Revit.UI;

using MelmeTra.RvtCommon;

namespace MelmeTra.MileTec
{
    public partial class RmeOpeningSetWnd : Window
    {
        /// <summary>
        /// Set once in the constructor from the active UI document; most methods check them for
        /// null before touching the Revit API.
        /// </summary>
        Document _document;
        UIDocument _uiDocument;

        /// <summary>
        /// Raised to true by ChangeSetting when any monitor check box differs from its stored
        /// value. Nothing in this class sets it back to false, so it stays true for the rest of the
        /// window's life.
        /// </summary>
        bool _monitorSettingChanged;

        /// <summary>
        /// InitializeComponent must run first because both later calls write to named controls. The
        /// documents must be assigned before FillExcludedListBoxs, which reads nothing when
        /// RmeDocument is null.
        /// </summary>
        public RmeOpeningSetWnd(ExternalCommandData commandData)
        {
            this.InitializeComponent();

            this.RmeUIDocument = commandData.Application.ActiveUIDocument;
            this.RmeDocument = commandData.Application.ActiveUIDocument.Document;

            this.ReadSettingFromSettingFile();

            this.FillExcludedListBoxs();
        }

        #region Properties

        /// <summary>
        /// Derived from the UI document rather than stored, so it yields null whenever
        /// RmeUIDocument is null.
        /// </summary>
        UIApplication RmeUIApplication
        {
            get
            {
                UIApplication uiapp = null;

                if (null != this.RmeUIDocument)
                {
                    uiapp = this.RmeUIDocument.Application;
                }

                return uiapp;
            }
        }

        Document RmeDocument
        {
            get { return _document; }
            set { _document = value; }
        }

        UIDocument RmeUIDocument
        {
            get { return _uiDocument; }
            set { _uiDocument = value; }
        }

        /// <summary>
        /// Read-only to callers, who can inspect it after the dialog closes to learn whether any
        /// monitor flag was changed.
        /// </summary>
        public bool MonitorSettingChanged
        {
            get { return _monitorSettingChanged; }
        }

        #endregion

        /// <summary>
        /// Loads a fresh setting object from the file and copies its values into the controls. The
        /// two distances are shown as integer text, and each check box mirrors one monitor flag.
        /// </summary>
        private void ReadSettingFromSettingFile()
        {
            RmeOpeningSetting tempSetting = new RmeOpeningSetting();

            tempSetting.ReadFromSettingFile();

            this.textBoxExpandValue.Text = tempSetting.ExpandValueInMillimeter.ToString();
            this.textBoxMinMergeValue.Text = tempSetting.MinMergeValueInMillimeter.ToString();

            this.checkBoxMonitorWallAdded.IsChecked = tempSetting.OpeningMonitorSetting.MonitorWallAdded;
            this.checkBoxMonitorWallModified.IsChecked = tempSetting.OpeningMonitorSetting.MonitorWallModified;
            this.checkBoxMonitorOpeningDeleted.IsChecked = tempSetting.OpeningMonitorSetting.MonitorOpeningDeleted;

            this.checkBoxMonitorDuctAdded.IsChecked = tempSetting.OpeningMonitorSetting.MonitorDuctAdded;
            this.checkBoxMonitorDuctModified.IsChecked = tempSetting.OpeningMonitorSetting.MonitorDuctModified;
            this.checkBoxMonitorDuctDeleted.IsChecked = tempSetting.OpeningMonitorSetting.MonitorDuctDeleted;

            this.checkBoxMonitorPipeAdded.IsChecked = tempSetting.OpeningMonitorSetting.MonitorPipeAdded;
            this.checkBoxMonitorPipeModified.IsChecked = tempSetting.OpeningMonitorSetting.MonitorPipeModified;
            this.checkBoxMonitorPipeDeleted.IsChecked = tempSetting.OpeningMonitorSetting.MonitorPipeDeleted;

            this.checkBoxMonitorCableTrayAdded.IsChecked = tempSetting.OpeningMonitorSetting.MonitorCableTrayAdded;
            this.checkBoxMonitorCableTrayModified.IsChecked = tempSetting.OpeningMonitorSetting.MonitorCableTrayModified;
            this.checkBoxMonitorCableTrayDeleted.IsChecked = tempSetting.OpeningMonitorSetting.MonitorCableTrayDeleted;
        }

        /// <summary>
        /// Empties both list boxes and refills them from the exclusion ids held in the document. If
        /// RmeDocument is null or building RmeOpeningExclude throws, both lists stay empty. Each
        /// method that adds or removes an exclusion calls this afterwards, so the display follows
        /// the document rather than local edits.
        /// </summary>
        private void FillExcludedListBoxs()
        {
            this.listBoxExcludedWall.Items.Clear();
            this.listBoxExcludedMEPCurve.Items.Clear();

            if (null != this.RmeDocument)
            {
                RmeOpeningExclude excludes = null;

                // RmeOpeningExclude is constructed while this transaction is open, so anything its
                // constructor writes to the document is covered.
                Transaction tran = new Transaction(this.RmeDocument, "MelmeTra_NewOpeningExclude");

                try
                {
                    tran.Start();

                    excludes = new RmeOpeningExclude(this.RmeDocument);
                }
                catch
                {
                    excludes = null;
                }
                finally
                {
                    // Runs whether or not construction succeeded, so the transaction is always
                    // closed before the lists are filled.
                    tran.Commit();
                }

                if (null != excludes)
                {
                    // Ids are kept as strings; GetSelectedElementId and GetAllElementIds parse
                    // them back to integers for element lookup.
                    List<string> excludedWalls = excludes.RmeExcludedWallIdList;
                    List<string> excludeMEPCurves = excludes.RmeExcludedMEPCurveIdList;

                    if ((null != excludedWalls) && (excludedWalls.Count > 0))
                    {
                        foreach (string strWallId in excludedWalls)
                        {
                            this.listBoxExcludedWall.Items.Add(strWallId);
                        }
                    }

                    if ((null != excludeMEPCurves) && (excludeMEPCurves.Count > 0))
                    {
                        foreach (string strMEPCurveId in excludeMEPCurves)
                        {
                            this.listBoxExcludedMEPCurve.Items.Add(strMEPCurveId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rereads the setting file instead of reusing the values loaded in the constructor. Both
        /// text boxes are validated independently, so one click can report both errors. Nothing is
        /// saved and the window stays open unless both values are valid.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            RmeOpeningSetting tempSetting = new RmeOpeningSetting();

            tempSetting.ReadFromSettingFile();

            RmeOpeningMonitorSetting monitorSetting = tempSetting.OpeningMonitorSetting;

            // Tracks changes to the two numeric values only; check box changes are tracked
            // separately in _monitorSettingChanged.
            bool bNeedToWriteSetting = false;

            bool bExpandValueOk = false;
            bool bMinMergeValueOk = false;

            string strExpandValue = this.textBoxExpandValue.Text;
            string strMinMergeValue = this.textBoxMinMergeValue.Text;

            // 检查管道和洞口轮廓的距离是否合法
            if (!String.IsNullOrEmpty(strExpandValue))
            {
                int expandValue = 0;

                // Worked cases: "12" parses and passes; "0" or "-5" parse but get the not-positive
                // message; "1.5" or "abc" fail TryParse; an empty box gets the empty message.
                // Leading and trailing spaces are accepted by the default parse.
                if (Int32.TryParse(strExpandValue, out expandValue))
                {
                    if (expandValue > 0)
                    {
                        bExpandValueOk = true;

                        // An unchanged value is still valid but does not by itself cause a write.
                        if (tempSetting.ExpandValueInMillimeter != expandValue)
                        {
                            bNeedToWriteSetting = true;

                            tempSetting.ExpandValueInMillimeter = expandValue;
                        }
                    }
                    else
                    {
                        MessageBox.Show("管道和洞口的距离必须为正整数!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("管道和洞口的距离必须为整数!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("管道和洞口的距离不能为空!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // 检查洞口合并的最小距离是否合法
            if (!String.IsNullOrEmpty(strMinMergeValue))
            {
                int minMergeValue = 0;

                // Same rules as the expand value: the text must be non-empty, parse as an integer
                // and be greater than zero.
                if (Int32.TryParse(strMinMergeValue, out minMergeValue))
                {
                    if (minMergeValue > 0)
                    {
                        bMinMergeValueOk = true;

                        if (tempSetting.MinMergeValueInMillimeter != minMergeValue)
                        {
                            bNeedToWriteSetting = true;

                            tempSetting.MinMergeValueInMillimeter = minMergeValue;
                        }
                    }
                    else
                    {
                        MessageBox.Show("洞口合并的最小距离必须为正整数!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("洞口合并的最小距离必须为整数!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("洞口合并的最小距离不能为空!", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Check box flags are compared and saved only after both numbers pass, so a failed
            // validation leaves the file untouched.
            if (bExpandValueOk && bMinMergeValueOk)
            {
                // 保存设置 

                bool monitorWallAdded = (bool)this.checkBoxMonitorWallAdded.IsChecked;
                bool monitorWallModified = (bool)this.checkBoxMonitorWallModified.IsChecked;
                bool monitorOpeningDeleted = (bool)this.checkBoxMonitorOpeningDeleted.IsChecked;

                bool monitorDuctAdded = (bool)this.checkBoxMonitorDuctAdded.IsChecked;
                bool monitorDuctModified = (bool)this.checkBoxMonitorDuctModified.IsChecked;
                bool monitorDuctDeleted = (bool)this.checkBoxMonitorDuctDeleted.IsChecked;

                bool monitorPipeAdded = (bool)this.checkBoxMonitorPipeAdded.IsChecked;
                bool monitorPipeModified = (bool)this.checkBoxMonitorPipeModified.IsChecked;
                bool monitorPipeDeleted = (bool)this.checkBoxMonitorPipeDeleted.IsChecked;

                bool monitorCableTrayAdded = (bool)this.checkBoxMonitorCableTrayAdded.IsChecked;
                bool monitorCableTrayModified = (bool)this.checkBoxMonitorCableTrayModified.IsChecked;
                bool monitorCableTrayDeleted = (bool)this.checkBoxMonitorCableTrayDeleted.IsChecked;

                // ChangeSetting returns the check box state and raises _monitorSettingChanged on
                // any difference. Every flag passes through it, so one changed box is enough to
                // trigger the write and the updater notice.
                monitorSetting.MonitorWallAdded = this.ChangeSetting(monitorSetting.MonitorWallAdded, monitorWallAdded);
                monitorSetting.MonitorWallModified = this.ChangeSetting(monitorSetting.MonitorWallModified, monitorWallModified);
                monitorSetting.MonitorOpeningDeleted = this.ChangeSetting(monitorSetting.MonitorOpeningDeleted, monitorOpeningDeleted);

                monitorSetting.MonitorDuctAdded = this.ChangeSetting(monitorSetting.MonitorDuctAdded, monitorDuctAdded);
                monitorSetting.MonitorDuctModified = this.ChangeSetting(monitorSetting.MonitorDuctModified, monitorDuctModified);
                monitorSetting.MonitorDuctDeleted = this.ChangeSetting(monitorSetting.MonitorDuctDeleted, monitorDuctDeleted);

                monitorSetting.MonitorPipeAdded = this.ChangeSetting(monitorSetting.MonitorPipeAdded, monitorPipeAdded);
                monitorSetting.MonitorPipeModified = this.ChangeSetting(monitorSetting.MonitorPipeModified, monitorPipeModified);
                monitorSetting.MonitorPipeDeleted = this.ChangeSetting(monitorSetting.MonitorPipeDeleted, monitorPipeDeleted);

                monitorSetting.MonitorCableTrayAdded = this.ChangeSetting(monitorSetting.MonitorCableTrayAdded, monitorCableTrayAdded);
                monitorSetting.MonitorCableTrayModified = this.ChangeSetting(monitorSetting.MonitorCableTrayModified, monitorCableTrayModified);
                monitorSetting.MonitorCableTrayDeleted = this.ChangeSetting(monitorSetting.MonitorCableTrayDeleted, monitorCableTrayDeleted);

                tempSetting.OpeningMonitorSetting = monitorSetting;

                // Writes when either a distance or any monitor flag differs from the file. For
                // example, changing only a check box still saves, because the numbers are written
                // together with the flags.
                if (bNeedToWriteSetting || this.MonitorSettingChanged)
                {
                    tempSetting.WriteToSettingFile();
                }

                // 通知更新器监控需要的设置已经改变
                if (this.MonitorSettingChanged)
                {
                    // Passes the new flags straight to the running updater so monitoring follows
                    // them at once. Nothing is pushed when no updater is registered.
                    RmeOpeningUpdater oldUpdater = RmeApplicationDocumentChanged.OpeningUpdater;

                    if (null != oldUpdater)
                    {
                        oldUpdater.OpeningMonitorSetting = tempSetting.OpeningMonitorSetting;
                    }
                }

                // The window closes only on a valid save; the Closed handler then clears any
                // highlight.
                this.Close();
            }
            else
            {
                // Selects the first tab before focusing a text box. The expand value gets focus
                // first when both values are invalid.
                this.tabControlSetup.SelectedIndex = 0;

                if (!bExpandValueOk)
                {
                    this.textBoxExpandValue.Focus();
                }
                else if (!bMinMergeValueOk)
                {
                    this.textBoxMinMergeValue.Focus();
                }
            }
        }

        /// <summary>
        /// Returns the check box state and records whether it differs. For example, stored true and
        /// unchecked sets the flag and returns false; equal values return the stored value and
        /// leave the flag as it was.
        /// </summary>
        private bool ChangeSetting(bool setting, bool isChecked)
        {
            bool newSetting = setting;

            if (setting != isChecked)
            {
                this._monitorSettingChanged = true;

                newSetting = isChecked;
            }

            return newSetting;
        }

        /// <summary>
        /// Signals the updater through a document change. It saves the current project name on the
        /// updater, then overwrites the name with the updater's notification value inside a
        /// transaction. It does nothing when the document is null, isChanged is false or there is
        /// no project info. Without an updater, the transaction commits with no change.
        /// </summary>
        public static void NotifyToUpdaterIfMonitorSettingHasChangedByUser(Document document, bool isChanged)
        {
            if (null != document)
            {
                if (isChanged)
                {
                    ProjectInfo projectInfo = document.ProjectInformation;

                    if (null != projectInfo)
                    {
                        Transaction tran = new Transaction(document, "MelmeTra_ChangeProjectInfoToNotify");

                        try
                        {
                            tran.Start();

                            RmeOpeningUpdater updater = RmeApplicationDocumentChanged.OpeningUpdater;

                            if (null != updater)
                            {
                                // The original name must be saved before it is overwritten, so
                                // ResetProjectName can later restore it from ProjectInfoName.
                                updater.ProjectInfoName = projectInfo.Name;

                                projectInfo.Name = updater.NotifyMonitorSettingChangedByUser;
                            }
                        }
                        catch { }
                        finally
                        {
                            tran.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the project name in its own transaction and does nothing if the document or
        /// project info is null. A null name is replaced by an empty string, so the property is
        /// never set to null.
        /// </summary>
        public static void ResetProjectName(Document document, ProjectInfo projectInfo, string name)
        {
            if ((null != document) && (null != projectInfo))
            {
                string namePara = name;

                if (null == namePara)
                {
                    namePara = String.Empty;
                }

                Transaction tran = new Transaction(document, "MelmeTra_ResetProjectInfoName");

                try
                {
                    tran.Start();

                    projectInfo.Name = namePara;
                }
                catch { }
                finally
                {
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the text of the selected item, or null when nothing is selected. The prompt
        /// appears only when it is non-empty, so the focus and selection handlers, which pass null,
        /// fail silently.
        /// </summary>
        private string GetSelectedId(ListBox listBox, string prompt)
        {
            string strSelectedId = null;

            if (null != listBox)
            {
                if (-1 != listBox.SelectedIndex)
                {
                    strSelectedId = listBox.SelectedItem.ToString();
                }
                else
                {
                    if (!String.IsNullOrEmpty(prompt))
                    {
                        MessageBox.Show(prompt, "提示");
                    }
                }
            }

            return strSelectedId;
        }

        /// <summary>
        /// Returns InvalidElementId when nothing is selected or the text is not a 32-bit integer.
        /// For example, an item "12345" yields ElementId(12345).
        /// </summary>
        private ElementId GetSelectedElementId(ListBox listBox, string prompt)
        {
            ElementId elemId = ElementId.InvalidElementId;

            if (null != listBox)
            {
                string strSelectedId = this.GetSelectedId(listBox, prompt);

                if (!String.IsNullOrEmpty(strSelectedId))
                {
                    int intSelectedId = 0;

                    if (Int32.TryParse(strSelectedId, out intSelectedId))
                    {
                        elemId = new ElementId(intSelectedId);
                    }
                }
            }

            return elemId;
        }

        /// <summary>
        /// Returns null rather than an empty list when the list box is null or no item parses, so
        /// callers must check both null and Count. Each item is read as a string, which matches how
        /// FillExcludedListBoxs adds them.
        /// </summary>
        private List<ElementId> GetAllElementIds(ListBox listBox)
        {
            List<ElementId> elemIds = null;

            if (null != listBox)
            {
                foreach (string strSelectedId in listBox.Items)
                {
                    if (!String.IsNullOrEmpty(strSelectedId))
                    {
                        int intSelectedId = 0;

                        if (Int32.TryParse(strSelectedId, out intSelectedId))
                        {
                            ElementId elemId = new ElementId(intSelectedId);

                            if (null == elemIds)
                            {
                                elemIds = new List<ElementId>();
                            }

                            if (null != elemIds)
                            {
                                elemIds.Add(elemId);
                            }
                        }
                    }
                }
            }

            return elemIds;
        }

        /// <summary>
        /// Hides the window so the user can pick one element in the Revit view through the given
        /// filter, then reshows it modally. flag 1 accepts only walls and flag 2 only MEP curves,
        /// checked on the picked element itself. An accepted pick is written to the document's
        /// exclusion store and the lists are refilled. Any exception, including the one PickObject
        /// throws when the user cancels, is caught, so the window still reappears.
        /// </summary>
        private void SelectExclude(ListBox listBox, ISelectionFilter iSelectionFilter, string prompt, int flag)
        {
            if ((null != this.RmeDocument) && (null != this.RmeUIDocument) && (null != iSelectionFilter))
            {
                this.Hide();

                try
                {
                    Reference refSelected = this.RmeUIDocument.Selection.PickObject(ObjectType.Element, iSelectionFilter, prompt);

                    // Clears any highlight left from list box selections before the picked element
                    // is processed.
                    this.DeHighlight();

                    if (null != refSelected)
                    {
                        Element selected = this.RmeDocument.GetElement(refSelected);

                        if (null != selected)
                        {
                            if (((1 == flag) && (selected is Wall)) ||
                                ((2 == flag) && RmeMEPCurve.IsMEPCurve(selected)))
                            {
                                string strAdded = null;

                                Transaction tran = new Transaction(this.RmeDocument, "MelmeTra_ExcludeElement");

                                try
                                {
                                    tran.Start();

                                    // The id string is set before the store is written; a later
                                    // failure resets it to null, which skips the refill below.
                                    strAdded = selected.Id.ToString();

                                    RmeOpeningExclude excludes = new RmeOpeningExclude(this.RmeDocument);

                                    if (1 == flag)
                                    {
                                        excludes.AddExcludedWall(strAdded);
                                    }
                                    else if (2 == flag)
                                    {
                                        excludes.AddExcludedMEPCurve(strAdded);
                                    }

                                    excludes.WriteToDocument();
                                }

                                catch
                                {
                                    strAdded = null;
                                }
                                finally
                                {
                                    tran.Commit();
                                }

                                if (!String.IsNullOrEmpty(strAdded))
                                {
                                    this.FillExcludedListBoxs();

                                    // Setting SelectedIndex fires the SelectionChanged handler,
                                    // which highlights that list entry in the Revit view.
                                    if ((null != listBox) && listBox.Items.Contains(strAdded))
                                    {
                                        listBox.SelectedIndex = (listBox.Items.Count - 1);
                                    }
                                }
                            }
                        }
                    }
                }
                catch { }
                finally
                {
                    // Runs in finally so the dialog returns after a pick, a rejected element, a
                    // cancel or an error.
                    this.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Replaces the Revit selection with the single element named by the selected entry and
        /// refreshes the view to show it. An invalid id leaves the selection as it was. An id with
        /// no element leaves the selection empty, and any API exception is swallowed.
        /// </summary>
        private void HighlightSelected(ListBox listBox, string prompt)
        {
            if ((null != this.RmeUIDocument) && (null != this.RmeDocument))
            {
                ElementId elemId = this.GetSelectedElementId(listBox, prompt);

                if (elemId != ElementId.InvalidElementId)
                {
                    try
                    {
                        this.RmeUIDocument.Selection.Elements.Clear();

                        Element elem = this.RmeDocument.GetElement(elemId);

                        if (null != elem)
                        {
                            this.RmeUIDocument.Selection.Elements.Add(elem);
                        }

                        this.RmeUIDocument.RefreshActiveView();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Selects every element in the list that still exists in the document, replacing the
        /// current selection. Nothing changes when no entry parses to an id.
        /// </summary>
        private void HighlightAllListBoxItems(ListBox listBox)
        {
            if ((null != this.RmeUIDocument) && (null != this.RmeDocument))
            {
                List<ElementId> elemIds = this.GetAllElementIds(listBox);

                if ((null != elemIds) && (elemIds.Count > 0))
                {
                    try
                    {
                        this.RmeUIDocument.Selection.Elements.Clear();

                        foreach (ElementId elemId in elemIds)
                        {
                            Element elem = this.RmeDocument.GetElement(elemId);

                            if (null != elem)
                            {
                                this.RmeUIDocument.Selection.Elements.Add(elem);
                            }
                        }

                        this.RmeUIDocument.RefreshActiveView();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Removes the selected id from the document's store for the kind given by flag (1 walls, 2
        /// MEP curves), then refills the lists. With nothing selected the prompt appears and
        /// nothing is removed. The highlight is cleared in every case.
        /// </summary>
        private void DeExcludeSelected(ListBox listBox, string prompt, int flag)
        {
            string strSelected = this.GetSelectedId(listBox, prompt);

            if (!String.IsNullOrEmpty(strSelected))
            {
                Transaction tran = new Transaction(this.RmeDocument, "MelmeTra_DeExcludeSelected");

                try
                {
                    tran.Start();

                    RmeOpeningExclude excludes = new RmeOpeningExclude(this.RmeDocument);

                    if (1 == flag)
                    {
                        excludes.RemoveExcludedWall(strSelected);
                    }
                    else if (2 == flag)
                    {
                        excludes.RemoveExcludedMEPCurve(strSelected);
                    }

                    excludes.WriteToDocument();
                }
                catch { }
                finally
                {
                    tran.Commit();
                }

                this.FillExcludedListBoxs();
            }

            this.DeHighlight();
        }

        /// <summary>
        /// Clears the whole wall or MEP curve list in the document, depending on flag, without
        /// asking the user. It then refills both list boxes and clears the highlight.
        /// </summary>
        private void DeExcludeAll(int flag)
        {
            Transaction tran = new Transaction(this.RmeDocument, "MelmeTra_DeExcludeAll");

            try
            {
                tran.Start();

                RmeOpeningExclude excludes = new RmeOpeningExclude(this.RmeDocument);

                if (1 == flag)
                {
                    excludes.RemoveAllExcludedWall();
                }
                else if (2 == flag)
                {
                    excludes.RemoveAllExcludedMEPCurve();
                }

                excludes.WriteToDocument();
            }
            catch { }
            finally
            {
                tran.Commit();
            }

            this.FillExcludedListBoxs();

            this.DeHighlight();
        }

        /// <summary>
        /// Empties the Revit selection and redraws the view; used after every list change and on
        /// close so no stale highlight remains.
        /// </summary>
        private void DeHighlight()
        {
            if (null != this.RmeUIDocument)
            {
                this.RmeUIDocument.Selection.Elements.Clear();

                this.RmeUIDocument.RefreshActiveView();
            }
        }

        /// <summary>
        /// flag 1 ties this button to the wall list and wall filter.
        /// </summary>
        private void btnSelExcludeWall_Click(object sender, RoutedEventArgs e)
        {
            this.SelectExclude(this.listBoxExcludedWall, new RmeOpeningSelWallFilter(), "请选择要排除的墙体", 1);
        }

        private void btnHighlightAllWall_Click(object sender, RoutedEventArgs e)
        {
            this.HighlightAllListBoxItems(this.listBoxExcludedWall);
        }

        private void btnDeExcludeSelectedWall_Click(object sender, RoutedEventArgs e)
        {
            this.DeExcludeSelected(this.listBoxExcludedWall, "请在右侧列表框中选择墙体!", 1);
        }

        private void btnDeExcludeAllWall_Click(object sender, RoutedEventArgs e)
        {
            this.DeExcludeAll(1);
        }

        /// <summary>
        /// flag 2 ties this button to the MEP curve list and filter.
        /// </summary>
        private void btnSelExcludeMEPCurve_Click(object sender, RoutedEventArgs e)
        {
            this.SelectExclude(this.listBoxExcludedMEPCurve,
                        new RmeOpeningSelMEPCurveFilter(), "请选择要排除的风管、管道、电缆桥架", 2);
        }

        private void btnHighlightAllMEPCurve_Click(object sender, RoutedEventArgs e)
        {
            this.HighlightAllListBoxItems(this.listBoxExcludedMEPCurve);
        }

        private void btnDeExcludeSelectedMEPCurve_Click(object sender, RoutedEventArgs e)
        {
            this.DeExcludeSelected(this.listBoxExcludedMEPCurve, "请在右侧列表框中选择风管、管道、电缆桥架!", 2);
        }

        private void btnDeExcludeAllMEPCurve_Click(object sender, RoutedEventArgs e)
        {
            this.DeExcludeAll(2);
        }

        /// <summary>
        /// Focus and selection changes both highlight the chosen entry with a null prompt, so
        /// clicking an empty list shows no message.
        /// </summary>
        private void listBoxExcludedWall_GotFocus(object sender, RoutedEventArgs e)
        {
            this.HighlightSelected(this.listBoxExcludedWall, null);
        }

        private void listBoxExcludedWall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.HighlightSelected(this.listBoxExcludedWall, null);
        }

        private void listBoxExcludedMEPCurve_GotFocus(object sender, RoutedEventArgs e)
        {
            this.HighlightSelected(this.listBoxExcludedMEPCurve, null);
        }

        private void listBoxExcludedMEPCurve_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.HighlightSelected(this.listBoxExcludedMEPCurve, null);
        }

        /// <summary>
        /// Clears the highlight so elements chosen from the lists do not stay selected in Revit
        /// after the window closes.
        /// </summary>
        private void SetupWnd_Closed(object sender, EventArgs e)
        {
            this.DeHighlight();
        }
    }
}
