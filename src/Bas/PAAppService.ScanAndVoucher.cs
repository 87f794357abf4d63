/*
 * Holds query helpers for the display price spot-check service: store area lookups, a store's
 * area, one scanned item's detail, approved spot-check sheet lists, and detail rows imported from
 * a spot-check confirmation sheet. Most queries build a list of filter expressions and pass it,
 * with a sort key and paging values, to Repository.Query, which returns the total row count
 * through an out parameter. The scan lookup narrows one IQueryable in several stages before
 * turning it into DTOs. The import path reads item numbers from sheet rows and hands them to
 * LoadDetails along with the branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 陈列价格抽检单服务
    /// </summary>
    public partial class PAAppService
    {
        /// <summary>
        /// 分页查询电脑专柜地区
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo">门店分类编码</param>
        /// <param name="strBranchAreaNo"> 编码</param>
        /// <param name="strBranchAreaQuery"> 名称</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<BranchAreaDTO> QueryBranchAreas(bool isArea,string areaNo, string strBranchAreaNo, string strBranchAreaQuery
            , int? pageIndex, int? pageSize, out int total)
        {
            // All collected predicates are handed to Repository.Query together.
            List<Expression<Func<t_bd_branch_area, bool>>> exps = new List<Expression<Func<t_bd_branch_area, bool>>>();

            // Trim runs before the emptiness check, so the argument must be non-null, and
            // whitespace-only input adds no filter.
            if (!string.IsNullOrEmpty(strBranchAreaNo.Trim())) exps.Add(p => p.branch_clsno.Contains(strBranchAreaNo.Trim()));

            // The free-text term matches a substring of either the category code or the category
            // name.
            if (!string.IsNullOrEmpty(strBranchAreaQuery.Trim())) exps.Add(p => p.branch_clsno.Contains(strBranchAreaQuery.Trim()) || p.branch_clsname.Contains(strBranchAreaQuery.Trim()));

            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {                
                // Keeps the area itself by exact code, plus every row whose parent field contains
                // that code. For example, areaNo "01" keeps "01" and any row whose parent includes
                // "01".
                exps.Add(p =>p.branch_clsno.Equals(areaNo.Trim()) || p.branch_cls_parent.Contains(areaNo.Trim()));
            }


            // Results are sorted by category code and paged, and total receives the row count.
            var rst = Repository.Query<t_bd_branch_area, string>(exps, e => e.branch_clsno, true, pageIndex, pageSize, out total);

            // Codes and names are trimmed, and a null or empty parent becomes "", so top-level
            // areas get an empty pid.
            var t = rst.Select(p => new BranchAreaDTO
            {
                id = p.branch_clsno.Trim(),
                name = p.branch_clsname.Trim(),
                pid = string.IsNullOrEmpty(p.branch_cls_parent) ? "" : p.branch_cls_parent.Trim()
            });
            return t.ToList();
        }


        /// <summary>
        /// 根据门店编号获取门店分类.
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public BranchAreaDTO QueryBranchAreasByBranchId(string branchNo)
        {
            // FirstOrDefault yields null when no store matches, and the next line reads from it,
            // so branchNo must exist.
            var dtoList = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == branchNo);

            // Only id is filled in.
            return new BranchAreaDTO() { id = dtoList.branch_clsno };
        }

        public PAItemDTO GetScanDetail(string item_no, string branch_no, string curOperId, Dictionary<string, object> dicQueryParams)
        {
            var rslt = GetAllQueryableItems(branch_no, curOperId);
            // The scanned value may be either an item number or a barcode.
            if (!string.IsNullOrEmpty(item_no)) rslt = rslt.Where(i => i.item_no == item_no || i.item_barcode == item_no);

            #region 通用条件过滤（过滤掉不满足一些公共（不区分业务）的参数的查询结果）
            rslt = GetValidQueryableItems(rslt);
            #endregion

            #region 根据传进来的参数过滤查询结果

            // Each expression built from dicQueryParams is applied in turn as an extra Where.
            var querys = CreateSelectItemWhereExpr(dicQueryParams);

            if (querys != null && querys.Count > 0)
            {
                foreach (var lambda in querys)
                {
                    rslt = rslt.Where(lambda);
                }
            }
            #endregion


            // For any branch other than "0000", only items with branch_price "1" remain.
            if (branch_no != "0000") rslt = rslt.Where(e => e.branch_price == "1");
            // Duplicate item rows are collapsed before conversion.
            var discItems = DistinctQueryableItemsPX(rslt);
            var aq = discItems;

            // Only the first converted item is returned, or null when nothing matches.
            var ddto = Convert2ItemDTO(aq).ToList();
            if (ddto != null && ddto.Count() > 0)
            {
                return ddto.FirstOrDefault();
            }
            return null;
        }


        /// <summary>
        /// 获取供方信息
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public virtual t_bd_branch_info GetBranchInfo(string branchNo)
        {
            var brSrv = _branchSrv.GetBranchInfo(branchNo);
            return brSrv;
        }

        /// <summary>
        /// 门店抽检单查询
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="tradeType"></param>
        /// <param name="queryExp"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // A null list is replaced, but a list the caller passes in gets the conditions below
            // appended to it.
            if (queryExp == null)
                queryExp = new List<Expression<Func<t_pm_sheet_master, bool>>>();

            // Restricts results to the requested sheet type, approved sheets only, with order
            // status "0" or "1".
            queryExp.Add(m => m.trans_no == sheetType);//主单类型
            queryExp.Add(m => m.approve_flag == "1");

            queryExp.Add(m => m.order_status == "0" || m.order_status == "1");
            // Results are sorted by sheet_no with the false flag and paged.
            var rslt = Repository.Query<t_pm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            var rs = Convert2SheetNoDTO(rslt);
            return rs;
        }

        /// <summary>
        /// 从抽检确定单导入
        /// </summary>
        /// <param name="voucherNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<PADetailDTO> ImportVoucherOrderDetailsByPI(string voucherNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Null paging values pass these checks, but a given pageIndex must be at least 0 and
            // pageSize above 0.
            if (string.IsNullOrEmpty(voucherNo)) throw new ArgumentNullException("voucherNo");
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var rstDetails = new List<PADetailDTO>();
            var dtos = new List<PADetailDTO>();


            #region 从抽检确定单导入
            {
                var qeymaster = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                qeymaster.Add(d => d.sheet_no == voucherNo);//主单号（抽检确认单号）
                // Reads the sheet's detail rows ordered by row_id, and total counts those rows.
                var dr = this.Repository.Query<t_pm_sheet_detail, decimal?>(qeymaster, d => d.row_id, true, pageIndex, pageSize, out total);
                dtos = ConvertVoucher2DetailDTO(dr, branchNo);

                // A null or empty conversion leaves rstDetails empty, so callers get an empty
                // list, never null.
                if (dtos != null && dtos.Count > 0)
                {
                    rstDetails.AddRange(dtos);
                }
            }
            #endregion

            return rstDetails;
        }

        public virtual List<PADetailDTO> ConvertVoucher2DetailDTO(IQueryable<t_pm_sheet_detail> details, string branchNo)
        {
            // A null query gives back null, not an empty list.
            if (details == null)
                return null;

            // Item numbers are read in row order, duplicates included, and LoadDetails builds the
            // DTOs for this branch.
            var itemNos = details.Select(p => p.item_no).ToList();
            var dtos = this.LoadDetails(itemNos.ToArray(),branchNo);

            return dtos;
        }
    }
}
