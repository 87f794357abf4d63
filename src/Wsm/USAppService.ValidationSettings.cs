/*
 * Filters and checks sheet items, exposes business settings and returns sheet detail lists. When
 * the "TradeVersions" system value is "A", each of the three item checks rebuilds the same list.
 * That list holds t_bd_item_combsplit item numbers whose comb_item_no matches a t_bd_item_info row
 * with combine_sta "4" and sale_flag "1" or "2". GetValidQueryableItems removes those items,
 * GetInValidQueryableItems names them in a message, and CheckItemIsValid rejects a single one. The
 * settings properties read through _ssSetSrv, _poSetSrv or _custValid on every access. The
 * GetDetails overloads check their paging arguments, choose origin or inner detail rows, and map
 * them to SSDetailDTO for the branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService
    {
        /// <summary>
        /// Returns the input query unchanged unless TradeVersions is "A". The list t is
        /// materialized with ToList before it is used, so the lookup query runs at this point and
        /// the filter tests against an in-memory list.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            var iisItems = items;
           
            //自动转货主商品
            var comb_sta = "4";
            var pro_sta = "1";
            var err_sta = "2";
            var Versions = sysSetSrv.GetSystemValByVarId("TradeVersions");
            if (Versions == "A")
            {
                var t =
                                (from t1 in Repository.t_bd_item_combsplit
                                 join i in Repository.t_bd_item_info.Where(e => e.combine_sta == comb_sta && (e.sale_flag == err_sta || e.sale_flag == pro_sta))
                                 on t1.comb_item_no equals i.item_no
                                 select t1.item_no).ToList();
                // Keeps only items whose item_no is not in t; an empty t leaves every item in
                // place.
                iisItems = iisItems.Where(e => !t.Contains(e.item_no));
            }
            //自动转货主商品
            return iisItems;
        }
        /// <summary>
        /// Builds in msg, which is reset to empty first, a message whose sections each begin with
        /// "&lt;br&gt;" and list item numbers. The return value is true on every path, so callers
        /// learn of problems only through msg.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            var iisItems = items;
            msg = string.Empty;
            //自动转货主商品
            var comb_sta = "4";
            var pro_sta = "1";
            var err_sta = "2";
            var Versions = sysSetSrv.GetSystemValByVarId("TradeVersions");
            if (Versions == "A")
            {
                var t =
                                (from t1 in Repository.t_bd_item_combsplit
                                 join i in Repository.t_bd_item_info.Where(e => e.combine_sta == comb_sta && (e.sale_flag == err_sta || e.sale_flag == pro_sta))
                                 on t1.comb_item_no equals i.item_no
                                 select t1.item_no).ToList();
                // Reverses the filter in GetValidQueryableItems by keeping only items found in t;
                // ToList on the next line then runs the query.
                iisItems = iisItems.Where(e => t.Contains(e.item_no));
                var t1List = iisItems.ToList();
                if (t1List.Count > 0)
                {
                   
                    msg = string.Empty;
                    var tStr = string.Empty;

                    foreach (var e in t1List)
                    {
                        if (string.IsNullOrWhiteSpace(tStr))
                        {
                            tStr = "<br>淘汰和停售的自动转货主商品和成分商品：";
                        }

                        // Each element is cast to DistinctInnerItemInfo, so the query must yield
                        // that type or the cast throws.
                        tStr +=
                            string.Format("{0},", ((DistinctInnerItemInfo)e).item_no);
                    }
                    if (!string.IsNullOrWhiteSpace(tStr))
                    {
                        // Removes the trailing comma before the closing "。" is added. For example,
                        // items A and B build "…：A,B,", which becomes "…：A,B" and then "…：A,B。".
                        tStr = tStr.Substring(0, tStr.Length - 1);
                        msg = msg+tStr+"。";
                    }
                    
                }
            }
            //自动转货主商品

            //已淘汰和已停售的商品也不允许新增不能保存

            var iisItems1 = items;
            // This check runs whatever TradeVersions holds and works on the original items rather
            // than the filtered ones, so one item can appear in both sections.
            iisItems1 = iisItems1.Where(e => e.sale_flag == "1" || e.sale_flag =="2");
            var tList = iisItems1.ToList();
            if (tList.Count > 0)
            {
                var tStr="";
                var tStr1 ="";

                foreach (var e in tList)
                {
                    
                    // sale_flag "1" goes to the tStr section and "2" to tStr1. Each header is
                    // written only before the first number of its group, so a group with no items
                    // adds nothing to msg.
                    if (((DistinctInnerItemInfo)e).sale_flag =="1")
                    {
                        if (string.IsNullOrWhiteSpace(tStr))
                        {
                            tStr = "<br>已停售：";
                        }

                        tStr +=
                            string.Format("{0},", ((DistinctInnerItemInfo)e).item_no);
                    }
                    else if (((DistinctInnerItemInfo)e).sale_flag =="2")
                    {
                        if (string.IsNullOrWhiteSpace(tStr1))
                        {
                            tStr1 = "<br>已淘汰：";
                        }

                        tStr1 +=
                            string.Format("{0},", ((DistinctInnerItemInfo)e).item_no);
                    }
                    
                }
                // Sections are appended in a fixed order: the combination section first, then flag
                // "1", then flag "2".
                if (!string.IsNullOrWhiteSpace(tStr))
                {
                    tStr = tStr.Substring(0, tStr.Length - 1);
                    msg = msg + tStr + "。";
                }
                if (!string.IsNullOrWhiteSpace(tStr1))
                {
                    tStr1 = tStr1.Substring(0, tStr1.Length - 1);
                    msg = msg + tStr1 + "。";
                }

            }
            //已淘汰和已停售的商品也不允许新增不能保存
            bool flag = true;
            return flag;
        }
        /// <summary>
        /// Tests one item against the same list. msg is appended to, not reset, so text from
        /// earlier checks is kept. Returns true when TradeVersions is not "A" or the item is not in
        /// the list.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            bool flag = true;
            //自动转货主商品
            var comb_sta = "4";
            var pro_sta = "1";
            var err_sta = "2";
            var Versions = sysSetSrv.GetSystemValByVarId("TradeVersions");
            if (Versions == "A")
            {
                var t =
                                (from t1 in Repository.t_bd_item_combsplit
                                 join i in Repository.t_bd_item_info.Where(e => e.combine_sta == comb_sta && (e.sale_flag == err_sta || e.sale_flag == pro_sta))
                                 on t1.comb_item_no equals i.item_no
                                 select t1.item_no).ToList();
               
                
                    if (t.Contains(item.item_no))
                    {
                        flag = false;
                        msg = msg+"自动转货主商品已经淘汰或者停售了，所以成分商品也不允许销售！";
                    }
               
            }
            return flag;
        }
        #region 业务设置配置项
        /// <summary>
        /// 允许当前用户操作所有机构的单据
        /// </summary>
        public bool Buyerdefault
        {
            get
            {
                // Each property calls the settings service on every read; nothing is cached in
                // this class.
                return _ssSetSrv.Buyerdefault();
            }
        }

        /// <summary>
        /// 供应商客户款同步成VIP客户款
        /// </summary>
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
                // Unlike the neighbouring properties, this value comes from _poSetSrv.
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

        public bool isOverCredit(string custId)
        {
            // Passes 0 as the second argument to ValidOverCredit and returns its result unchanged.
            return _custValid.ValidOverCredit(custId, 0);

        }


        #endregion

        #region 业务方法
        /// <summary>
        /// 获取此订单下的所有单据详情
        /// </summary>
        /// <param name="sheetNo">订单号</param>
        /// <param name="branchNo">经销商编号</param>
        /// <returns></returns>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Paging values may be null. When given, pageIndex must be >= 0 and pageSize > 0, or
            // an ArgumentOutOfRangeException is thrown using the shared message format.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            var all = new List<SSDetailDTO>();

            // The master's approve_flag chooses the source. "1" reads origin details with an empty
            // sort and asc true; any other value reads inner details. In both cases total comes
            // from the query that was chosen.
            if (GetMaster(sheetNo).approve_flag == "1")
            {
                var t_ltem =
                              GetInnerOriginDetails(sheetNo, pageIndex, pageSize,"",true, out total);
                var changeoriginDetailList =
                    GetOriginDetailDTO(t_ltem, branchNo);
                // A null or empty DTO list leaves all empty, so the caller gets an empty list
                // rather than null.
                if (changeoriginDetailList != null && changeoriginDetailList.Any())
                {
                    all.AddRange(changeoriginDetailList);
                }

              
                return all;
            }
            else
            {
              
                var t_ltem =
                              GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
                var changedetailList =
                    GetDetailDTO(t_ltem, branchNo);
                if (changedetailList != null && changedetailList.Any())
                {
                    all.AddRange(changedetailList);
                }

                return all;

            }

           

        }


        /// <summary>
        /// Unlike the first overload, this one ignores the master's approval flag. It tries origin
        /// details first and falls back to inner details only when that query returns no rows.
        /// </summary>
        public List<SSDetailDTO> GetDetails(string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(EVMETOR.ESHOP5.Common.Message.ArgOutOfRange, ">0"));
            var all = new List<SSDetailDTO>();
            var t_ltem =
                GetInnerOriginDetails(sheetNo, pageIndex, pageSize, sort, asc, out total);
            // When origin rows exist, total keeps the count from the origin query; otherwise the
            // inner query below overwrites it.
            if (t_ltem.Count() > 0)
            {

                var changeoriginDetailList =
                    GetOriginDetailDTO(t_ltem, branchNo);
                if (changeoriginDetailList != null && changeoriginDetailList.Any())
                {
                    all.AddRange(changeoriginDetailList);
                }

               
                // OrderByDetailDTOList is curried: it takes the list, then the sort key, then the
                // direction, and its result replaces all. The sort applies only to the rows
                // already returned by the paged query.
                all = OrderByDetailDTOList(all)(sort)(asc);
                return all;
            }

            var item =
                GetInnerDetails(sheetNo, pageIndex, pageSize, sort, asc,
                    out total);


            var changedetailList =
                GetDetailDTO(item, branchNo);
            if (changedetailList != null && changedetailList.Any())
            {
                all.AddRange(changedetailList);
            }

          

            // Repeats the sort on the inner-detail path, so both paths return lists ordered by
            // sort and asc.
            all = OrderByDetailDTOList(all)(sort)(asc);
            return all;

        }
        #endregion
    }

}
