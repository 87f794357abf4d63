/*
 * Builds the query for a trial-sale item summary report over the sales flow, grouped per item with
 * no breakdown by branch. GetSqlString gathers a condition string from the optional filters, the
 * operator's branch grant and the brand or class data rights. It then appends the GROUP BY and
 * drops the result into the SELECT template. GetParams must supply a SqlParameter for each
 * @placeholder that string can hold, using the same present-and-not-blank test per key.
 * GetSumSqlString and GetDefaultSort give the totals row and the default order, and the DTO's
 * property names equal the SELECT's column aliases.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.GARRITIX;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    //--商品试销查询（汇总不包含分店）
    public class RptTrySaleQueryItemSummaryNotIncludeBranchAppService : BaseReportAppService<RptTrySaleQueryItemSummaryNotIncludeBranchDTO>
    {
        //sql语句
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)//绝对不允许删除该方法
        {
            StringBuilder sbCondi = new StringBuilder();
            // Every row must belong to an item whose try_flag is '1'. A NULL flag counts as '0',
            // so sales whose item has no t_bd_item_info row are dropped too, because the left join
            // leaves try_flag NULL for them.
            sbCondi.Append(" AND  isnull(b.try_flag,'0') ='1'");
            // A filter is added only when its key exists and its trimmed value is non-blank.
            // GetParams repeats this exact test, so adding or changing a filter here without the
            // matching change there leaves an undeclared @name in the SQL.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                // Both date bounds are inclusive. GetParams widens a past end date to 23:59:59 of
                // that day so the whole last day is covered.
                sbCondi.Append(" AND e.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                sbCondi.Append(" AND e.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                // GetParams appends % to these values, so each LIKE is a prefix match: a branch_no
                // of 01 matches 0101 and 0102.
                sbCondi.Append(" AND e.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                sbCondi.Append(" AND e.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                sbCondi.Append(" AND b.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                sbCondi.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                sbCondi.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                // The supcust_no condition filters on the item's main supplier column,
                // b.main_supcust.
                sbCondi.Append(" AND b.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                // A branch without a class, or a sale whose branch has no t_bd_branch_info row,
                // reads as '' here and so never matches a non-blank branch class prefix.
                sbCondi.Append(" AND ISNULL(t_bd_branch_info.branch_clsno,'') LIKE @branch_clsno");
            }

            #region 营业部门权限类型
            //总部
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            #region 总部
            // Operator 1001 gets no branch restriction at all, and neither does a 0000 login that
            // is not an area login.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // Only the first four characters of e.branch_no are compared. An empty grant
                    // adds AND 1=2, so the query returns no rows instead of all branches.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        sbCondi.AppendFormat(" AND (left(e.branch_no,4)={0})", branchNo);
                    }
                    else
                        sbCondi.Append(" AND 1=2");


                }
                else if (currentBranchNo == "0000" && isAreaLogin)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        sbCondi.AppendFormat(" AND (left(e.branch_no,4) IN({0}))", branchNo);
                    }
                    else
                        sbCondi.Append(" AND 1=2");
                }
            }
            #endregion
            #endregion

            #region 商品品牌按服装等级分（销售授权）

            DataRightType dataRightType;
            string rights;
            // The brand/class rights block runs only when UsePriceDataAuthorization() returns
            // true; otherwise no item restriction is added.
            bool isBrand1to6GradeCalculate = UsePriceDataAuthorization();
            // CheckDataGrant reports whether the operator has a data grant, which kind it is, and
            // the rights text that is spliced into the IN() lists below.
            bool result = CheckDataGrant(currentOperId, out dataRightType, out rights);
            string sysVal;

            if (isBrand1to6GradeCalculate)
            {
                if (result)
                {
                    if (dataRightType == DataRightType.ItemBrand)
                    {
                        sysVal = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // brand_one_level_6bit, defaulting to 0, picks the brand match. A value of
                        // 1 compares the full brand code; anything else matches on the first two
                        // or first one characters, so brand AB12 passes when rights holds AB or A.
                        if (sysVal == "1")
                        {
                            sbCondi.AppendFormat(" AND (b.item_brand IN({0})) ", rights);
                        }
                        else
                        {
                            sbCondi.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rights);
                        }

                    }
                    else if (dataRightType == DataRightType.ItemCls)//单品类授权
                    {
                        // Class rights match the first two or first one characters of item_clsno
                        // in the same way. A grant of any other type adds no condition.
                        sbCondi.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rights);
                    }
                }
                else
                {
                    // With the rights check on and no grant, AND 1=2 empties the result.
                    sbCondi.Append(" AND 1=2");
                }
            }

            #endregion

            //将最后拼好的sql语句返回
            sbCondi.Append(" GROUP BY  e.item_no, b.item_name,b.item_subno,b.item_subname,b.unit_no,b.item_size,b.item_clsno,b.item_brand, b.price,b.pro_code1,b.pro_code2,b.pro_code3,b.pro_code4,b.pro_code5,b.pro_code6");

            // sbCondi is never empty here, since it always holds the try_flag test and the GROUP
            // BY, so WHERE 1=1 is always emitted. The GROUP BY must stay the last thing appended,
            // because a condition added after it would fall outside the WHERE.
            string strWhere = (sbCondi.Length > 0) ? string.Format(" WHERE 1=1 {0}", sbCondi.ToString()) : "";
            // sell_way A rows count as sales, B as returns and C only toward gifts. A row with
            // sale_money 0 counts toward giv_qty/giv_amt, so zero-money returns stay out of
            // ret_qty and subtract from giv_qty. Example for one item: A 3 units for 30, B 1 unit
            // for 10 and C 2 units for 0 give sale_qty 3, sale_amt 30, ret_qty 1, ret_amt 10,
            // giv_qty 2, sum_qty 4 and sum_amt 20. dct_amt adds (source_price - sale_price) × qty
            // for A and subtracts it for B. Every aggregate is rounded to 4 places.
            string result_sql = @"
                        SELECT e.item_no,
                               b.item_name as item_name,
                               round(sum(case when e.sell_way='A' then  e.sale_qnty else 0 end),4) as sale_qty,
                               round(sum(case when e.sell_way='A' then  e.sale_money else 0 end),4) as sale_amt,
                               round(sum( ( case when e.sell_way='B' then  e.sale_qnty else 0 end ) *  ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_qty,   --去除赠送退货影响
                               round(sum( ( case when e.sell_way='B' then  e.sale_money else 0 end ) * ( case sale_money when 0 then 0 else 1 end ) ),4) as ret_amt,
                               round(sum( ( case sale_money when 0 then 1 else 0 end ) * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ),4) as giv_qty,
                               round(sum( e.source_price * ( case sale_money when 0 then 1 else 0 end )  * (case e.sell_way when 'C' then e.sale_qnty when 'B' then -e.sale_qnty else 0 end) ) ,4) as giv_amt,
                               round(sum( (case sale_money when 0 then 0 else 1 end ) * (e.source_price - e.sale_price)*sale_qnty*(case when e.sell_way='B' then -1 when e.sell_way='C' then 0 else 1 end)  ),4) as dct_amt,
                               round(sum(case when e.sell_way='B' then -e.sale_qnty  else e.sale_qnty end),4) as sum_qty,
                               round(sum(case e.sell_way when 'A' then e.sale_money when 'B' then -e.sale_money  else 0 end),4) as sum_amt,
                               b.item_subno,
                               b.item_subname,
                               b.unit_no,
                               b.item_size,
                               b.item_clsno as item_clsno,
                               dbo.fn_get_cls_name(b.item_clsno) as item_clsname,
                               b.item_brand,
                               (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  b.item_brand) as item_brandname,
                               pro_code1 = b.pro_code1,
                               pro_code2 = b.pro_code2,
                               pro_code3 = b.pro_code3,
                               pro_code4 = b.pro_code4,
                               pro_code5 = b.pro_code5,
                               pro_code6 = b.pro_code6
                               FROM t_rm_saleflow e
                               left join t_bd_item_info b on e.item_no = b.item_no
                               left join t_bd_branch_info on t_bd_branch_info.branch_no = e.branch_no
                               {0}";

            string sqlString = string.Format(result_sql, strWhere);

            return sqlString;
        }


        //sql语句--后期用于生成汇总列的sql语句
        protected override string GetSumSqlString()
        {
            // Only the nine numeric aliases produced by GetSqlString are totalled; the text
            // columns get no total.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,SUM(dct_amt) AS dct_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        //默认排序字段
        protected override string GetDefaultSort()
        {
            return "item_no asc";
        }

        //sqlparamter[]方法--参数
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)//绝对不允许随便删除该方法
        {
            // Parameters are added in the same order and under the same conditions as the
            // placeholders in GetSqlString, one parameter per emitted @name.
            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime? beginDate;
            DateTime? endDate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A far-past value is used as the bound when the conversion yields no date.
                DateTime beginOfBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beginOfBeginDate = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", beginOfBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endOfEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is capped at time when the caller passes one.
                    // Any other end date is extended to 23:59:59 of its day, so an end date at
                    // midnight covers that whole day. Without a date value, the bound stays at the
                    // far-future fallback.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endOfEndDate = time.Value;
                    }
                    else
                        endOfEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                parameters.Add(new SqlParameter("@endDate", endOfEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                // The trimmed value plus % gives the prefix pattern used by the matching LIKE
                // condition in GetSqlString.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() +"%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//这句代码千万不要忘记
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
    }


    //商品试销查询（汇总不包含分店）
    public class RptTrySaleQueryItemSummaryNotIncludeBranchDTO : BaseReportDTO
    {

        /// <summary>
        /// Each property name here equals a column alias in the GetSqlString SELECT, so rename both
        /// together.
        /// </summary>
        private string _item_no;
        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_no
        {
            get { return this._item_no; }
            set { this._item_no = value; }
        }

        private string _item_name;
        /// <summary>  
        /// 商品名称
        /// </summary> 
        public string item_name
        {
            get { return this._item_name; }
            set { this._item_name = value; }
        }

        /// <summary>
        /// The numeric columns are nullable decimals, matching the rounded SUM aliases of the same
        /// names.
        /// </summary>
        private decimal? _sale_qty;
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty
        {
            get { return this._sale_qty; }
            set { this._sale_qty = value; }
        }

        private decimal? _sale_amt;
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt
        {
            get { return this._sale_amt; }
            set { this._sale_amt = value; }
        }

        private decimal? _ret_qty;
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty
        {
            get { return this._ret_qty; }
            set { this._ret_qty = value; }
        }

        private decimal? _ret_amt;
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt
        {
            get { return this._ret_amt; }
            set { this._ret_amt = value; }
        }

        private decimal? _giv_qty;
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty
        {
            get { return this._giv_qty; }
            set { this._giv_qty = value; }
        }

        private decimal? _giv_amt;
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt
        {
            get { return this._giv_amt; }
            set { this._giv_amt = value; }
        }

        private decimal? _dct_amt;
        /// <summary>
        /// 让利金额
        /// </summary>
        public decimal? dct_amt
        {
            get { return this._dct_amt; }
            set { this._dct_amt = value; }
        }

        private decimal? _sum_qty;
        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal? sum_qty
        {
            get { return this._sum_qty; }
            set { this._sum_qty = value; }
        }

        private decimal? _sum_amt;
        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal? sum_amt
        {
            get { return this._sum_amt; }
            set { this._sum_amt = value; }
        }

        private string _item_subno; /*商品二次分类*/
        public string item_subno
        {
            get { return this._item_subno; }
            set { this._item_subno = value; }
        }
        private string _item_subname;/*商品二次分类*/
        public string item_subname
        {
            get { return this._item_subname; }
            set { this._item_subname = value; }
        }
        private string _unit_no;/*单位编码*/
        public string unit_no
        {
            get { return this._unit_no; }
            set { this._unit_no = value; }
        }

        private string _item_clsno;
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno
        {
            get { return this._item_clsno; }
            set { this._item_clsno = value; }
        }
        /// <summary>
        /// Filled from dbo.fn_get_cls_name applied to item_clsno.
        /// </summary>
        private string _item_clsname;
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname
        {
            get { return this._item_clsname; }
            set { this._item_clsname = value; }

        }
        private string _item_size;
        /// <summary>
        /// 尺码
        /// </summary>
        public string item_size
        {
            get { return this._item_size; }
            set { this._item_size = value; }
        }
        private string _item_brand;/*品牌编码*/
        public string item_brand
        {
            get { return this._item_brand; }
            set { this._item_brand = value; }
        }
        /// <summary>
        /// Filled from a subquery on t_bd_item_brand, so it is null when no brand row matches the
        /// item's brand code.
        /// </summary>
        private string _item_brandname;/*品牌名称*/
        public string item_brandname
        {
            get { return this._item_brandname; }
            set { this._item_brandname = value; }
        }
    }
}
