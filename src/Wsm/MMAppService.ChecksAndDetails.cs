/*
 * Checks and reads stock sheet details. CombineStaToComponent finds bundled items (combine_sta
 * "1") among a sheet's detail items, writes a notice into err and runs dbo.pr_wm_combitem for the
 * sheet. The item filters keep or report items whose sale_flag is "1" or "2". isNotFrozenMoney
 * reads pay_flag for a supplier or customer. The GetDetails overloads validate paging arguments,
 * load one page of detail rows, bind them to MMDetailDTO lists and, in the sorted overload, join
 * extension rows and reorder the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Transactions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService

    {

        #region

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="master">主DTO</param>
        /// <param name="details">明細DTO</param>
        /// <returns>判定結果（true：成功，false：失敗）</returns>
        public bool CombineStaToComponent(t_wm_sheet_master master
          , List<t_wm_sheet_detail> details
          , ref string err)
        {
            // 查询所有入库商品信息，筛选出组合商品对应的组合细目的商品编号
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Contains on the in-memory itemNos list becomes an IN filter, so only bundled items
            // that appear in this sheet's details are returned.
            IQueryable<string> queryable2 = from i in this.Repository.t_bd_item_info where i.combine_sta == "1" && itemNos.Contains(i.item_no) select i.item_no;
            List<string> combineItemNos = queryable2.ToList();

            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                // Item numbers are joined with a trailing comma, e.g. "A1,B2,", which Trim(',')
                // turns into "A1,B2" for the message.
                string strItemNo = "";
                foreach (string item_no in combineItemNos)
                {
                    strItemNo += item_no + ",";
                }
                if (!string.IsNullOrEmpty(strItemNo))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", strItemNo.Trim(','));

                    // Sheets with trans_no "SO" get the outbound wording instead of the inbound
                    // wording.
                    if (master.trans_no == "SO")
                    {
                        err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", strItemNo.Trim(','));
                    }
                }
                SqlParameter[] param = new SqlParameter[]{
                        new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                        new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                    };
                // The temp sheet parameter is sent as an empty string, and only the trimmed sheet
                // number identifies the sheet to the procedure.
                param[0].Value = master.sheet_no.Trim();
                param[1].Value = string.Empty;

                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", param);

                // Both branches return true, so callers learn of a conversion only through err,
                // which keeps its incoming value when no bundled item is found.
                return true;
            }
            else
            {
                return true;
            }
        }
        #endregion


        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var queryParams = new List<Expression<Func<InnerItemInfo, bool>>>();
            // The single predicate excludes sale_flag "1" and "2", the same two values that
            // GetInValidQueryableItems reports on.
            queryParams.Add(t => t.sale_flag != "1" && t.sale_flag != "2");
            return queryParams;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Reassigning the parameter only narrows the local query to the flagged items; it does
            // not change the caller's queryable.
            items = items.Where<InnerItemInfo>(e => e.sale_flag == "1" || e.sale_flag == "2");
            msg = string.Empty;
            var t = items.ToList();
            if (t.Count > 0)
            {
                string tabooItemNos = string.Empty;
                string outItems = string.Empty;
                foreach (var dto in t)
                {
                    if (dto.sale_flag == "1")
                    {
                        // Each group gets its heading only once, on its first item. For example,
                        // items A and B with flag "1" and item C with flag "2" give msg
                        // "<br>已停售：A,B。<br>已淘汰：C。".
                        if (string.IsNullOrWhiteSpace(tabooItemNos))
                        {
                            tabooItemNos = "<br>已停售：";
                        }
                        tabooItemNos += string.Format("{0},", dto.item_no);
                    }
                    else if (dto.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(outItems))
                        {
                            outItems = "<br>已淘汰：";
                        }
                        outItems += string.Format("{0},", dto.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(tabooItemNos))
                {
                    // Substring drops the trailing comma left by the loop before the full stop is
                    // added.
                    tabooItemNos = tabooItemNos.Substring(0, tabooItemNos.Length - 1);
                    msg += tabooItemNos + "。";
                }
                if (!string.IsNullOrWhiteSpace(outItems))
                {
                    outItems = outItems.Substring(0, outItems.Length - 1);
                    msg += outItems + "。";
                }
            }
            // The method returns true even when flagged items exist, so the outcome is carried
            // only by msg, which is empty when none are found.
            return true;
        }

        //DC 发冻结判断
        public bool isNotFrozenMoney(string supcustId, bool isSupply)
        {
            // isSupply picks supcust_flag "S" for suppliers and "C" for customers. In both cases
            // numbers are compared after trimming, and the result is true only when a record
            // exists and its pay_flag is "0".
            t_bd_supcust_info Tdc;
            if (isSupply)
            {
                Tdc = this.Repository.t_bd_supcust_info.Where(t => ((t.supcust_flag == "S") && (t.supcust_no.Trim() == supcustId.Trim()))).FirstOrDefault();
                if (Tdc != null)
                {
                    return Tdc.pay_flag == "0";
                }
                return false;
            }
            Tdc = this.Repository.t_bd_supcust_info.Where(t => ((t.supcust_flag == "C") && (t.supcust_no.Trim() == supcustId.Trim()))).FirstOrDefault();
            if (Tdc != null)
            {
                return Tdc.pay_flag == "0";
            }
            return false;
        }


        public List<MMDetailDTO> GetDetails(String sheetNo, String branchNo, int? pageIndex, int? pageSize,
            out int total)
        {
            //验证参数的有效性
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // A null pageIndex or pageSize passes validation. Otherwise pageIndex must be at least
            // 0 and pageSize at least 1.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MMDetailDTO> result = new List<MMDetailDTO>();
            // total is set by GetInnerDetails. This overload binds DTOs without extension rows.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            List<MMDetailDTO> detaildto = GetDetailDTO(details, branchNo);
            // Copying into a new list means callers always get a non-null list, even if binding
            // returns null.
            if (detaildto != null && detaildto.Any())
            {
                result.AddRange(detaildto);
            }
            return result;
        }

        public List<MMDetailDTO> GetDetails(String sheetNo, String branchNo, int? pageIndex, int? pageSize, string sort, bool asc,
            out int total)
        {
            //验证参数的有效性
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MMDetailDTO> result = new List<MMDetailDTO>();
            // The sort and direction also go to GetInnerDetails, so the page is chosen in sorted
            // order before binding.
            var details = GetInnerDetails(sheetNo, pageIndex, pageSize, sort,asc, out total);
            var extensionDetails = GetExtensionDetails(details);
            List<MMDetailDTO> detaildto = BindDetailDtos(details, extensionDetails, branchNo);
            if (detaildto != null && detaildto.Any())
            {
                result.AddRange(detaildto);
            }
            // OrderByDetailDTOList is applied in curried steps, sort then asc, and reorders the
            // bound page in memory.
            result = OrderByDetailDTOList(result)(sort)(asc);
            return result;
        }

        private IQueryable<t_wm_sheet_detail_extension> GetExtensionDetails(IQueryable<t_wm_sheet_detail> details)
        {
            // The query stays deferred: it matches extension rows whose flow_id appears among the
            // given detail rows, through a subquery.
            return (from u in this.Repository.t_wm_sheet_detail_extension
                    where (from n in details select n.flow_id).Contains(u.flow_id)
                    select u);
        }

    }
}
