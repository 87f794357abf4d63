/*
 * Defines the delivery service base for purchase and requisition sheets. Its constructor hands a
 * PDeliveryBusinessValidator for TMaster and TDetail to the base service. Detail lookup, creation
 * and DTO mapping that take isSub are left to subclasses, and the base-class detail methods are
 * answered with empty results. Details are deleted by a SQL DELETE on t_pd_sheet_detail, filtered
 * by sheet number.
 */
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// The base class is closed over BaseBusinessDetail and PDeliveryItemDTO, while subclasses work
    /// with TDetail through the isSub overloads declared in this class.
    /// </summary>
    public abstract class PDeliveryBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, PDeliveryItemDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// 根据单据编号，获取明细
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns></returns>
        public abstract List<TDetail> GetDetailBySheetNo(string sheetNo, bool isSub = true);

        /// <summary>
        /// 创建明细对象
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto, bool isSub = true);

        /// <summary>
        /// Maps queried TDetail rows to TDetailDTO. isSub defaults to true, as in the other two
        /// abstract members.
        /// </summary>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, bool isSub = true);

        /// <summary>
        /// The validator is typed on TMaster and TDetail, so validation sees the concrete detail
        /// type rather than BaseBusinessDetail.
        /// </summary>
        public PDeliveryBusinessAppService(PDeliveryBusinessValidator<TMaster, TDetail> busVal) : base(busVal) { }

        /// <summary>
        /// 根据单据编号，获取明细
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns></returns>
        public override List<BaseBusinessDetail> GetDetailBySheetNo(string sheetNo)
        {
            // A new empty list is returned for any sheetNo.
            return new List<BaseBusinessDetail>();
        }

        /// <summary>
        /// 创建明细对象：警告，该函数为枯槁的空壳函数，不应被调用。
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override BaseBusinessDetail CreateDetail(string sheetNo, TDetailDTO dto)
        {
            return new BaseBusinessDetail();
        }

        /// <summary>
        /// Returns an empty list without enumerating the details argument.
        /// </summary>
        protected override List<TDetailDTO> GetDetailDTO(IQueryable<BaseBusinessDetail> details)
        {
            return new List<TDetailDTO>();
        }

        protected override string GetDeleteDetailSql(string sheetNo)
        {
            string tablename = "t_pd_sheet_detail";
            // A null sheetNo becomes an empty string before quotes are doubled, giving
            // sheet_no=''. A'1 becomes A''1 inside the literal.
            var sql = string.Format("DELETE FROM {0} WHERE sheet_no='{1}'", tablename, (sheetNo ?? string.Empty).Replace("'", "''"));
            return sql;
        }
    }
}
