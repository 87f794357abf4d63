/*
 * Supplies the pieces of a replenishment trace report built on BaseReportAppService: the SQL text,
 * a sum expression over the two quantities, the SQL parameters and the default sort column.
 * GetSqlString joins two row sets with union all. The first is stock rows summed per
 * four-character branch prefix and item, each with the open quantity of approved DO sheets for
 * that prefix; the second is open DO sheet lines for prefix and item pairs that have no stock row.
 * Both halves get the same optional LIKE filters, branch access filter and brand or class data
 * filter. GetParams must supply @branch_no, @item_no and @item_clsno under the same conditions
 * that make GetSqlString use them.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptReplenishTraceDOAppService : BaseReportAppService<RptReplenishTraceDODTO>
    {
        /// <summary>
        /// Each half's filters are appended between its fixed where clause and its group by text,
        /// so the order of the Append calls is what puts every condition into the right half.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sb = new System.Text.StringBuilder();
            // First half: stock rows whose branch_no is longer than four characters, grouped by
            // its first four characters and the item, with stock_qty summed; rows 123401 and
            // 123402 become one row with branch_no 1234. qs_qty is a correlated subquery over
            // approved DO sheets whose d_branch_no starts with that prefix. It sums real_qty minus
            // order_qty, with a null order_qty counting as 0, over lines where the difference is
            // positive. So real_qty 10 with order_qty 4 adds 6, real_qty 3 with order_qty 5 adds
            // nothing, and no such line gives 0. pro_code1 to pro_code6 are replaced by their
            // code_name from t_bd_base_code.
            sb.Append(@"               select left(stock.branch_no,4) branch_no,
	                (select branch_name from t_bd_branch_info
                    where t_bd_branch_info.branch_no = left(stock.branch_no,4)) as branch_name,
	                stock.item_no ,
                    item.item_name,
                    item.item_subno,
                        (select isnull(sum(DO_d.real_qty - isnull(DO_d.order_qty,0)),0)
                from t_im_sheet_master DO_m , t_im_sheet_detail DO_d   where DO_m.sheet_no = DO_d.sheet_no and DO_m.trans_no = 'DO'
                                and DO_m.approve_flag = '1' and left(stock.branch_no,4) = left(rtrim(DO_m.d_branch_no),4)
                                and (DO_d.real_qty - isnull(DO_d.order_qty,0) > 0)  and DO_d.item_no = stock.item_no  ) as qs_qty,
                sum(stock_qty) as stock_qty ,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S1'
                and code_id=item.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=item.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3'
                and code_id=item.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=item.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=item.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6'
                and code_id=item.pro_code6) as pro_code6
                from t_bd_item_info item , t_im_branch_stock stock
                where len(stock.branch_no) > 4
                and stock.item_no = item.item_no
                        ");
            // Each filter is appended only when its key is present and the trimmed value is
            // non-empty. GetParams applies the same test before adding the matching parameter, and
            // the parameter values carry the wildcards.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND stock.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_clsno LIKE @item_clsno");
            }
            //仓库权限
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // grantBranch is computed once above and reused for the second half. Operator 1001
            // gets no branch limit. For any other operator at a branch other than 0000, the first
            // four characters of branch_flag are compared with grantBranch using =. At 0000 with
            // area login they are tested against an IN list, and at 0000 without area login there
            // is no limit. grantBranch is written into the text as it stands, and when it is
            // empty, 1=2 makes the half return no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.AppendFormat(" AND left(stock.branch_flag,4)={0}", grantBranch);
                    }
                    else
                        sb.Append(" AND 1=2");

                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.AppendFormat(" AND left(stock.branch_flag,4) IN({0})", grantBranch);
                    }
                    else
                        sb.Append(" AND 1=2");
                }

            }

            //价格权限
            var type = default(Domain.Admin.Contract.DataRightType);
            string authData = null;
            bool shouldGrant = this.UsePriceDataAuthorization();
            bool datagranted = this.CheckDataGrant(currentOperId, out type, out authData);
            // shouldGrant, datagranted, type and authData are read once and reused for the second
            // half. With price data authorization off, no item filter is added. With it on and a
            // data right found, authData is written directly into an IN list on brand or class;
            // with it on but no data right, 1=2 empties the half. A right type other than Brand or
            // Class adds nothing.
            if (shouldGrant)
            {
                if (datagranted)
                {
                    if (type == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        string brandOneLevel6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When brand_one_level_6bit (default 0) is 1, the whole item_brand must be
                        // in the list. Otherwise a match on its first two characters or its first
                        // character is enough; brand AB12 passes for list entry AB or A.
                        if (brandOneLevel6Bit == "1")
                        {
                            sb.AppendFormat(" AND (item.item_brand IN({0})) ", authData);
                        }
                        else
                            sb.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", authData);
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Class rights match the first two characters or the first character of
                        // item_clsno; class 1205 passes for list entry 12 or 1.
                        sb.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", authData);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            sb.Append(@"  group by stock.item_no ,
                            left(stock.branch_no,4),
                            item.item_name,
                            item.item_subno ,
                            item.pro_code1,   --属性1
                            item.pro_code2,   --属性2
                            item.pro_code3,   --属性3
                            item.pro_code4,   --属性4
                            item.pro_code5,   --属性5
                            item.pro_code6

            ");

            // Second half: lines of approved DO sheets with positive open quantity. qs_qty is the
            // sum of real_qty minus order_qty per group. stock_qty is a subquery over stock rows
            // under the d_branch_no prefix, with isnull turning no stock into 0. The not exists
            // clause appended after the filters leaves out any prefix and item pair that has a
            // t_im_branch_stock row.
            sb.Append(@" union all
                       select left(DO_m.d_branch_no,4) branch_no,
                                   (select branch_name from t_bd_branch_info
                                   where t_bd_branch_info.branch_no = left(DO_m.d_branch_no,4)) as branch_name,
                                   DO_d.item_no ,
                                   item.item_name,
                                   item.item_subno,
                                   sum(DO_d.real_qty - isnull(DO_d.order_qty,0)) as qs_qty,
                                   stock_qty=isnull(( select sum(stock_qty) from t_im_branch_stock
                                   where item_no = DO_d.item_no and branch_no like left(rtrim(DO_m.d_branch_no),4) + '%' and len(branch_no) >4) ,0), ---配送库存
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S1'
                                   and code_id=item.pro_code1) as pro_code1,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                                    and code_id=item.pro_code2) as pro_code2,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S3'
                                   and code_id=item.pro_code3) as pro_code3,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                                    and code_id=item.pro_code4) as pro_code4,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                                    and code_id=item.pro_code5) as pro_code5,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S6'
                                   and code_id=item.pro_code6) as pro_code6
                                   from t_im_sheet_master DO_m , t_im_sheet_detail DO_d ,t_bd_item_info item
                                   where DO_m.sheet_no = DO_d.sheet_no and DO_m.trans_no = 'DO'
                                   and DO_m.approve_flag = '1'
                                   and (DO_d.real_qty - isnull(DO_d.order_qty,0)> 0)
                                   and DO_d.item_no = item.item_no
            ");
            // These are the same filters as the first half, applied to the sheet's d_branch_no and
            // item_no. The same @branch_no, @item_no and @item_clsno parameters serve both halves.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND DO_m.d_branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND DO_d.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_clsno LIKE @item_clsno");
            }
            sb.Append(@"  and not exists( select * from t_im_branch_stock stock where left(DO_m.d_branch_no,4) = left(stock.branch_no,4) and item.item_no = stock.item_no) ");
            //仓库权限
            if (currentOperId != "1001")
            {
                // Same branch access rules as the first half, tested on the sheet's branch_flag.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.AppendFormat(" AND left(DO_m.branch_flag,4)={0}", grantBranch);
                    }
                    else
                        sb.Append(" AND 1=2");

                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sb.AppendFormat(" AND left(DO_m.branch_flag,4) IN({0})", grantBranch);
                    }
                    else
                        sb.Append(" AND 1=2");
                }

            }

            //价格权限
            if (shouldGrant)
            {
                // Reuses the rights read for the first half, so both halves apply the same data
                // filter; only the brand setting is read a second time.
                if (datagranted)
                {
                    if (type == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        string brandOneLevel6BitDO = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brandOneLevel6BitDO == "1")
                        {
                            sb.AppendFormat(" AND (item.item_brand IN({0})) ", authData);
                        }
                        else
                            sb.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", authData);
                    }
                    else if (type == Domain.Admin.Contract.DataRightType.Class)
                    {
                        sb.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", authData);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            // Grouping is on the whole d_branch_no while the select shows only its first four
            // characters. Lines for 123401 and 123402 with the same item therefore give two rows,
            // both labelled 1234.
            sb.Append(@"  group by DO_d.item_no ,
                             DO_m.d_branch_no,
                            item.item_name,
                            item.item_subno ,
                            item.pro_code1,   --属性1
                            item.pro_code2,   --属性2
                            item.pro_code3,   --属性3
                            item.pro_code4,   --属性4
                            item.pro_code5,   --属性5
                            item.pro_code6

            ");
            var sql = sb.ToString();
            return sql;
        }

        /// <summary>
        /// Sum expression over the report's two quantity columns, each keeping its own name as
        /// alias.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(qs_qty) AS qs_qty,SUM(stock_qty) AS stock_qty";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();
            DateTime? beginDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A begin date that parses to null falls back to 1900-01-01 00:00.
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    dt = beginDate.Value;
                paras.Add(new SqlParameter("@oper_date_start", dt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    var selectDate = beginDate.Value;
                    var nowDate = System.DateTime.Now;
                    // An end date of today or later uses the supplied time when there is one; an
                    // earlier date, or no time, runs to 23:59:59 of that day. Yesterday's date
                    // gives yesterday 23:59:59, and today's date with time 14:30 gives 14:30. A
                    // null end date keeps 9999-01-01.
                    if (System.DateTime.Compare(selectDate, nowDate.Date) >= 0 && time.HasValue)
                    {
                        dt = time.Value;
                    }
                    else
                    {
                        dt = beginDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@oper_date_end", dt));
            }
            // branch_no and item_clsno become prefix patterns and item_no becomes a contains
            // pattern. For example, branch_no " 12 " gives 12%, and item_no 345 gives %345%, which
            // matches 0034512.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }


            return paras;
        }
        /// <summary>
        /// Sorts by the branch_no column that both halves output.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
    /// <summary>
    /// Row type of the report: each public property reads and writes a private field of the same
    /// name with 2 appended.
    /// </summary>
    public class RptReplenishTraceDODTO : BaseReportDTO
    {
        private string branch_no2;
        private string branch_name2;
        private string item_no2;
        private string item_name2;
        private string item_subno2;
        /// <summary>
        /// qs_qty holds the open DO quantity and stock_qty the summed stock under the branch
        /// prefix, both as computed in the SQL.
        /// </summary>
        private decimal? qs_qty2;
        private decimal? stock_qty2;
        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no
        {
            get { return this.branch_no2; }
            set { this.branch_no2 = value; }
        }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name
        {
            get { return this.branch_name2; }
            set { this.branch_name2 = value; }
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no
        {
            get { return this.item_no2; }
            set { this.item_no2 = value; }
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get { return this.item_name2; }
            set { this.item_name2 = value; }
        }
        /// <summary>
        /// 货号
        /// </summary>
        public string item_subno
        {
            get { return this.item_subno2; }
            set { this.item_subno2 = value; }
        }
        /// <summary>
        /// 缺货数量
        /// </summary>
        public decimal? qs_qty
        {
            get { return this.qs_qty2; }
            set { this.qs_qty2 = value; }
        }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty
        {
            get { return this.stock_qty2; }
            set { this.stock_qty2 = value; }
        }


    }
}
