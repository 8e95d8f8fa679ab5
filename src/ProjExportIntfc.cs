/*
 * Exports a project's WBS items to an Excel workbook through FlexCel, with each item's quantity
 * per model, its price and cost formulas. A mediator call with the ExportWbsMsrmnts action runs
 * the export. It asks for a target file, loads the WBS rows and the quantities of each licensed
 * model module from the project, and adds up the quantities per WBS Id. It then writes a header
 * row and one row per WBS item. Which quantity columns appear depends on whether the 2D, rebar and
 * 3D modules are licensed, and the header and data rows repeat the same licence checks so values
 * stay under their headers.
 */
using Activatar;
using ILStandardLIB;
using ILVSLib;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using exnLib;
using exnMediatorLib;
using Licensing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace exnExport
{
    /// <summary>
    /// Mediator endpoint that handles only the WBS measurement export; the project given to the
    /// constructor is the source for every query.
    /// </summary>
    public class ProjExportsIntfc : MediatorIntfc
    {
        /// <summary>
        /// Project whose CMSI service runs all DoLoad queries; set once in the constructor.
        /// </summary>
        private IProjectDomainExt m_Proj = null;

        // Constructor:
        public ProjExportsIntfc(MediatorBase mediatorBase, IProjectDomainExt proj) : base(mediatorBase)
        {
            m_Proj = proj;
        }

        // Overload base methods:
        public override object IntfcExec(ProjMdtrActions ActionId, object prms)
        {
            // Any other action is ignored, and the method returns null in every case.
            switch (ActionId)
            {
                case ProjMdtrActions.ExportWbsMsrmnts:
                    ExportWbsMsrmnts(); break;
            }
            return null;
        }

        /// <summary>
        /// Get filename to export to
        /// </summary>
        /// <returns></returns>
        private string GetFileName()
        {
            // In development mode a fixed path is offered as the default.
            string filename = ilLIB.GetFileToSave(MsgsConsts.XLSFileFilter, ilLIB.DevMode ? @"c:\0_c\WBSValues.xlsx" : string.Empty, null); // returns only if filename is valid
            if (!string.IsNullOrEmpty(filename))
            {
                // An existing file that is open elsewhere can't be overwritten, so the user is
                // told and null is returned, which stops the export.
                if (System.IO.File.Exists(filename) && ilLIB.IsFileOpen(filename))
                {
                    ilLIB.MsgBoxRsrc("FileIsOpen", false);
                    filename = null;
                }
            }
            return filename;
        }

        /// <summary>
        /// Find quantity 
        /// </summary>
        /// <param name="qnts"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        private double GetQnt(List<Qnt> qnts, Guid Id)
        {
            // Returns the sum of the quantities of the entries with that Id, or 0 when no entry
            // matches. This covers unlicensed modules, whose lists stay empty.
            return qnts.Where(q => q.Id == Id).Sum(q => q.Quantity);
        }

        /// <summary>
        /// Builds a fixed-decimal format from the default cell format and returns the index FlexCel
        /// assigns to it, which SetCellValue takes as the cell format.
        /// </summary>
        private int SetNumFormat(ExcelFile Xls, short precision)
        {
            TFlxFormat format = Xls.GetDefaultFormat;
            // Pads "0." with zeros to precision + 2 characters: precision 2 gives "0.00".
            format.Format = "0.".PadRight(precision + 2, '0');
            return Xls.AddFormat(format);
        }

        /// <summary>
        /// Export WBS measurements
        /// </summary>
        private void ExportWbsMsrmnts()
        {
            string fn = GetFileName();
            // A cancelled dialog or an open file ends the export before anything is loaded or
            // written.
            if (string.IsNullOrEmpty(fn)) return;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                List<WbsItemVals> WbsVals = DoLoad();
                // New workbook with a single sheet.
                ExcelFile xls = new XlsFile(true);
                xls.NewFile(1);
                int rsltNmbrFmt = SetNumFormat(xls, 2); // result values rounded to 2 decimals
                xls.SetColWidth(1, 7800);
                int row = 1;
                // col is advanced after each header, so after the optional quantity headers it
                // equals 3 plus the number of licensed modules.
                int col = 1;
                xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("WBSItem")); // header
                xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("Unit"));
                if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._2DModel))
                    xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("Qnt2d"));
                if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules.RebarsModel))
                    xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("QntRebars"));
                if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._3DModel))
                    xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("QntIfc"));
                // A total column appears only with two or three quantity columns; with a single
                // one, that column is used directly.
                bool addTotal = col > 4;
                // Built before the total header advances col, so col still counts only quantity
                // columns. With all three modules col is 6 and the template is
                // "=Round(C{0}+D{0}+E{0},2)".
                string frmtTotal = @"=Round(C{0}" + (col > 4 ? "+D{0}" : string.Empty) + (col > 5 ? "+E{0}" : string.Empty) + @",2)";
                // Chooses the quantity and price columns for the cost. One module (col 4):
                // quantity C times price D. Two modules (col 5): total E times price F. Three (col
                // 6): total F times price G, giving "=Round(F{0}*G{0},2)".
                string frmt = @"=Round(" + (col == 4 ? "C" : col == 5 ? "E" : "F") + @"{0}*" + (col == 4 ? "D" : col == 5 ? "F" : "G") + @"{0},2)";
                if (addTotal) xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("QntTotal"));
                xls.SetCellValue(row, col++, ilStandardLIB.RsrcMngr.rsrcGetMessage("Price"));
                // Cost is the last column, so col isn't advanced.
                xls.SetCellValue(row, col, ilStandardLIB.RsrcMngr.rsrcGetMessage("Cost"));
                foreach (WbsItemVals item in WbsVals)
                {
                    // add data rows
                    row++; col = 1;
                    xls.SetCellValue(row, col++, item.Descr);
                    xls.SetCellValue(row, col++, item.Unit);
                    // Only rows of type "0003" get quantities, price and formulas; other WBS rows
                    // carry only description and unit.
                    if (item.ObjType == "0003")
                    {
                        // Same licence checks in the same order as the header, so each value lands
                        // under its own header.
                        if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._2DModel))
                            xls.SetCellValue(row, col++, item.Val2d);
                        if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules.RebarsModel))
                            xls.SetCellValue(row, col++, item.ValRebars);
                        if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._3DModel))
                            xls.SetCellValue(row, col++, item.ValIfc);
                        // The row number replaces {0}; row 5 with three modules gives
                        // "=Round(C5+D5+E5,2)".
                        if (addTotal) xls.SetCellValue(row, col++, new TFormula(string.Format(frmtTotal, row)), rsltNmbrFmt);
                        xls.SetCellValue(row, col++, item.Price);
                        xls.SetCellValue(row, col, new TFormula(string.Format(frmt, row), 2), rsltNmbrFmt);
                    }
                }
                xls.Save(fn);
            }
            finally
            {
                // Restores the cursor even when loading or saving throws; the exception then
                // propagates and the open prompt is skipped.
                Cursor.Current = Cursors.Default;
            }
            DialogResult rslt = XtraMessageBox.Show(ilStandardLIB.RsrcMngr.GetStrRsrc("AskOpenXLS"), ilStandardLIB.RsrcMngr.GetStrRsrc("OpenXLS"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // The saved file is opened only when the user answers Yes.
            if (rslt == DialogResult.Yes) ilLIB.OpenFile(fn);
        }

        /// <summary>
        /// Load data from db
        /// </summary>
        /// <returns></returns>
        private List<WbsItemVals> DoLoad()
        {
            // WBS:
            LoadPrms ldPrms = new LoadPrms("SelAllWbsObjs", new List<string>() { "64",  "65",  "3",   "0", "66" }, // group types
                                                                   new List<int>() { 3 } ); // show response
            // Each row's WPGID must parse as a Guid, or the Guid constructor below throws.
            DataTable dt = m_Proj.CMSI.ApplyAMLQuery(false, ldPrms, ilLIB.KeepExceptID(ilLIB.GetStrRsrc("XmlQryDescr"), enmIntgrtyEntity.WBSProcess));
            // Each WBS row becomes a WbsItemVals; a database null price becomes 0, and quantities
            // stay 0 until the summary step.
            List<WbsItemVals> WbsVals = dt.AsEnumerable().Select(p => new WbsItemVals
            {
                Id = new Guid(p["WPGID"].ToString()),
                ObjType = p["ObjType"].ToString(),
                Descr = p["WPDescr"].ToString(),
                Unit = p["WPUnit"].ToString(),
                Price = p["WPPrice"] == DBNull.Value ? 0d : Convert.ToDouble(p["WPPrice"].ToString())
            }).ToList();
            // 2D:
            List<Qnt> qnt2d = new List<Qnt>();
            // Each module's list starts empty and is filled only when that module is licensed.
            if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._2DModel))
            {
                string mtraxml = ilLIB.KeepExceptID(ilLIB.GetStrRsrc("XmlQryDescr"), enmIntgrtyEntity.Meshes, enmIntgrtyEntity.BQIfcMsrmnts);
                LoadPrms mergedPrms = new LoadPrms("2DRelId", new List<string>() { "0001" }, new List<int>() { 3 });// get all 2d object included into WBS
                DataTable dtMrg = m_Proj.CMSI.ApplyAMLQuery(false, mergedPrms, mtraxml);
                // add user quantities
                mtraxml = ilLIB.KeepExceptID(ilLIB.GetStrRsrc("XmlQryDescr"), enmIntgrtyEntity.BQIfcMsrmnts, enmIntgrtyEntity.ClashMsrs, enmIntgrtyEntity.DocVsIfc);
                mergedPrms = new LoadPrms("2DRelId",
                                         new List<string>() { "0001" }, new List<int>() { 3 }, // IfcEntity
                                         new List<string>() { "1", "0" }); // MesurementType
                // User-entered quantities, read with another entity filter and measurement types.
                // Both tables need WPGID and Value columns, since their rows are concatenated and
                // grouped; values 2.5 and 1.5 for one WPGID give a single Qnt of 4.
                DataTable dtUsr = m_Proj.CMSI.ApplyAMLQuery(false, mergedPrms, mtraxml);
                // sum user and CAD input:
                qnt2d = dtMrg.AsEnumerable().Concat(dtUsr.AsEnumerable())
                    .GroupBy(q2d => q2d["WPGID"].ToString(), q2d => new
                    {
                        Id = new Guid(q2d["WPGID"].ToString()),
                        qnt = Convert.ToDouble(q2d["Value"].ToString())
                    }).Select(r => new Qnt
                {
                    Id = new Guid(r.Key),
                    Quantity = r.Sum(q => q.qnt)
                }).ToList(); // get result
            }
            // Rebars:
            List<Qnt> qntRebars = new List<Qnt>();
            if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules.RebarsModel))
            {
                string mtraxml = ilLIB.KeepExceptID(ilLIB.GetStrRsrc("XmlQryDescr"), enmIntgrtyEntity.Rebars);
                LoadPrms mergedPrms = new LoadPrms("Rebar_WbsId", new List<string>() { "0001" }, // IfcEntity; 
                                                                  new List<int>() { 3, 4, 5, 9 } ); // show responses
                DataTable dtRebars = m_Proj.CMSI.ApplyAMLQuery(false, mergedPrms, mtraxml);
                // One Qnt per rebar row holding its weight, without grouping; GetQnt adds them
                // later, so weights 10 and 15 for one WBS Id give 25.
                qntRebars = dtRebars.AsEnumerable().Select(qRebars => new Qnt
                {
                    Id = new Guid(qRebars["WBSId"].ToString()),
                    Quantity = Convert.ToDouble(qRebars["Weight"].ToString())
                }).ToList();
            }
            // 3D:
            List<Qnt> qntIfc = new List<Qnt>();
            if (LicenseController.LicCtrl.ModuleIsAvailable(lncModules._3DModel))
            {
                string mtraxml = ilLIB.KeepExceptID(ilLIB.GetStrRsrc("XmlQryDescr"), enmIntgrtyEntity.BQIfcMsrmnts);
                LoadPrms mergedPrms = new LoadPrms("BQIfcMsrmnt_WbsId",
                                                   new List<string>() { "0001" }, new List<int>() { 3, 4, 5, 9 }, // IfcEntity; show responses
                                                   new List<string>() { "1", "0" }); // MesurementType
                DataTable dtIfc = m_Proj.CMSI.ApplyAMLQuery(false, mergedPrms, mtraxml);
                // Field<Guid> requires the IfcMsrmntWBSId column to hold Guid values, not strings.
                qntIfc = dtIfc.AsEnumerable().Select(qIfc => new Qnt
                {
                    Id = qIfc.Field<Guid>("IfcMsrmntWBSId"),
                    Quantity = 0d
                }).ToList();
            }
            // Summary:
            foreach (WbsItemVals item in WbsVals.Where(w => w.ObjType == "0003")) // only work packages
            {
                // GetQnt sums every entry with the Id, so ungrouped lists such as the rebar list
                // still yield one total per item.
                item.Val2d = GetQnt(qnt2d, item.Id);
                item.ValRebars = GetQnt(qntRebars, item.Id);
                item.ValIfc = GetQnt(qntIfc, item.Id);
            }
            // Returns all WBS rows, including those not of type "0003", in query order.
            return WbsVals;
        }
    }
    /// <summary>
    /// A quantity of a WBS item Id, taken from a single model source.
    /// </summary>
    public class Qnt
    {
        public Guid Id { get; set; }
        public double Quantity { get; set; }
    }
    /// <summary>
    /// One exported row: WBS Id, type code, description, unit, price and the quantity from each
    /// model source.
    /// </summary>
    public class WbsItemVals
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Compared with "0003" to decide which rows receive quantities, price and formulas.
        /// </summary>
        public string ObjType { get; set; }
        public string Descr { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// The three quantity values are filled only for "0003" items and stay 0 otherwise.
        /// </summary>
        public double Val2d { get; set; }
        public double ValRebars { get; set; }
        public double ValIfc { get; set; }
        public double Price { get; set; }
    }
}
