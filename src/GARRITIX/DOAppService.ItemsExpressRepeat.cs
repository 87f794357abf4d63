/*
 * Fills price data for DO sheet item lines, edits the courier record of a sheet, reads a branch's
 * internal payment balance and credit room, and looks up a counter special price. GetItemsEx runs
 * one item DTO through price filling, product code naming, conversion, fresh-item adjustment and a
 * final refresh, in that order. EditSheetExpress checks the input, maps it to a t_wm_express row,
 * updates three of its columns and saves. The two SQL reads run through
 * Repository.QueryReadUncommitted with typed parameters, and both cut the branch number to its
 * first four characters.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Base;
using EVMETOR.ESHOP5.Common.Extend;
using EVMETOR.ESHOP5.Common.Utilities;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.GARRITIX;
using EVMETOR.ESHOP5.Entity;
using System.Text;
using EVMETOR.ESHOP5.Repository.Concrete;
using EVMETOR.ESHOP5.Application.MemberManager.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EvmetorPayCore.PayPlugin;
using EVMETOR.ESHOP5.Payment;
using QRCodeHelp;
using System.Data;
using EVMETOR.ESHOP5.Application.FM.Contract;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Application.AutoMapper;
using EVMETOR.ESHOP5.Infrastructure.DependencyInjection;
using EVMETOR.ESHOP5.Application.BD.Contract;
using EVMETOR.ESHOP5.Application.WM.Contract;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Col;
using System.Net.Http;
using checksdk;

using EVMETOR.ESHOP5.Repository.Abstract;
using Trans.Core;
using EVMETOR.ESHOP5.Entity.WMTor;
using EVMETOR.ESHOP5.Service.WMTor.Contract;
using EVMETOR.ESHOP5.Service.WMTor.Implement.ExecAction.SheetBusiness;
using EVMETOR.ESHOP5.Service.WMTor.Contract.Exchange.NonInsideBooks;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService : BaseBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 原生DO相关

        #region 商品

        /// <summary>
        /// Price filling comes first so the later steps work on a DTO that already has sale_price
        /// and avg_cost. Convert2ItemDTO_New returns a DTO that is assigned back to itemDTO, so the
        /// fresh and refresh steps act on that returned object and not on the caller's original
        /// one.
        /// </summary>
        private DOItemDTO GetItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, DOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, decimal decFreshQty)
        {
            CompletePriceInfo_new(itemDTO, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName_new(itemDTO);
            itemDTO = Convert2ItemDTO_New(itemDTO);

            // Only an item that is both fresh and weighed takes the passed quantity, and it gets
            // it before FreshItem runs, so FreshItem sees that quantity.
            if (bFreshItem && bFreshWgt)
            {
                itemDTO.real_qty = decFreshQty;
            }


            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);

            return itemDTO;
        }

        /// <summary>
        /// 填充价格信息
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        private void CompletePriceInfo_new(DOItemDTO item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Both lookups take a one-item list, and only the first row of each result is used.
            List<PriceDTO> priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");//进价
            List<PriceDTO> avgCosts = GetAvgCost(new List<string> { item.item_no }, stockNo);//均价
            // With no price row, sale_price keeps whatever value the DTO already held.
            if (priceLst.Any())
            {
                item.sale_price = priceLst.First().price;
            }

            // avg_cost works the same way: an empty result leaves the current value in place.
            if (avgCosts.Any())
                item.avg_cost = avgCosts.First().price;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which sets err and returns null. So a
        /// record with Id 0 reports only the missing-record message, even if its other fields are
        /// also empty.
        /// </summary>
        public DOExpressDTO EditSheetExpress(DOExpressDTO entity, ref string err)
        {
            if (entity.Id < 1)
            {
                err = "信息不存在";
                return null;
            }

            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }

            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }
            // Id is carried over from the DTO, so the update targets the existing row with that
            // key.
            var wmEntity = ConvertDOExpressDTO(entity);


            // Only the name, number and memo columns go into the update list. The sheet number and
            // time that the converter fills are not in it.
            var expList = new List<Expression<Func<t_wm_express, object>>>();
            expList.Add(e => e.express_name);
            expList.Add(e => e.express_no);
            expList.Add(e => e.memo);

            Repository.UpdateProperties(wmEntity, expList);
            // On success the method returns the caller's own DTO unchanged, not a row read back
            // from the database.
            Repository.Save();
            return entity;
        }



        /// <summary>
        /// A null row gives a null grid DTO, so callers can map a failed lookup without checking it
        /// first.
        /// </summary>
        DOExpressGridDTO ConvertToDOExpressGridDTO(t_wm_express entity)
        {
            if (entity == null) return null;

            return new DOExpressGridDTO
            {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
        }
        /// <summary>
        /// oper_date is stamped with the local server time at conversion.
        /// </summary>
        t_wm_express ConvertDOExpressDTO(DOExpressDTO entity)
        {


            return new t_wm_express
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now
            };
        }
        /// <summary>
        /// Only the key, sheet number and the two courier fields are copied across.
        /// </summary>
        DOExpressDTO ConvertWmExpress(t_wm_express entity)
        {


            return new DOExpressDTO
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no,
            };
        }

        public InternalPayDTO GetInternalPayFlowInfoDTO(string branch_no, string sheet_no, ref string message)
        {
            try
            {
                // A value such as "000102" becomes "0001". An empty value stays empty. A value of
                // one to three characters makes Substring throw, and the catch below turns that
                // into a message and a null result.
                branch_no = branch_no.Length > 0 ? branch_no.Substring(0, 4) : branch_no;
                InternalPayDTO payDTO = new InternalPayDTO();
                var strSql = new StringBuilder();
                // base sums the unpaid part (should minus already, nulls as 0) of open internal
                // flows for the branch. do takes the given sheet's latest work date, or now if the
                // sheet isn't found. sn picks the latest earlier DO sheet sent to the branch, and
                // ys holds that sheet's unpaid amount. The final ys_amt is the credit limit minus
                // the open total, so a limit of 10000 with 3000 open gives 7000.
                strSql.Append(@"
                    ;with base as
                    (
                        SELECT
                            isnull(sum((CASE WHEN (should_amt IS NULL) THEN cast(0 as decimal(18)) ELSE should_amt END) -
                            (CASE WHEN (already_amt IS NULL) THEN cast(0 as decimal(18)) ELSE already_amt END)),0) as ys_amt,
                            supcust_no
                        FROM t_fm_internal_flow as f with (nolock)
                        WHERE 1=1
                            AND f.should_amt<>f.already_amt
                            and f.supcust_no like @branch_no
                        group by supcust_no
                    ),
                    do as
                    (
                        select top 1 isnull(max(work_date),getdate()) as work_date
                        from t_im_sheet_master
                        where sheet_no = @sheet_no
                        order by work_date desc
                    ),
                    sn as
                    (
                        select top 1 sheet_no
                        from t_im_sheet_master as sm
                        where sm.work_date < ( select work_date from do )
                        and trans_no = 'DO' and d_branch_no=@branch_no
                        order by work_date desc
                    ),
                    ys as (
                        select isnull(sum((CASE WHEN (should_amt IS NULL) THEN cast(0 as decimal(18)) ELSE should_amt END) -
                        (CASE WHEN (already_amt IS NULL) THEN cast(0 as decimal(18)) ELSE already_amt END)),0) as last_amt,
                        f.supcust_no, f.voucher_no as sheet_no
                        from t_fm_internal_flow as f where f.voucher_no = (select top 1 sheet_no from sn)
                        group by f.supcust_no, f.voucher_no
                    )
                    select
                        isnull(ys.last_amt,0) as last_amt,
                        isnull(pi_limited,0) as pi_limited,
                        isnull(f.ys_amt,0) as fm_amt,
                        (isnull(pi_limited,0) - isnull(f.ys_amt,0)) as ys_amt,
                        isnull(f.supcust_no,'') as branch_no, isnull(ys.sheet_no,'') as sheet_no,
                        b.trade_type as curr_trade_type
                    from
                        t_bd_branch_info as b left join base as f on b.branch_no = f.supcust_no left join ys on f.supcust_no = ys.supcust_no
                    where b.branch_no = @branch_no
                ");
                // The types and sizes of the parameters are set explicitly here; the branch one is
                // VarChar 6.
                var result = Repository.QueryReadUncommitted<InternalPayDTO>(strSql.ToString(), new SqlParameter[]
{
                    new SqlParameter("@branch_no",branch_no){ SqlDbType = SqlDbType.VarChar,Size=6 },
                    new SqlParameter("@sheet_no",sheet_no){ SqlDbType = SqlDbType.VarChar,Size=20 }
                });
                // If the branch has no row in t_bd_branch_info, the query returns nothing and the
                // caller gets an empty DTO. A null return only means an exception happened, with
                // its text in message.
                if (result != null && result.Count > 0)
                {
                    payDTO = result.First();
                }
                return payDTO;
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// 专柜特价
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="branchNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="queryParams"></param>
        public override void GetSpecPriceForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                // The branch parameter is declared VarChar 8, but only four characters are placed
                // in it.
                SqlParameter[] paramAry = new SqlParameter[]{
                        new SqlParameter("@item_no",System.Data.SqlDbType.VarChar,20),
                        new SqlParameter("@branch_no",System.Data.SqlDbType.VarChar,8)};

                paramAry[0].Value = itemNo;
                // A branchNo shorter than four characters throws here, and the catch below throws
                // it again to the caller.
                paramAry[1].Value = branchNo.Substring(0, 4);

                // The database function fn_get_spec_price does the lookup and returns a single
                // scalar.
                List<decimal> specPrice = Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", paramAry);
                // With no row returned, the special price is set to 0 rather than left as it was.
                obj.spec_saleprice = specPrice.Count > 0 ? specPrice[0] : 0;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #endregion
    }
}
