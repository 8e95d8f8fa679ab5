using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace exnLib
{
    public enum enmIntgrtyEntity { WBSProcess, Meshes, BQIfcMsrmnts, ClashMsrs, DocVsIfc, Rebars }

    public static class MsgsConsts
    {
        public const string XLSFileFilter = "Excel files (*.xlsx)|*.xlsx";
    }

    public interface IProjectDomainExt
    {
        ProjectTables CMSI { get; }
    }

    public class ProjectDomain : IProjectDomainExt
    {
        public ProjectDomain(string fileName)
        {
            CMSI = new ProjectTables(fileName);
        }

        public ProjectTables CMSI { get; private set; }
    }

    public class LoadPrms
    {
        public string QryId;
        // Value lists of the query's filter columns, in order; a null list filters nothing.
        public List<string>[] Filters;

        public LoadPrms(string qryId, List<string> types, List<int> responses, List<string> msrmntTypes = null)
        {
            QryId = qryId;
            Filters = new[] { types, responses?.Select(i => i.ToString()).ToList(), msrmntTypes };
        }
    }

    /// <summary>
    /// The project's tables, one per entity, read from a DataSet XML file
    /// </summary>
    public class ProjectTables
    {
        private DataSet m_Data = new DataSet();

        public ProjectTables(string fileName)
        {
            m_Data.ReadXml(fileName);
        }

        /// <summary>
        /// Rows of each entity in qryXml that holds the query prms.QryId, whose filter columns hold
        /// a value of the matching list of prms
        /// </summary>
        public DataTable ApplyAMLQuery(bool useCache, LoadPrms prms, string qryXml)
        {
            DataTable rslt = new DataTable();
            foreach (XElement ent in XElement.Parse(qryXml).Elements())
            {
                XElement qry = ent.Elements().FirstOrDefault(q => (string)q.Attribute("id") == prms.QryId);
                DataTable tbl = m_Data.Tables[ent.Name.LocalName];
                if (qry == null || tbl == null) continue;
                string[] cols = qry.Value.Split(',');
                DataTable kept = tbl.Clone();
                foreach (DataRow r in tbl.Rows)
                    if (cols.Select((c, i) => prms.Filters[i] == null || prms.Filters[i].Contains(r[c].ToString())).All(b => b))
                        kept.ImportRow(r);
                rslt.Merge(kept, false, MissingSchemaAction.Add);
            }
            return rslt;
        }
    }
}
