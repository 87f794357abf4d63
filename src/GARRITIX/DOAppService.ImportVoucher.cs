/*
 * Loads the detail lines of a source voucher and turns them into DO detail DTOs for import.
 * ImportVoucherOrderDetails checks its arguments and filters on sheet_no. It then picks the store
 * detail table (t_im_sheet_detail) or the purchase detail table (t_pm_sheet_detail) from the sheet
 * type and, for DY, the voucher prefix. It runs a paged repository query keyed on row_id and hands
 * the rows to the matching ConvertVoucher2DetailDTO overload. Import filtering reuses the base
 * filter built from the same query parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Timers;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    using Common = EVMETOR.ESHOP5.Common;
    public partial class DOAppService





    {
        /// <summary>
        /// 流通中心出入库配置
        /// </summary>
        public bool GarritixInOut { get { return System.Configuration.ConfigurationManager.AppSettings["GarritixInOut"].Equals("true"); } }
        #region 生成商品的价格信息
        #endregion

        /// <summary>
        /// Import filtering gets exactly the expressions CreateBaseWhereExpr builds from the same
        /// parameter dictionary, so changing the base filter changes import filtering too.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return this.CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Both paging values are optional; total always receives a value, from the repository
        /// query or zero for an unknown sheet type.
        /// </summary>
        public List<DODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            if (string.IsNullOrEmpty(voucherNo))
            {
                throw new ArgumentNullException("voucherNo");
            }
            if (string.IsNullOrEmpty(sheetType))
            {
                throw new ArgumentNullException("sheetType");
            }
            // A page index of zero is accepted, but a page size must be at least one; null skips
            // either check.
            if (pageIndex.HasValue && (pageIndex < 0))
            {
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Common.Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && (pageSize <= 0))
            {
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Common.Message.ArgOutOfRange, ">0"));
            }
            // The caller always gets a non-null list, empty when nothing matches.
            List<DODetailDTO> voucherDetailDtos = new List<DODetailDTO>();
            switch (sheetType)
            {
                case "DY":
                    #region 配送订单
                    // DY vouchers split on their first two characters: "AP1001" reads
                    // t_im_sheet_detail, while "DY1001" reads t_pm_sheet_detail.
                    if (voucherNo.Substring(0, 2) == "AP")
                    {
                        #region 自营门店订货单转DO
                        List<Expression<Func<t_im_sheet_detail, bool>>> whereClause = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                        whereClause.Add(d => d.sheet_no == voucherNo);
                        // The only filter is the exact voucher number; the call also passes row_id
                        // as the ordering key and the paging values, and fills total.
                        IQueryable<t_im_sheet_detail> imDetails = Repository.Query<t_im_sheet_detail, decimal?>(whereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                        List<DODetailDTO> dtoDetails = ConvertVoucher2DetailDTO(imDetails);
                        // The null check guards against the converter returning null, so an empty
                        // or missing conversion still yields the empty list.
                        if (dtoDetails != null && dtoDetails.Count > 0)
                        {
                            voucherDetailDtos .AddRange(dtoDetails);
                        }
                        return voucherDetailDtos;
                        #endregion
                    }
                    else
                    {
                        #region 供应商预配送配送单转DO
                        List<Expression<Func<t_pm_sheet_detail, bool>>> dyWhereClause = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                        dyWhereClause.Add(d => d.sheet_no == voucherNo);
                         IQueryable<t_pm_sheet_detail> dyEntities = Repository.Query<t_pm_sheet_detail, decimal?>(dyWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                        List<DODetailDTO>  dyDtoDetails = ConvertVoucher2DetailDTO(dyEntities);
                        if (dyDtoDetails != null && dyDtoDetails.Count > 0)
                        {
                            voucherDetailDtos.AddRange(dyDtoDetails);
                        }
                        return voucherDetailDtos;
                        #endregion
                    }
                    #endregion
                // Receiving sheets read the same purchase detail table as non-AP DY vouchers.
                case "PI":
                    #region 采购收货单
                    List<Expression<Func<t_pm_sheet_detail, bool>>> piWhereClause = new List<Expression<Func<t_pm_sheet_detail, bool>>>();
                    piWhereClause.Add(d => d.sheet_no == voucherNo);
                     IQueryable<t_pm_sheet_detail> piEntities = Repository.Query<t_pm_sheet_detail, decimal?>(piWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                    List<DODetailDTO> piDtoDetails = ConvertVoucher2DetailDTO(piEntities);
                    if (piDtoDetails != null && piDtoDetails.Count > 0)
                    {
                        voucherDetailDtos.AddRange(piDtoDetails);
                    }
                    return voucherDetailDtos;
                #endregion
                // Distribution sheets read the same store detail table as AP vouchers.
                case "MD":
                    #region 铺货单
                    List<Expression<Func<t_im_sheet_detail, bool>>> mdWhereClause = new List<Expression<Func<t_im_sheet_detail, bool>>>();
                    mdWhereClause.Add(d => d.sheet_no == voucherNo);
                     IQueryable<t_im_sheet_detail> mdEntities = Repository.Query<t_im_sheet_detail, decimal?>(mdWhereClause, d => d.row_id, true, pageIndex, pageSize, out total);

                    List<DODetailDTO> mdDtoDetails = ConvertVoucher2DetailDTO(mdEntities);
                    if (mdDtoDetails != null && mdDtoDetails.Count > 0)
                    {
                        voucherDetailDtos.AddRange(mdDtoDetails);
                    }
                    return voucherDetailDtos;
                    #endregion
                // Any other sheet type runs no query; total must still be assigned because it is
                // an out parameter.
                default:
                    total = 0;
                    return voucherDetailDtos;
            }
        }        
    }
}
