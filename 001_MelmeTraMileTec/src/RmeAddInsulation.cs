/*
 * Adds pipe insulation to each selected element, with a thickness chosen per element. Callers set
 * SelDistrict, InsulationTypeName and Thickness, then call AddInsulation(). That call first turns
 * the district and type name into a pair of config keys. For each pipe or flex pipe, it converts
 * the diameter to millimetres and looks up a thickness range in config.xml under the user's
 * application data folder. Other family instances take the Thickness property instead, and a zero
 * thickness falls back to 25 mm; the type name also picks the PipeInsulationType that each created
 * insulation uses.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Mechanical;
using MelmeTra.RvtCommon;
using System.Xml;

namespace MelmeTra.MileTec
{
    public class RmeAddInsulation
    {
        private UIDocument m_uidoc;
        private PipeInsulationType m_pipeInsulationType;
        private DuctInsulationType m_ductInsulationType;
        /// <summary>
        /// Command data kept so setPipeInsulation and setDuctInsulation can reach the active
        /// document through the application.
        /// </summary>
        private ExternalCommandData m_revit;
        private string strDistrict;
        private double m_Thickness;
        /// <summary>
        /// Fallback thickness in millimetres for selected elements that are neither Pipe nor
        /// FlexPipe; a value of 0 becomes 25 mm.
        /// </summary>
        public double Thickness
        {
            get { return m_Thickness; }
            set { m_Thickness = value; }
        }
        /// <summary>
        /// The name is used twice: to find the pipe insulation type by exact name, and as the
        /// suffix of the config key, so district "II类地区" with name "A" gives the key "IIA".
        /// </summary>
        public string InsulationTypeName
        {
            get { return InsulationType; }
            set { InsulationType = value; }
        }
        /// <summary>
        /// Expected to hold one of the two district labels tested in setcityandmess; any other
        /// value leaves the config keys as they were.
        /// </summary>
        public string SelDistrict
        {
            get {return strDistrict; }
            set { strDistrict = value; }
        }
        private string InsulationType ="";


        /// <summary>
        /// Thickness table for OpinionThickness(int, double): the first index is the diameter band,
        /// the second the column picked by the switch case.
        /// </summary>
        private double[,] arrayTh = new double[3, 4];
        /// <summary>
        /// Keys matched against the cid and mid attributes in config.xml; both start empty and are
        /// set by setcityandmess.
        /// </summary>
        private string city="";
        private string mess="";
        public RmeAddInsulation(ExternalCommandData commandData)
        {
            m_revit = commandData;
            m_uidoc = commandData.Application.ActiveUIDocument;

        }

        //保温给水管道
        public void AddInsulation()
        {
                // The keys must be set before any per-element lookup, since readxml receives them
                // through OpinionThickness.
                setcityandmess();
            Autodesk.Revit.UI.Selection.Selection elems = m_uidoc.Selection;
            ElementSet collection = elems.Elements;
            if (collection.Size == 0)
            {
                TaskDialog.Show("Revit", "没有选择任何对象.");
                return;
            }
            // Elements are handled one at a time; an exception from one, such as an unmatched
            // insulation type, ends the loop and the remaining elements are not processed.
            foreach (Element elem in collection)
            {
                AddInsulation(elem);
            }
        }

        // 重载方法，用来判断构件是否已有保温
        internal bool checkElement(Pipe elem)
        {
            // Returns true only when the reference insulation thickness is zero, so elements that
            // already carry insulation are skipped rather than given a second layer.
            if (elem.get_Parameter(BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS).AsDouble() != 0)
            {
                return false;
            }
            return true;
        }

        internal bool checkElement(FlexPipe elem)
        {
            if (elem.get_Parameter(BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS).AsDouble() != 0)
            {
                return false;
            }
            return true;
        }

        // An element that is not a family instance (a wall, say) arrives as null and is skipped.
        internal bool checkElement(FamilyInstance elem)
        {
            if (elem == null || elem.get_Parameter(BuiltInParameter.RBS_REFERENCE_INSULATION_THICKNESS).AsDouble() != 0)
            {
                return false;
            }
            return true;
        }

        // 新建保温
        // 该方法中，保温使用软件中提供的保温类型
        private void AddInsulation(Element elem)
        {
            double d = 0.0;
            double thickness = 0.0;

            // Dispatch is on the exact runtime type name, so only Pipe and FlexPipe use the
            // diameter lookup and everything else goes to the family-instance branch.
            if (elem.GetType().Name == "Pipe")
            {
                Autodesk.Revit.DB.Plumbing.Pipe elemPipe = elem as Pipe;
                if (!checkElement(elemPipe))
                {
                    return;
                }
                // Diameter is in feet here; OpinionThickness converts it to millimetres before the
                // table lookup.
                d = elemPipe.Diameter;
                thickness = OpinionThickness(d);
            }
            else if (elem.GetType().Name == "FlexPipe")
            {
                FlexPipe elemFlexPipe = elem as FlexPipe;
                if (!checkElement(elemFlexPipe))
                {
                    return;
                }
                d = elemFlexPipe.Diameter;
                thickness = OpinionThickness(d);
            }    
            else
            {
                if (!checkElement(elem as FamilyInstance))
                {
                    return;
                }
                thickness = Thickness;
            }

            // Zero means no config range matched or Thickness was left at 0, so a 25 mm default is
            // used.
            if (thickness == 0)
            {
                thickness = 25.0;
            }

            // The insulation type is searched again for each element, and the field keeps the
            // latest match.
            setPipeInsulation(InsulationType);
            // Thickness is in millimetres and is converted to feet for the API. If no insulation
            // type matched the name, the command reports it and fails.
            if (m_pipeInsulationType == null)
            {
                throw new InvalidOperationException("找不到管道保温类型：" + InsulationType);
            }
            PipeInsulation.Create(m_uidoc.Document, elem.Id, m_pipeInsulationType.Id, ProjectConst.MilliMeter2Foot* thickness);
        }

       private double OpinionThickness(double d){
            // Dividing by the millimetre-to-foot factor reverses the conversion used when creating
            // insulation, so readxml compares millimetres with the config's min and max.
            d = d / ProjectConst.MilliMeter2Foot;
            return readxml(city,mess,d);
        }
        private void setcityandmess()
        {
                // Only these two labels set the keys; for example "I类地区" with type "A" gives city
                // "CityI" and mess "IA".
                if (SelDistrict == "I类地区")
                {
                    city = "CityI";
                    mess = "I" + InsulationType;
                }
                else if (SelDistrict == "II类地区")
                {
                    city = "CityII";
                    mess = "II" + InsulationType;
                }
        }
        // 读config文件
        private double readxml(string cid, string mid, double d)
        {
            double th =0.0;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
          string Cpath =  Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
          string path = Cpath+"\\FENVIRIX\\Revit MEP AddIn MelmeTra_2014\\config.xml";
            // A missing file throws from Load, and a missing MYCONGIF root makes the next line
            // throw; neither is caught in this class.
            doc.Load(path);
            XmlNodeList nodeD = doc.SelectSingleNode("MYCONGIF").ChildNodes;
            foreach (XmlNode nodecity in nodeD)
            {
                XmlElement xmlcity = (XmlElement)nodecity;
              
                    // Every child whose cid and mid both match is scanned, not only the first.
                    if (xmlcity.GetAttribute("cid")==cid&&xmlcity.GetAttribute("mid")==mid)
                {
                    XmlNodeList nodeI = xmlcity.ChildNodes;
                    foreach (XmlNode nodetym in nodeI)
                    {
                        XmlElement xmltyM = (XmlElement)nodetym;
                        double D_MIN = Convert.ToDouble(xmltyM.GetAttribute("min"));
                        // A range matches when min <= d < max, with "∞" as an open upper bound.
                        // The loop does not stop at a match, so the last matching range wins: with
                        // ranges 15–50 and 50–∞, d = 50 gets the second, and a d below every min
                        // returns 0.
                        if (d >= D_MIN)
                        {
                            if (xmltyM.GetAttribute("max")== "∞" || Convert.ToDouble(xmltyM.GetAttribute("max")) > d)
                            {
                               th = Convert.ToDouble(xmltyM.GetAttribute("value"));
                            }
                        }                      
                    }
                }

            }
          return     th;
        }


        /// <summary>
        /// Picks a band by diameter in millimetres and a column by i; for example i = 1, d = 65
        /// gives arrayTh[1, 1]. Diameters between bands, such as 55 for case 0, and any i outside
        /// 0–3 return 0.
        /// </summary>
        private double OpinionThickness(int i,double d)
        {
            double th = 0;
            switch (i)
            {
                // 冷热给水
                case 0:
                    if (d >= 15 && d <= 50)
                    {
                        th = arrayTh[0, 0];
                    }
                    else if (d >= 65 && d <= 80)
                    {
                        th = arrayTh[1, 0];
                    }
                    else if (d >= 100)
                    {
                        th = arrayTh[2, 0];
                    }
                    break;
                case 1:
                    if (d >= 15 && d <= 40)
                    {
                        th = arrayTh[0, 1];
                    }
                    else if (d >= 50 && d <= 80)
                    {
                        th = arrayTh[1, 1];
                    }
                    else if (d >= 100)
                    {
                        th = arrayTh[2, 1];
                    }
                    break;
                // 热废水管
                case 2:
                    if (d >= 15 && d <= 40)
                    {
                        th = arrayTh[0, 2];
                    }
                    else if (d >= 50)
                    {
                        th = arrayTh[1, 2];
                    }
                    break;
                // 冷凝水管
                case 3:
                    if (d >= 15 && d <= 40)
                    {
                        th = arrayTh[0, 3];
                    }
                    else if (d >= 50 && d <= 150)
                    {
                        th = arrayTh[1, 3];
                    }
                    else if (d >= 200)
                    {
                        th = arrayTh[2, 3];
                    }
                    break;
                default:
                    break;
            }
            return th;
        }

        // 获取管道保温类型 
        internal void setPipeInsulation(string InsulationType)
        {
            try
            {
                PipeInsulationType insulationType = null;
                FilteredElementCollector collector = new FilteredElementCollector(m_revit.Application.ActiveUIDocument.Document);
                ICollection<Autodesk.Revit.DB.Element> collection = collector.OfClass
                   (typeof(Autodesk.Revit.DB.Plumbing.PipeInsulationType)).ToElements();
                
                foreach (Autodesk.Revit.DB.Element elem in collection)
                {
                    insulationType = elem as Autodesk.Revit.DB.Plumbing.PipeInsulationType;
                    if (insulationType.Name == InsulationType)
                    {
                        this.m_pipeInsulationType = insulationType;
                        break;
                    }
                }
            }
            catch
            {
                Autodesk.Revit.UI.TaskDialog.Show("提示!", "类型错误！");
                
            }
        }

        // 获取风管保温类型
        internal void setDuctInsulation(string InsulationType)
        {
            try
            {
                Autodesk.Revit.DB.Mechanical.DuctInsulationType insulationType = null;
                FilteredElementCollector collector = new FilteredElementCollector(m_revit.Application.ActiveUIDocument.Document);
                ICollection<Autodesk.Revit.DB.Element> collection = collector.OfClass
                   (typeof(Autodesk.Revit.DB.Mechanical.DuctInsulationType)).ToElements();
                foreach (Autodesk.Revit.DB.Element elem in collection)
                {
                    insulationType = elem as Autodesk.Revit.DB.Mechanical.DuctInsulationType;
                    if (insulationType.Name == InsulationType)
                    {
                        this.m_ductInsulationType = insulationType;
                    }
                }
            }
            catch
            {
                Autodesk.Revit.UI.TaskDialog.Show("提示!", "类型错误！");
            }
        }
    }
}
