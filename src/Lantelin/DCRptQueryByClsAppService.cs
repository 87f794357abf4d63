/*
 * Builds a summary of trans_no 'DC' check sheets for the report base class through GetSqlString,
 * GetParams, GetSumSqlString and GetDefaultSort. Rows are grouped by sheet, branch and the first
 * two characters of the item class. It also offers two helpers that read the repository directly.
 * SupGrantFlag returns an operator's sup_grant_flag, and QuerySheetNoList returns day_clean items
 * filtered in memory by a search text. The report SQL names @beginDate, @endDate, @stockNo and
 * @item_clsno, and GetParams supplies each one on every call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class DCRptQueryByClsAppService : BaseReportAppService<DCRptQueryByClsDTO>
    {
          private ISysSettingService sysSetSrv = new SysSettingService();
             private IOperGrantService operGntSrv = new OperGrantService();
             /// <summary>
             /// The text is constant and all filtering comes from parameters. Grouping by the first
             /// two characters of item_clsno means a sheet with items in classes 0203 and 0207
             /// yields one row for class 02.
             /// </summary>
             protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             string sql = "";
            StringBuilder conds = new StringBuilder();
                       
            // stock_qty sums recheck_qty and check_qty sums real_qty; the balance columns use
            // their difference. Counting 12 against a recheck of 10 adds 2 to balance_qty and
            // 2*sale_price to balance_sale_amt. plus_amt sums the sale-minus-in-price margin on
            // the counted quantity.
            conds.Append(@"
                     SELECT * from (select 1 rownum,t.*  from(SELECT
                                 t_im_check_master.sheet_no,
	                             t_im_check_master.branch_no,
                                 t_bd_branch_info.branch_name,
                                 substring(t_bd_item_info.item_clsno,1,2) as item_clsno,
	                             item_clsname = (select top 1 item_clsname from t_bd_item_cls where item_clsno = substring(t_bd_item_info.item_clsno,1,2)),
                                 sum(t_im_check_detail.recheck_qty) as stock_qty,
                                 sum(t_im_check_detail.real_qty) as check_qty,
                                 sum(t_im_check_detail.real_qty - t_im_check_detail.recheck_qty) as balance_qty,
                                 sum(t_im_check_detail.in_price * t_im_check_detail.real_qty) as check_amt,
                                 sum(t_im_check_detail.sale_price * t_im_check_detail.real_qty) as check_sale_amt,
                                 sum((t_im_check_detail.sale_price - t_im_check_detail.in_price) * t_im_check_detail.real_qty) as plus_amt,
                                 sum(t_im_check_detail.in_price * t_im_check_detail.real_qty * t_bd_item_info.purchase_tax/ ( 1 +  t_bd_item_info.purchase_tax)) as check_notax_amt,
                                 sum(t_im_check_detail.in_price * (t_im_check_detail.real_qty - t_im_check_detail.recheck_qty)) as balance_amt,
                                 sum(t_im_check_detail.sale_price * (t_im_check_detail.real_qty - t_im_check_detail.recheck_qty)) as balance_sale_amt
                                FROM t_im_check_master,
                                     t_im_check_detail,
                                     t_bd_item_info,
                                     t_bd_branch_info
                                WHERE( t_im_check_master.sheet_no = t_im_check_detail.sheet_no ) and
	                                 (t_im_check_master.trans_no = 'DC') and
                                     ( t_im_check_detail.item_no = t_bd_item_info.item_no ) and
                                     ( t_im_check_master.branch_no = t_bd_branch_info.branch_no ) and
                                      ( t_im_check_master.oper_date between @beginDate and @endDate ) and
                                    --( t_im_check_master.branch_no like '{0}' ) and
                                      ( t_im_check_master.branch_no like @stockNo ) and
                                      t_bd_item_info.item_clsno like @item_clsno group by t_im_check_master.sheet_no,
                            t_im_check_master.branch_no,
                            t_bd_branch_info.branch_name,
                            substring(t_bd_item_info.item_clsno,1,2)) t) tb  ");

            // The format's {0} placeholder lies inside a -- comment line of the SQL, so the branch
            // prefix has no effect and branches are filtered by @stockNo only.
            sql = string.Format(conds.ToString(), currentBranchNo + "%");
            return sql;
        }
        protected override string GetSumSqlString()
        {
            return "SUM(check_qty) AS check_qty,SUM(check_amt) AS check_amt,SUM(check_notax_amt) AS check_notax_amt ,SUM(check_sale_amt) AS check_sale_amt ,SUM(plus_amt) AS plus_amt ,SUM(stock_qty) AS stock_qty ,SUM(balance_qty) AS balance_qty ,SUM(balance_amt) AS balance_amt ,SUM(balance_sale_amt) AS balance_sale_amt ";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            DateTime beginTime = new DateTime(1900, 01, 01, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 01, 01, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempTime = conditions["beginDate"].ToObject<DateTime?>();
                if (tempTime.HasValue) beginTime = tempTime.Value;
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginTime));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempTime = conditions["endDate"].ToObject<DateTime?>();
                if (tempTime.HasValue)
                {
                    DateTime tempV = (DateTime)tempTime;

                    // An end date of today or later is replaced by time when time is given;
                    // otherwise the end date is pushed to 23:59:59 of that day so its sheets are
                    // included.
                    if ((DateTime.Compare(tempV, DateTime.Now.Date)) >= 0 && time != null)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = tempTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", endTime));
            // A trimmed value becomes a prefix pattern (02 becomes 02%), and a missing or blank
            // one becomes %, which matches every row.
            if (conditions.ContainsKey("stockNo") && !String.IsNullOrEmpty(conditions["stockNo"].ToObject<string>().Trim()))
            {
               sqlParams.Add(new SqlParameter("@stockNo", conditions["stockNo"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@stockNo", "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_clsno", "%"));
            }
            return sqlParams;
        }
        protected override string GetDefaultSort()
        {
            return "sheet_no";
        }
        /// <summary>
        /// Returns "0" for an unknown operator id, otherwise whatever sup_grant_flag holds on the
        /// first matching t_sys_operator row, null included. Operator id 1001 gets "0" whatever its
        /// stored flag, because the override runs after the lookup.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string flag = "0";
            t_sys_operator bran = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (bran != null)
            {
                flag = bran.sup_grant_flag;
            }
            if (CurrentOperId == "1001")
            {
                flag = "0";
            }
            return flag;
        }
       
          /// <summary>
          /// Only query shapes the result. The database filter keeps items whose status is not "2"
          /// (a null status counts as empty) and whose day_clean is "1" or "2", and loads all of
          /// them before searching. total is always set to 0, whatever the number of returned rows.
          /// </summary>
          public List<DCDetailDTO> QuerySheetNoList(string type, string tradeType, string branchNo, string query, string operId, int? pageIndex, int? pageSize, out int total)
        {
            List<DCDetailDTO> ids = new List<DCDetailDTO>();

            IQueryable<DCDetailDTO> rqlstID = Repository.t_bd_item_info.Where(i => !"2".Equals(i.status ?? "") && (i.day_clean == "2" || i.day_clean == "1"))
            .Select(i => new DCDetailDTO
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                stock_type = i.stock_type,
                day_clean = i.day_clean,
                combine_sta = i.combine_sta
            });
            List<DCDetailDTO> payIds = rqlstID.ToList();
             // The search runs in memory after ToList, so string.Contains matches
             // case-sensitively. A query of " 690 " is trimmed to 690 and keeps items whose
             // item_no or item_subno contains it, such as 6901234.
             if (!String.IsNullOrEmpty((query ?? "").Trim()))
            {
                payIds = payIds.FindAll(x =>  x.item_no.Contains((query ?? "").Trim())  || x.item_subno.Contains((query ?? "").Trim()));
            }
            ids.AddRange(payIds);
            total = 0;
            return ids;
        }
    }
}
