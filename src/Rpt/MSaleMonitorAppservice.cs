/*
 * Reads the sales-monitor figures for an operator and an optional branch through two stored
 * procedures, pr_phone_sale_monitor and pr_phone_sale_porfitmonitor. Both methods build the same
 * two parameters and return only the first row the procedure yields, mapped to MSaleMonitorDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售监控服务
    /// </summary>
    public class MSaleMonitorAppservice : BaseAppService
    {

        /// <summary>
        /// 销售监控查询
        /// </summary>
        /// <param name="currentOperId">操作员</param>
        /// <param name="branch_no">门店编号</param>
        /// <returns></returns>
        public virtual MSaleMonitorDTO Query(string currentOperId, string branch_no)
        {
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("oper_id",System.Data.SqlDbType.VarChar),
                new SqlParameter("branch_no",System.Data.SqlDbType.VarChar)
               };
            parameters[0].Value = currentOperId;//操作员

            // A blank branch_no is sent as NULL; any other value is sent with a trailing '%'.
            if (string.IsNullOrWhiteSpace(branch_no))
            {
                parameters[1].Value = DBNull.Value;
            }
            else
            {
                parameters[1].Value = branch_no + "%";
            }
            string SQL = "exec pr_phone_sale_monitor @oper_id,@branch_no";
            // SqlQuery is deferred; ToList on the next statement runs the procedure.
            var q = Repository.Database.SqlQuery<MSaleMonitorDTO>(SQL, parameters);

            List<MSaleMonitorDTO> Msale = q.ToList();
            // The procedure must return at least one row. With none, FirstOrDefault yields null
            // and reading vip_profit_rate throws NullReferenceException before Msale[0] is
            // reached.
            var VipProfitList = Msale.FirstOrDefault().vip_profit_rate;
            return Msale[0];
        }

        /// <summary>
        /// 销售监控查询
        /// </summary>
        /// <param name="currentOperId">操作员</param>
        /// <param name="branch_no">门店编号</param>
        /// <returns></returns>
        public MSaleMonitorDTO QueryProfitRatio(string currentOperId, string branch_no)
        {
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("oper_id",System.Data.SqlDbType.VarChar),
                new SqlParameter("branch_no",System.Data.SqlDbType.VarChar)
               };
            parameters[0].Value = currentOperId;//操作员

            // Same parameter rule as Query: blank branch_no becomes NULL, and anything else gets a
            // trailing '%'.
            if (string.IsNullOrWhiteSpace(branch_no))
            {
                parameters[1].Value = DBNull.Value;
            }
            else
            {
                parameters[1].Value = branch_no + "%";
            }
            string SQL = "exec pr_phone_sale_porfitmonitor @oper_id,@branch_no";
            var q = Repository.Database.SqlQuery<MSaleMonitorDTO>(SQL, parameters);

            List<MSaleMonitorDTO> Msale = q.ToList();
            // As in Query, an empty result throws here when vip_profit_rate is read from a null
            // first row.
            var VipProfitList = Msale.FirstOrDefault().vip_profit_rate;
            return Msale[0];
        }


    }
}
