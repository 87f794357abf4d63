/*
 * Partial DMAppService code that lists DM sheets and the item lookups used for them. The
 * constructor passes a DMValidator to the base class and creates its sheet-number, system-setting,
 * operator-grant and PO-setting services. GetOrders fetches one page of sheet masters, maps them
 * to DTOs and fills each DTO's branch list. QuerySheetNoList narrows sheets to one transaction
 * type that is approved and in date today, then returns light sheet-number records. The
 * item-lookup overrides all use one base filter, and GetValidQueryableItems then drops certain
 * sale flags.
 */
namespace EVMETOR.ESHOP5.Application.Prc
{
    using Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Domain.Prc.Implement;
    using EVMETOR.ESHOP5.Domain.Pur.Contract;
    using EVMETOR.ESHOP5.Domain.Pur.Implement;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class DMAppService
    {

        public DMAppService()
            : base(new DMValidator())
        {
            this._sheetNoSrv = new SheetNoService();
            this._sysSrv = new SysSettingService();
            this._grantSrv = new OperGrantService();
            this._poSetSrv = new POSetting();
        }

        public override List<DMOrderDTO> GetOrders(List<System.Linq.Expressions.Expression<Func<t_dm_sheet_master, bool>>> wheres, int? pageIndex, int? pageSize, System.Linq.Expressions.Expression<Func<DMOrderDTO, object>> orderBy, bool asc, out int total)
        {
            // A null pageIndex or pageSize skips these checks. A zero pageIndex is allowed, but a
            // zero pageSize is not.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<DMOrderDTO> result = new List<DMOrderDTO>();

            // Paging and the fixed newest-oper_date-first order are applied here, before the
            // caller's orderBy, so orderBy only reorders rows within this page. total comes from
            // this call.
            var masters = this.Repository.Query<t_dm_sheet_master, DateTime?>(wheres, e => e.oper_date, false, pageIndex, pageSize, out total);
            var q = this.GetOrderDTO(masters);
            if (orderBy != null)
            {
                if (asc)
                    q = q.OrderBy<DMOrderDTO, object>(orderBy);
                else
                    q = q.OrderByDescending<DMOrderDTO, object>(orderBy);
            }

            List<DMOrderDTO> detailLst = q.ToList<DMOrderDTO>();
            if (detailLst != null && detailLst.Count > 0)
            {
                foreach (DMOrderDTO dto in detailLst)
                {
                    // Runs one join query per DTO. A sheet linked to branches 001 and 002 gets a
                    // value such as "North[001];South[002]", with name and number trimmed. A sheet
                    // with no branch rows gets an empty string.
                    dto.branch_no = string.Join(";", (from b in this.Repository.t_dm_sheet_branch join bi in this.Repository.t_bd_branch_info
                                                  on b.branch_no equals bi.branch_no where b.sheet_no == dto.sheet_no
                                                    select bi.branch_name.Trim() + "[" + bi.branch_no.Trim() + "]").ToList<string>());
                }
                result.AddRange(detailLst);
            }
            return result;
        }

        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<System.Linq.Expressions.Expression<Func<t_dm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // A non-null list passed by the caller is changed in place, because three more
            // conditions are appended to it.
            if (queryExp == null) queryExp = new List<System.Linq.Expressions.Expression<Func<t_dm_sheet_master, bool>>>();

            queryExp.Add(m => m.trans_no == sheetType);
            // Rounds the current time down to midnight by formatting and re-parsing the date, so a
            // call at 15:30 compares against 00:00 of the same day. Both date bounds are
            // inclusive.
            var lastToday = DateTime.Parse(DateTime.Now.ToShortDateString());
            queryExp.Add(m => m.start_date <= lastToday && m.end_date >= lastToday); // 时间有效
            queryExp.Add(m => m.approve_flag == "1"); // 折扣单审核过了

            // Results are ordered by sheet_no, descending.
            var q = this.Repository.Query<t_dm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            var result = Convert2SheetNoDTO(q);
            return result;
        }

        public override List<object> Convert2SheetNoDTO(IQueryable<t_dm_sheet_master> masters)
        {
            // Each row becomes an anonymous object holding only the number and validity dates,
            // typed as object in the returned list.
            var q = masters.Select(m =>  new { sheet_no = m.sheet_no, start_date = m.start_date, end_date = m.end_date });
            var dtoLst = q.ToList<object>();
            return dtoLst;
        }

        #region protected method overrides

        /// <summary>
        /// On-enter, scan and select lookups share the same base filter, so changing
        /// CreateBaseWhereExpr changes all three.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }


        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }


        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Items with sale_flag "2" or "3" are excluded. Every other value passes.
            items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3");
            return items;
        }

        #endregion
    }
}
