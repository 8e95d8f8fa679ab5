// Stand-in for the FlexCel spreadsheet writer, which no registry here serves: the members that
// ProjExportIntfc.cs calls, handed on to ClosedXML. Rows and columns count from 1.
using ClosedXML.Excel;
using System.Collections.Generic;

namespace FlexCel.Core
{
    public class TFlxFormat
    {
        public string Format;
    }

    public class TFormula
    {
        public string Text;

        // The result is only a cached value; the formula text is what is written.
        public TFormula(string text, object result = null)
        {
            Text = text;
        }
    }

    public class ExcelFile
    {
        private XLWorkbook m_Book;
        private List<TFlxFormat> m_Formats = new List<TFlxFormat>();

        public TFlxFormat GetDefaultFormat { get { return new TFlxFormat(); } }

        public void NewFile(int sheetCount)
        {
            m_Book = new XLWorkbook();
            for (int i = 1; i <= sheetCount; i++) m_Book.AddWorksheet("Sheet" + i);
        }

        public int AddFormat(TFlxFormat format)
        {
            m_Formats.Add(format);
            return m_Formats.Count - 1;
        }

        /// <summary>
        /// Width in 1/256 of a character
        /// </summary>
        public void SetColWidth(int col, int width)
        {
            m_Book.Worksheet(1).Column(col).Width = width / 256d;
        }

        public void SetCellValue(int row, int col, object value)
        {
            IXLCell cell = m_Book.Worksheet(1).Cell(row, col);
            if (value is TFormula) cell.FormulaA1 = ((TFormula)value).Text;
            else cell.Value = value;
        }

        public void SetCellValue(int row, int col, object value, int format)
        {
            SetCellValue(row, col, value);
            m_Book.Worksheet(1).Cell(row, col).Style.NumberFormat.Format = m_Formats[format].Format;
        }

        public void Save(string fileName)
        {
            m_Book.SaveAs(fileName);
        }
    }
}

namespace FlexCel.XlsAdapter
{
    public class XlsFile : FlexCel.Core.ExcelFile
    {
        public XlsFile(bool allowOverwritingFiles)
        {
        }
    }
}
