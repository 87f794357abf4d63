// Stand-in for the maker's older business-logic library: the members of CommonBLL this program calls.
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ISHOP4.BLL
{
    public static class CommonBLL
    {
        /// <summary>
        /// Takes the next sheet number of the type for the branch (procedure pr_get_sheetno).
        /// </summary>
        public static string GetSheetNo(string sheetType, string branchNo)
        {
            var sheetNo = new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output };
            using (var repository = new EvmetorRepository())
            {
                repository.Database.ExecuteSqlCommand("exec dbo.pr_get_sheetno @sheet_type, @branch_no, @sheet_no output",
                    new SqlParameter("@sheet_type", sheetType), new SqlParameter("@branch_no", branchNo), sheetNo);
            }
            return sheetNo.Value.ToString();
        }

        /// <summary>
        /// The value of a system setting (t_sys_system); empty when it is not set.
        /// </summary>
        public static string GetSystemValue(string varId)
        {
            using (var repository = new EvmetorRepository())
            {
                string value = repository.Database.SqlQuery<string>("select sys_var_value from t_sys_system where sys_var_id = @id",
                    new SqlParameter("@id", varId)).FirstOrDefault();
                return (value ?? string.Empty).Trim();
            }
        }
    }
}
