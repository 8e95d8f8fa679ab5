using exnLib;
using exnMediatorLib;
using System;

namespace exnExport
{
    static class Program
    {
        /// <summary>
        /// Export the WBS of the project file args[0]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            new ProjExportsIntfc(new MediatorBase(), new ProjectDomain(args[0])).IntfcExec(ProjMdtrActions.ExportWbsMsrmnts, null);
        }
    }
}
