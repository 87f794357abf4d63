/*
 * Carries one row of the picker commission report: the operator id and name, the summed pick
 * quantity and the commission amount. The property names equal the column aliases of
 * RptPickerCommissionAppService's query.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  public   class RptPickerCommissionDTO: BaseReportDTO
    {
        /// <summary>
        /// 拣货员工编号
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 拣货基数
        /// </summary>
        public decimal? pick_qty { get; set; }

        /// <summary>
        /// 佣金金额
        /// </summary>
        public decimal? commission_amount { get; set; }
    }
}
