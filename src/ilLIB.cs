using DevExpress.XtraEditors;
using exnLib;
using ILStandardLIB;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ILVSLib
{
    public static class ilLIB
    {
        public static bool DevMode { get { return Debugger.IsAttached; } }

        /// <summary>
        /// Ask for a file to save to; null when cancelled
        /// </summary>
        public static string GetFileToSave(string filter, string fileName, string initialDir)
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = filter, FileName = fileName, InitialDirectory = initialDir })
            {
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : null;
            }
        }

        /// <summary>
        /// True when another holder has the file open
        /// </summary>
        public static bool IsFileOpen(string fileName)
        {
            try
            {
                using (new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static DialogResult MsgBoxRsrc(string rsrcId, bool yesNo)
        {
            return XtraMessageBox.Show(GetStrRsrc(rsrcId), Application.ProductName, yesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// The query description with only the entities ids kept
        /// </summary>
        public static string KeepExceptID(string xml, params enmIntgrtyEntity[] ids)
        {
            XElement qry = XElement.Parse(xml);
            qry.Elements().Where(e => !ids.Any(id => id.ToString() == e.Name.LocalName)).Remove();
            return qry.ToString();
        }

        public static string GetStrRsrc(string id)
        {
            return ilStandardLIB.RsrcMngr.GetStrRsrc(id);
        }

        /// <summary>
        /// Open the file in the program the system has for it
        /// </summary>
        public static void OpenFile(string fileName)
        {
            // Mono does not shell-open a document itself.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("xdg-open", "\"" + fileName + "\"");
            else
                Process.Start(fileName);
        }
    }
}
