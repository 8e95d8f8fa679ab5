/*
 * Runs the WBS export against the sample project and checks three cases: the sheet it writes,
 * cancelling, and a target file held open. Export answers the export's modal dialogs from a queue
 * and asserts that every answer was used.
 */
using ClosedXML.Excel;
using exnExport;
using exnLib;
using exnMediatorLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// Goes four levels up from the test output folder to the samples folder.
    /// </summary>
    private static readonly string m_Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../samples/Project.xml");
    /// <summary>
    /// Each test gets a new file name, so tests do not share a file.
    /// </summary>
    private readonly string m_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

    /// <summary>
    /// Runs the export, answering its modal dialogs in turn from a timer on the same thread
    /// </summary>
    private object Export(params Action<Form>[] answers)
    {
        Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
        Form last = null;
        using (Timer timer = new Timer { Interval = 200 })
        {
            timer.Tick += (s, e) =>
            {
                // The newest open form is taken as the current dialog. Skipping the one already
                // answered keeps a dialog that is slow to close from taking the next answer.
                Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (dlg == null || dlg == last || queue.Count == 0) return;
                last = dlg;
                queue.Dequeue()(dlg);
            };
            timer.Start();
            object rslt = new ProjExportsIntfc(new MediatorBase(), new ProjectDomain(m_Sample)).IntfcExec(ProjMdtrActions.ExportWbsMsrmnts, null);
            // A dialog that never appeared leaves its answer queued and fails here.
            Assert.Empty(queue);
            return rslt;
        }
    }

    private static Action<Form> Save(string fileName)
    {
        return dlg =>
        {
            Controls(dlg).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
            dlg.BeginInvoke((Action)(() => dlg.AcceptButton.PerformClick()));
        };
    }

    private static Action<Form> Answer(DialogResult rslt)
    {
        return dlg => dlg.DialogResult = rslt;
    }

    private static IEnumerable<Control> Controls(Control ctrl)
    {
        return ctrl.Controls.Cast<Control>().SelectMany(Controls).Concat(new[] { ctrl });
    }

    [Fact]
    public void ExportsWbsRowsWithPriceAndCost()
    {
        Assert.Null(Export(Save(m_File), Answer(DialogResult.No)));
        using (XLWorkbook book = new XLWorkbook(m_File))
        {
            IXLWorksheet sheet = book.Worksheet(1);
            var rows = Enumerable.Range(1, 5).Select(r => string.Join("|", Enumerable.Range(1, 5).Select(c => sheet.Cell(r, c)).Select(c => c.HasFormula ? "=" + c.Value : c.GetString())));
            // Formula cells read as "=" plus their value, so a cost of 0 reads "=0". The fifth,
            // empty row checks that nothing follows the data.
            Assert.Equal(new[] { "WBS item|Unit|Price|Cost|", "Building||||", "Concrete walls|m3|120.5|=0|", "Formwork|m2|0|=0|", "||||" }, rows);
            Assert.Equal("0.00", sheet.Cell(3, 4).Style.NumberFormat.Format);
        }
        File.Delete(m_File);
    }

    [Fact]
    public void CancelWritesNothing()
    {
        Export(Answer(DialogResult.Cancel));
        Assert.False(File.Exists(m_File));
    }

    [Fact]
    public void FileOpenElsewhereIsLeftAsItWas()
    {
        File.WriteAllText(m_File, "held");
        // With FileShare.None held, the export finds the file open and must leave "held" in place.
        using (new FileStream(m_File, FileMode.Open, FileAccess.Read, FileShare.None))
            Export(Save(m_File), Answer(DialogResult.OK), Answer(DialogResult.OK)); // replace prompt, FileIsOpen
        Assert.Equal("held", File.ReadAllText(m_File));
        File.Delete(m_File);
    }
}
