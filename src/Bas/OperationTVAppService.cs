/*
 * Computes the figures for four sales dashboard screens and a set of single-widget queries by
 * running raw SQL through one repository against sales flow, daily summary, payment, member, stock
 * and target tables. Nearly every query is limited to today or the current month, using either
 * GETDATE on the server or DateTime.Now in the application. GetDaymap, GetDaymap1, GetDaymap2 and
 * GetDaymap3 are the entry points: each creates a DTO, then fills it through private helpers that
 * either return a value or write fields straight into the DTO passed in. Most NULL aggregates are
 * turned into 0. Several chart lists get a placeholder entry when a query returns nothing. Apart
 * from the repository and service objects created in the constructor, no state is kept between
 * calls.
 */
using EVMETOR.ESHOP5.Application.Adm;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class OperationTVAppService
    {
        /// <summary>
        /// Every query in the class runs through this repository's Database.SqlQuery, which maps
        /// result columns by name onto the requested DTO properties or onto a single scalar.
        /// </summary>
        private EvmetorRepository _rep = new EvmetorRepository();
        private IBranchService _branchSRV;
        /// <summary>
        /// Only GetMapsData reads this service, for the map-name setting and the show-map flag.
        /// </summary>
        private ISysSettingService _sysSetSrv;
        private ICache _cache;
        /// <summary>
        /// Only GetDaymap uses this service, to read a notice-tip message count that becomes
        /// StockErrorCount.
        /// </summary>
        private OperAppService _operAppSRV;
        /// <summary>
        /// Each instance creates its own service objects instead of receiving them, so two
        /// OperationTVAppService objects never share a service instance.
        /// </summary>
        public OperationTVAppService()
        {
            _branchSRV = new BranchService();
            _sysSetSrv = new SysSettingService();
            _cache = new Cache();
            _operAppSRV = new OperAppService();
        }
        /// <summary>
        /// Counts member records whose oper_date falls on today, from local midnight up to (not
        /// including) the next midnight.
        /// </summary>
        public int GetNewAddVip()
        {
            // Turning today's date into a string and parsing it back gives local midnight. dtend
            // is the following midnight, so the half-open range [dtbegin, dtend) covers exactly
            // one day.
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString());
            DateTime dtend = dtbegin.AddDays(1);
            int value = 0;
            string sql = "select count(1) from  t_rm_vip_info with (nolock)  where oper_date >= '" + dtbegin + "' and oper_date < '" + dtend + "'";
           var list = _rep.Database.SqlQuery<int?>(sql).ToList();
           if (list != null && list.Count > 0)
            {
                // COUNT without GROUP BY always returns one row. Reading it as int? still leaves
                // value at 0 if nothing or NULL comes back.
                var var = list.First();
                if (var != null) value = (int)var;
            }
          
            return value;
        }

        /// <summary>
        /// Returns today's net POS sales: the sum of pos_amt minus pos_ret_amt over the daily
        /// summary, with NULL columns counted as 0. Example: rows (500, 20) and (300, NULL) give
        /// 480 + 300 = 780. Unlike GetTodaySaleAmt, this query has no com_flag filter.
        /// </summary>
        public decimal GetSaleAmountCount()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString()).Date;
           string today = dtbegin.ToString("yyyy-MM-dd");
            decimal value = 0;
         
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '"+today+"'";
            // SUM over zero rows returns NULL, so the result is read as decimal?. A NULL leaves
            // value at 0.
            var list = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (list != null && list.Count > 0)
            {
                var var = list.First();
                if (var != null) value = (decimal)var;
            }
            return value;
        }
        /// <summary>
       /// 获取销售成本
       /// </summary>
       /// <returns></returns>
        public decimal GetSaleCostPrice()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString()).Date;
            string today = dtbegin.ToString("yyyy-MM-dd");
            decimal value = 0;

            string sql = " select SUM(isnull(avg_cost_amt,0)) as cost_price  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + today + "'";
            var list = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (list != null && list.Count > 0)
            {
                var var = list.First();
                if (var != null) value = (decimal)var;
            }
            return value;
        }


        /// <summary>
        /// Entry point for the first screen. When GlobalContext.Gvar is null it returns a fresh DTO
        /// with IsLogin at its default and no figures, so a caller can tell that case apart by
        /// IsLogin. Otherwise each figure comes from its own query.
        /// </summary>
        public DayDataDTO GetDaymap()
        {
            DayDataDTO dayData = new DayDataDTO();

            if (GlobalContext.Gvar == null) return dayData;

            dayData.IsLogin = true;
            dayData.SaleAmount = GetSaleAmountCount();
            // GetSaleCount counts today's payment-flow rows with pay_flag '1' and flow_id '1', and
            // that count serves here as the customer count.
            dayData.CustomerCount = GetSaleCount();
            //客单价
            dayData.CustomerAmount = dayData.CustomerCount == 0 ? 0 : dayData.SaleAmount / dayData.CustomerCount;
            dayData.NewMemberAmount = GetNewAddVip();
            dayData.StockErrorCount = 0;
            // The numbers passed in cap each ranking: three brands, six branches, three salesmen
            // and three items.
            dayData.TopBrand = this.GetTopSaleBrandList(3); //品牌销售
            dayData.TopBranch = this.GetTopBranchSaleList(6); //分店销售
            dayData.TopSalesMan = this.GetTopSalesManList(3); //导购业绩
            dayData.TopItem = this.GetTopItemList(3);

            // StockErrorCount is replaced here by the MsgNum of the notice tip, converted to int.
            dayData.StockErrorCount = Convert.ToInt32(_operAppSRV.GetNoticeTip("1001", "9402", "").MsgNum);


            var t = new TimeSaleDTO();
            Random ro = new Random();
            for (int i = 0; i < t.YesterdaySale.Length; i++)
            {
                t.YesterdaySale[i] = ro.Next(1, 10000);
                t.TodaySale[i] = ro.Next(1, 10000);
            }
            //销售成本
            decimal cost = this.GetSaleCostPrice();

            dayData.CostAmount = cost != 0 ? cost : 0;
            //会员销售
            decimal memberpayamount = this.GetMemberPayAmount();
            dayData.MemberPayAmount = memberpayamount != 0 ? memberpayamount : 0;
            // TimeSale comes from GetTimeSaleList, which counts distinct sale flows per hour for
            // yesterday and today.
            dayData.TimeSale = this.GetTimeSaleList();
            dayData.MonthSale = this.GetMonthSaleList();

            // GetStockAmt turns any exception into 0, so a failing stock query does not stop this
            // method from returning the other figures.
            dayData.StockAmt = GetStockAmt();
            return dayData;
        }

        /// <summary>
        /// Entry point for the second screen: month-to-date class, brand and area sales, the
        /// month-over-month series, the sales and stock trend, stock by class, member sales by
        /// class, and receivable and payable totals. GetSaleChainRatio, InventorySalesTrend and
        /// GetVipClass write their fields straight into dto. The other helpers return values.
        /// </summary>
        public DayData1DTO GetDaymap1()
        {
            DayData1DTO dto = new DayData1DTO();
            dto.BranchArea = GetBranchArea();
            dto.BranchAreaSale = GetBranchAreaSale();
            dto.SalableClass = GetSalableClass();
            dto.SalableClassAmt = GetSalableClassAmt();
            List<string> brandstr = new List<string>();
            List <decimal> brandamt = new List<decimal>();
            // GetSalableBrand returns name/value pairs. They are split into two parallel lists, so
            // index i of SalableBrand and SalableBrandAmt describes the same brand.
            var brand = GetSalableBrand();
            for (int i = 0; i < brand.Count; i++)
            {
                brandstr.Add(brand[i].name);
                brandamt.Add(brand[i].value);
            }
            dto.SalableBrand = brandstr;
            dto.SalableBrandAmt = brandamt;
            GetSaleChainRatio(dto);
            InventorySalesTrend(dto);
            // Both stock calls use the same n, and each ends with the '其他' bucket. The name list
            // and the amount list therefore have equal lengths whenever both queries see the same
            // data.
            dto.StockClass = GetStockClass(6);
            dto.StockClassAmt = GetStockClassAmt(6);
            GetVipClass(dto);
            dto.ReceivableAmt = GetReceivableAmt();
            dto.PayableAmt = GetPayableAmt();
            return dto;
        }


        /// <summary>
        /// Entry point for the third screen: branch sales against monthly targets. Every helper
        /// writes its own fields into dto and none reads another's output, so the call order only
        /// changes the order of the queries.
        /// </summary>
        public DayData2DTO GetDaymap2()
        {
            DayData2DTO dto = new DayData2DTO();
            GetBranchTask(dto);
            GetBranchTopDownRate(dto);
            GetBranchTaskTrend(dto);
            GetBranchComplateRate(dto);
            return dto;
        }

        /// <summary>
        /// Entry point for the fourth screen. It fills today's figures by area, item class, member
        /// type and payment method, sale and return counts, discount totals, branch map data and
        /// sale sources.
        /// </summary>
        public DayData3DTO GetDaymap3()
        {
            DayData3DTO dto = new DayData3DTO();
            GetBranchAreaDay(dto);
            GetSalableClassDay(dto);
            GetVipTypeSale(dto);
            GetPaymentProportion(dto);
            GetSaleRet(dto);
            GetSalePreAmt(dto);
            GetMapsData(dto);
            dto.SaleSource = GetSaleSource();
            return dto;
        }
        /// <summary>
        /// web端 / 微信端 / 自助端
        /// </summary>
        /// <returns></returns>
        private SaleSourceDTO GetSaleSource()
        {
            SaleSourceDTO resdto = new SaleSourceDTO();
            string sql = @"select isnull(sum(case when source_id is null then 1 else 0 end),0) pos,
                        isnull(sum(case when source_id is not null then 1 else 0 end),0) worder,
                        0 selfcash from
                        (
                        select s.flow_no,w.source_id from
                        t_rm_saleflow s with(nolock)
                        left join t_order_bill_weixin w on w.source_id = s.flow_no
                        where YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE()) and DAY(s.oper_date) = DAY(GETDATE())
                        group by s.flow_no,w.source_id
                        ) t";
            // The outer aggregate has no GROUP BY, so the query yields a single row, and the
            // ISNULL wrappers turn empty counts into 0.
            resdto = _rep.Database.SqlQuery<SaleSourceDTO>(sql).ToList().FirstOrDefault();
            return resdto;
        }

        /// <summary>
        /// 获取应付款总和
        /// </summary>
        /// <returns></returns>
        private decimal GetPayableAmt()
        {
            string sql = @" SELECT isnull(SUM(should_amt),0) FROM (
              select ISNULL(a.supcust_no,b.pb_supcust_no) supcust_no,ISNULL(a.sup_name,b.sup_name)sup_name,
            isnull(should_amt,0)should_amt,isnull(already_amt,0)already_amt,isnull(sheet_amt,0)sheet_amt,isnull(should_amt2,0)should_amt2,
            isnull(already_amt2,0)already_amt2,isnull(no_pay_amt,0)no_pay_amt,isnull(stock_amt,0)stock_amt,
              isnull(pb_sheet_amt,0) as pb_sheet_amt,(isnull(pb_sheet_amt,0)+isnull(no_pay_amt,0))as pb_balances
              from (
                          SELECT t_bd_supcust_info.supcust_no,  --编码
                                t_bd_supcust_info.sup_name, ---名称
                                should_amt = sum(t_fm_recpay_flow.should_amt),  --应付
                                already_amt = sum(t_fm_recpay_flow.already_amt),   --已付
                                sheet_amt = sum(t_fm_recpay_flow.sheet_amt),
                                should_amt2 = sum(isnull(t_fm_recpay_flow.should_amt2,0)),  ---优惠
                                already_amt2 = sum(isnull(t_fm_recpay_flow.already_amt2,0)),
                                sum(t_fm_recpay_flow.should_amt-t_fm_recpay_flow.already_amt-isnull(t_fm_recpay_flow.already_amt2,0))
                                as no_pay_amt,
                                stock_amt=isnull((select sum(stock_qty*avg_cost) from t_im_branch_stock where item_no in (select item_no from t_bd_item_info
                                where main_supcust=t_bd_supcust_info.supcust_no)),0)---库存金额
                           FROM t_fm_recpay_flow,
                                t_bd_supcust_info
                          {0}) t";

            // The where builder holds more than filters. After the GROUP BY it closes subquery a
            // and appends the whole FULL JOIN with subquery b, and all of that text lands in the
            // template's {0} just before ') t'.
            StringBuilder where = new StringBuilder();
            StringBuilder shoppingwhere = new StringBuilder();
            DateTime DtBeginBal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);//即期初需要用到的参数，为当月第一天
            
            where.Append(" AND t_fm_recpay_flow.oper_date >= '"+ DtBeginBal + "' AND t_fm_recpay_flow.oper_date < GETDATE() ");
            where.Append(" AND t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no");
            where.Append(" AND t_bd_supcust_info.supcust_flag = 'S'");//供应商
            where.Append(" AND t_fm_recpay_flow.trans_no in ('PI','RO','FG','DX','LY','KB','DZ')");
            where.Append(" AND isnull(t_fm_recpay_flow.should_amt,0)<>(t_fm_recpay_flow.already_amt+isnull(t_fm_recpay_flow.already_amt2,0))");
            where.Append(" GROUP BY t_bd_supcust_info.supcust_no,t_bd_supcust_info.sup_name");
            where.Append(@"  )as a FULL join
                       ( select t_fm_recpay_flow.supcust_no as pb_supcust_no,sup_name,SUM(should_amt - already_amt - isnull(already_amt2,0))  as pb_sheet_amt
                        from t_fm_recpay_flow
                         LEFT JOIN    t_bd_supcust_info ON t_fm_recpay_flow.supcust_no = t_bd_supcust_info.supcust_no
                         where trans_no='PB' and t_bd_supcust_info.supcust_flag = 'S' and ( should_amt <> already_amt + isnull(already_amt2,0) )
                           {0}
                        group by  t_fm_recpay_flow.supcust_no,sup_name
                       ) as b on a.supcust_no=b.pb_supcust_no
                        ");

            // Formatting runs in two stages. where_sql still contains a {0} inside subquery b, and
            // the next statement fills it with shoppingwhere (empty here, so b gets no extra
            // filter). Only after that is where_sql placed into sql's own {0}. Reversing the two
            // steps would leave a literal {0} in the SQL, because string.Format does not parse the
            // text of its arguments.
            string where_sql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            where_sql = where_sql.Length > 0 ? string.Format(where_sql, shoppingwhere.Length > 0 ? shoppingwhere.ToString() : "") : "";
            sql = string.Format(sql, where_sql);
            // The outer ISNULL(SUM(...),0) always gives one non-null row, so FirstOrDefault
            // returns the total, or 0 when nothing is open.
            var list = _rep.Database.SqlQuery<decimal>(sql).ToList();

            return list.FirstOrDefault();
        }
        /// <summary>
        /// 获取应收款总和
        /// </summary>
        /// <returns></returns>
        private decimal GetReceivableAmt()
        {
            string sql = @" SELECT isnull(SUM(should_amt),0) FROM (
                        SELECT
                        ISNULL(SUM(s.should_amt),0) should_amt
                 FROM
                ((SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        t_wm_sheet_master,
                        t_sys_operator
                        {0}
                        )
                        UNION (
                        SELECT  t_bd_supcust_info.supcust_no ,
                        t_bd_supcust_info.sup_name ,
                        t_fm_recpay_flow.should_amt,
                        t_fm_recpay_flow.already_amt,
                        t_fm_recpay_flow.sheet_amt,
                        t_fm_recpay_flow.should_amt2,
                        t_fm_recpay_flow.already_amt2,
                        t_fm_recpay_flow.should_amt - t_fm_recpay_flow.already_amt-ISNULL(t_fm_recpay_flow.already_amt2, 0)AS no_pay_amt,
                        t_sys_operator.oper_name,
                        t_fm_recpay_flow.voucher_no,
                        t_fm_recpay_flow.branch_no
                        FROM t_fm_recpay_flow,
                        t_bd_supcust_info,
                        dbo.t_fm_charge_master,
                        t_sys_operator
                        {1}
                        ) ) AS s left join
                      ( select supcust_no as rc_supcust_no,SUM(should_amt - already_amt - isnull(already_amt2,0))  as rc_sheet_amt
                        from t_fm_recpay_flow where trans_no='RC' and ( should_amt <> already_amt + isnull(already_amt2,0) )
                        group by  supcust_no
                       ) as b on s.supcust_no=b.rc_supcust_no where 1=1 {2} ) t";

            StringBuilder where = new StringBuilder();
            StringBuilder shopping = new StringBuilder();
            StringBuilder shoppingwhere = new StringBuilder();
            DateTime DtBeginBal = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);//即期初需要用到的参数，为当月第一天

            where.Append(" AND t_fm_recpay_flow.oper_date >= '" + DtBeginBal + "' AND t_fm_recpay_flow.oper_date < GETDATE() ");
            where.Append(" AND t_fm_recpay_flow.supcust_no=t_bd_supcust_info.supcust_no");
            where.Append(" AND t_bd_supcust_info.supcust_flag = 'C'");//客户
            where.Append(" AND t_fm_recpay_flow.should_amt<>t_fm_recpay_flow.already_amt +isnull(t_fm_recpay_flow.already_amt2,0)");

            // shopping copies the shared filters before where receives its SO/RI conditions, so
            // the FC branch never gets the warehouse-sheet join terms. Moving this copy below the
            // appends that follow would put those terms into both branches.
            shopping.Append(where.ToString());
            shopping.Append(" AND t_fm_recpay_flow.trans_no IN ('FC')");
            shopping.Append(" AND t_fm_charge_master.confirm_man = t_sys_operator.oper_id");
            shopping.Append(" AND t_fm_recpay_flow.voucher_no = t_fm_charge_master.sheet_no");
            where.Append(" AND t_wm_sheet_master.confirm_man = t_sys_operator.oper_id");
            where.Append(" AND t_fm_recpay_flow.trans_no IN ( 'SO', 'RI')");
            where.Append(" AND t_fm_recpay_flow.voucher_no = t_wm_sheet_master.sheet_no");
            // This GROUP BY fills slot {2}, after the outer 'where 1=1', and groups the union rows
            // by customer and RC balance.
            shoppingwhere.Append(" GROUP BY s.supcust_no,s.sup_name,b.rc_sheet_amt");

            string where_sql = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";
            string shoppint_sql = shopping.Length > 0 ? string.Format(" WHERE 1=1 {0}", shopping.ToString()) : "";

            // Slot {0} takes the SO/RI filters, {1} the FC filters and {2} the grouping. Each
            // WHERE starts with '1=1' so that every appended clause can begin with AND.
            sql = string.Format(sql, where_sql, shoppint_sql, shoppingwhere.ToString());
            var list = _rep.Database.SqlQuery<decimal>(sql).ToList();

            return list.FirstOrDefault();
        }


        /// <summary>
        /// Builds the map widget. The map name comes from the zk_map_name setting. Today's branch
        /// sales come from the sale flow joined on the first four characters of branch_no. Only
        /// branches whose geocode is a well-formed 'longitude,latitude' pair are passed on.
        /// </summary>
        private void GetMapsData(DayData3DTO dto)
        {
            MapsDataDTO map = new MapsDataDTO();
            string show_data = _sysSetSrv.GetSystemValByVarId("zk_map_name", "china|中国", true);
            // The setting has the form 'a|b'. If a is 'china', b is used; otherwise a is used.
            // Example: the default 'china|中国' gives '中国', and 'region|x' gives 'region'. A value
            // whose first part is 'china' must contain a '|', or indexing [1] throws.
            map.map_name = show_data.Split('|')[0] == "china" ? show_data.Split('|')[1] : show_data.Split('|')[0];

            string sql = @"select b.branch_name name,isnull(sum(isnull((case d.sell_way when 'A' then d.sale_money else -d.sale_money end),0)),0) value,b.geocode,COUNT(DISTINCT d.flow_no) cnt,0.0000 as geocodeX,0.0000 as geocodeY
                        from t_bd_branch_info b with(nolock)
                        left join t_rm_saleflow d on LEFT(d.branch_no,4) = b.branch_no
                        where b.geocode is not null and YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                        group by b.branch_name,b.geocode ";

         

            List<BranchMapSalesDTO> list = _rep.Database.SqlQuery<BranchMapSalesDTO>(sql).ToList();
            List<BranchMapSalesDTO> targle_list = new List<BranchMapSalesDTO>();
            #region 通过正则判断经纬度是否符合规则
            // Longitude must be a whole part from 0 to 179 (or 0, 00, 000), then a required point
            // and up to six decimals, or 180 with only zero decimals. Examples: '113.264385' and
            // '0.' match; '113', '-73.9' and '180.5' do not.
            string LngRegex = @"^(((\d|[1-9]\d|1[0-7]\d|0{1,3})\.\d{0,6})|180\.0{0,6})$";
            // Latitude must be 0–89 (one or two digits), then a required point and up to six
            // decimals, or 90 with only zero decimals. A leading minus sign never matches, so
            // negative coordinates are dropped.
            string LatRegex = @"^([0-8]?\d{1}\.\d{0,6}|90\.0{0,6})$";
            foreach (var item in list)
            {
                // The geocode is split on commas. A value with no comma is skipped, and any parts
                // after the second are ignored.
                string[] itemstr = item.geocode.Split(',');
                if (itemstr.Length > 1)
                {
                    string LngValue = itemstr[0].Trim();
                    string LatValue = itemstr[1].Trim();
                    // Only values that matched both patterns reach Convert.ToDecimal, so the
                    // conversion sees nothing but digits and a point.
                    if (Regex.IsMatch(LngValue, LngRegex) && Regex.IsMatch(LatValue, LatRegex))
                        targle_list.Add(new BranchMapSalesDTO()
                        {
                            cnt = item.cnt,
                            geocodeX = Convert.ToDecimal(LngValue),
                            geocodeY = Convert.ToDecimal(LatValue),
                            name = item.name,
                            value = item.value
                        });
                }
            }
            #endregion
            map.map_sales = targle_list;
            // show_map_data is passed through as the raw setting string, with '0' as its default.
            map.show_map_data = _sysSetSrv.GetSystemValByVarId("show_map_data", "0", true);
            dto.MapData = map;
        }


        /// <summary>
        /// Computes today's sales at actual price (real_amt) and the price-reduction total
        /// (pre_amt). Both are first grouped per branch prefix, operator and day, then summed into
        /// one row. Sell way 'B' is negated and 'A' and 'C' add. Example: qty 2, source_price 10,
        /// sale_price 8 gives real 16 and pre 4 under 'A', and −16 and −4 under 'B'.
        /// </summary>
        private void GetSalePreAmt(DayData3DTO dto)
        {
            string sql = @"SELECT isnull(sum(real_amt),0) real_amt,isnull(sum(pre_amt),0) pre_amt FROM (
                        SELECT  aa.branch_no ,
                                aa.branch_name ,
                                aa.oper_id ,
                                aa.oper_name ,
                                aa.oper_date ,
                                aa.source_amt ,
                                aa.real_amt ,
                                aa.pre_amt ,
                                aa.give_amt
                        FROM    ( SELECT    branch_no = LEFT(branch_no, 4) ,
                                            branch_name = dbo.fn_get_branch_name(LEFT(branch_no, 4)) ,
                                            oper_id ,
                                            oper_name = dbo.fn_get_oper_name(oper_id) ,
                                            oper_date = CONVERT(VARCHAR(10), oper_date, 121) ,
                                            source_amt = SUM(source_price * ( CASE sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )) ,
                                            real_amt = SUM(sale_price * ( CASE sell_way WHEN 'B' THEN ( -1 ) * sale_qnty ELSE sale_qnty END )) ,
                                            pre_amt = SUM(CASE sell_way
                                                            WHEN 'A' THEN sale_qnty * ( source_price - sale_price )
                                                            WHEN 'B' THEN ( -1 ) * sale_qnty * ( source_price - sale_price )
                                                            WHEN 'C' THEN sale_qnty * ( source_price - sale_price )
                                                            ELSE 0
                                                          END) ,
                                            give_amt = SUM(CASE sell_way WHEN 'C' THEN sale_qnty * ( source_price - sale_price ) ELSE 0 END)
                                  FROM      t_rm_saleflow
                                  WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY  (GETDATE  ())
                                  GROUP BY  LEFT(branch_no, 4) , oper_id ,CONVERT(VARCHAR(10), oper_date, 121)) aa) t";

            // The outer ISNULL(SUM(...)) without GROUP BY makes the query return one row with
            // zeros when there were no sales.
            dto.SalePreAmt = _rep.Database.SqlQuery<SalePreAmtDTO>(sql).ToList().FirstOrDefault();

        }

        /// <summary>
        /// Fills two sale/return pairs for today. SaleRetQtyProp comes from the quantity columns of
        /// the daily item summary. SaleRetFlowProp counts sale-flow lines with flow_id = 1, where
        /// 'A' and 'C' count as sales and 'B' as returns. Each pair is a two-entry list, sale first
        /// and return second.
        /// </summary>
        private void GetSaleRet(DayData3DTO dto)
        {
            string sql = @"select isnull(sum(sale_qty),0) sale_qty,isnull(sum(ret_qty),0) ret_qty from t_rm_daysum
WHERE oper_date = CONVERT(varchar(10),getdate(),121)";
            // The aggregate normally returns one row. The Count check still sets both figures to 0
            // if nothing comes back.
            var data = _rep.Database.SqlQuery<SaleRetQty>(sql).ToList();
            decimal sqty;
            decimal sretqty;
            if (data.Count > 0)
            {
                sqty = data.Select(t => t.sale_qty).FirstOrDefault();
                sretqty = data.Select(t => t.ret_qty).FirstOrDefault();
            }
            else
            {
                sqty = 0;
                sretqty = 0;
            }


            // The labels are fixed, and the list order (sale, then return) is the order the
            // consumer receives.
            Entitys d1 = new Entitys() { name = "销售数量", value = sqty };
            Entitys d2 = new Entitys() { name = "退货数量", value = sretqty };
            List<Entitys> d3 = new List<Entitys>() { d1, d2 };
            dto.SaleRetQtyProp = d3;

            // The BETWEEN bounds run from midnight to 23:59:59.997, the last time of day SQL
            // Server's datetime type can hold, so the whole day is covered.
            string f = @"SELECT ISNULL(SUM(case sell_way when 'A' then 1.00 when 'C' then 1 else 0.00 end),0) sale_qty,ISNULL(SUM(case sell_way when 'B' then 1.00 else 0.00 end),0) ret_qty
				FROM t_rm_saleflow a WITH(NOLOCK)--, t_bd_branch_info b WITH(NOLOCK)
				WHERE a.oper_date between (CONVERT(varchar(10),getdate(),121)+' 00:00:00') and (CONVERT(varchar(10),getdate(),121)+' 23:59:59.997')  AND flow_id = 1 --AND
				      --a.branch_no = b.branch_no  ";
            var anews = _rep.Database.SqlQuery<SaleRetQty>(f).ToList();
            if (anews.Count > 0)
            {
                sqty = anews.Select(t => t.sale_qty).FirstOrDefault();
                sretqty = anews.Select(t => t.ret_qty).FirstOrDefault();
            }
            else
            {
                sqty = 0;
                sretqty = 0;
            }

            Entitys d4 = new Entitys() { name = "销售数量", value = sqty };
            Entitys d5 = new Entitys() { name = "退货数量", value = sretqty };
            List<Entitys> d6 = new List<Entitys>() { d4, d5 };


            dto.SaleRetFlowProp = d6;


        }

        /// <summary>
        /// Totals today's payments per payment name: 'A' rows add and every other sell way
        /// subtracts. pay_flag = 0 sits in the join condition, so a payment with no such
        /// payment-info row still appears, grouped under a NULL name.
        /// </summary>
        private void GetPaymentProportion(DayData3DTO dto)
        {
            string sql = @"select pm.pay_name name,isnull(sum(case p.sell_way when 'A' then p.pay_amount else -p.pay_amount end),0) value
                        from t_rm_payflow p
                        left join t_bd_payment_info pm on pm.pay_way = p.pay_way and pm.pay_flag = 0
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                        group by pm.pay_name";
            dto.PaymentProportion = _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }

        /// <summary>
        /// Totals today's sales per member card type: 'A' adds and other sell ways subtract. A flow
        /// with no matching member or card type falls into the NULL type group, which is relabelled
        /// '非会员'.
        /// </summary>
        private void GetVipTypeSale(DayData3DTO dto)
        {
            string sql = @"select (case when vt.[type_name] is null then '非会员' else vt.[type_name] end) name,isnull(sum(isnull(case p.sell_way when 'A' then p.sale_money else -p.sale_money end,0)),0) value
                        from t_rm_saleflow p with(nolock)
                        left join t_rm_vip_info vi on vi.card_id = p.card_id
                        left join t_rm_vip_type vt on vt.[type_id] = vi.card_type
                        where YEAR(p.oper_date) = YEAR(GETDATE()) and MONTH(p.oper_date) = MONTH(GETDATE()) and DAY(p.oper_date) = DAY(GETDATE  ())
                        group by vt.[type_name]";
            dto.VipTypeDaySale = _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }

        /// <summary>
        /// Returns the top 10 top-level item classes by today's net POS sales. Each item maps to
        /// the class whose number equals the first two characters of its item_clsno. Names and
        /// values go into two lists in the same order.
        /// </summary>
        private void GetSalableClassDay(DayData3DTO dto)
        {
            int top = 10;
            string sql = @"select top {0} c.item_clsname name,isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) value
                        from t_da_jxc_daysum d with(nolock)
                        left join t_bd_item_info i on i.item_no = d.item_no
                        left join t_bd_item_cls c on c.item_clsno = LEFT(i.item_clsno,2)
                        where d.oper_date = '{1}'
                        group by c.item_clsname
                        order by sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc";
            var data = _rep.Database.SqlQuery<Entitys>(string.Format(sql, top, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();
            dto.SalableClassDay = data.Select(e => e.name).ToList();
            dto.SalableClassDaySale = data.Select(e => e.value).ToList();
        }

        /// <summary>
        /// Returns today's net sales for at most five branch areas, sorted by area code rather than
        /// by amount. Branches with no area name are dropped.
        /// </summary>
        private void GetBranchAreaDay(DayData3DTO dto)
        {
            string sql = @"select top 5 a.branch_clsname name,isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) value
                        from t_da_jxc_daysum d with(nolock)
                        left join t_bd_branch_info b on b.branch_no = d.branch_no
                        left join t_bd_branch_area a on a.branch_clsno = b.branch_clsno
                        where a.branch_clsname is not null and d.oper_date = '{0}'
                        group by a.branch_clsname,a.branch_clsno
                        order by a.branch_clsno";
            var data = _rep.Database.SqlQuery<Entitys>(string.Format(sql, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();
            dto.BranchAreaDay = data.Select(e => e.name).ToList();
            dto.BranchAreaDaySale = data.Select(e => e.value).ToList();
        }

        /// <summary>
        /// Fills month and day completion percentages against the current month's targets with
        /// plan_type 0 and time_type 0.
        /// </summary>
        private void GetBranchComplateRate(DayData2DTO dto)
        {
            BranchComplateRateDTO rate = new BranchComplateRateDTO();
            int days = System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month);

            // When the month target is missing or 0, the query returns 1, which becomes 100%.
            // Otherwise month-to-date net sales are divided by the target.
            string sql = @"select (case when isnull((select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'),0)=0 then 1 else
                        (select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) from t_da_jxc_daysum with(nolock)
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE())
                        )/(select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}') end)";
            decimal monthrate = _rep.Database.SqlQuery<decimal>(string.Format(sql, DateTime.Now.ToString("yyyy-MM"))).ToList().FirstOrDefault();
            // The rate is capped at 1, then turned into a percentage with two decimals, halves
            // rounded away from zero. Example: 0.456789 gives 45.68, and 1.3 is capped to 100.00.
            monthrate = monthrate > 1 ? 1 : monthrate;
            monthrate = Math.Round(monthrate * 100, 2, MidpointRounding.AwayFromZero);
            rate.MonthRate = monthrate;

            // The day rate divides today's net sales by the target's daily share, {1} being the
            // number of days in the month. Example: target 300000 in a 30-day month gives 10000
            // per day, so sales of 7500 give 75.00.
            sql = @"select (case when isnull((select sum(sale_amt) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'),0)=0 then 1 else
                (select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) from t_da_jxc_daysum with(nolock)
                WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE()) and DAY(oper_date) = DAY(GETDATE())
                )/(select sum(sale_amt)/{1} from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}') end)";
            decimal dayrate = _rep.Database.SqlQuery<decimal>(string.Format(sql, DateTime.Now.ToString("yyyy-MM"), days)).ToList().FirstOrDefault();
            dayrate = dayrate > 1 ? 1 : dayrate;
            dayrate = Math.Round(dayrate * 100, 2, MidpointRounding.AwayFromZero);
            rate.DayRate = dayrate;

            dto.BCR = rate;
        }

        /// <summary>
        /// Splits the month's net sales into sixteen two-day buckets and compares each bucket with
        /// the two-day share of the month target.
        /// </summary>
        private void GetBranchTaskTrend(DayData2DTO dto)
        {
            string sql = string.Format(@"select isnull(sum(isnull(sale_amt,0)),0) from t_da_sale_target where plan_type = 0 and time_type = 0 and year_month = '{0}'", DateTime.Now.ToString("yyyy-MM"));
            int days = System.DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month);
            // The bucket threshold is the month target divided by the days in the month, times 2,
            // rounded to two decimals. Example: 300000 over 30 days gives 20000.
            decimal amt = Math.Round(_rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault() / days * 2, 2, MidpointRounding.AwayFromZero);

            // m1 covers days 1–2, m15 covers days 29–30 and m16 covers day 31 alone. Days a month
            // does not have just contribute 0.
            sql = @"SELECT --YEAR(oper_date) 年度,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 1 AND 2 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m1,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 3 AND 4 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m2,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 5 AND 6 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m3,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 7 AND 8 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m4,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 9 AND 10 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m5,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 11 AND 12 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m6,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 13 AND 14 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m7,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 15 AND 16 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m8,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 17 AND 18 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m9,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 19 AND 20 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m10,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 21 AND 22 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m11,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 23 AND 24 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m12,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 25 AND 26 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m13,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 27 AND 28 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m14,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 29 AND 30 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m15,
                        ISNULL(SUM(CASE WHEN DAY(oper_date) BETWEEN 31 AND 31 THEN isnull(pos_amt,0)- isnull(pos_ret_amt,0) ELSE 0 END),0) m16
                        FROM t_da_jxc_daysum
                        WHERE YEAR(oper_date) = YEAR(GETDATE()) and MONTH(oper_date) = MONTH(GETDATE())
                        GROUP BY YEAR(oper_date)";
            var trenddata = _rep.Database.SqlQuery<BranchTrendDTO>(sql).ToList();

            List<decimal> data = new List<decimal>();
            // Grouping by year yields one row when the month has data. With no data, sixteen zeros
            // keep both output lists at sixteen entries.
            if (trenddata.Count > 0)
            {
                data.Add(trenddata.FirstOrDefault().m1);
                data.Add(trenddata.FirstOrDefault().m2);
                data.Add(trenddata.FirstOrDefault().m3);
                data.Add(trenddata.FirstOrDefault().m4);
                data.Add(trenddata.FirstOrDefault().m5);
                data.Add(trenddata.FirstOrDefault().m6);
                data.Add(trenddata.FirstOrDefault().m7);
                data.Add(trenddata.FirstOrDefault().m8);
                data.Add(trenddata.FirstOrDefault().m9);
                data.Add(trenddata.FirstOrDefault().m10);
                data.Add(trenddata.FirstOrDefault().m11);
                data.Add(trenddata.FirstOrDefault().m12);
                data.Add(trenddata.FirstOrDefault().m13);
                data.Add(trenddata.FirstOrDefault().m14);
                data.Add(trenddata.FirstOrDefault().m15);
                data.Add(trenddata.FirstOrDefault().m16);
            }
            else
            {
                for (int i = 0; i < 16; i++)
                {
                    data.Add(0);
                }
            }
            List<decimal> sales = new List<decimal>();
            List<decimal> tasks = new List<decimal>();
            // Each bucket lands in exactly one of the two lists. At or above the threshold it goes
            // to sales, with 0 in tasks. Below it, sales gets 0 and tasks gets the negated amount.
            // Example with threshold 20000: 25000 gives (25000, 0) and 12000 gives (0, −12000).
            // With a zero target the threshold is 0, so every non-negative bucket goes to sales.
            foreach (var item in data)
            {
                if (item >= amt)
                {
                    sales.Add(item);
                    tasks.Add(0);
                }
                else
                {
                    sales.Add(0);
                    tasks.Add(-item);
                }
            }
            dto.BranchSaleTrend = sales;
            dto.BranchTaskTrend = tasks;
        }

        /// <summary>
        /// Lists the five best and five worst branches by month-to-date net sales divided by their
        /// month target, counting only branches whose target is not 0. If either ranking is empty,
        /// it falls back to the first five branches by branch_no whose trade_type is not '5', each
        /// with a rate of 1.00.
        /// </summary>
        private void GetBranchTopDownRate(DayData2DTO dto)
        {
            int topn = 5;
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = @"select top {0} b.branch_name as branch,
                                        (case when isnull(tg.sale_amt,0)=0 then 1.00 else isnull(a.sale_amt,0)/isnull(tg.sale_amt,0) end) as rate
                                        from
                                        (
                                        select branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
                                        from t_da_jxc_daysum a with (nolock)
                                        where oper_date >= '{1}' and oper_date < GETDATE()
                                        group by branch_no
                                        --order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
                                        ) a
                                        left join t_bd_branch_info b on a.branch_no=b.branch_no
                                        left join t_da_sale_target tg on tg.code_id = b.branch_no and tg.year_month = '{2}'
                                        where isnull(tg.sale_amt,0) <> 0
                                        order by rate {3}";

            // Both rankings come from one template, and {3} sets the sort direction: desc for the
            // top list, asc for the bottom list.
            string sqlbranchtaskdesc = string.Format(sql, topn, cur.ToString("yyyy-MM-dd"), cur.ToString("yyyy-MM"), "desc");
            string sqlbranchtaskasc = string.Format(sql, topn, cur.ToString("yyyy-MM-dd"), cur.ToString("yyyy-MM"), "asc");

            // sql is reassigned to the fallback template only after both ranking strings exist.
            // This template has only {0}, so string.Format ignores the extra 'desc' or 'asc'
            // argument, and both fallbacks return the same branches.
            sql = @"select top {0} branch_name as branch,1.00 as rate from t_bd_branch_info with(nolock)
                            where trade_type <> '5'
                            order by branch_no";
            List<BranchTopDownRateDTO> taskup = _rep.Database.SqlQuery<BranchTopDownRateDTO>(sqlbranchtaskdesc).ToList();
            if (taskup.Count == 0)
            {
                sqlbranchtaskdesc = string.Format(sql, topn, "desc");
                taskup = _rep.Database.SqlQuery<BranchTopDownRateDTO>(sqlbranchtaskdesc).ToList();
            }

            List<BranchTopDownRateDTO> taskdown = _rep.Database.SqlQuery<BranchTopDownRateDTO>(sqlbranchtaskasc).ToList();
            if (taskdown.Count == 0)
            {
                sqlbranchtaskasc = string.Format(sql, topn, "asc");
                taskdown = _rep.Database.SqlQuery<BranchTopDownRateDTO>(sqlbranchtaskasc).ToList();
            }

            dto.BranchTaskTop = taskup.Select(e => e.branch).ToList();
            // Rates become percentages with two decimals, halves rounded away from zero. Example:
            // 0.8765 gives 87.65, and the fallback 1.00 gives 100.00.
            dto.BranchTaskTopRate = taskup.Select(e => Math.Round(e.rate * 100, 2, MidpointRounding.AwayFromZero)).ToList();

            dto.BranchTaskDown = taskdown.Select(e => e.branch).ToList();
            dto.BranchTaskDownRate = taskdown.Select(e => Math.Round(e.rate * 100, 2, MidpointRounding.AwayFromZero)).ToList();
        }

        /// <summary>
        /// Returns the top 10 branches by month-to-date net sales, each with its month target (0
        /// when it has none).
        /// </summary>
        private void GetBranchTask(DayData2DTO dto)
        {
            int top = 10;
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);

            string sql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount,isnull(tg.sale_amt,0) as TaskAmt   from
						(
						select top {0} branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= '{1}' and oper_date < GETDATE()
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a
						left join t_bd_branch_info b on a.branch_no=b.branch_no
                        left join t_da_sale_target tg on tg.code_id = b.branch_no and tg.year_month = '{2}'", top, cur.ToString("yyyy-MM-dd"), cur.ToString("yyyy-MM"));
            List<BranchTaskDTO> data = _rep.Database.SqlQuery<BranchTaskDTO>(sql).ToList();
            // All three lists are sorted by SaleAmount descending. OrderByDescending is stable, so
            // index i refers to the same branch in names, sales and targets, ties included.
            dto.BranchTask = data.OrderByDescending(e => e.SaleAmount).Select(e => e.BranchName).ToList();
            dto.BranchTaskSaleAmt = data.OrderByDescending(e => e.SaleAmount).Select(e => e.SaleAmount).ToList();
            dto.BranchTaskGoalAmt = data.OrderByDescending(e => e.SaleAmount).Select(e => e.TaskAmt).ToList();
        }

        /// <summary>
        /// Returns the top six item classes by this month's member sales (card_id present). In the
        /// value, 'A' and 'C' add and other sell ways subtract. The ranking itself orders by the
        /// plain sum of sale_money.
        /// </summary>
        private void GetVipClass(DayData1DTO dto)
        {
            string sql = string.Format(@"select top {0} c.item_clsname name,isnull(sum(isnull(case when s.sell_way in ('A','C') then s.sale_money else -s.sale_money end ,0)),0) value
                                        from t_rm_saleflow s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where card_id is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by isnull(sum(isnull(s.sale_money,0)),0) desc", 6);
            //6只柱子，排除其他


            var res = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            // An empty result gets one placeholder with an empty name and 0, so VipClass and
            // VipClassAmt each hold one entry.
            if (res.Count == 0)
            {
                Entitys t = new Entitys()
                {
                    name = "",
                    value = 0,
                };
                res.Add(t);
            }
            List<string> name = new List<string>();
            foreach (var item in res)
            {
                name.Add(item.name);
            }
            dto.VipClass = name;
            dto.VipClassAmt = res;
        }

        /// <summary>
        /// Returns the top n classes by stock cost_amt for stock rows dated in this month, followed
        /// by one '其他' row. That row sums every class ranked after n, or holds 0 through ISNULL
        /// when there are none. Example with n = 6 and nine classes: six class rows, then a row
        /// holding the total of classes 7 to 9.
        /// </summary>
        private List<Entitys> GetStockClassAmt(int n)
        {
            string sql = string.Format(@"select * from (
                                        select top {0} c.item_clsname name,isnull(sum(isnull(cost_amt,0)),0) value
                                        from t_im_branch_stock s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by isnull(sum(isnull(cost_amt,0)),0) desc
                                        ) t1
                                        union all
                                        select '其他' name,isnull(sum(value),0) value from
                                        (
                                        select ROW_NUMBER() OVER(ORDER BY isnull(sum(isnull(cost_amt,0)),0) DESC) AS rownum,c.item_clsname name,sum   (   isnull         (cost_amt,0))   value
                                        from t_im_branch_stock s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        --order by sum(isnull(cost_amt,0)) desc
                                        ) t
                                        where rownum > {0}", n);
            return _rep.Database.SqlQuery<Entitys>(sql).ToList();
        }

        /// <summary>
        /// Returns class names in the same order as GetStockClassAmt's top-n rows.
        /// </summary>
        private List<string> GetStockClass(int n)
        {
            string sql = string.Format(@"select top {0} c.item_clsname name
                                        from t_im_branch_stock s with(nolock)
                                        left join t_bd_item_info i on i.item_no = s.item_no
                                        left join t_bd_item_cls c on c.item_clsno = i.item_clsno
                                        where item_clsname is not null and YEAR(s.oper_date) = YEAR(GETDATE()) and MONTH(s.oper_date) = MONTH(GETDATE())
                                        group by c.item_clsname
                                        order by sum(isnull(cost_amt,0)) desc", n);
            List<string> list = _rep.Database.SqlQuery<string>(sql).ToList();
            // Appending '其他' matches the trailing row of GetStockClassAmt, so names and amounts
            // stay paired by index.
            list.Add("其他");
            return list;
        }

        /// <summary>
        /// Builds day points 1, 5, 10 and so on up to the month's length. For each point it sums
        /// sales and stock from the previous point through that point.
        /// </summary>
        private void InventorySalesTrend(DayData1DTO dto)
        {
            int days = System.DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
            // There are days / 5 + 1 loop steps. Example: 31 days gives seven steps producing 1,
            // 5, 10, 15, 20, 25, 30, and because 30 < 31 the day 31 is appended. 30 days gives 1
            // to 30 with nothing appended. 28 days gives six steps, 1 to 25, then 28.
            int n = (days / 5) + 1;
            List<int> daypoint = new List<int>();
            for (int i = 0; i < n; i++)
            {
                int d = 1;
                if (i != 0)
                {
                    d = i * 5;
                }
                daypoint.Add(d);
                if (i == n - 1 && d < days)
                {
                    daypoint.Add(days);
                }
            }
            dto.DayPoint = daypoint;

            List<decimal> saleamtsplit = new List<decimal>();
            List<decimal> stockamtsplit = new List<decimal>();


            // The first point covers day 1 alone, and each later point covers the previous point
            // through itself. BETWEEN includes both ends, so a boundary day such as 5 is summed in
            // both the 1–5 and the 5–10 value.
            for (int i = 0; i < daypoint.Count; i++)
            {
                if (i == 0)
                {
                    saleamtsplit.Add(GetSalesTrend(daypoint[i], daypoint[i]));
                    stockamtsplit.Add(this.GetStockTrend(daypoint[i], daypoint[i]));
                }
                else
                {
                    saleamtsplit.Add(this.GetSalesTrend(daypoint[i - 1], daypoint[i]));
                    stockamtsplit.Add(this.GetStockTrend(daypoint[i - 1], daypoint[i]));
                }
            }

            dto.SaleAmtSplit = saleamtsplit;
            dto.StockAmtSplit = stockamtsplit;
        }

        /// <summary>
        /// Returns net POS sales for days d1 through d2 (inclusive) of the current month, or 0 when
        /// there are none.
        /// </summary>
        private decimal GetSalesTrend(int d1, int d2)
        {
            string sql = string.Format(@"select isnull(sum(amt),0) amt from
                            (
                            select isnull(sum(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) amt,oper_date from t_da_jxc_daysum with(nolock)
                            where YEAR(oper_date)=YEAR(GETDATE()) and MONTH(oper_date)=MONTH(GETDATE())
                            group by oper_date
                            ) t where DAY(oper_date) between {0} and {1}", d1, d2);
            return _rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Returns the summed stock cost_amt for stock rows dated on days d1 through d2 of the
        /// current month, or 0 when there are none.
        /// </summary>
        private decimal GetStockTrend(int d1, int d2)
        {
            string sql = string.Format(@"select isnull(sum(amt),0) amt from
                            (
                            select isnull(sum(isnull(cost_amt,0)),0) amt,oper_date from t_im_branch_stock with(nolock)
                            where YEAR(oper_date)=YEAR(GETDATE()) and MONTH(oper_date)=MONTH(GETDATE())
                            group by oper_date
                            ) t where DAY(oper_date) between {0} and {1}", d1, d2);
            return _rep.Database.SqlQuery<decimal>(sql).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Fills this year's monthly sales, the matching previous-month series and their ratios.
        /// t_da_branch_daysum.oper_date is treated as text: its first four characters are matched
        /// against the year, and characters 6–7 are taken as the month.
        /// </summary>
        private void GetSaleChainRatio(DayData1DTO dto)
        {
            // Left-joining the month list to the sales keeps one row per listed month in month
            // order, with 0 where a month has no sales.
            string sql = @"SELECT ISNULL(a.sale_amt,0) as sale_amt 
 from dbo.split('01,02,03,04,05,06,07,08,09,10,11,12,',',') as b
left join (select SUBSTRING(oper_date,6,2) as mon,SUM(isnull(sale_amt,0)) as sale_amt
from t_da_branch_daysum WITH (NOLOCK)
where oper_date LIKE CONVERT(varchar(4),getdate(),120)+'%'
GROUP BY SUBSTRING(oper_date,6,2)
) a on b.col = a.mon

order by b.col";
            List<decimal> listmonth = _rep.Database.SqlQuery<decimal>(sql).ToList();
            for (int i = 0; i < listmonth.Count; i++)
            {
                listmonth[i] = Math.Round(listmonth[i], 2, MidpointRounding.AwayFromZero);
            }
            // SaleAmtByMonth holds its own copy, so the RemoveAt below leaves December in it.
            dto.SaleAmtByMonth = new List<decimal>(listmonth);

            // Returns last December's total as one aggregate row, 0 when empty. It becomes the
            // predecessor of January.
            sql = @"select isnull(SUM(isnull(sale_amt,0)),0) as sale_amt 
FROM t_da_branch_daysum WITH (NOLOCK)
where oper_date LIKE convert(varchar(4),DATEADD(YEAR,-1,GETDATE()),120) + '-12%'";
            List<decimal> listoldmonth = _rep.Database.SqlQuery<decimal>(sql).ToList();

            // Dropping this December and prepending last December shifts the series by one month,
            // so position i holds the month before month i. RemoveAt(11) needs at least twelve
            // rows from the first query.
            listmonth.RemoveAt(11);
            listoldmonth.AddRange(listmonth);
            for (int i = 0; i < listoldmonth.Count; i++)
            {
                listoldmonth[i] = Math.Round(listoldmonth[i], 2, MidpointRounding.AwayFromZero);
            }
            dto.SaleAmtByOldMonth = listoldmonth;

            List<decimal> listratio = new List<decimal>();
            for (int i = 0; i < dto.SaleAmtByMonth.Count; i++)
            {
                // Each ratio is the month divided by the month before it, with a zero predecessor
                // replaced by 1. Example: January 1250 over last December 1000 gives 1.25. A month
                // that follows a zero month reports its own amount.
                listratio.Add(Math.Round(dto.SaleAmtByMonth[i] / (listoldmonth[i] == 0 ? 1 : listoldmonth[i]), 2, MidpointRounding.AwayFromZero));
            }
            dto.SaleChainRatio = listratio;
        }

        private List<decimal> GetSalableBrandAmt()
        {
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = string.Format(@"select top 10 isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value
                                        from t_da_jxc_daysum d
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_brand b on i.item_brand = b.item_brand
                                        where b.item_brandname is not null and d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by b.item_brandname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", cur.ToString("yyyy-MM-dd"));
            List<decimal> sale = _rep.Database.SqlQuery<decimal>(sql).ToList();
            if (sale.Count == 0)
            {
                sale.Add(0);
            }
            return sale;
        }

        /// <summary>
        /// Returns the top 10 brands by month-to-date net sales, skipping items with no brand name.
        /// </summary>
        private List<Entitys> GetSalableBrand()
        {
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = string.Format(@"select top 10 b.item_brandname name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value
                                        from t_da_jxc_daysum d with(nolock)
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_brand b on i.item_brand = b.item_brand
                                        where b.item_brandname is not null and d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by b.item_brandname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", cur.ToString("yyyy-MM-dd"));
            List<Entitys> sale = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            // With no sales, up to five brands whose brand_parent is empty or null are returned at
            // 0.00, so the chart still gets names.
            if (sale.Count == 0)
            {
                string str = "select top 5 item_brandname name,0.00 value from t_bd_item_brand where isnull(brand_parent,'')='' ";
                sale.AddRange(_rep.Database.SqlQuery<Entitys>(str).ToList());
            }
            return sale;
        }

        /// <summary>
        /// Returns the top five item classes by month-to-date net POS sales, or one zero entry with
        /// an empty name when there are none.
        /// </summary>
        private List<Entitys> GetSalableClassAmt()
        {
            //商品类别TOP5
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = string.Format(@"select top 5 cls.item_clsname as name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value
                                        from t_da_jxc_daysum d with(nolock)
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno
                                        where d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by cls.item_clsname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", cur.ToString("yyyy-MM-dd"));
            List<Entitys> sale = _rep.Database.SqlQuery<Entitys>(sql).ToList();
            if (sale.Count == 0)
            {
                Entitys t = new Entitys()
                {
                    name = "",
                    value = 0,
                };
                sale.Add(t);
            }
            return sale;
        }

        /// <summary>
        /// Returns names for the same top-five ranking as GetSalableClassAmt, in the same order.
        /// Unlike that method, it returns an empty list when there are no sales.
        /// </summary>
        private List<string> GetSalableClass()
        {
            //商品类别TOP5
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = string.Format(@"select top 5 cls.item_clsname--,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value
                                        from t_da_jxc_daysum d with(nolock)
                                        left join t_bd_item_info i on i.item_no = d.item_no
                                        left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno
                                        where d.oper_date >= '{0}' and d.oper_date < GETDATE()
                                        group by cls.item_clsname
                                        order by isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) desc", cur.ToString("yyyy-MM-dd"));
            return _rep.Database.SqlQuery<string>(sql).ToList();
        }

        /// <summary>
        /// Returns month-to-date net sales per area. A branch belongs to the area whose code equals
        /// the first two characters of its branch_clsno. The upper bound is tomorrow's date, so
        /// today's rows are included. An empty result gets one placeholder.
        /// </summary>
        private List<BranchAreaSaleDTO> GetBranchAreaSale()
        {
            //门店区域销售
            DateTime cur = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            string sql = string.Format(@"select ba.branch_clsname as name,isnull(SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)),0) as value
                           from  t_da_jxc_daysum d  with (nolock)
                           left join t_bd_branch_info b on d.branch_no = b.branch_no
                           left join t_bd_branch_area ba on LEFT(b.branch_clsno,2) = ba.branch_clsno
                           where ba.branch_clsname is not null and d.oper_date >= '{0}' and d.oper_date < '{1}'
                           group by ba.branch_clsname", cur.ToString("yyyy-MM-dd"), DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));
            List<BranchAreaSaleDTO> sale = _rep.Database.SqlQuery<BranchAreaSaleDTO>(sql).ToList();
            if (sale.Count == 0)
            {
                BranchAreaSaleDTO t = new BranchAreaSaleDTO()
                {
                    name = "",
                    value = 0,
                };
                sale.Add(t);
            }
            return sale;
        }

        /// <summary>
        /// Returns every area name, with no filter and no defined order.
        /// </summary>
        private List<string> GetBranchArea()
        {
            //获取所有的区域名称
            string sql = "select branch_clsname from t_bd_branch_area with(nolock)";
            return _rep.Database.SqlQuery<string>(sql).ToList();
        }

        /// <summary>
        /// Returns the summed cost_amt over all stock rows. Any exception from the query or the
        /// conversion returns 0 instead.
        /// </summary>
        private decimal GetStockAmt()
        {
            try
            {
                decimal stockamt = 0;
                string stockamtsql = "select sum(cost_amt) from t_im_branch_stock with(nolock)";
                var stockamtdata = _rep.Database.SqlQuery<decimal>(stockamtsql).ToList();
                if (stockamtdata.Count > 0 && stockamtdata != null)
                {
                    stockamt = Convert.ToDecimal(stockamtdata.First());
                }
                return stockamt;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns six net-sales buckets for the current month, each with a matching day-range
        /// label.
        /// </summary>
        public MonthSaleDto GetMonthSaleList()
        {
            //月度销售分析
            MonthSaleDto dto = new MonthSaleDto();
            List<decimal> salelist = new List<decimal>();//每日销售
            try
            {
                DateTime now = DateTime.Now;
                // The buckets start on days 1, 6, 11, 16, 21 and 26, and seventh is the month's
                // last day. The first five ranges are half-open [start, next start), and the sixth
                // runs from day 26 through the last day inclusive, so every day lands in exactly
                // one bucket.
                DateTime firstdt = new DateTime(now.Year, now.Month, 1);
                DateTime second = firstdt.AddDays(5);
                DateTime third = second.AddDays(5);
                DateTime fourth = third.AddDays(5);
                DateTime fifth = fourth.AddDays(5);
                DateTime sixth = fifth.AddDays(5);
                DateTime seventh = firstdt.AddMonths(1).AddDays(-1);


                string fdt = firstdt.ToString("yyyy-MM-dd");//日期一
                string sdt = second.ToString("yyyy-MM-dd");//日期二
                string tdt = third.ToString("yyyy-MM-dd");//三
                string fodt = fourth.ToString("yyyy-MM-dd");//四
                string fdt5 = fifth.ToString("yyyy-MM-dd");//5
                string fdt6 = sixth.ToString("yyyy-MM-dd");//6
                string fdt7 = seventh.ToString("yyyy-MM-dd");//7

                decimal onesale = 0;
                // oper_date is compared with 'yyyy-MM-dd' strings. A NULL sum for an empty range
                // leaves the bucket at 0 through the nullable read below.
                string onesalestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + fdt + "' and oper_date < '" + sdt + "'";
                var onesalelist = _rep.Database.SqlQuery<decimal?>(onesalestr).ToList();
                if (onesalelist != null && onesalelist.Count > 0)
                {
                    var var = onesalelist.First();
                    if (var != null) onesale = (decimal)var;
                }
                salelist.Add(onesale);

                decimal twosale = 0;
                string twosalestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + sdt + "' and oper_date < '" + tdt + "'";
                var twosalelist = _rep.Database.SqlQuery<decimal?>(twosalestr).ToList();
                if (twosalelist != null && twosalelist.Count > 0)
                {
                    var var = twosalelist.First();
                    if (var != null) twosale = (decimal)var;
                }
                salelist.Add(twosale);


                decimal threesale = 0;
                string threesalestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock) where   oper_date >= '" + tdt + "' and oper_date < '" + fodt + "'";


                var threesalelist = _rep.Database.SqlQuery<decimal?>(threesalestr).ToList();
                if (threesalelist != null && threesalelist.Count > 0)
                {
                    var var = threesalelist.First();
                    if (var != null) threesale = (decimal)var;
                }
                salelist.Add(threesale);


                decimal foursale = 0;
                string foursalestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock)  where   oper_date >= '" + fodt + "' and oper_date < '" + fdt5 + "'";
                var foursalelist = _rep.Database.SqlQuery<decimal?>(foursalestr).ToList();
                if (foursalelist != null && foursalelist.Count > 0)
                {
                    var var = foursalelist.First();
                    if (var != null) foursale = (decimal)var;
                }
                salelist.Add(foursale);


                decimal fivesale = 0;
                string fivestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock) where   oper_date >= '" + fdt5 + "' and oper_date < '" + fdt6 + "'";
                var fivelist = _rep.Database.SqlQuery<decimal?>(fivestr).ToList();
                if (fivelist != null && fivelist.Count > 0)
                {
                    var var = fivelist.First();
                    if (var != null) fivesale = (decimal)var;
                }
                salelist.Add(fivesale);

                decimal sixsale = 0;
                // This last range uses <= on the last day, unlike the five before it, so the
                // month's final day is included.
                string sixsalestr = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt\r\n"
                     + "\t\t\t\t\t\tfrom  t_da_jxc_daysum with (nolock) where   oper_date >= '" + fdt6 + "' and oper_date <= '" + fdt7 + "'";
                var sixsalelist = _rep.Database.SqlQuery<decimal?>(sixsalestr).ToList();
                if (sixsalelist != null && sixsalelist.Count > 0)
                {
                    var var = sixsalelist.First();
                    if (var != null) sixsale = (decimal)var;
                }
                salelist.Add(sixsale);

                dto.SaleAmount = new List<decimal>();
                dto.SaleAmount.AddRange(salelist);

                List<string> salestr = new List<string>();

                salestr.Add("1-5号");
                salestr.Add("6-10号");
                salestr.Add("11-15号");
                salestr.Add("16-20号");
                salestr.Add("21-25号");


                // The last label's end day follows February's leap-year rule, then this list of
                // 31-day months, and otherwise 30, matching the sixth bucket's range.
                int[] months = { 1, 3, 5, 7, 8, 10, 12 };
                if (now.Month == 2 && DateTime.IsLeapYear(now.Year))//闰年  
                {
                    salestr.Add("26-29号");
                }
                else if (now.Month == 2)//非闰年
                {
                    salestr.Add("26-28号");
                }
                else if (months.ToList<int>().Contains(now.Month))
                {
                    salestr.Add("26-31号");
                }
                else
                {
                    salestr.Add("26-30号");
                }

                dto.SaleTime = new List<string>();
                dto.SaleTime.AddRange(salestr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }

        /// <summary>
        /// 获取今天会员支付金额
        /// </summary>
        /// <returns></returns>
        public decimal GetMemberPayAmount()
        {
            decimal memberamount = 0;
            string sql = @"select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount
						else pay_amount * coin_rate end),0)  as value
						from t_rm_payflow with (nolock)
						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A'
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
                          ";
            try
            {
                var data = _rep.Database.SqlQuery<decimal?>(sql).ToList();
                if (data != null && data.Count > 0)
                {
                    var var = data.First();
                    if (var != null) memberamount = (decimal)var;
                 
                }
                return memberamount;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts today's payment-flow rows with pay_flag '1' and flow_id '1', from local midnight
        /// up to the next midnight. GetDaymap and GetCustomerPrice use the result as the number of
        /// customers.
        /// </summary>
        public int GetSaleCount()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString());
            DateTime dtend = dtbegin.AddDays(1);
            int value = 0;
            string sql = " select count(1)  from  t_rm_payflow  with (nolock) where oper_date >= '" + dtbegin + "' and oper_date < '" + dtend + "' and pay_flag = '1' and flow_id='1' ";
         
            var list = _rep.Database.SqlQuery<int?>(sql).ToList();
            if (list != null && list.Count > 0)
            {
                var var = list.First();
                if (var != null) value = (int)var;
            }
            return value;
        }
        /// <summary>
        /// 获取客单价
        /// </summary>
        /// <returns></returns>
        public decimal GetCustomerPrice()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString());
            DateTime dtend = dtbegin.AddDays(1);
            decimal value = 0;
            decimal daySaleAmount = this.GetSaleAmountCount();
            int daySaleCount = this.GetSaleCount();
            if (daySaleCount == 0)
            {
                value = daySaleAmount;
            }
            else
            {
                value = daySaleAmount / daySaleCount;
            }
            return value;
        }
        /// <summary>
        ///获取当日预计达成额
        /// </summary>
        /// <returns></returns>
        public string GetMonthDaySaleAmount()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString()).Date;
            // Going back Day − 1 days from now lands on the first day of the month, at midnight.
            DateTime curDtbegin = DateTime.Parse(DateTime.Now.AddDays(-(DateTime.Now.Day - 1)).Date.ToString()).Date;
            // GetAllDays includes both ends, so the list holds at least one date and the later
            // division never divides by zero.
            List<string> dtlist = this.GetAllDays(curDtbegin, dtbegin);
            string sqldays = "";
            sqldays += "(";
            foreach (var bill in dtlist)
            {
                sqldays += "'" + bill + "',";
            }
            sqldays = sqldays.TrimEnd(',');
            sqldays += ")";
            decimal saleamt = 0;
            // The IN list names every date of the month so far, each as a quoted 'yyyy-MM-dd'
            // string.
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0))  from  t_da_jxc_daysum with (nolock)  where oper_date in " + sqldays + " and com_flag= '0'  ";
            var list = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (list != null && list.Count > 0)
            {
                var var = list.First();
                if (var != null) saleamt = (decimal)var;
            }

            // The average goes through float and is rounded to 0 places with Math.Round's default
            // to-even rule. Example: 10000.5 becomes 10000.
            float valuestr = float.Parse((saleamt / dtlist.Count).ToString());
            string value = Math.Round(valuestr, 0).ToString("N0");
            return value;
        }
        /// <summary>

        /// 获取日期段里面的所有日期
        /// </summary>

        /// <param name="dt1">小的日期</param>

        /// <param name="dt2">大的日期</param>

        /// <returns></returns>
        private List<string> GetAllDays(DateTime dt1, DateTime dt2)
        {
            List<string> listDate = new List<string>();
            var tempDate = new DateTime();
            for (tempDate = dt1; tempDate.CompareTo(dt2) <= 0; tempDate = tempDate.AddDays(1))
            {
                listDate.Add(tempDate.ToString("yyyy-MM-dd"));
            }

            return listDate;
        }
        /// <summary>
        /// 获取门店销售列表
        /// </summary>
        /// <returns></returns>
        public List<StoreSaleDTO> GetStoreSaleList()
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr = dt.ToString("yyyy-MM-dd");
            List<StoreSaleDTO> dto = new List<StoreSaleDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select b.branch_name as StoreName, a.sale_amt as Amount  from
						(
						select top 5  branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date=@oper_date
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a
						left join t_bd_branch_info b on a.branch_no=b.branch_no ";
                dto = _rep.Database.SqlQuery<StoreSaleDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }
        /// <summary>
        /// 获取品牌销售列表
        /// </summary>
        /// <returns></returns>
        public List<BrandDto> GetTopSaleBrandList(int top=3)
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr =dt.ToString("yyyy-MM-dd");
            List<BrandDto> dto = new List<BrandDto>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                // ROW_NUMBER numbers every brand by amount, then TOP keeps the first top rows of
                // that same order, so No runs 1..top.
                string sql = string.Format(@"select top {0} ROW_NUMBER() OVER (ORDER BY SaleAmount desc) AS No,* from (select c.item_brandname as BrandName ,SUM(a.sale_amt) as SaleAmount
						from t_rm_daysum a with (nolock)
						left join t_bd_item_info b on a.item_no=b.item_no
						left join t_bd_item_brand c on b.item_brand=c.item_brand where oper_date = @oper_date group by c.item_brandname
						) main order by main.SaleAmount desc
                          ", top);
                dto = _rep.Database.SqlQuery<BrandDto>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }

        /// <summary>
        /// 获取分店销售
        /// </summary>
        /// <returns></returns>
        public BranchChartDto GetTopBranchSaleList(int top)
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr =dt.ToString("yyyy-MM-dd");
            List<BranchDto> dto = new List<BranchDto>();
            BranchChartDto bcdto = new BranchChartDto();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY a.sale_amt desc) AS No,b.branch_name as BranchName, isnull(a.sale_amt,0) as SaleAmount  from
						(
						select top({0}) branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date >= CONVERT(nvarchar(10),GETDATE(),121)
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a
						left join t_bd_branch_info b on a.branch_no=b.branch_no ", top);
                dto = _rep.Database.SqlQuery<BranchDto>(sql, para).ToList();
                // Sorting by No descending reverses the ranking, so both arrays run from the
                // lowest of the selected branches to the highest. With No 1 to 6, they start at
                // rank 6. Both sorts are the same, so index i matches across the two arrays.
                bcdto.BranchName = dto.OrderByDescending(e => e.No).Select(e => e.BranchName).ToArray();
                bcdto.SaleAmount = dto.OrderByDescending(e => e.No).Select(e => e.SaleAmount).ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bcdto;
        }

        /// <summary>
        /// Counts distinct sale flows per hour for yesterday (aDay −1) and today (aDay 1), over
        /// sell ways A, B and C.
        /// </summary>
        public TimeSaleDTO GetTimeSaleList()
        {
            TimeSaleDTO dto = new TimeSaleDTO();

            // aHour is DATEPART(hh) + 1, so hour 0 is stored as 1 and hour 23 as 24.
            string sql = @"select aDay=-1, aHour = DATEPART(hh,oper_date)+1,aCount = count(distinct flow_no)
                        from   t_rm_saleflow
                        where
                        sell_way in ('A','B','C')
                        and (oper_date BETWEEN @ytbeginDate and @ytendDate )
                        {0}
                        group by DATEPART(hh,oper_date)
                        union all
                        select aDay=1, aHour = DATEPART(hh,oper_date)+1,count = count(distinct flow_no)
                        from   t_rm_saleflow
                        where
                        sell_way in ('A','B','C')
                        and (oper_date BETWEEN @tdbeginDate and @tdendDate )
                        {0}
                        group by DATEPART(hh,oper_date)";

            // Each day's bounds run from 00:00:00 to 23:59:59, built by formatting the date and
            // parsing it back. BETWEEN includes both ends.
            DateTime ytbeginDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 00:00:00"));
            DateTime ytendDate = DateTime.Parse(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd 23:59:59"));
            DateTime tdbeginDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 00:00:00"));
            DateTime tdendDate = DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));

            // The {0} slot in both halves gets a neutral ' and 1=1 ', so nothing is filtered
            // beyond date and sell way.
            sql = string.Format(sql, " and 1=1 ");

            List<System.Data.SqlClient.SqlParameter> sqlparams = new List<System.Data.SqlClient.SqlParameter>()
            {
                new System.Data.SqlClient.SqlParameter("@ytbeginDate",ytbeginDate),
                new System.Data.SqlClient.SqlParameter("@ytendDate",ytendDate),
                new System.Data.SqlClient.SqlParameter("@tdbeginDate",tdbeginDate),
                new System.Data.SqlClient.SqlParameter("@tdendDate",tdendDate)
            };

            var data = _rep.Database.SqlQuery<ChartTimeSaleRptDTO>(sql, sqlparams.ToArray());
            var res = data.ToList<ChartTimeSaleRptDTO>();

            var y = res.Where(t => t.aDay == -1).ToList();
            var today = res.Where(t => t.aDay == 1).ToList();
            // Index i receives the count whose aHour equals i, which means sales in hour i − 1.
            // Index 0 is never written here, and aHour values at or beyond the array length are
            // dropped. Example: flows at 13:xx have aHour 14 and land in index 14.
            if (y.Count > 0)
            {
                for (int i = 1; i < dto.YesterdaySale.Length; i++)
                {
                    var r = y.FirstOrDefault(t => t.aHour == i);
                    if (r != null)
                    {
                        dto.YesterdaySale[i] = r.aCount;
                    }
                }
            }
            if (today.Count > 0)
            {
                for (int i = 1; i < dto.TodaySale.Length; i++)
                {
                    var r = today.FirstOrDefault(t => t.aHour == i);
                    if (r != null)
                    {
                        dto.TodaySale[i] = r.aCount;
                    }
                }
            }
            return dto;
        }

        /// <summary>
        /// 获取热销商品TOP数据
        /// </summary>
        /// <returns></returns>
        public List<ItemDto> GetTopItemList(int top)
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr = dt.ToString("yyyy-MM-dd");
            List<ItemDto> dto = new List<ItemDto>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = string.Format(@"
						select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.item_name as ItemName, a.SaleAmount from
						(
							select top {0} item_no, SUM(a.sale_amt) as SaleAmount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SaleAmount desc
						) a left join t_bd_item_info b on b.item_no = a.item_no
                          ", top);
                dto = _rep.Database.SqlQuery<ItemDto>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }
        /// <summary>
        /// 获取导购销售业绩
        /// </summary>
        /// <returns></returns>
        public List<SalesManDto> GetTopSalesManList(int top)
        {
            DateTime dt = DateTime.Now.Date;;
            string datestr = dt.ToString("yyyy-MM-dd");
            List<SalesManDto> dto = new List<SalesManDto>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            StringBuilder sww = new StringBuilder();
            sww.Append("select ROW_NUMBER() OVER (ORDER BY a.SaleAmount desc) AS No,b.sale_name as SalesManName,a.SaleAmount");
            sww.Append(string.Format(" from(select top({0}) sale_id,sum(pos_amt) as SaleAmount from t_da_saleman_daysum",top));
            sww.Append(" where 1=1  AND oper_date >= CONVERT(nvarchar(10),GETDATE(),121) group by sale_id order by sum(pos_amt) desc");
            sww.Append(")a left join t_rm_saleman b on b.sale_id = a.sale_id");
            string sql = sww.ToString();
            try
            {
                dto = _rep.Database.SqlQuery<SalesManDto>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }

        /// <summary>
        /// 获取门店销售列表
        /// </summary>
        /// <returns></returns>
        public List<StoreSaleDTO> GetStoreSaleList(int top)
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr =dt.ToString("yyyy-MM-dd");
            List<StoreSaleDTO> dto = new List<StoreSaleDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select b.branch_name as StoreName, a.sale_amt as Amount  from
						(
						select top 5  branch_no,SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt
						from t_da_jxc_daysum a with (nolock)
						where oper_date=@oper_date
						group by branch_no
						order by SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) desc
						) a
						left join t_bd_branch_info b on a.branch_no=b.branch_no ";
                dto = _rep.Database.SqlQuery<StoreSaleDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }

        /// <summary>
        /// 门店业绩评估
        /// </summary>
        /// <returns></returns>
        public List<StoreAssessmentDTO> GetStoreAssessmentList()
        {
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            List<StoreAssessmentDTO> dto = new List<StoreAssessmentDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select top 3 a.codeName as StoreName,
						 case when a.targetamt=0 then '0.00'
						 else CONVERT(decimal(16,2),a.monthamt/a.targetamt*100)  end as Completion
						 from
						 (
							select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
							isnull(
							(
								Select sum(isnull(so_amt,0) + isnull(pos_amt,0) )
								from t_da_jxc_month
								where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							),0.00) as monthamt
							 ,a.profit_amt as targetprofit_amt,
							isnull(
							(
								Select sum( avg_profit_amt )
								from t_da_jxc_month
								where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							),0.00) as profit_amt
							from t_da_sale_target a
							inner join t_bd_branch_info b on a.code_id=b.branch_no
							where a.time_type='0' and a.plan_type='0' and a.year_month like @oper_date
						 )a order by Completion desc";
                dto = _rep.Database.SqlQuery<StoreAssessmentDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }
        /// <summary>
        /// 导购业绩评估
        /// </summary>
        /// <returns></returns>
        public List<SalemanAssessmentDTO> GetSalemanAssessmentList()
        {
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            List<SalemanAssessmentDTO> dto = new List<SalemanAssessmentDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"SELECT top 3  b.oper_name AS Name,c.branch_name ,case when ISNULL(sale_amt,0) = 0  then 1 else
						ISNULL(( SELECT    SUM(CASE db_no WHEN '+' THEN -sheet_amt   --出库(销售)
						WHEN '-' THEN sheet_amt    --入库（退货）
								END)
						FROM      dbo.t_im_flow
						where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI')
                                    AND a.year_month = CONVERT(VARCHAR(7),oper_date,120)
                                    AND  CONVERT(VARCHAR(7),oper_date,120)=@oper_date
                                    ),0)/ISNULL(sale_amt,1) end AS Completion
                                FROM    t_da_sale_target as a,
                                        t_sys_operator as b
					LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c ON b.branch_no=c.branch_no
						where 1=1  And a.time_type='0'  AND b.oper_id=a.code_id AND a.plan_type='4' AND a.year_month=@oper_date order by Completion desc ";

                dto = _rep.Database.SqlQuery<SalemanAssessmentDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }

        /// <summary>
        /// 导购员（厅长）业绩评估
        /// </summary>
        /// <returns></returns>
        public List<SalesClerkAssessmentDTO> GetSalesClerkAssessmentList()
        {
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            List<SalesClerkAssessmentDTO> dto = new List<SalesClerkAssessmentDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            StringBuilder sww = new StringBuilder();
            sww.Append(" SELECT top 3 b.sale_name AS Name,c.branch_name , ");
            sww.Append(" case when ISNULL(sale_amt,0)= 0 then 1 else ISNULL(im_flow.im_amt,0)/ISNULL(sale_amt,1) end AS Completion");
            sww.Append(" FROM    t_da_sale_target as a join t_rm_saleman as b on b.sale_id=a.code_id ");
            sww.Append(" LEFT JOIN (select sale_id,left(oper_date,7) oper_date,sum(pos_amt - pos_ret_amt ) im_amt, ");
            sww.Append(" sum( pos_amt - pos_ret_amt - (pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) im_profit_amt ");
            sww.Append(" from t_da_saleman_daysum where 1=1  AND  oper_date like @oper_date + '%' group by sale_id,left(oper_date,7) ");
            sww.Append(" ) im_flow ON im_flow.sale_id= a.code_id and im_flow.oper_date = a.year_month ");
            sww.Append(" LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c  ");
            sww.Append(" ON b.branch_no=c.branch_no where 1=1  And a.time_type='0'  AND a.plan_type='3' AND a.year_month=@oper_date order by Completion desc ");
            string sql = sww.ToString();
            try
            {
                dto = _rep.Database.SqlQuery<SalesClerkAssessmentDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }


        /// <summary>
        /// 获取今日畅销商品
        /// </summary>
        /// <returns></returns>
        public List<SaleGoodsDTO> GetSaleGoodsList()
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr = dt.ToString("yyyy-MM-dd");
            List<SaleGoodsDTO> dto = new List<SaleGoodsDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"
						select b.item_name as ItemName, a.salecount as SaleCount , isnull(b.unit_no,'') as unit_no from
						(
							select top 5 item_no, SUM(a.sale_qty) as salecount
							from t_rm_daysum a with (nolock)
							where oper_date=@oper_date
							group by item_no
							order by SUM(a.sale_qty) desc
						) a left join t_bd_item_info b on b.item_no = a.item_no
                          ";
                dto = _rep.Database.SqlQuery<SaleGoodsDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }

        /// <summary>
        /// 获取今日畅销品牌
        /// </summary>
        /// <returns></returns>
        public List<SaleBrandDTO> GetSaleBrandList()
        {
            DateTime dt = DateTime.Now.Date; ;
            string datestr = dt.ToString("yyyy-MM-dd");
            List<SaleBrandDTO> dto = new List<SaleBrandDTO>();
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select top 3 * from (select c.item_brandname as BrandName ,SUM(a.sale_qty) as SaleCount
						from t_rm_daysum a with (nolock)
						left join t_bd_item_info b on a.item_no=b.item_no
						left join t_bd_item_brand c on b.item_brand=c.item_brand where oper_date=@oper_date   group by c.item_brandname
						) main order by main.SaleCount desc
                          ";
                dto = _rep.Database.SqlQuery<SaleBrandDTO>(sql, para).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }

        /// <summary>
        /// 门店考核
        /// </summary>
        /// <returns></returns>
        public string GetStoreAssessmentCompletion()
        {
            StoreAsmentDTO dto = new StoreAsmentDTO();
            dto.Completion = "0";
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select
						 case when ISNULL(SUM(a.targetamt),0)=0 then '100.00'
						 else ISNULL(CONVERT(varchar(10),CONVERT(decimal(16,0),SUM(a.monthamt)/SUM(a.targetamt)*100)),'100.00')
						 end as Completion
						 from
						 (
							 select a.year_month,a.code_id,b.branch_name as codeName,a.sale_amt as targetamt,
							 isnull(
							 (
								 Select sum(isnull(so_amt,0) + isnull(pos_amt,0) )
								 from t_da_jxc_month
								 where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							 ),0.00) as monthamt
							 ,a.profit_amt as targetprofit_amt,
							 isnull(
							 (
								 Select sum( avg_profit_amt )
								 from t_da_jxc_month
								 where oper_date = (left(a.year_month,4)+right(a.year_month,2)) and branch_no = b.branch_no
							 ),0.00) as profit_amt
							 from t_da_sale_target a
							 inner join t_bd_branch_info b on a.code_id=b.branch_no
							 where a.time_type='0' and a.plan_type='0' and a.year_month like @oper_date
						 )a";
                // The query aggregates without GROUP BY, so it yields one row, and FirstOrDefault
                // takes it.
                dto = _rep.Database.SqlQuery<StoreAsmentDTO>(sql, para).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // A null Completion is reported as '0.00'.
            if (dto.Completion!=null)
            {
                return dto.Completion;
            }
            else
            {
                return "0.00";
            }
        }


        /// <summary>
        /// 导购考核
        /// </summary>
        /// <returns></returns>
        public string GetSalemanAssessmentCompletion()
        {
            StoreAsmentsDTO dto = new StoreAsmentsDTO();
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            dto.Completion = 0;
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date",datestr)};
            try
            {
                string sql = @"select  case when SUM(main.yearamt)/SUM(main.sale_amt) = 0  then 0
								else ISNULL(SUM(main.yearamt)/SUM(main.sale_amt),1) end
								as Completion from ( SELECT
						 ISNULL(( SELECT    SUM(CASE db_no
										  WHEN '+' THEN -sheet_amt   --出库(销售)
										  WHEN '-' THEN sheet_amt    --入库（退货）
										END)
						  FROM      dbo.t_im_flow
						  where 1=1  AND a.code_id = order_man AND trans_no in('SO','RI')
						  AND a.year_month = CONVERT(VARCHAR(7),oper_date,120) AND  CONVERT(VARCHAR(7),oper_date,120)= @oper_date
						),0) as yearamt,
						ISNULL(a.sale_amt,1) as sale_amt

						FROM    t_da_sale_target as a,
								t_sys_operator as b
						 where 1=1  And a.time_type='0'
						 AND b.oper_id=a.code_id
						 AND a.plan_type='4' AND a.year_month= @oper_date ) main ";
                dto = _rep.Database.SqlQuery<StoreAsmentsDTO>(sql, para).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }


            // A non-zero ratio is rounded to two places with Math.Round's default to-even rule.
            // Examples: 0.456 gives '0.46' and 0.125 gives '0.12'. Zero is reported as '0.00'.
            if (dto.Completion!=0)
            {
                decimal dtoStr = Math.Round(dto.Completion,2);
                return dtoStr.ToString();
            }
            else
            {
                return "0.00";
            }
        }

        /// <summary>
        /// 导购员（厅长）考核
        /// </summary>
        /// <returns></returns>
        public string GetSalesClerkAssessmentCompletion()
        {
            StoreAsmentsDTO dto = new StoreAsmentsDTO();
            string datestr = DateTime.Now.Date.ToString("yyyy-MM");
            dto.Completion = 0;
            SqlParameter[] para = new SqlParameter[]{
                                 new SqlParameter("@oper_date", datestr)};
            StringBuilder sww = new StringBuilder();
            sww.Append(" SELECT  case when ISNULL(SUM(sale_amt),0)= 0 then 1 else ISNULL(SUM(im_flow.im_amt),0)/ISNULL(SUM(sale_amt),1) end AS Completion ");
            sww.Append(" FROM    t_da_sale_target as a join t_rm_saleman as b on b.sale_id=a.code_id LEFT JOIN ( ");
            sww.Append(" select sale_id,left(oper_date,7) oper_date,sum(pos_amt - pos_ret_amt ) im_amt ");
            sww.Append(" ,sum( pos_amt - pos_ret_amt - (pos_qty - pos_ret_qty + pos_send_qty) * cost_price ) im_profit_amt ");
            sww.Append(" from t_da_saleman_daysum where 1=1  AND  oper_date like @oper_date + '%'  ");
            sww.Append(" group by sale_id,left(oper_date,7)) im_flow ON im_flow.sale_id= a.code_id and im_flow.oper_date = a.year_month ");
            sww.Append("  LEFT JOIN (SELECT branch_no,branch_name FROM dbo.t_bd_branch_info UNION SELECT 'ALL','全部分店') c  ");
            sww.Append("  ON b.branch_no=c.branch_no where 1=1  And a.time_type='0'  AND a.plan_type='3' AND a.year_month=@oper_date  ");
            string sql = sww.ToString();
            try
            {
                dto = _rep.Database.SqlQuery<StoreAsmentsDTO>(sql, para).FirstOrDefault();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            if (dto.Completion!=0)
            {
                decimal dtoStr = Math.Round(dto.Completion, 2);
                return dtoStr.ToString();
            }
            else
            {
                return "0.00";
            }
        }

        /// <summary>
        /// 当月的每日销售额
        /// </summary>
        /// <returns></returns>
        public List<MonthDaySaleDTO> GetMonthDaySale()
        {
            List<MonthDaySaleDTO> dto = new List<MonthDaySaleDTO>();
            // @days is the last day number of this month, found by adding a month and stepping
            // back by today's day number. On the 15th of a 30-day month, this lands on the 30th.
            string sql = @" --声明空白销售流水数据
						DECLARE @tbnull TABLE([daytime] int,[saleAmtOther] numeric(18, 4))
						--递增变量
						DECLARE @day INT
						SET @day=0
						--当月天数
						DECLARE @days INT
						SELECT @days= day(dateadd(mm,1,getdate())-day(getdate()))

						--循环插入空白数据
						WHILE (@day<@days)
						BEGIN
						SET @day=@day+1
						INSERT INTO @tbnull
								(daytime, [saleAmtOther] )
						VALUES  (@day,0)
						END;

						SELECT d.daytime,SUM(isnull(saleAmt,d.saleAmtOther)) as saleAmt FROM @tbnull d left join
						(SELECT datepart(DD,oper_Date) as daytime,
						SUM(sale_money) AS saleAmt FROM t_rm_saleflow with (nolock)
						WHERE sell_way='A' and oper_date >=convert(varchar(8),GETDATE(),120)+'01 00:00:00'
						and oper_date<= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						GROUP BY datepart(DAY,oper_Date)) m on (m.daytime=d.daytime) GROUP BY d.daytime
                          ";
            try
            {
                dto = _rep.Database.SqlQuery<MonthDaySaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dto;
        }

        /// <summary>
        /// 当日每小时的销售额
        /// </summary>
        /// <returns></returns>
        public List<DaySaleDTO> GetDaySale()
        {
            List<DaySaleDTO> dto = new List<DaySaleDTO>();
            string sql = @"--声明空白销售流水数据
						DECLARE @tbnulls TABLE([daytime] int,[saleAmtOther] numeric(18, 4))
						--递增变量
						DECLARE @day INT
						SET @day=0
						--当天小时
						DECLARE @days INT
						SELECT @days= 23

						--循环插入空白数据
						WHILE (@day<@days)
						BEGIN
						SET @day=@day+1
						INSERT INTO @tbnulls
								(daytime, [saleAmtOther] )
						VALUES  (@day,0)
						END;

						SELECT d.daytime,SUM(isnull(saleAmt,d.saleAmtOther)) as saleAmt FROM @tbnulls d left join
						(SELECT DatePart(hour,Convert(datetime,oper_date,120)) daytime,
						SUM(sale_money) AS saleAmt FROM t_rm_saleflow with (nolock)
						where sell_way='A'and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'
						 and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						GROUP BY oper_date) m on (m.daytime=d.daytime) GROUP BY d.daytime
                          ";
            try
            {
                dto = _rep.Database.SqlQuery<DaySaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }

        /// <summary>
        ///  当日交易支付方式 无抹零
        /// </summary>
        /// <returns></returns>
        public List<DayPayWayDTO> GetDayPayWay()
        {
            List<DayPayWayDTO> dto = new List<DayPayWayDTO>();
            string sql = @"select main.name,SUM(main.value) as value from (
						select (CASE b.pay_name WHEN '线下微支付' then '微信'
						WHEN '支付宝'     THEN '支付宝'
						WHEN '储值卡'     THEN '储值卡'
						WHEN '人民币现金' THEN '现金' ELSE '其他' END)
						 as name,
						SUM(case when a.coin_rate = 1.0000  then  a.pay_amount
							else a.pay_amount * a.coin_rate end) as value from t_rm_payflow a with (nolock)
						left join t_bd_payment_info b on a.pay_way=b.pay_way
						where  a.pay_flag = '1'   AND (b.acc_flag!=1 or b.acc_flag is null)
						and b.pay_flag=0
						and sell_way='A'
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						group by b.pay_name
						) main
						group by main.name
						order by value desc
                          ";
            try
            {
                dto = _rep.Database.SqlQuery<DayPayWayDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }

        /// <summary>
        ///  当日客户销售占比
        /// </summary>
        /// <returns></returns>
        public List<DayCustomerSaleDTO> GetDayCustomerSale()
        {
            List<DayCustomerSaleDTO> dto = new List<DayCustomerSaleDTO>();
            string sql = @"select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount
						else pay_amount * coin_rate end),0) as value,'非会员' as name
						from t_rm_payflow with (nolock)
						where (card_id is null or card_no is null) and  pay_flag = '1' and pay_way !='LEV' and sell_way='A'
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'
						union
						select ISNULL(SUM(case when coin_rate = 1.0000  then  pay_amount
						else pay_amount * coin_rate end),0)  as value,'会员'as name
						from t_rm_payflow with (nolock)
						where (card_id is not null and card_no is not null) and  pay_flag = '1'  and pay_way !='LEV'  and sell_way='A'
						and oper_date >=  convert(varchar(11),GETDATE(),120)+' 00:00:00'
						and oper_date <= convert(varchar(11),GETDATE(),120)+' 23:59:59'

                          ";
            try
            {
                dto = _rep.Database.SqlQuery<DayCustomerSaleDTO>(sql).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dto;
        }


        /// <summary>
        /// Returns today's net POS sales limited to com_flag '0'. The two comparison methods below
        /// use it as today's figure.
        /// </summary>
        public decimal GetTodaySaleAmt()
        {
            DateTime dtbegin = DateTime.Parse(DateTime.Now.Date.ToString()).Date;
            string today = dtbegin.ToString("yyyy-MM-dd");
            decimal saleamt = 0;
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + today + "' and com_flag= '0' ";
            var list = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (list != null && list.Count > 0)
            {
                var var = list.First();
                if (var != null) saleamt = (decimal)var;
            }
            return saleamt;
        }
        /// <summary>
        /// 日同比销售金额
        /// </summary>
        /// <returns></returns>
        public decimal GetMonthSaleAmountCount()
        {
            decimal value = 0;
            decimal todaySaleAmt = this.GetTodaySaleAmt();
            decimal monthSaleAmt = 0;
            DateTime dtbegin = DateTime.Parse(DateTime.Now.AddMonths(-1).Date.ToString()).Date;
            string lastmonth = dtbegin.ToString("yyyy-MM-dd");
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock)  where oper_date = '" + lastmonth + "' and com_flag= '0' ";
            var monthSaleAmtList = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (monthSaleAmtList != null && monthSaleAmtList.Count > 0)
            {
                var var = monthSaleAmtList.First();
                if (var != null) monthSaleAmt = (decimal)var;
            }
            decimal compareAmt = todaySaleAmt - monthSaleAmt;
            // A zero base is replaced by the difference itself, which gives 100 when today's sales
            // are positive. When both figures are 0 the base becomes 1, which gives 0.
            if (monthSaleAmt == 0)
            {
                if (compareAmt != 0)
                {
                    monthSaleAmt = compareAmt;
                }
                else
                {
                    monthSaleAmt = 1;
                }
            }
            // The sign is handled apart from the magnitude: the absolute difference is divided by
            // the base, rounded to four places, multiplied by 100, and negated for a drop.
            // Example: 800 against 1000 gives 200 / 1000 = 0.2, so −20.0000; 1200 gives 20.0000.
            if (compareAmt < 0)
            {
                compareAmt = Math.Abs(compareAmt);
                value = -Math.Round(Math.Round(decimal.Parse((compareAmt / monthSaleAmt).ToString()), 4) * 100, 4);
            }
            else
            {
                value = Math.Round(Math.Round(decimal.Parse((compareAmt / monthSaleAmt).ToString()), 4) * 100, 4);
            }

            return value;
        }
        /// <summary>
        /// 日环比
        /// </summary>
        /// <returns></returns>
        public decimal GetDaySaleAmountCount()
        {
            decimal value = 0;
            decimal todaySaleAmt = this.GetTodaySaleAmt();
            decimal daySaleAmt = 0;
            DateTime dtbegin = DateTime.Parse(DateTime.Now.AddDays(-1).Date.ToString()).Date;
            string lastday = dtbegin.ToString("yyyy-MM-dd");
            string sql = " select SUM(isnull(pos_amt,0)- isnull(pos_ret_amt,0)) as sale_amt  from  t_da_jxc_daysum with (nolock) where oper_date = '" + lastday + "' and com_flag= '0' ";
            var daySaleAmtList = _rep.Database.SqlQuery<decimal?>(sql).ToList();
            if (daySaleAmtList != null && daySaleAmtList.Count > 0)
            {
                var var = daySaleAmtList.First();
                if (var != null) daySaleAmt = (decimal)var;
            }
            decimal compareAmt = todaySaleAmt - daySaleAmt;
            if (daySaleAmt == 0)
            {
                if (compareAmt != 0)
                {
                    daySaleAmt = compareAmt;
                }
                else
                {
                    daySaleAmt = 1;
                }

            }
            if (compareAmt < 0)
            {
                compareAmt = Math.Abs(compareAmt);
                value = -Math.Round(Math.Round(decimal.Parse((compareAmt / daySaleAmt).ToString()), 4) * 100, 4);
            }
            else
            {
                value = Math.Round(Math.Round(decimal.Parse((compareAmt / daySaleAmt).ToString()), 4) * 100, 4);
            }
            return value;
        }
    }
}
