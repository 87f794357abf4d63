/*
 * Supplies the purchase-receipt service with the ESHOP5 services it depends on, lists receipt
 * orders for return selection, and normalizes receipt detail lines before a new save. Order
 * listing runs the caller's filters through the repository, projects the rows to DTOs, narrows
 * them by branch class prefix, sorts them, and pages them in memory after counting. Before a save,
 * each detail's amount is recomputed or snapped to price times quantity. When the pi_set_spec
 * setting is on, the box count may also be prefixed to the memo, and the base save check then runs
 * on the adjusted lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Cache;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购进货
    /// </summary>
    public partial class PIAppService
    {
        /// <summary>
        /// Read by BeforeNewSave to fetch the pi_set_spec system setting.
        /// </summary>
        private ISysSettingService _sysSrv;

        /// <summary>
        /// 采购进货app
        /// </summary>
        public PIAppService()
            : base(new PIValidator())
        {
            // The constructor creates each collaborator itself with new, so none of them can be
            // injected.
            _poSetSrv = new POSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
            _cache = new Cache();
        }


        /// <summary>
        /// 根据条件, 查询要退的订单列表
        /// </summary>
        /// <param name="wheres">条件, 如果想要进行Or查询, 可以传或条件</param>
        /// <param name="areaNo"></param>
        /// <param name="pageIndex">查询页数, 不进行分页查询则该参数为Null</param>
        /// <param name="pageSize">每页大小, 不进行分页查询则该参数为Null</param>
        /// <param name="orderBy">排序方法</param>
        /// <param name="asc">排序方式(升序和降序)</param>
        /// <param name="total">查询数量</param>
        /// <returns></returns>
        public override List<PIOrderDTO> GetOrdersByWhere(List<Expression<Func<t_pm_sheet_master, bool>>> wheres, string areaNo, int? pageIndex, int? pageSize,
            Expression<Func<PIOrderDTO, dynamic>> orderBy, bool asc, out int total)
        {
            // Page numbers are 1-based in the skip arithmetic below.
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // The result is never null; when nothing matches, an empty list is returned.
            List<PIOrderDTO> result = new List<PIOrderDTO>();
            //查询出符合条件的订单
            IQueryable<t_pm_sheet_master> query =
                this.Repository.Query<t_pm_sheet_master, DateTime?>(wheres, e => e.oper_date, false, null, null, out total);
            //转换下该获取的字段
            IQueryable<PIOrderDTO> query1 = GetOrdersDTO(query);

            // An empty areaNo disables the filter. Otherwise only branches whose class number
            // starts with areaNo are kept.
            if (areaNo != "")
                query1 = from a in query1
                         where a.branch_clsno.StartsWith(areaNo)
                         select a;

            //排序
            if (orderBy != null)
            {
                if (asc)
                    query1 = query1.OrderBy(orderBy);
                else
                    query1 = query1.OrderByDescending(orderBy);
            }

            // The whole filtered set is loaded before paging. The repository's count is therefore
            // replaced by the count after the area filter.
            var dts = query1.ToList();
            total = dts.Count;
            // Example: pageIndex 2 with pageSize 20 skips 20 rows and takes the next 20. Paging
            // only happens when both values are given.
            if (pageIndex.HasValue && pageSize.HasValue)
                dts = dts.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
            if (dts != null && dts.Count > 0)
            {
                result.AddRange(dts);
            }

            return result;
        }

        /// <summary>
        /// 进货单据保存前的判断。主要有售价设定与分堆的比较
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo)
        {
            // The setting defaults to "0"; only the exact value "1" turns on the spec conversion.
            bool set_spec = _sysSrv.GetSystemValByVarId("pi_set_spec", "0", true) == "1" ? true : false;
            foreach (var p in details)
            {
                // Unless AutoCalcPrice is set, the amount is always rebuilt from price times
                // received quantity.
                if (!AutoCalcPrice)
                {
                    p.sub_amt = p.valid_price.GetValueOrDefault() * p.real_qty.GetValueOrDefault();
                }
                if (p.valid_price.GetValueOrDefault() > 0)
                {
                    // Tolerance grows with quantity. For quantity 10 the limit is 0.0005, so a
                    // stored amount off by 0.001 from price times quantity is recalculated.
                    var diff = p.sub_amt.GetValueOrDefault() - (p.valid_price.GetValueOrDefault() * p.real_qty.GetValueOrDefault());
                    var dis = p.real_qty.GetValueOrDefault() * (decimal)0.00005;
                    if (Math.Abs(diff) > dis)
                    {
                        // The amount is rounded half away from zero to 4 places. For example,
                        // price 1.2345 times quantity 3 is stored as 3.7035.
                        p.sub_amt = decimal.Round((p.valid_price.GetValueOrDefault() * p.real_qty.GetValueOrDefault()), 4, MidpointRounding.AwayFromZero);
                    }
                }

                //按规格转化
                if (set_spec)
                {
                    // First requires the item to exist in t_bd_item_info, otherwise the save fails
                    // with an exception.
                    var box_qty = this.Repository.t_bd_item_info.Where(a => a.item_no == p.item_no).First().box_conn_qty;
                    if (box_qty == "0")
                    {
                        if (p.large_qty != null && p.real_qty != null)
                        {
                            // The large_qty > 0 check keeps the division below from dividing by
                            // zero.
                            if (p.large_qty.Value > 0)
                            {
                                if ((p.real_qty / p.large_qty > 0) && (p.real_qty / p.large_qty != null))
                                {
                                    // Example: real_qty 24 with large_qty 6 prefixes "4.00|" to
                                    // the existing memo.
                                    p.memo = (p.real_qty / p.large_qty).Value.ToString("f2") + "|" + p.memo;
                                }
                            }
                        }
                        else
                        {
                            decimal box_convert = p.large_qty ?? 0;
                            decimal real_qtys = p.real_qty ?? 0;
                            if (real_qtys > 0 && box_convert > 0)
                            {
                                if ((real_qtys / box_convert) > 0)
                                {
                                    p.memo = (real_qtys / box_convert).ToString("f2") + "|" + p.memo;
                                }
                            }
                        }
                    }
                }
            }
            // Base checks run last, so they see the adjusted amounts and memos.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        #region 加盟环境采购

        /// <summary>
        /// Starts false for every new service instance.
        /// </summary>
        private bool isJiaMengPurchase = false;

        #endregion
    }
}
