/*
 * Looks up the program's strings: one shared StrRsrcMngr reads the exnExport.Strings resources
 * from its own assembly, and both lookup methods return GetString for the id.
 */
using System.Resources;

namespace ILStandardLIB
{
    public static class ilStandardLIB
    {
        public static readonly StrRsrcMngr RsrcMngr = new StrRsrcMngr();
    }

    /// <summary>
    /// The program's string resources, Strings.restext
    /// </summary>
    public class StrRsrcMngr : ResourceManager
    {
        public StrRsrcMngr() : base("exnExport.Strings", typeof(StrRsrcMngr).Assembly)
        {
        }

        public string GetStrRsrc(string id)
        {
            return GetString(id);
        }

        public string rsrcGetMessage(string id)
        {
            return GetString(id);
        }
    }
}
