/*
 * Builds an approved-sheet report for transaction type MK, summed per item, over SQL Server tables
 * for item info, sheet details and sheet masters. GetSqlString fills a SQL template with optional
 * LIKE filters. GetParams supplies the values those filters and the date range refer to, so the
 * two must agree on which conditions are present. GetSumSqlString and GetDefaultSort hand the base
 * report service its total columns and default ordering. MKRptQueryByItemDTO carries one result
 * row, and its property names match the query's column aliases.
 */
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// Report service that only supplies the query text, its parameters, the totals expression and
    /// the sort key. Paging, execution and row mapping belong to the base class.
    /// </summary>
    public class MKRptQueryByItemAppService : BaseReportAppService<MKRptQueryByItemDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// 获取查询sql
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前登录人</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentBranchTradeType">当前机构经营方式</param>
        /// <param name="isAreaLogin">是否区域账号登陆</param>
        /// <param name="currentAreaNo">区域账号登陆所在机构编号</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sqlTemplet = "";

            #region sql语句
            StringBuilder sbSql = new StringBuilder();
            // Template slots are {0} for the user branch filter, {1} for the login branch prefix
            // literal, {2} for the class filter and {3} for the item filter. Rows are grouped by
            // tax and sale_price as well as item, so one item whose detail lines differ in either
            // value appears as several rows. tax_money takes the tax share out of a tax-inclusive
            // amount: price 11.3, qty 10 and tax 0.13 give 113 * 0.13 / 1.13 = 13. sale_money is
            // valid only because sale_price is a grouping column.
            sbSql.Append("                                      \r\n" +
                "                        SELECT  RTRIM(t_bd_item_info.item_no) AS item_no ,\r\n" +
                "                    RTRIM(t_bd_item_info.item_subno) AS item_subno ,\r\n" +
                "                    t_bd_item_info.item_name ,\r\n" +
                "                    t_bd_item_info.item_clsno ,\r\n" +
                "                    SUM(t_ms_sheet_detail.real_qty) AS real_qty ,\r\n" +
                "                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty) AS mrin_money ,\r\n" +
                "                    t_ms_sheet_detail.tax ,\r\n" +
                "                    t_ms_sheet_detail.sale_price ,\r\n" +
                "                    t_bd_item_info.scheme_price ,\r\n" +
                "                    SUM(t_ms_sheet_detail.valid_price * t_ms_sheet_detail.real_qty\r\n" +
                "                        * t_ms_sheet_detail.tax / ( 1 + t_ms_sheet_detail.tax )) AS tax_money ,\r\n" +
                "                    item_clsname = ( SELECT TOP 1\r\n" +
                "                                            item_clsname\r\n" +
                "                                     FROM   t_bd_item_cls\r\n" +
                "                                     WHERE  item_clsno = t_bd_item_info.item_clsno\r\n" +
                "                                   ),\r\n" +
                "                    SUM(t_ms_sheet_detail.real_qty) * t_ms_sheet_detail.sale_price as sale_money\r\n" +
                "            FROM    t_bd_item_info ,\r\n" +
                "                    t_ms_sheet_detail ,\r\n" +
                "                    t_ms_sheet_master\r\n" +
                "            WHERE   ( t_bd_item_info.item_no = t_ms_sheet_detail.item_no )\r\n" +
                "                    AND ( t_ms_sheet_detail.sheet_no = t_ms_sheet_master.sheet_no )\r\n" +
                "                    AND ( ( t_ms_sheet_master.approve_flag = '1' )\r\n" +
                "                          AND ( t_ms_sheet_master.trans_no = 'MK' )\r\n" +
                "                        )\r\n" +
                "                    AND ( t_ms_sheet_master.oper_date BETWEEN @beginDate\r\n" +
                "                                                      AND    @endDate )\r\n" +
                "                    AND ( t_ms_sheet_master.branch_no LIKE '{1}'  {0} )\r\n" +
                "                    {2}\r\n" +
                "                    {3}\r\n" +
                "            GROUP BY t_bd_item_info.item_no ,\r\n" +
                "                    t_bd_item_info.item_subno ,\r\n" +
                "                    t_bd_item_info.item_name ,\r\n" +
                "                    t_bd_item_info.item_clsno ,\r\n" +
                "                    t_ms_sheet_detail.tax ,\r\n" +
                "                    t_ms_sheet_detail.sale_price ,\r\n" +
                "                    t_bd_item_info.scheme_price "
        );

            sqlTemplet = sbSql.ToString();

            #endregion

            // Each filter stays empty unless its condition is present and not blank after
            // trimming. The same tests in GetParams decide whether @branch_no, @item_clsno and
            // @item_no are added, so a fragment never refers to a parameter that was not supplied.
            string branch_noSql = "";
            string item_clsnoSql = "";
            string item_noSql = "";

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Joined with AND to the login-branch LIKE. For login branch 01 and requested
                // branch 0102, both '01%' and '0102%' must match.
                branch_noSql = "  AND t_ms_sheet_master.branch_no LIKE @branch_no";
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                item_clsnoSql = "  AND t_bd_item_info.item_clsno LIKE  @item_clsno";
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                item_noSql = "  AND t_bd_item_info.item_no LIKE  @item_no";
            }

            // An operator id of "1001" clears the branch, so the prefix becomes '%' and sheets
            // from every branch match.
            if (currentOperId == "1001")
            {
                currentBranchNo = "";
            }

            // The login branch goes in as a literal with quotes doubled, and a trailing % makes it
            // a prefix match. For example, 0101 becomes '0101%'. The user-entered values stay in
            // parameters and are never put into the text.
            string sql = string.Format(sqlTemplet, branch_noSql, (currentBranchNo + "%").Replace("'", "''"),
                item_clsnoSql, item_noSql);

            return sql;
        }

        /// <summary>
        /// Totals over the aliases produced by GetSqlString. Renaming a column there breaks this
        /// expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(real_qty) AS real_qty,SUM(mrin_money) AS mrin_money,SUM(tax_money) AS tax_money,\r\n" +
                   "                     SUM(sale_money) AS sale_money ";
        }
        /// <summary>
        /// 拼接查询参数
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <param name="time">数据库最新时间</param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> par = new List<SqlParameter>();

            // These are wide default bounds, so a missing or unparsable date does not limit the
            // range on that side.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to a null DateTime leaves the default in place.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                if (date.HasValue)
                    beginDate = date.Value;
            }
            par.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                if (date.HasValue)
                {
                    DateTime dateStr = date.Value;
                    // An end date of today or later is capped at the supplied database time, when
                    // there is one. Any other end date is stretched to 23:59:59 of that day, so
                    // BETWEEN includes the whole final day.
                    if (DateTime.Compare(dateStr, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            par.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % so LIKE matches by prefix. For example, 01
                // becomes 01%.
                par.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                par.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            return par;
        }

        /// <summary>
        /// Rows are ordered by item_no unless the caller asks for another order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

    }

    /// <summary>
    /// One result row. Each property is named after a column alias in the report query.
    /// </summary>
    public class MKRptQueryByItemDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品类型
        /// </summary>
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }

        /// <summary>
        /// 类型名称
        /// </summary>
        private string _item_clsname;
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        /// <summary>
        /// 商品编码
        /// </summary>
        private string _item_no;
        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }


        /// <summary>
        /// 自编码
        /// </summary>
        private string _item_subno;
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }

        /// <summary>
        /// 商品名称
        /// </summary>
        private string _item_name;
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }


        /// <summary>
        /// 数量
        /// </summary>
        private decimal? _real_qty;
        /// <summary>
        /// Sum of real_qty over the grouped detail lines.
        /// </summary>
        public decimal? real_qty
        {
            get { return _real_qty; }
            set { _real_qty = value; }
        }

        /// <summary>
        /// 进价金额
        /// </summary>
        private decimal? _mrin_money;
        /// <summary>
        /// Sum of valid_price * real_qty.
        /// </summary>
        public decimal? mrin_money
        {
            get { return _mrin_money; }
            set { _mrin_money = value; }
        }

        /// <summary>
        /// 零售价格
        /// </summary>
        private decimal? _sale_price;
        /// <summary>
        /// A grouping column, so it is one value for each row.
        /// </summary>
        public decimal? sale_price
        {
            get { return _sale_price; }
            set { _sale_price = value; }
        }


        /// <summary>
        /// 销售金额
        /// </summary>
        private decimal? _sale_money;
        /// <summary>
        /// Summed quantity multiplied by the row's sale_price.
        /// </summary>
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        /// <summary>
        /// 税额
        /// </summary>
        private decimal? _tax_money;
        /// <summary>
        /// The tax share contained in mrin_money, worked out from tax.
        /// </summary>
        public decimal? tax_money
        {
            get { return _tax_money; }
            set { _tax_money = value; }
        }

        /// <summary>
        /// 税率(%)
        /// </summary>
        private decimal? _tax;
        /// <summary>
        /// Per-line tax value and a grouping column. The query uses it in tax / (1 + tax).
        /// </summary>
        public decimal? tax
        {
            get { return _tax; }
            set { _tax = value; }
        }
    }
}
