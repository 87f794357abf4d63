/*
 * Provides lookups for selection popups: a paged item list, a scale device list, and two
 * single-item prices (PS/DD plan price and DM promotion price). The two list methods start from
 * base-filter queries built by GetItemsByBaseWhere or GetScaleInfoByBaseWhere. They may narrow the
 * query by code, branch or class, then order, page or cap it, and project it to DTOs inside the
 * query. The price methods run raw SQL through Repository.Database with SqlParameter values and
 * pass the nullable aggregate to SIString.TryDec. Shared state is limited to Repository and
 * _sysSet; no call order is required between the methods.
 */
using ItemDTO = EVMETOR.ESHOP5.Application.Lantelin.ItemDTO;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Data.Entity;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region -- 商品辅助单查询 --
        /// <summary>
        /// 辅助单查询
        /// </summary>
        /// <param name="dicQueryParams">分支条件参数字典</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前分公司编号</param>
        /// <param name="pageIndex">当前页Index</param>
        /// <param name="pageSize">当前页大小</param>
        /// <param name="total">总记录数</param>
        /// <returns>商品辅助单列表</returns>
        public virtual List<ItemDTO> LoadSelectItems(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<ItemDTO> arrResultItems = new List<ItemDTO>();
            total = 0;
            IQueryable<t_bd_item_info> items = null;
            // The query is still deferred here. Count() runs its own SQL COUNT on the unpaged
            // filter, so total reports every matching item, not just the current page.
            items = GetItemsByBaseWhere(dicQueryParams, currentOperId, currentBranchNo);
            total = items.Count();
            // Paging is applied only when both pageIndex and pageSize are given. pageIndex is
            // 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes 20. The OrderBy on
            // item_no gives Skip a stable order. Without both values, every matching item is
            // returned in no set order.
            var queryItems = items;
            //分页查询
            if (pageIndex != null && pageSize != null)
                queryItems = queryItems.OrderBy(i => i.item_no).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            // The projection stays inside the IQueryable, so only these eight columns are selected
            // from the database. The rows are materialized by ToList below.
            var myItems = queryItems.Select(i => new ItemDTO
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                sale_price = i.sale_price,
                product_area = i.product_area
            });

            // ToList executes the query. The rows are copied into the list created at the start,
            // so an empty result returns an empty list rather than null.
            var arrItems = myItems.ToList();
            if (arrItems != null && arrItems.Count > 0)
                arrResultItems.AddRange(arrItems);

            return arrResultItems;
        }
        #endregion

        #region -- 批发价 --
        /// <summary>
        /// 查询批发价
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="itemNo">商品号</param>
        /// <returns>门店商品的批发价格</returns>
        public decimal GetPSPrice(string branchNo, string itemNo)
        {
            #region sql
            // The item's class number is looked up first because the class-discount branch of the
            // price SQL compares it as @itemClsno. For an unknown item FirstOrDefault yields null,
            // and an empty string is sent instead.
            string sqlItemCls = "select item_clsno from t_bd_item_info where item_no=@itemNo ";
            string itemClsno = Repository.Database.SqlQuery<string>(sqlItemCls.Trim().ToString(),
                new SqlParameter("@itemNo", itemNo ?? string.Empty)).FirstOrDefault();
            // The query returns the smallest of five candidate prices, combined by UNION. They
            // are: PS plans naming this item, taking the value on the R-row of the same plan row.
            // Then DD discounts across the whole range (range_flag 'A'), by class ('C'), by brand
            // ('B') and by item ('I'). Each DD candidate multiplies the branch's sale_price from
            // t_pc_branch_price by the R1 rate. If every candidate is NULL, ISNULL falls back to
            // the branch sale_price of the item, provided the item has status '0' or '1' and
            // sale_flag not '2'.
            string sql = "";
            // Every plan subquery keeps only approved plans (approve_flag '1') whose
            // begin_date..end_date range covers now and whose vip_type is ALL, null or '无'. Adding
            // @@DateFirst - 1 days makes DATEPART(weekday) return 1 for Monday through 7 for
            // Sunday whatever the server's DATEFIRST setting is. The character at that position of
            // [week] must be '1', so on a Wednesday the third character is tested. A discount rate
            // of 0.8 on a branch price of 10 gives a candidate of 8.
            sql = "select isnull(min(a.rule_val),("+
                   @"   select cast(t_pc_branch_price.sale_price as real)
                        from t_bd_item_info left join t_pc_branch_price
                        on (t_bd_item_info.item_no = t_pc_branch_price.item_no and t_pc_branch_price.branch_no = @branchNo )"+ 
                    @"  where
                            t_bd_item_info.status in ('1','0') and
                            t_bd_item_info.sale_flag<>'2' and
                            rtrim(t_bd_item_info.item_no)=@itemNo" +
                    @")) as rule_val
                                from
                                (
	                                ------------针对具体商品
	                                select min( b.rule_val) as rule_val  from
	                                (
		                                select  t_rm_plan_detail.*
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'PS' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
											and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1')
											OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1'))
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_para like 'ITEM%' and rule_val =@itemNo" +
                    @"	                                ) a left join t_rm_plan_detail b on (b.plan_no = a.plan_no and a.row_id = b.row_id and  b.rule_para like 'R%')

	                                union

	                                ------------折扣 全场
	                                select MIN(b.sale_price*a.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.*
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='A' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
											and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1')
											OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1'))
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_para = 'R1'
	                                ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo" +
                    @"
	                                union

	                                ------------折扣 类别
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.*
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='C' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
											and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1')
											OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1'))
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val in (@itemClsno)" +
                    @"                  ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo" +
                    @"
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'

	                                union

	                                --------折扣 品牌
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.*
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='B' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
											and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1')
											OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1'))
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val=(select item_brand from t_bd_item_info where item_no=@itemNo)" +
                    @"                  ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo" +
                    @"
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'

	                                union

                                    --------折扣 商品
	                                select MIN(b.sale_price*c.rule_val) as rule_val
	                                from
	                                (
		                                select  t_rm_plan_detail.*
		                                from t_rm_plan_master, t_rm_plan_detail
		                                where rule_no = 'DD' AND range_flag='I' and approve_flag = '1' and begin_date <= GETDATE() and  end_date >= GETDATE()
											and ((Datepart(weekday, getdate() + @@DateFirst - 1)>0 and SUBSTRING([week] , Datepart(weekday, getdate() + @@DateFirst - 1),1) = '1')
											OR (Datepart(weekday, getdate() + @@DateFirst - 1)='0' and SUBSTRING([week], 7, 1) = '1'))
		                                and (vip_type like '%ALL%' or vip_type is null or vip_type = '无')
		                                and t_rm_plan_master.plan_no = t_rm_plan_detail.plan_no
		                                and t_rm_plan_detail.rule_val=@itemNo" +
                    @"                  ) a
	                                left outer join t_pc_branch_price b on 1=1 and b.item_no=@itemNo and b.branch_no=@branchNo" +
                    @"
	                                inner join t_rm_plan_detail c on a.plan_no=c.plan_no and a.row_id=c.row_id and c.rule_para='R1'
                                ) a";
            #endregion sql
            // Only the first four characters of branchNo are matched against
            // t_pc_branch_price.branch_no, so branchNo must be non-null and at least four
            // characters long. The outer aggregate always yields one row, so FirstOrDefault
            // returns that row's value. The value is NULL when neither a candidate nor a branch
            // price exists.
            decimal? result = Repository.Database.SqlQuery<decimal?>(sql.Trim().ToString(),
                new SqlParameter("@itemNo", itemNo ?? string.Empty),
                new SqlParameter("@branchNo", branchNo.Substring(0, 4)),
                new SqlParameter("@itemClsno", itemClsno ?? string.Empty)).FirstOrDefault();
            // The nullable result, which is NULL when nothing applies, is handed to
            // SIString.TryDec to become the returned decimal.
            return SIString.TryDec(result);
        }
        #endregion
        #region -- 促销价 --
        /// <summary>
        /// 促销单
        /// </summary>
        /// <param name="branchNo">门店号</param>
        /// <param name="itemNo">商品号</param>
        /// <returns>商品的促销价</returns>
        public decimal GetDMPrice(string branchNo, string itemNo)
        {
            string sql = "";
            // The inner list finds DM sheets that are approved, open to all VIP types and
            // currently running. The sheet must be assigned either to a branch sharing the first
            // four characters of @branchNo or to 'ALL', and must contain the item. The outer join
            // goes back to t_dm_sheet_detail on sheet and item. MIN picks the lowest
            // spec_saleprice, as numeric(16,4), across all overlapping promotions. If no sheet
            // applies, MIN returns NULL.
            sql = @"         select min(convert(numeric(16,4),detail.spec_saleprice))
                                from
                                (select a.sheet_no ,a.item_no from t_dm_sheet_detail a,
                                t_dm_sheet_master b,t_dm_sheet_branch c
                                where b.trans_no='DM' and
                                b.approve_flag ='1' and (b.vip_type like '%ALL%' or b.vip_type is null or b.vip_type = '无') and
                                b.start_date <= GETDATE() and  b.end_date >= GETDATE() and
                                a.sheet_no = b.sheet_no and
                                b.sheet_no = c.sheet_no and
                                (left(c.branch_no,4) = left(@branchNo,4) or c.branch_no ='ALL') and" +
                                @" a.item_no = @itemNo) as list," +
                                @"t_dm_sheet_detail detail
                                where list.sheet_no = detail.sheet_no  and list.item_no = detail.item_no ";
          
            // Null arguments are sent as empty strings. An empty @branchNo then matches only
            // sheets whose branch is 'ALL' or whose branch_no itself starts with four empty
            // characters.
            decimal? result = Repository.Database.SqlQuery<decimal?>(sql.Trim().ToString(),
                new SqlParameter("@branchNo", branchNo ?? string.Empty),
                new SqlParameter("@itemNo", itemNo ?? string.Empty)).FirstOrDefault();
            return SIString.TryDec(result);
        }
        #endregion
        #region -- 厂商条码扫描 --
        /// <summary>
        ///  厂商条码扫描
        /// </summary>
        /// <param name="type">查询类型</param>
        /// <param name="id">查询值</param>
        /// <param name="dicQueryParams">查询条件值</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前分公司Id</param> 
        /// <param name="pageIndex">当前页Index</param>
        /// <param name="pageSize">当前页大小</param>
        /// <param name="total">总记录数</param> 
        /// <returns>厂商条码扫描列表，无则返回空列表</returns>
        public virtual List<ScaleDTO> LoadSelectScaleInfo(string type, string id,
            Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            List<ScaleDTO> arrResultScale = new List<ScaleDTO>();
            total = 0;
            IQueryable<t_bd_scale_info> scales = null;
            // A null or blank type uses only the base filter. 'cls' adds an exact scale_code match
            // on id, and 'branch' adds an exact branch_no match.
            if (type == null || type.Trim() == "")
            {
                scales = GetScaleInfoByBaseWhere(dicQueryParams, currentOperId, currentBranchNo);

            }
            else
            {
                switch (type)
                {
                    case "cls":
                        scales = GetScaleInfoByCode(id, dicQueryParams, currentOperId, currentBranchNo);//厂商编码查询(Id值为厂商编码)
                        break;
                    case "branch":
                        scales = GetScaleInfoByBranch(id, dicQueryParams, currentOperId, currentBranchNo);//门店查询(Id值为门店号)
                        break;
                }
            }
            // Without both paging values the list is capped instead. The cap is the system setting
            // pop_pagesize_set, or 200 when that value cannot be parsed as an integer. The capped
            // rows are ordered by oper_date.
            if (!(pageIndex != null && pageSize != null))
            {
                int cnt = 200;
                // int.TryParse sets cnt to 0 when parsing fails, so the default of 200 has to be
                // assigned again afterwards.
                if (!int.TryParse(_sysSet.GetSystemValByVarId("pop_pagesize_set"), out cnt))
                    cnt = 200;
                scales = scales.OrderBy(i => i.oper_date).Take(cnt);
            }
            var queryItems = scales;
            //分页查询
            if (pageIndex != null && pageSize != null)
            {
                // In paged mode total is counted from the filtered query before Skip/Take. It
                // therefore covers every match, and the page is ordered by oper_date like the
                // capped list.
                total = scales.Count();
                queryItems = scales.OrderBy(i => i.oper_date).Skip((int)(pageSize * (pageIndex - 1))).Take((int)pageSize);
            }
            var myScales = queryItems.Select(i => new ScaleDTO
            {
                scale_code = i.scale_code,
                scale_name = i.scale_name,
                bartype = i.bartype,
                ip_addr = i.ip_addr,
                port = i.port,
                branch_no = i.branch_no
            });

            var arrScales = myScales.ToList();
            // In unpaged mode total is the number of rows actually returned, so it never exceeds
            // the cap. With 350 matching scales and no valid setting, 200 rows come back and total
            // is 200.
            if (!(pageIndex != null && pageSize != null))
            {
                total = arrScales != null ? arrScales.Count : 0;
            }
            if (arrScales != null && arrScales.Count > 0)
                arrResultScale.AddRange(arrScales);

            return arrResultScale;
        }

        #endregion

        #region 查询条件设置
        /// <summary>
        /// 按厂商编码查询
        /// </summary>
        /// <param name="id">厂商编码</param>
        /// <param name="dicQueryParams">其他条件</param>
        /// <param name="curOperId">操作员</param>
        /// <param name="curBranchNo">分支机构号</param>
        /// <returns>返回查询出的厂商条码扫描记录集</returns>
        protected virtual IQueryable<t_bd_scale_info> GetScaleInfoByCode(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_scale_info> arrScale = null;

            arrScale = GetScaleInfoByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            // id is trimmed before the emptiness test, so id must not be null. A blank id adds no
            // filter, and all scales from the base query are returned.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The comparison uses the untrimmed id, so surrounding spaces in id take part in
                // the match.
                arrScale = arrScale.Where(i => i.scale_code == id);
            }

            return arrScale;
        }
        /// <summary>
        /// 按门店编码查询
        /// </summary>
        /// <param name="id">门店编码</param>
        /// <param name="dicQueryParams">其他条件</param>
        /// <param name="curOperId">操作员</param>
        /// <param name="curBranchNo">分支机构号</param>
        /// <returns>返回查询出的厂商条码扫描记录集</returns>
        protected virtual IQueryable<t_bd_scale_info> GetScaleInfoByBranch(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_scale_info> arrScale = null;

            arrScale = GetScaleInfoByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            // This follows the same rules as the scale-code variant: id must be non-null, and a
            // blank id leaves the base query unfiltered. Otherwise branch_no must equal id
            // exactly.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                arrScale = arrScale.Where(i => i.branch_no == id);
            }

            return arrScale;
        }
        /// <summary>
        /// 按商品类别(商品类别代码 - item_clsno)查询
        /// </summary>
        /// <param name="id">商品类别代码</param>
        /// <param name="dicQueryParams">其他条件</param>
        /// <param name="curOperId">操作员</param>
        /// <param name="curBranchNo">分支机构号</param>
        /// <returns>返回查询出的有效的商品辅助记录集</returns>
        protected virtual IQueryable<t_bd_item_info> GetItemsByClsNo(string id, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<t_bd_item_info> arrItems = null;

            // The class filter is layered on the same base query as LoadSelectItems, so operator
            // and branch conditions from GetItemsByBaseWhere still apply.
            arrItems = GetItemsByBaseWhere(dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The filter is a prefix match on the class code: id "01" keeps items whose
                // item_clsno begins with "01", such as "0102", and drops "0201". The comparison
                // runs as part of the database query.
                arrItems = arrItems.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }

            return arrItems;
        }

        #endregion

    }
}
