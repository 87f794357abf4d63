/*
 * Provides the item validation hooks and the setting accessors for this partial application
 * service. When the system variable TradeVersions equals "A", the three item checks first load a
 * list of main item numbers whose component item, found through t_bd_item_combsplit, has
 * combine_sta "4" and sale_flag "1" or "2". They then use that list to filter, report or reject
 * items. The setting properties and the credit check only forward to injected services. The two
 * GetDetails overloads validate paging arguments, read either origin or live detail rows, and
 * convert them to SSDetailDTO lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService
    {
        /// <summary>
        /// Returns the input query untouched unless TradeVersions is "A"; no sale_flag filtering on
        /// the items themselves happens here.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var queryableItems = items;
            //是否启用成分商品策略
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                #region 查询出信息都合法的主商品，也包括无成分商品关系的主商品
                // The join matches combsplit.comb_item_no to item_info.item_no and projects
                // combsplit.item_no, so the list holds main item numbers, not component numbers. A
                // main item with several such components appears more than once, which Contains
                // tolerates. ToList runs the join at once, and the later query filters against
                // this in-memory list.
                var combItems = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4"  //信息不合法的成分商品（停售、淘汰）
                && (e.sale_flag == "2" || e.sale_flag == "1")), t1 => t1.comb_item_no, i => i.item_no, (t1, i) => t1.item_no).ToList();  //信息不合法的主商品列表
                // Items whose number is in the list are excluded; main items with no combsplit row
                // are never in the list, so they stay.
                queryableItems = queryableItems.Where(e => !combItems.Contains(e.item_no));  //此集合不含上述的主商品
                #endregion
            }
            return queryableItems;
        }

        /// <summary>
        /// Builds a message listing blocked items and always returns true, so callers must read msg
        /// rather than the return value to learn whether anything is invalid. Assigning msg here
        /// discards any text the caller passed in.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var queryableItems = items;
            msg = string.Empty;
            //是否启用成分商品策略
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                #region 查询出信息不合法的主商品（停售、淘汰）
                var combItems = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4"  //信息不合法的成分商品（停售、淘汰）
                && (e.sale_flag == "2" || e.sale_flag == "1")), t1 => t1.comb_item_no, i => i.item_no, (t1, i) => t1.item_no).ToList();  //信息不合法的主商品列表
                var invalidItems = queryableItems.Where(e => combItems.Contains(e.item_no)).ToList();  //含有上述信息非法的主商品
                if (invalidItems.Count > 0)
                {
                    msg = string.Empty;
                    string itemStr = string.Empty;
                    // Each item in this loop is cast to DistinctInnerItemInfo to read item_no, so
                    // the input query is expected to yield that type.
                    foreach (var item in invalidItems)
                    {
                        if (string.IsNullOrWhiteSpace(itemStr))
                        {
                            // The heading is added only once, before the first number, because
                            // itemStr is empty only on the first pass.
                            itemStr = "<br>淘汰和停售的自动转货主商品和成分商品：";
                        }
                        itemStr += string.Format("{0},", ((DistinctInnerItemInfo)item).item_no);
                    }
                    if (!string.IsNullOrWhiteSpace(itemStr))
                    {
                        // Example: items A and B give "heading A,B," and then "heading A,B"; the
                        // full stop is appended next.
                        itemStr = itemStr.Substring(0, itemStr.Length - 1);  //去掉最后面的逗号
                        msg += itemStr + "。";
                    }
                }
                #endregion
            }
            //查询非法的商品（停售、淘汰）
            var invalidItem = queryableItems.Where(e => e.sale_flag == "1" || e.sale_flag == "2").ToList();
            // This check runs whatever TradeVersions is, over the same input query. Items with
            // sale_flag "1" go under the stopped-sale heading and items with "2" under the
            // discontinued heading.
            if (invalidItem.Count > 0)
            {
                string saleStr = string.Empty;
                string disuseStr = string.Empty;
                foreach (var item in invalidItem)
                {
                    //处理已停售的商品
                    if (((DistinctInnerItemInfo)item).sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(saleStr))
                        {
                            saleStr = "<br>已停售：";
                        }
                        saleStr += string.Format("{0},", ((DistinctInnerItemInfo)item).item_no);
                    }
                    //处理已淘汰的商品
                    else if (((DistinctInnerItemInfo)item).sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(disuseStr))
                        {
                            disuseStr = "<br>已淘汰：";
                        }
                        disuseStr += string.Format("{0},", ((DistinctInnerItemInfo)item).item_no);
                    }
                }
                // Sections are appended in a fixed order: component section, then stopped-sale,
                // then discontinued. Example: A and B with flag "1" and C with flag "2" give
                // "<br>已停售：A,B。<br>已淘汰：C。". An empty section adds nothing.
                if (!string.IsNullOrWhiteSpace(saleStr))
                {
                    saleStr = saleStr.Substring(0, saleStr.Length - 1);  //去掉最后面的逗号
                    msg += saleStr + "。";
                }
                if (!string.IsNullOrWhiteSpace(disuseStr))
                {
                    disuseStr = disuseStr.Substring(0, disuseStr.Length - 1);  //去掉最后面的逗号
                    msg += disuseStr + "。";
                }
            }
            return true;
        }

        /// <summary>
        /// Appends to msg instead of resetting it, so text from earlier checks survives. The
        /// main-item list is reloaded from the database on every call, and the item's own sale_flag
        /// is not checked here.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            bool result = true;
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                List<string> items = Repository.t_bd_item_combsplit.Join(Repository.t_bd_item_info.Where(e => e.combine_sta == "4"
                && (e.sale_flag == "2" || e.sale_flag == "1")), t1 => t1.comb_item_no, i => i.item_no, (t1, i) => t1.item_no).ToList();
                if (items.Contains(item.item_no))
                {
                    result = false;
                    msg += "自动转货主商品已经淘汰或者停售了，所以成分商品也不允许销售！";
                }
            }

            return result;
        }

        /// <summary>
        /// These properties call _ssSetSrv on every read and keep no cached value; only PayValidDay
        /// reads _poSetSrv instead.
        /// </summary>
        public bool Buyerdefault
        {
            get
            {
                return _ssSetSrv.Buyerdefault();
            }
        }

        public bool SupcustAsyncVip
        {
            get
            {
                return _ssSetSrv.SupcustAsyncVip();
            }
        }

        public bool Iswmusevip
        {
            get
            {
                return _ssSetSrv.Iswmusevip();
            }
        }

        public string VipManageByArea
        {
            get
            {
                return _ssSetSrv.VipManageByArea();
            }
        }

        public int SSValidDay
        {
            get
            {
                return _ssSetSrv.SSValidDay();
            }
        }

        public bool PromptPriceBelowCost
        {
            get
            {
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }

        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }

        public bool AutoCalcPrice
        {
            get
            {
                return _ssSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// Forwards to _custValid.ValidOverCredit with the customer id and a fixed second argument
        /// of 0.
        /// </summary>
        public bool isOverCredit(string custId)
        {
            return _custValid.ValidOverCredit(custId, 0);
        }

        /// <summary>
        /// pageIndex and pageSize may be null; when given, pageIndex must be zero or more and
        /// pageSize more than zero, or an ArgumentOutOfRangeException is thrown.
        /// </summary>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            #region
            List<SSDetailDTO> result = new List<SSDetailDTO>();
            // The master's approve_flag decides the source: "1" reads origin detail rows with an
            // empty sort and ascending order, and any other value reads live detail rows. Either
            // branch sets total through the inner call.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                IQueryable<t_wm_sheet_detail_origin> originQuery = GetInnerOriginDetails(sheetNo, pageIndex, pageSize, "", true, out total);
                List<SSDetailDTO> dtos = GetOriginDetailDTO(originQuery, branchNo);
                if (dtos != null && dtos.Any())
                {
                    result.AddRange(dtos);
                }
                return result;
            }
            else
            {
                IQueryable<t_wm_sheet_detail> query = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
                List<SSDetailDTO> dtos = GetDetailDTO(query, branchNo);
                if (dtos != null && dtos.Any())
                {
                    result.AddRange(dtos);
                }
                return result;
            }
            #endregion 
        }

        /// <summary>
        /// Unlike the other overload, this one ignores the approval flag and uses origin rows
        /// whenever any exist. It also re-sorts the converted list in memory.
        /// </summary>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            #region

            List<SSDetailDTO> result = new List<SSDetailDTO>();
            IQueryable<t_wm_sheet_detail_origin> originQuery = GetInnerOriginDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            // Count() runs the origin query once. A zero result falls back to the live detail
            // table with the same paging and sort arguments.
            if (originQuery.Count() > 0)
            {
                List<SSDetailDTO> dtos = GetOriginDetailDTO(originQuery, branchNo);
                if (dtos != null && dtos.Any())
                {
                    result.AddRange(dtos);
                }
                // OrderByDetailDTOList is applied in curried form: first the list, then the sort
                // key, then the direction. The sorted list replaces result.
                result = OrderByDetailDTOList(result)(sort)(asc);
                return result;
            }
            else
            {
                IQueryable<t_wm_sheet_detail> query = GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
                List<SSDetailDTO> dtos = GetDetailDTO(query, branchNo);
                if (dtos != null && dtos.Any())
                {
                    result.AddRange(dtos);
                }
                result = OrderByDetailDTOList(result)(sort)(asc);
                return result;
            }
            #endregion
        }
    }
}
