/*
 * Builds query filters and imports voucher detail lines for this partial app service. SetWhereCon
 * appends a branch filter for sheet-master queries to the caller's list. Both
 * ImportVoucherOrderDetails overloads check their arguments the same way. For sheet type "WO" they
 * page through t_order_bill_weixin rows and convert them here; other types go to the base class.
 * GetExtraWhereSQL returns SQL text that starts with " and ", so it can be added to a query that
 * already has a WHERE clause and aliases the item table as ii.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        /// <summary>
        /// 设置whereCon
        /// </summary>
        /// <param name="CurrentBranchTradeType">当前门店类型</param>
        /// <param name="CurrentBranchNo">当前门店编码</param>
        public void SetWhereCon(List<Expression<Func<t_pm_sheet_master, bool>>> queryExp, string CurrentBranchTradeType, string CurrentBranchNo)
        {
            EvmetorRepository repository = new EvmetorRepository();

            // Picks every branch whose first four characters equal the number of a trade-type "1"
            // branch. For example, if branch 0101 has trade type "1", then 010105 qualifies, and
            // so does 0101 itself. Substring(0, 4) assumes branch numbers are at least four
            // characters long.
            var lstParentBanchNo = (from a in repository.t_bd_branch_info
                                    join b in repository.t_bd_branch_info
                                    on a.branch_no equals b.branch_no.Substring(0, 4)
                                    where a.trade_type == "1"
                                    select b.branch_no);
            // A trade-type "1" caller only sees numbers under its own prefix. Other callers keep
            // the whole set.
            if (CurrentBranchTradeType == "1")
            {
                lstParentBanchNo = lstParentBanchNo.Where(a => a.StartsWith(CurrentBranchNo));
            }

            List<string> lstParent = new List<string>();
            if (lstParentBanchNo.Any())
            {
                lstParent = lstParentBanchNo.ToList();
            }

            List<string> lstChild = new List<string>();

            // The second level takes branches, other than trade type "5", whose branch_header is
            // one of the parent numbers. Each of these is then widened by the same four-character
            // prefix join used above.
            var lstChidBanchNo = (from a in repository.t_bd_branch_info
                                  where a.trade_type != "5" && lstParent.Contains(a.branch_header)
                                  select a.branch_no);

            var b_lstChidBanchNo = (from a in lstChidBanchNo
                                    join b in repository.t_bd_branch_info
                                    on a equals b.branch_no.Substring(0, 4)
                                    select b.branch_no);

            if (b_lstChidBanchNo.Any())
            {
                lstChild = b_lstChidBanchNo.ToList();
            }

            // Both lists are materialised before this point, so the added predicate holds plain
            // lists. When both lists are empty, the predicate matches no sheet.
            queryExp.Add(e => lstChild.Contains(e.branch_no) || lstParent.Contains(e.branch_no));
        }

        /// <summary>
        /// 导入订单
        /// <remarks />
        /// </summary>
        /// <param name="voucherNo">订单号</param>
        /// <param name="sheetType">单据类型(MD:门店订单 WC:网采订单)</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public override List<DYDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<DYDetailDTO> returnList = new List<DYDetailDTO>();
            total = 0;
            if (sheetType == "WO") //微生活
            {
                var whereCon = new List<Expression<Func<t_order_bill_weixin, bool>>>
                {
                    d => d.sheet_no == voucherNo,
                };
                // Rows are filtered by sheet number and sorted on flow_id. total receives the
                // count from the query, not the size of the page.
                var res = Repository.Query(whereCon, w => (decimal?)w.flow_id, true, pageIndex, pageSize, out total);
                var detailDto = ConvertVoucher2DetailDTO(res);
                // A null or empty conversion result leaves the returned list empty. It does not
                // cause an error.
                if (detailDto != null && detailDto.Count > 0)
                {
                    returnList.AddRange(detailDto);
                }
            }
            else
            {
                // Any sheet type other than "WO" is passed on without sheetType. The base class
                // therefore works from the voucher number alone.
                returnList = base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total);
            }
            return returnList;
        }
        /// <summary>
        /// 导入订单
        /// <remarks />
        /// </summary>
        /// <param name="voucherNo">订单号</param>
        /// <param name="sheetType">单据类型(MD:门店订单 WC:网采订单)</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <returns></returns>
        public List<DYDetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType,string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<DYDetailDTO> returnList = new List<DYDetailDTO>();
            total = 0;
            if (sheetType == "WO") //微生活
            {
                var whereCon = new List<Expression<Func<t_order_bill_weixin, bool>>>
                {
                    d => d.sheet_no == voucherNo,
                };
                var res = Repository.Query(whereCon, w => (decimal?)w.flow_id, true, pageIndex, pageSize, out total);
                // This overload differs from the one above only by passing branchNo into the
                // conversion and the base call.
                var detailDto = ConvertVoucher2DetailDTO(res, branchNo);
                if (detailDto != null && detailDto.Count > 0)
                {
                    returnList.AddRange(detailDto);
                }
            }
            else
            {
                returnList = base.ImportVoucherOrderDetails(voucherNo,branchNo, pageIndex, pageSize, out total);
            }
            return returnList;
        }

        public override string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            string ret = "";
            // The system value defaults to "0". When it is "1", only stocked items (item_stock =
            // '1') pass. Otherwise combination items (combine_sta = '1') are admitted as well.
            bool blnIncluBundle = sysSetSrv.GetSystemValByVarId("dy_bundle_noinclu", "0", true) == "1";
            if (blnIncluBundle)
            {
                ret = " and ii.status != '0' and ii.sale_flag != '2' and ii.item_stock = '1' ";
            }
            else
            {
                ret = " and ii.status != '0' and ii.sale_flag != '2' and (ii.item_stock = '1' or ii.combine_sta = '1') ";
            }

            string condition2 = "";
            // If "dBranchNo" is missing, Find returns a default pair whose Value is null. The
            // concatenation below then inserts an empty string, which gives branch_no = ''.
            string branchNo = (dynamic)dicQueryParams.ToList().Find(u => u.Key == "dBranchNo").Value;
            if (branchNo != null)
            {
                // Doubling single quotes keeps the branch number inside the SQL string literal it
                // is placed into.
                branchNo = branchNo.Replace("'", "''");
            }
            // By default, items whose branch price row has sale_flag '2' for this branch are
            // excluded.
            condition2 = "and ii.item_no not in (select item_no from t_pc_branch_price where sale_flag = '2' and branch_no = '" + branchNo + "')";
            bool isAllowedBranchSellItem = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            if (!isAllowedBranchSellItem)
            {
                // When that setting is off, this replaces the default clause so that sale_flag '3'
                // items are also excluded.
                condition2 = "and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = '" + branchNo + "')";
            }

            bool isAllowedBranchItem = _dySetSrv.AllowBranchHeaderSBuying();
            if (!isAllowedBranchItem)
            {
                // This clause is added to the one above, not used in place of it. It depends on
                // the caller binding a @branchno parameter.
                condition2 += " and ii.item_no not in (select item_no from t_pc_branch_price where (sale_flag = '2' or sale_flag = '3') and branch_no = @branchno)";
            }

            ret += condition2;
            return ret;
        }
    }
}
