/*
 * Serves the brand cross-rate report and a brand picker. The report half passes request conditions
 * to pr_brand_cross_report as named parameters and reads the rows back from the global temporary
 * table ##RptVipBrandCrossRate. QueryBrands lists brands with two-character codes, optionally
 * filtered by text. When price data authorization applies to the operator and their first data
 * right is of brand type, the list is also limited to brands whose code starts with a code granted
 * to that operator. RptVipBrandCrossRateDTO holds one report row, with properties named after the
 * selected columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;
using System.Data;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// VIP拉力
    /// </summary>
    public class RptVipBrandCrossRateAppService : BaseReportAppService<RptVipBrandCrossRateDTO>
    {
        /// <summary>
        /// Both services are created in the constructor and used in this file only by QueryBrands,
        /// to decide whether brand data rights apply.
        /// </summary>
        IOperGrantService _operGrant;
        ISysSettingService _sysSet;
        public RptVipBrandCrossRateAppService()
        {
            _operGrant = new OperGrantService();
            _sysSet = new SysSettingService();
        }

        #region 查询综合交叉率报表

        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> ls = new List<SqlParameter>();

            #region 参数处理
            // Wide default bounds apply when a date condition is absent or blank. A blank end date
            // keeps the far upper bound.
            DateTime d_from = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime d_to = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? b = conditions["beginDate"].ToObject<DateTime?>();
                if (b.HasValue)
                    d_from = b.Value;
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? b = conditions["endDate"].ToObject<DateTime?>();
                if (b.HasValue)
                {
                    DateTime f = b.Value; ;
                    DateTime now = DateTime.Now;
                    // If the end date is today or later and a time is supplied, that time is the
                    // upper bound. Otherwise, including when time is null, the end date plus
                    // 23:59:59 is used, so an end date at midnight becomes 23:59:59 of that day.
                    if (DateTime.Compare(f, now.Date) >= 0 && time.HasValue)
                    {
                        d_to = time.Value;
                    }
                    else
                    {
                        d_to = b.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ls.Add(new SqlParameter("@from", d_from));
            ls.Add(new SqlParameter("@to", d_to));

            // Each of the five optional settings is always added, either as a value or as DBNull,
            // so the procedure always receives every argument named in the exec text.
            if (conditions.ContainsKey("flag"))
            {
                ls.Add(new SqlParameter("@brand_len", conditions["flag"].ToObject<string>()));
            }
            else
            {
                ls.Add(new SqlParameter("@brand_len", DBNull.Value));
            }
            if (conditions.ContainsKey("brandNo"))
            {
                // Codes are trimmed and given a trailing %, so "01 " becomes 01%. A key present
                // with an empty value becomes %.
                ls.Add(new SqlParameter("@item_brandno", conditions["brandNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                ls.Add(new SqlParameter("@item_brandno", DBNull.Value));
            }
            if (conditions.ContainsKey("brandNo1"))
            {
                ls.Add(new SqlParameter("@match_brand1", conditions["brandNo1"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                ls.Add(new SqlParameter("@match_brand1", DBNull.Value));
            }
            if (conditions.ContainsKey("brandNo2"))
            {
                ls.Add(new SqlParameter("@match_brand2", conditions["brandNo2"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                ls.Add(new SqlParameter("@match_brand2", DBNull.Value));
            }
            if (conditions.ContainsKey("brandNo3"))
            {
                ls.Add(new SqlParameter("@match_brand3", conditions["brandNo3"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                ls.Add(new SqlParameter("@match_brand3", DBNull.Value));
            }
            #endregion

            return ls;
        }

        protected override string GetSPSqlString()
        {
            // The exec text names each argument, so the parameter names from GetSPParams and the
            // names here must match one for one.
            return "exec pr_brand_cross_report @from=@from, @to=@to, @item_brandno=@item_brandno, @brand_len=@brand_len, @match_brand1=@match_brand1, @match_brand2=@match_brand2, @match_brand3=@match_brand3;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string sql = @"select 
                        cond_id,
		                item_brandno,
		                item_brandname,
		                vip_salenum,
		                vip_flownum,
		                cust_price,
		                cust_amount,
		                brand_salenum,
		                avg_salenum,
		                match_brandnum1,
		                brandnum1_tax,
		                match_brandnum2,
		                brandnum2_tax,
		                match_brandnum3,
		                brandnum3_tax
	                from ##RptVipBrandCrossRate";
            return sql;
        }

        protected override string GetSumSqlString()
        {
            // No totals expression is produced for this report.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            return "cond_id";
        }

        #endregion

        #region 获取自定义品牌列表
        /// <summary>
        /// 获取自定义品牌列表
        /// </summary>
        /// <returns></returns>
        public List<ItemBrandDTO> QueryBrands(string queryText, string currentOperId, int? pageIndex, int? pageSize, out int total)
        {
            // The predicates collected here are combined with AND, applied to the query one at a
            // time.
            List<System.Linq.Expressions.Expression<Func<t_bd_item_brand, bool>>> where = new List<System.Linq.Expressions.Expression<Func<t_bd_item_brand, bool>>>();
            #region 参数处理
            // The trimmed text may match anywhere in the brand code or the brand name. Blank text
            // adds no filter.
            if (!string.IsNullOrEmpty(queryText.Trim()))
            {
                where.Add((p) => p.item_brand.Contains(queryText.Trim()) || p.item_brandname.Contains(queryText.Trim()));
            }
            where.Add((p) => p.item_brand.Length == 2);

            bool isUseBrand = false;

            // Operator 1001 bypasses data rights. Other operators are checked only when the price
            // data authorization setting is on, and only the first data-right entry decides
            // whether brand rights apply.
            if (currentOperId.Trim() != "1001" && this._sysSet.UsePriceDataAuthorization())
            {
                //需要数据权限限制,
                List<DataRight> data_right = this._operGrant.GetDataRights(currentOperId.Trim());
                if (data_right != null && data_right.Count > 0)
                {
                    if (data_right[0].dataRightType == DataRightType.brand)
                    {
                        string[] brand_arr = data_right[0].typeList.ToArray();
                        isUseBrand = true;
                    }
                }
            }

            #endregion
            IQueryable<t_bd_item_brand> queryList = null;
            if (isUseBrand)
            {
                // Each grant row with data_grant "1" and data_type "1" for this operator supplies
                // a code prefix. A brand is kept when its leading characters equal that trimmed
                // prefix, so grant A matches AB and AC. A brand matched by two grant rows is
                // produced once per row.
                IQueryable<t_sys_oper_data_grant> queryr = from r in this.Repository.t_sys_oper_data_grant where r.data_grant == "1" && r.data_type == "1" && r.oper_id == currentOperId.Trim() select r;
                var query = from j in this.Repository.t_bd_item_brand
                            from r in queryr
                            where j.item_brand.Substring(0, r.data_no.Trim().Length) == r.data_no.Trim()
                            select j;
                queryList = query;
                
                // total stays 0 unless both paging values are given. In that case it counts the
                // filtered rows before paging.
                total = 0;

                if (where != null)
                {
                    where = where.Where(w => w != null).ToList();
                    foreach (var item in where)
                    {
                        queryList = queryList.Where(item);
                    }
                }
                if (pageIndex != null && pageSize != null)
                {
                    total = queryList.Count();
                }
                queryList = queryList.OrderBy(e => e.item_brand);
                if (pageIndex != null && pageSize != null)
                {
                    // Pages are 1-based: page 3 with size 20 skips 40 rows and takes 20.
                    queryList = queryList.Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
                }
            }
            else
            {
                // Without brand rights, the repository query receives the same predicates,
                // item_brand as its key, the paging values, and total as an out value.
                queryList = Repository.Query<t_bd_item_brand, string>(
                    where, e => e.item_brand, true, pageIndex, pageSize, out total);
            }
            // This repeats the two-character rule already in the predicates, so it changes neither
            // the returned page nor total.
            queryList = queryList.Where(c => c.item_brand.Length == 2);//排除多级

            var results = queryList.Select(c => new ItemBrandDTO
            {
                id = c.item_brand,
                name = c.item_brandname
            });
            // ToList runs the query. Only the code and name come back, as id and name.
            var query0 = results.ToList();
            return query0;
        }
        #endregion
    }

    /// <summary>
    /// One row of the cross-rate report. Each property mirrors, by name, a column selected from
    /// ##RptVipBrandCrossRate in GetSqlString, so a rename must be made on both sides.
    /// </summary>
    public class RptVipBrandCrossRateDTO : BaseReportDTO
    {

        /// <summary>
        /// cond_id is the column GetDefaultSort orders by.
        /// </summary>
        int cond_idField;
        
        string item_brandnoField;
        
        string item_brandnameField;
        
        decimal vip_salenumField;
        
        decimal vip_flownumField;
        
        decimal cust_priceField;
        
        decimal cust_amountField;

        decimal brand_salenumField;
        
        decimal avg_salenumField;
        
        decimal match_brandnum1Field;
        
        decimal brandnum1_taxField;
        
        decimal match_brandnum2Field;
        
        decimal brandnum2_taxField;

        decimal match_brandnum3Field;
        
        decimal brandnum3_taxField;

        public int cond_id 
        {
            get { return this.cond_idField; }
            set { this.cond_idField = value; }
        }

        public string item_brandno 
        {
            get { return this.item_brandnoField; }
            set { this.item_brandnoField = value; }
        }

        public string item_brandname 
        {
            get { return this.item_brandnameField; }
            set { this.item_brandnameField = value; }
        }

        public decimal vip_salenum 
        {
            get { return this.vip_salenumField; }
            set { this.vip_salenumField = value; }
        }

        public decimal vip_flownum 
        {
            get { return this.vip_flownumField; }
            set { this.vip_flownumField = value; }
        }

        public decimal cust_price 
        {
            get { return this.cust_priceField; }
            set { this.cust_priceField = value; }
        }

        public decimal cust_amount 
        {
            get { return this.cust_amountField; }
            set { this.cust_amountField = value; }
        }

        public decimal brand_salenum 
        {
            get { return this.brand_salenumField; }
            set { this.brand_salenumField = value; }
        }

        public decimal avg_salenum 
        {
            get { return this.avg_salenumField; }
            set { this.avg_salenumField = value; }
        }

        public decimal match_brandnum1 
        {
            get { return this.match_brandnum1Field; }
            set { this.match_brandnum1Field = value; }
        }

        public decimal brandnum1_tax 
        {
            get { return this.brandnum1_taxField; }
            set { this.brandnum1_taxField = value; }
        }

        public decimal match_brandnum2 
        {
            get { return this.match_brandnum2Field; }
            set { this.match_brandnum2Field = value; }
        }

        public decimal brandnum2_tax 
        {
            get { return this.brandnum2_taxField; }
            set { this.brandnum2_taxField = value; }
        }

        public decimal match_brandnum3 
        {
            get { return this.match_brandnum3Field; }
            set { this.match_brandnum3Field = value; }
        }

        public decimal brandnum3_tax 
        {
            get { return this.brandnum3_taxField; }
            set { this.brandnum3_taxField = value; }
        }

    }
}
