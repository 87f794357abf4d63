/*
 * Serves the data behind an operations dashboard. It provides title-bar settings gated by a
 * license check, ranked sales lists for the current day, price-change lists, chart series and
 * headline totals. Most methods build raw SQL, pass today's date as SqlParameters and run the
 * query through the repository's Database.SqlQuery. They then reshape the rows into list or chart
 * DTOs. Row limits are formatted into the SQL text as integers rather than passed as parameters.
 * The private Get* helpers each return one scalar for today, and Sum4 and the three Contrast4
 * chart builders combine those scalars.
 */
using Newtonsoft.Json;
using Quartz;
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Data;
using EVMETOR.ESHOP5.PublicComponent;
namespace EVMETOR.ESHOP5.Application.TS
{
    /// <summary>
    /// 运营指挥中心
    /// </summary>
    public class ToupingAppService 
    {
        /// <summary>
        /// Repository whose Database property runs every raw SQL query and stored-procedure call in
        /// this class.
        /// </summary>
        private readonly EvmetorRepository _rep = new EvmetorRepository();
        /// <summary>
        /// 系统参数
        /// </summary>
        private ISysSettingService _sysSetSrv;
        private ICache _cache;

        /// <summary>
        /// Builds its own setting service and cache directly, so each instance has separate
        /// dependencies and none are injected.
        /// </summary>
        public ToupingAppService() {
            _sysSetSrv = new SysSettingService();
            _cache = new EVMETOR.ESHOP5.Infrastructure.Cache.Cache();
        }

        /// <summary>
        /// 获得标题栏信息
        /// </summary>
        public TSLogoDTO GetTitleInfo()
        {
            // Defaults are set first so an unlicensed installation still gets a usable logo, title
            // and theme; the stored settings only replace them when CheckRegistry passes.
            TSLogoDTO dto = new TSLogoDTO();
            dto.LImagePath = "../images/logo01.png";
            dto.Title = "运营指挥中心";
            dto.ThemeName = "dark";
            if (CheckRegistry())
            {
                string logo = _sysSetSrv.GetSystemValByVarId("oper_cen_logo", "../images/logo01.png");
                // A configured value written as an app-relative path such as "~/img/a.png" becomes
                // "../img/a.png": the first two characters "~/" are dropped and "../" is prefixed.
                if (logo.Substring(0, 1) == "~")
                {
                    logo = "../" + logo.Substring(2, logo.Length - 2);
                }
                dto.LImagePath = logo;
                // Each setting read supplies the same default as the unlicensed path, so a missing
                // setting leaves the value unchanged.
                dto.Title = _sysSetSrv.GetSystemValByVarId("oper_cen_name", "运营指挥中心");
                dto.ThemeName = _sysSetSrv.GetSystemValByVarId("oper_cen_theme", "dark");
            }
            return dto;
        }
        /// <summary>
        /// 许可证验证
        /// </summary>
        public bool CheckRegistry()
        {
            // errMsg is filled on each failure branch but never returned; callers only see the
            // boolean.
            string errMsg = string.Empty;
            // The stored license value is read with an empty default, so a missing setting fails
            // at the first check.
            string strVal = _sysSetSrv.GetSystemValByVarId("vafunc_27", "");
            if (string.IsNullOrEmpty(strVal.Trim()))
            {
                errMsg = "许可证号不能为空！";
                return false;
            }

            // The configured connection string is stored Base64-encoded and is decoded as ASCII
            // before use. The SqlConnection is built only to read its Database name, and it is
            // never opened.
            string connString = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(System.Configuration.ConfigurationManager.ConnectionStrings["issESHOP5"].ConnectionString));
            SqlConnection connect = new SqlConnection(connString);
            string DBname = connect.Database;

            // DESDecrypt must yield a '|'-separated string; an empty result is treated as an
            // invalid license.
            string jmVal = SIString.DESDecrypt(strVal);
            if (string.IsNullOrEmpty(jmVal))
            {
                errMsg = "不是有效的许可证号！";
                return false;
            }

            // At least three fields are required, but only the second one is compared. It must
            // equal the current database name, ignoring case, which ties the license to one
            // database.
            string[] jmArray = jmVal.Split('|');
            if (jmArray.Length < 3)
            {
                errMsg = "不是有效的许可证号！";
                return false;
            }
            if (!DBname.ToLower().Equals(jmArray[1].ToLower()))
            {
                errMsg = "许可证号不正确！";
                return false;
            }

            return true;
        }
        /// <summary>
        /// 当日销售排行前N的商品(月,季,年)
        /// </summary>
        public List<ItemDto> TopItemSaleList6(int pageSize)
        {
            // Only the date part of the current time is kept, so every range below starts at
            // midnight of today.
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[5];
            param[0] = new SqlParameter("@oper_date", today.ToString("yyyy-MM-dd"));
            param[1] = new SqlParameter("@oper_month_s", today.ToString("yyyy-MM-") + "01");
            // The month end is the first of this month, plus one month, minus one day. For
            // example, in February 2024 this gives 2024-03-01 minus one day, which is 2024-02-29.
            param[2] = new SqlParameter("@oper_month_e", new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"));
            // Finds the first month of the current quarter. For May this gives 5 - (4 % 3) = 4
            // (April), and for December it gives 12 - (11 % 3) = 10 (October).
            int seaonStartMonth = today.Month - (today.Month - 1) % 3;
            param[3] = new SqlParameter("@oper_season", today.ToString("yyyy-") + seaonStartMonth.ToString("00") + "-01");
            param[4] = new SqlParameter("@oper_year", today.ToString("yyyy-") + "01-01");

            // The inner query picks today's top pageSize items by net sales, meaning sales minus
            // returns. For each of those items, correlated subqueries add its month,
            // quarter-to-date and year-to-date net sales. The quarter and year sums have only a
            // lower date bound. ROW_NUMBER then numbers the rows 1..N by today's amount, and the
            // outer left join keeps items that have no info row, with a null name.
            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount, a.SaleAmount_m, a.SaleAmount_s, a.SaleAmount_y from
						(
							select top({0}) item_no, isnull(SUM(sale_amt - ret_amt),0) as SaleAmount
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum m where m.oper_date>=@oper_month_s and m.oper_date<=@oper_month_e and m.item_no = a.item_no) as SaleAmount_m
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum s where s.oper_date>=@oper_season and s.item_no = a.item_no) as SaleAmount_s
							,(select isnull(sum(sale_amt - ret_amt),0) from t_rm_daysum y where y.oper_date>=@oper_year and y.item_no = a.item_no) as SaleAmount_y
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SaleAmount desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex) {
                // Rethrows the caught exception to the caller, so any SQL or mapping error
                // propagates.
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 查询诊心商品
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<ItemShowListDTO> QueryItems(decimal groupId,string branchNo)
        {
            // Delegates entirely to the stored procedure pr_tv_item, passing the branch and group.
            // Its result columns must match ItemShowListDTO's property names for SqlQuery to map
            // them.
            List<ItemShowListDTO> list = _rep.Database.SqlQuery<ItemShowListDTO>("exec pr_tv_item @branch_no,@group_id",
                new SqlParameter("@branch_no", branchNo),
                new SqlParameter("@group_id", groupId)
            ).ToList();

            return list;
        }
        /// <summary>
        /// 当日销售金额排行
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemDto> TopItemSaleList3(int pageSize)
        {
            DateTime today= DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            // The date is sent as a 10-character varchar such as "2024-05-17", so it matches
            // oper_date as text or through SQL Server's implicit conversion.
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");
     
            // Ranks items by today's net sales amount and numbers them 1..N after the inner TOP
            // has already cut the list to pageSize rows.
            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount from
						(
							select top({0}) item_no, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SaleAmount desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Same shape as TopItemSaleList3, but ranks by today's net quantity (sale_qty minus
        /// ret_qty) and reports the average of the per-row sale prices rather than an amount.
        /// </summary>
        public List<ItemDto> TopItemSaleList4(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");

            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.Quantity desc) AS No,b.item_name as ItemName, a.SalePrice,a.Quantity from
						(
							select top({0}) item_no,avg(sale_price) as SalePrice,sum(sale_qty - ret_qty) as Quantity
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by Quantity desc  
						) a left join t_bd_item_info b on b.item_no = a.item_no  
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Ranks item categories by today's net sales. Each day-summary row is joined to its item
        /// to find its category. Rows whose item has no info record fall into a null category
        /// group, which then gets a null name.
        /// </summary>
        public List<ItemDto> TopClsSaleList3(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");

            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_clsname as ItemName, a.SaleAmount from
						(
							select top({0}) item_clsno, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							left join t_bd_item_info i on i.item_no = a.item_no
							where oper_date=@oper_date
							group by i.item_clsno
							order by SaleAmount desc  
						) a left join t_bd_item_cls b on b.item_clsno = a.item_clsno  
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Ranks branches by today's net sales, reusing ItemName to carry the branch name so the
        /// same DTO serves every ranking.
        /// </summary>
        public List<ItemDto> TopBranchSaleList3(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");

            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.branch_name as ItemName, a.SaleAmount from
						(
							select top({0}) a.branch_no, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by a.branch_no
							order by SaleAmount desc  
						) a left join t_bd_branch_info b on b.branch_no = a.branch_no     
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// Ranks salespeople using t_da_saleman_daysum's pos_amt rather than net item sales. The
        /// date filter is oper_date &gt;= today, not an equality test.
        /// </summary>
        public List<ItemDto> TopSalemanSaleList3(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");

            StringBuilder strSQL = new StringBuilder();
            strSQL.Append("select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.sale_name as ItemName,a.SaleAmount");
            strSQL.Append(string.Format(" from(select top({0}) sale_id,sum(pos_amt) as SaleAmount from t_da_saleman_daysum", pageSize));
            strSQL.Append(" where 1=1  AND oper_date >= @oper_date group by sale_id");
            strSQL.Append(")a left join t_rm_saleman b on b.sale_id = a.sale_id");
            string sql = strSQL.ToString();
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        //当日销售品牌排行前N的商品
        public List<ItemDto> TopBrandSaleList3(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemDto> list = new List<ItemDto>();

            SqlParameter[] param = new SqlParameter[1];
            param[0] = new SqlParameter("@oper_date", System.Data.SqlDbType.VarChar, 10);
            param[0].Value = today.ToString("yyyy-MM-dd");

            string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_brandname as ItemName, a.SaleAmount from
						(
							select top({0}) i.item_brand, SUM(sale_amt - ret_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							left join t_bd_item_info i on i.item_no = a.item_no
							where oper_date=@oper_date
							group by i.item_brand
							order by SaleAmount desc  
						) a left join t_bd_item_brand b on b.item_brand = a.item_brand    
                          ", pageSize);
            try
            {
                list = _rep.Database.SqlQuery<ItemDto>(sql, param).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 价格变化TOP(变价单状态审完且在有效期内)
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemPriceDTO> TopItemPrice1(int pageSize)
        {
            // today is assigned but not used by this query; the validity check uses the server's
            // getdate() instead.
            DateTime today = DateTime.Now.Date;
            List<ItemPriceDTO> list = new List<ItemPriceDTO>();
            // Selects approved 'PS' plans that are currently between their begin and end dates.
            // Each plan is joined to its detail rows whose rule_para is 'ITEM1' or 'R1'. The query
            // fetches twice pageSize rows because the loop below combines two consecutive rows
            // into one result.
            string sql = string.Format(@"
						select top({0}) ROW_NUMBER() OVER (ORDER BY m.end_date) AS No,d.rule_val ,i.item_name as ItemName,isnull(f.sale_price,0) as SalePrice
                        from t_rm_plan_master m
                        left join t_rm_plan_detail d on d.plan_no = m.plan_no and (rule_para = 'ITEM1' or rule_para = 'R1')
                        left join t_bd_item_info i on i.item_no = d.rule_val
                        left join t_rm_plan_flow f on f.item_no = d.rule_val and f.plan_no = d.plan_no
                         where m.approve_flag = '1' and m.rule_no = 'PS' and getdate() between m.begin_date and m.end_date
                          ", pageSize*2);
            try
            {
                List<ItemPrice> source = _rep.Database.SqlQuery<ItemPrice>(sql).ToList();
                // Pairs rows two at a time: the even row gives the name and current sale price,
                // and the following odd row's rule_val is read as the new price. For example, with
                // pageSize 3 and 5 rows returned, 5 / 2 = 2, so only two items are produced and
                // the unpaired last row is ignored.
                for (int i = 1; i <= pageSize; i++)
                {
                    if (i > source.Count / 2) break;
                    ItemPriceDTO nItem = new ItemPriceDTO();
                    nItem.No = i;
                    nItem.ItemName = source[(i - 1) * 2].ItemName;
                    nItem.SalePrice = source[(i - 1) * 2].SalePrice;
                    // Convert.ToDecimal parses rule_val as a number here, so the second row of
                    // each pair must hold a numeric value.
                    nItem.Price = Convert.ToDecimal(source[(i - 1) * 2 + 1].rule_val);
                    list.Add(nItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 价格变化TOP(变价单状态审完且在有效期内)
        /// </summary>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ItemPrice2DTO> TopItemPrice2(int pageSize)
        {
            DateTime today = DateTime.Now.Date;
            List<ItemPrice2DTO> list = new List<ItemPrice2DTO>();
            // Same plan query as TopItemPrice1, plus a correlated subquery giving each item's net
            // quantity sold today. @oper_date must therefore be supplied.
            string sql = string.Format(@"
						select top({0}) ROW_NUMBER() OVER (ORDER BY m.end_date) AS No,d.rule_val ,i.item_name as ItemName,isnull(f.sale_price,0) as SalePrice
                        ,(select isnull(sum(sale_qty - ret_qty),0) from t_rm_daysum s where s.oper_date = @oper_date and s.item_no = d.rule_val) as Quantity
                        from t_rm_plan_master m
                        left join t_rm_plan_detail d on d.plan_no = m.plan_no and (rule_para = 'ITEM1' or rule_para = 'R1')
                        left join t_bd_item_info i on i.item_no = d.rule_val
                        left join t_rm_plan_flow f on f.item_no = d.rule_val and f.plan_no = d.plan_no
                         where m.approve_flag = '1' and m.rule_no = 'PS' and getdate() between m.begin_date and m.end_date
                          ", pageSize*2);
            try
            {
                List<ItemPrice> source = _rep.Database.SqlQuery<ItemPrice>(sql, new SqlParameter("@oper_date", today.ToString("yyyy-MM-dd"))).ToList();
                for (int i = 1; i <= pageSize; i++)
                {
                    if (i > source.Count / 2) break;
                    ItemPrice2DTO nItem = new ItemPrice2DTO();
                    nItem.No = i;
                    nItem.ItemName = source[(i - 1) * 2].ItemName;
                    nItem.SalePrice = source[(i - 1) * 2].SalePrice;
                    nItem.Price = Convert.ToDecimal(source[(i - 1) * 2 + 1].rule_val);
                    // Quantity comes from the first row of the pair, the same row that supplies
                    // the name and sale price.
                    nItem.Quantity = source[(i - 1) * 2].Quantity;
                    list.Add(nItem);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }
        /// <summary>
        /// 门店销售额
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public eChartDTO<decimal> TopBranchSaleList4(int top)
        {
            // The argument is overwritten, so the query always returns at most ten branches.
            top = 10;
            string today = DateTime.Now.Date.ToString("yyyy-MM-dd");
            eChartDTO<decimal> res = new eChartDTO<decimal>();
            res.title = "门店销售额";
            // Branch totals come from t_da_jxc_daysum's pos_amt minus pos_ret_amt, with nulls
            // counted as zero. The date filter is oper_date >= today.
            string sql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount  from
						(
						select top({0}) branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= @oper_date
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a 
						left join t_bd_branch_info b on a.branch_no=b.branch_no ", top);
            try
            {
                var list = _rep.Database.SqlQuery<BranchDto>(sql, new SqlParameter("@oper_date", today))
                    .ToList();
                // Both arrays are ordered by descending rank number, so the lowest-ranked branch
                // comes first and rank 1 comes last. For ranks 1, 2, 3 the order is 3, 2, 1. Names
                // and amounts use the same ordering, so index i refers to the same branch in both
                // arrays.
                res.xAxis = list.OrderByDescending(e => e.No).Select(e => e.BranchName).ToArray();
                res.yAxis = new List<decimal[]>();
                res.yAxis.Add(list.OrderByDescending(e => e.No).Select(e => e.SaleAmount).ToArray());
            }
            catch (Exception ex) { throw ex; }
            return res;
        }
        /// <summary>
        /// Builds an hourly count of distinct sale flows for today and yesterday. xAxis supplies 24
        /// fixed hour labels, and yAxis holds one 24-slot series per day.
        /// </summary>
        public eChartDTO<int> TimeSaleList()
        {
            eChartDTO<int> res = new eChartDTO<int>();
            res.title = "客单分析";
            res.legend = new string[] { @"今日客单", @"昨日客单" };
            res.xAxis = new string[] { "00:00", "01:00", "02:00",
                    "03:00","04:00","05:00","06:00","07:00","08:00",
                    "09:00","10:00","11:00","12:00","13:00","14:00",
                    "15:00","16:00","17:00","18:00","19:00","20:00",
                    "21:00","22:00","23:00"
            };
            // The two halves are tagged aDay = -1 (yesterday) and aDay = 1 (today) so one round
            // trip returns both days. In a UNION ALL the column names come from the first select,
            // so the second half's "count" alias still maps to aCount. Only sell_way A, B or C is
            // counted.
            string sql = @"select aDay=-1, aHour = DATEPART(hh,oper_date),aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate) 
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date),count = count(distinct flow_no) 
                        from   t_rm_saleflow
                        where  
                        sell_way in ('A','B','C') 
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate ) 
                        {0}
                        group by DATEPART(hh,oper_date)";
            DateTime beginTodayDate, endTodayDate, beginYesterdayDate, endYesterdayDate;
            // Each day runs from 00:00:00 to 23:59:59, and BETWEEN includes both ends. Times after
            // 23:59:59.000 within the last second fall outside the range.
            beginYesterdayDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            endYesterdayDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            beginTodayDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            endTodayDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
            // The {0} slot in both halves is filled with a condition that is always true, so no
            // extra filter applies.
            sql = string.Format(sql, " and 1=1 ");

            List<System.Data.SqlClient.SqlParameter> sqlParams = new List<System.Data.SqlClient.SqlParameter>() {
                new System.Data.SqlClient.SqlParameter("@ytbeginDate",beginYesterdayDate),
                new System.Data.SqlClient.SqlParameter("@ytendDate",endYesterdayDate),
                new System.Data.SqlClient.SqlParameter("@tdbeginDate",beginTodayDate),
                new System.Data.SqlClient.SqlParameter("@tdendDate",endTodayDate)
            };

            var query = _rep.Database.SqlQuery<ChartTimeSaleRptDTO>(sql, sqlParams.ToArray());
            var resultsDataA = query.ToList();
            var resultsYD = resultsDataA.Where(t => t.aDay == -1).ToList();
            var resultsTD = resultsDataA.Where(t => t.aDay == 1).ToList();

            // Hours with no sales have no row, so their slots stay at the array default of 0. The
            // result always has 24 entries per series.
            int[] tdAcount = new int[24];
            int[] ydAcount = new int[24];
            if (resultsYD.Count > 0)
            {
                for (int i = 0; i < 24; i++)
                {
                    var m = resultsYD.FirstOrDefault(t => t.aHour == i);
                    if (m != null)
                    {
                        ydAcount[i] = m.aCount;
                    }
                }
            }
            if (resultsTD.Count > 0)
            {
                for (int i = 0; i < 24; i++)
                {
                    var m = resultsTD.FirstOrDefault(t => t.aHour == i);
                    if (m != null)
                    {
                        tdAcount[i] = m.aCount;
                    }
                }
            }

            // The series order (today, then yesterday) matches the legend order set above.
            res.yAxis = new List<int[]>() { tdAcount, ydAcount };
            return res;
        }
        /// <summary>
        /// Returns four headline figures in a fixed order: today's net sales, the average per
        /// transaction, new members today and a notice count.
        /// </summary>
        public decimal[] Sum4()
        {
            decimal[] res = new decimal[4];
            OperAppService _opService = new OperAppService();
            res[0] = GetSaleAmountCount();
            int saleCount = GetSaleCount();
            // The average is total sales divided by the number of payment flows, with a zero
            // guard. For example, 1000 / 40 = 25, and 0 flows gives 0 instead of a division error.
            res[1] = saleCount == 0 ? 0 : res[0] / saleCount;
            res[2] = GetNewAddVip();
            // Reads MsgNum from OperAppService.GetNoticeTip for the codes "1001" and "9402" and
            // converts it to an integer.
            res[3] = Convert.ToInt32(_opService.GetNoticeTip("1001", "9402", "")
                .MsgNum);
            return res;
        }
        /// <summary>
        /// Two-slice chart comparing current stock cost value with today's net sales.
        /// </summary>
        public eChartDTO<decimal> KXContrast4()
        {
            eChartDTO<decimal> res = new eChartDTO<decimal>();
            res.title = "当前库存和今日销售对比";
            res.sub_title = "库存/销售\n占比分析";
            res.legend = new string[] { "当前库存", "今日销售" };
            var stockAmt = GetStockAmt();
            // A negative stock total is clamped to 0 before charting.
            stockAmt = stockAmt < 0 ? 0 : stockAmt;
            decimal sale_amount = GetSaleAmountCount();
            res.yAxis = new List<decimal[]>() { new decimal[] { stockAmt, sale_amount } };
            return res;
        }
        /// <summary>
        /// Splits today's sales into the member payment amount and the remainder, which is treated
        /// as non-member spending. For example, sales of 1000 with member payments of 300 give the
        /// slices 300 and 700.
        /// </summary>
        public eChartDTO<decimal> HSContrast4()
        {
            var payAmount = GetMemberPayAmount();
            payAmount = payAmount < 0 ? 0 : payAmount;
            decimal sale_amount = GetSaleAmountCount();
            return new eChartDTO<decimal>()
            {
                title = "会员和散客消费金额对比",
                sub_title = "会员/散客\n占比分析",
                legend = new string[] { "会员", "散客" },
                yAxis = new List<decimal[]>() { new decimal[] { payAmount, sale_amount - payAmount } }
            };
        }
        /// <summary>
        /// Splits today's sales into cost and gross margin. For example, sales of 1000 and cost of
        /// 600 give the slices 600 and 400.
        /// </summary>
        public eChartDTO<decimal> CMContrast4()
        {
            var costPrice = GetSaleCostPrice();
            costPrice = costPrice < 0 ? 0 : costPrice;
            decimal sale_amount = GetSaleAmountCount();
            return new eChartDTO<decimal>()
            {
                title = "成本金额和毛利金额对比",
                sub_title = "毛利率\n分析",
                legend = new string[] { "成本金额", "毛利金额" },
                yAxis = new List<decimal[]>() { new decimal[] { costPrice, sale_amount - costPrice } }
            };
        }
        /// <summary>
        /// 成本金额
        /// </summary>
        /// <returns></returns>
        private decimal GetSaleCostPrice()
        {
            // Sums today's average-cost amount across all rows of t_da_jxc_daysum.
            string date = DateTime.Now.Date.ToString("yyyy-MM-dd");
            decimal data = 0;
            string sql = @" select SUM(isnull(avg_cost_amt,0)) as cost_price " +
                " from  t_da_jxc_daysum with (nolock) " +
                " where oper_date = @oper_date";
            // SUM over no rows yields NULL, so the query maps to decimal? and a null result falls
            // through to 0.
            List<decimal?> dataList = _rep.Database.SqlQuery<decimal?>(sql, new SqlParameter("@oper_date", date)).ToList<decimal?>();
            if (dataList != null && dataList.Count > 0)
            {
                var countObj = dataList.First();
                if (countObj != null)
                    data = (decimal)countObj;
            }

            return data;
        }
        /// <summary>
        /// 会员支付金额
        /// </summary>
        /// <returns></returns>
        private decimal GetMemberPayAmount()
        {
            decimal res_value = 0;
            // Sums today's member payments, where both card_id and card_no are set. Amounts are
            // converted with coin_rate unless the rate is exactly 1, in which case the value
            // passes through unchanged. Only rows with pay_flag '1' and sell_way 'A' are counted,
            // and rows with pay_way LEV are excluded.
            string sql = @"select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount 
						else pay_amount * coin_rate end),0)  as value
						from t_rm_payflow with (nolock)
						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A' ";
            // The range is bounded by today's date string at the start and "today 23:59:59" at the
            // end, both passed as strings.
            sql += " and oper_date >=  @begin_date ";
            sql += " and oper_date <= @end_date ";
            try
            {
                var quert = _rep.Database.SqlQuery<decimal?>(sql,
                    new SqlParameter("@begin_date", DateTime.Now.ToString("yyyy-MM-dd")),
                    new SqlParameter("@end_date", DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59")).ToList();
                if (quert != null && quert.Count > 0)
                {
                    var countObj = quert.First();
                    if (countObj != null)
                        res_value = (decimal)countObj;
                }

                return res_value;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 库存金额
        /// </summary>
        /// <returns></returns>
        private decimal GetStockAmt()
        {
            // Totals cost_amt over every branch's stock with no date or branch filter. Any
            // exception is swallowed and 0 is returned.
            try
            {
                decimal data = 0;
                string sql = @"select sum(cost_amt) from t_im_branch_stock with(nolock)";
                var orderItems = _rep.Database.SqlQuery<decimal>(sql).ToList();
                if (orderItems.Count > 0 && orderItems != null)
                {
                    data = Convert.ToDecimal(orderItems.First());
                }
                return data;

            }
            catch (Exception ex)
            {
                return 0;
            }
        }
        /// <summary>
        /// 总销售额
        /// </summary>
        /// <returns></returns>
        private decimal GetSaleAmountCount()
        {
            // Today's net sales across all rows of t_da_jxc_daysum. Sum4 and all three contrast
            // charts use this as the shared sales total.
            string date = DateTime.Now.Date.ToString("yyyy-MM-dd");
            decimal data = 0;
            string sql = @" select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt " +
                " from  t_da_jxc_daysum with (nolock) " +
                " where oper_date = @oper_date";
            // SUM returns NULL when no rows match today, so decimal? is used and a null result
            // leaves data at 0.
            List<decimal?> dataList = _rep.Database.SqlQuery<decimal?>(sql, new SqlParameter("@oper_date", date)).ToList<decimal?>();
            if (dataList != null && dataList.Count > 0)
            {
                var countObj = dataList.First();
                if (countObj != null)
                    data = (decimal)countObj;
            }

            return data;
        }
        /// <summary>
        /// 总销售笔数
        /// </summary>
        /// <returns></returns>
        private int GetSaleCount()
        {
            // Converting the date to a string and parsing it back yields midnight of today in the
            // current culture. The range [today, tomorrow) then covers the whole day without an
            // end-of-day time.
            DateTime thisdate = DateTime.Parse(DateTime.Now.Date.ToString());
            DateTime tomdate = thisdate.AddDays(1);

            int data = 0;
            // Counts today's payment-flow rows where pay_flag is '1' and flow_id is '1'. The
            // result is the divisor for Sum4's average.
            string sql = @" select count(1) from t_rm_payflow " +
                " with (nolock) where oper_date >= @begin_date and oper_date < @end_date and pay_flag = '1' and flow_id='1' ";
            List<int?> dataList = _rep.Database.SqlQuery<int?>(sql,
                new SqlParameter("@begin_date", thisdate),
                new SqlParameter("@end_date", tomdate)).ToList<int?>();
            if (dataList != null && dataList.Count > 0)
            {
                var countObj = dataList.First();
                if (countObj != null)
                    data = (int)countObj;
            }

            return data;
        }
        /// <summary>
        /// 新增会员数
        /// </summary>
        /// <returns></returns>
        private int GetNewAddVip()
        {
            // Uses the same midnight-to-midnight half-open range as GetSaleCount.
            DateTime thisdate = DateTime.Parse(DateTime.Now.Date.ToString());
            DateTime tomdate = thisdate.AddDays(1);
            int data = 0;
            // Counts member records whose oper_date falls today.
            string sql = @"select count(1) from  t_rm_vip_info with (nolock) " +
                " where oper_date >= @begin_date and oper_date < @end_date";
            List<int?> dataList = _rep.Database.SqlQuery<int?>(sql,
                new SqlParameter("@begin_date", thisdate),
                new SqlParameter("@end_date", tomdate)).ToList<int?>();
            if (dataList != null && dataList.Count > 0)
            {
                var countObj = dataList.First();
                if (countObj != null)
                    data = (int)countObj;
            }

            return data;
        }
    }
}
