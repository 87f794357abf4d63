/*
 * Supplies the parts of a consignment batch report query through BaseReportAppService overrides:
 * the row SQL, its parameter values, the totals columns and the default sort. GetSqlString selects
 * t_im_batch rows, left-joined to branch, supplier, item, item class and sale-way code tables, and
 * adds an AND fragment for each filled-in filter. GetParams reads the same conditions dictionary
 * and supplies values under the same parameter names, so a filter added to one method needs its
 * counterpart in the other. The totals and sort strings name aliases from the SELECT list.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RptConsignmentQueryBatchBalanceAppService : BaseReportAppService<RptConsignmentQueryBatchBalanceDTO>
    {
        /// <summary>
        /// 拼数据sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = string.Empty;
            StringBuilder sqlData = new StringBuilder();
            //条件
            StringBuilder sqlWhere = new StringBuilder();
            
            // The {0} after WHERE 1=1 takes the filter fragments. Since 1=1 always holds, each
            // fragment can start with AND, and with no filters every batch row is returned.
            // settle_amt is computed per row as settle_qty times in_price, the same in_price that
            // is returned as settle_price.
            sqlData.Append("SELECT\r\n                             a.flow_id\r\n                            ,b.branch_no AS branch_no\r\n                            ,b.branch_name AS branch_name\r\n                            ,c.supcust_no AS supcust_no\r\n                            ,c.sup_name AS supcust_name\r\n                            ,e.item_clsno AS item_clsno\r\n                            ,e.item_clsname AS item_clsname\r\n                            ,d.item_no AS item_no\r\n                            ,d.item_name AS item_name\r\n                            ,a.settle_qty AS settle_qty\r\n                            ,a.in_price AS settle_price\r\n                            ,settle_amt = a.settle_qty * a.in_price\r\n                            ,a.batch_no AS batch_no\r\n                            ,a.oper_date AS oper_date\r\n                            ,a.trans_no AS trans_no\r\n                            ,f.code_name AS supcust_sale_way\r\n                            ,d.purchase_spec AS purchase_spec\r\n                           -- ,d.purchase_tax AS purchase_tax\r\n                            ,dbo.fn_get_item_tax(d.item_no,b.branch_no,'','1',d.purchase_tax,d.sale_tax) as purchase_tax\r\n                            ,d.unit_no AS unit_no\r\n                            ,d.item_size AS item_size\r\n                            ,d.product_area AS product_area\r\n                            FROM t_im_batch AS a\r\n                            LEFT JOIN t_bd_branch_info AS b ON a.branch_no=b.branch_no\r\n                            LEFT JOIN t_bd_supcust_info AS c ON a.supcust_no=c.supcust_no\r\n                            LEFT JOIN t_bd_item_info AS d ON a.item_no=d.item_no\r\n                            LEFT JOIN t_bd_item_cls AS e ON d.item_clsno=e.item_clsno\r\n                            LEFT JOIN t_bd_base_code AS f ON (f.type_no='SW' AND c.sale_way=f.code_id)\r\n                            WHERE 1=1 {0}");
            
            #region 拼接条件语句
            // The date filter needs both beginDate and endDate to be non-blank. With only one of
            // them set, no date filter is added, even though GetParams still sends both
            // parameters.
            if (conditions.ContainsKey("beginDate")
            && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())
            && conditions.ContainsKey("endDate")
            && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date BETWEEN @beginDate AND @endDate");
            }

            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends % to the trimmed value, making this a prefix match: branch_no
                // 01 becomes 01% and matches 01, 010 and 0123.
                sqlWhere.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This tests e.item_clsno from the left-joined class table, so when this filter is
                // set, batch rows whose item has no matching class row are dropped.
                sqlWhere.Append(" AND e.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.supcust_no LIKE @supcust_no");
            }

            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.item_no LIKE @item_no");
            }
            #endregion
            sql = string.Format(sqlData.ToString(), sqlWhere);
            return sql;
        }

        /// <summary>
        /// 排序sql
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // flow_id is the first SELECT column, taken from t_im_batch, so the default ordering
            // follows that column rather than date or branch.
            return "flow_id";
        }

        /// <summary>
        /// 获取统计数据的SQL
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These sums use the settle_qty and settle_amt aliases of the row query, not table
            // columns, so renaming either alias in GetSqlString breaks these totals.
            string sumSql = "SUM(settle_qty) AS settle_qty\r\n,SUM(settle_amt) AS settle_amt";
            return sumSql;
        }

        /// <summary>
        /// Adds all six parameters on every call, whether or not GetSqlString used them; missing or
        /// blank text filters get DBNull. time only matters when an end date is given.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0), dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tempBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tempBeginDate.HasValue)
                    dtBegin = tempBeginDate.Value;
            }
            // The begin date is sent as a yyyy-MM-dd string, which drops any time of day, while
            // the end date below is sent as a DateTime.
            sqlParams.Add(new SqlParameter("@beginDate", dtBegin.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tempEndDate = conditions["endDate"].ToObject<DateTime?>();
                if (tempEndDate.HasValue)
                {
                    var inputTime = tempEndDate.Value;
                    var nowTime = DateTime.Now;

                    // 如果取值是今天时间并且 intime有值，条件的结束日期取intime时间点
                    if (DateTime.Compare(inputTime, nowTime.Date) >= 0 && time != null)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        // An end day D at 00:00 plus 23 h, 59 min and 59 s gives D 23:59:59, so
                        // the whole chosen day falls inside the BETWEEN range.
                        dtEnd = tempEndDate.Value;
                        dtEnd = dtEnd.AddHours(23);
                        dtEnd = dtEnd.AddMinutes(59);
                        dtEnd = dtEnd.AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", dtEnd));
            //供应商
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                // The DBNull value is never compared, because GetSqlString adds no supplier
                // condition when this filter is blank; the same holds for the three filters below.
                sqlParams.Add(new SqlParameter("@supcust_no", System.DBNull.Value));
            }
            //机构
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@branch_no", System.DBNull.Value));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_clsno", System.DBNull.Value));
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                sqlParams.Add(new SqlParameter("@item_no", System.DBNull.Value));
            }
            return sqlParams;
        }
    }
}
