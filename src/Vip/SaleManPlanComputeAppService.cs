/*
 * Runs the stored procedure pr_sale_man_plan_compute for one sale id and branch, in the year and
 * month taken from a date string. Compute reports failure by returning false with the exception
 * text in message, instead of throwing.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanComputeAppService : BaseAppService
    {

        private ISysSettingService _sysSetSrv;

        private IOperGrantService _operGrant;

        public SaleManPlanComputeAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// date is parsed with DateTime.Parse under the current culture. Any failure, in parsing or
        /// in the database call, lands in the catch block.
        /// </summary>
        public bool Compute(string date,string branch,string saleId,string operId,out string message)
        {
            message = string.Empty;
            try
            {
                SqlParameter[] ps = { new SqlParameter("@sale_id", SqlDbType.VarChar), new SqlParameter("@branch_no", SqlDbType.VarChar), new SqlParameter("@year", SqlDbType.VarChar), new SqlParameter("@month", SqlDbType.VarChar), new SqlParameter("@oper_id", SqlDbType.VarChar) };
                DateTime d = DateTime.Parse(date);
                string year = d.Year.ToString();
                string month = d.Month.ToString();
                // The month is padded to two digits, so 3 is sent as "03" while 11 stays "11".
                if (month.Length < 2)
                {
                    //用0补齐
                    month = "0" + month;
                }
                ps[0].Value = saleId;
                ps[1].Value = branch;
                ps[2].Value = year;
                ps[3].Value = month;
                ps[4].Value = operId;
                // DoNotEnsureTransaction means Entity Framework opens no transaction around the
                // call, so commit and rollback depend only on the procedure's own handling.
                Repository.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "exec pr_sale_man_plan_compute @sale_id,@branch_no,@year,@month,@oper_id", ps);
            }
            catch(Exception e)
            {
                // message receives the full exception text, including the stack trace.
                message = e.ToString();
                return false;
            }
            return true;
        }


    }
}
