/*
 * Runs the pr_phone_vip_analysis stored procedure for an operator, branch and date type, and
 * returns its first result row mapped to MVipAnalysisDTO.
 */
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class MVipAnalysisAppservice : BaseAppService
    {
        public virtual MVipAnalysisDTO Query(string currentOperId,string branch_no,string dateType)
        {
            // The parameter names match the @ placeholders in the exec text below.
            SqlParameter[] parameters = { new SqlParameter("oper_id", SqlDbType.VarChar),new SqlParameter("branch_no", SqlDbType.VarChar), new SqlParameter("dateType", SqlDbType.VarChar) };
            parameters[0].Value = currentOperId;
            parameters[1].Value = branch_no;
            parameters[2].Value = dateType;
            string sql = @"exec pr_phone_vip_analysis @oper_id,@branch_no,@dateType";
            var query = Repository.Database.SqlQuery<MVipAnalysisDTO>(sql, parameters);
            var list = query.ToList();
            // Only the first row is used, and an empty result makes list[0] throw
            // ArgumentOutOfRangeException.
            return list[0];
        }
    }
}
