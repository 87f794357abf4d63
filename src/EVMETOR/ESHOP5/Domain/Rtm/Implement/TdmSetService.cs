using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// The pay-in settings of a supplier at a branch (t_rm_tdm_master, lines in t_rm_tdm_detail).
    /// </summary>
    public class TdmSetService
    {
        /// <summary>
        /// The settings of the supplier (supcust_no) at the branch, newest set first.
        /// </summary>
        public List<t_rm_tdm_master> GetTdmMasterBySupNo(string supcustNo, string branchNo)
        {
            using (var repository = new EvmetorRepository())
            {
                return repository.Database.SqlQuery<t_rm_tdm_master>(
                    "SELECT * FROM t_rm_tdm_master WHERE supcust_no = @supcust_no AND branch_no = @branch_no ORDER BY set_no DESC",
                    new SqlParameter("@supcust_no", (supcustNo ?? string.Empty).Trim()),
                    new SqlParameter("@branch_no", (branchNo ?? string.Empty).Trim())).ToList();
            }
        }

        /// <summary>
        /// The lines of the setting set_no, all their columns.
        /// </summary>
        public DataTable GetTdmDetailsBySetNo(string setNo)
        {
            var table = new DataTable("t_rm_tdm_detail");
            using (var repository = new EvmetorRepository())
            using (var command = new SqlCommand("SELECT * FROM t_rm_tdm_detail WHERE set_no = @set_no",
                (SqlConnection)repository.Database.Connection))
            using (var adapter = new SqlDataAdapter(command))
            {
                command.Parameters.AddWithValue("@set_no", (setNo ?? string.Empty).Trim());
                adapter.Fill(table);
            }
            return table;
        }
    }
}
