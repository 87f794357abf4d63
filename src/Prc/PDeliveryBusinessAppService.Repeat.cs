/*
 * Binds the generic base business service to a concrete sheet detail type, TDetail, for purchase
 * and requisition sheets. Subclasses implement the detail lookup, detail creation and DTO mapping
 * that take isSub. The base-class overloads without isSub are overridden here to return fresh
 * empty objects. Deleting a sheet's details is done with a SQL DELETE on t_pd_sheet_detail,
 * filtered by sheet number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// 采购,要货单业务类
    /// </summary>
    public abstract class PDeliveryBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail> :
        BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, PDeliveryItemDTO, TMaster, BaseBusinessDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseSheetDetail
    {
        /// <summary>
        /// 根据单号查询表身
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="isSub">是否包子商品</param>
        /// <returns></returns>
        public abstract List<TDetail> GetDetailBySheetNo(string sheetNo,bool isSub=true);

        /// <summary>
        /// Returns a new empty list for any sheetNo, so callers using the base signature get no
        /// details. Real lookups go through the abstract isSub overload above.
        /// </summary>
        public override List<BaseBusinessDetail> GetDetailBySheetNo(string sheetNo)
        {
            return new List<BaseBusinessDetail>();
        }

        /// <summary>
        /// 由表身DTO创建表身
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <param name="isSub">是否包子商品</param>
        /// <returns></returns>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto, bool isSub=true);

        /// <summary>
        /// Returns a blank BaseBusinessDetail and takes no value from sheetNo or dto.
        /// </summary>
        protected override BaseBusinessDetail CreateDetail(string sheetNo, TDetailDTO dto)
        {
            return new BaseBusinessDetail();
        }

        /// <summary>
        /// 将表身list封装成表身DTO list
        /// </summary>
        /// <param name="details"></param>
        /// <param name="isSub">是否包子商品</param>
        /// <returns></returns>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, bool isSub = true);
        /// <summary>
        /// Ignores the query and yields an empty DTO list. Actual details are mapped by the
        /// abstract IQueryable&lt;TDetail&gt; overload.
        /// </summary>
        protected override List<TDetailDTO> GetDetailDTO(IQueryable<BaseBusinessDetail> details)
        {
            return new List<TDetailDTO>();
        }

        /// <summary>
        /// Builds the statement that removes every detail row of one sheet. The sheet number is
        /// embedded as a quoted literal, not passed as a parameter.
        /// </summary>
        protected override string GetDeleteDetailSql(string sheetNo)
        {
            string table = "t_pd_sheet_detail";
            // Doubles single quotes so the value stays inside the SQL literal, e.g. PD0'1 becomes
            // PD0''1. A null sheetNo stays null, and string.Format renders null as empty, giving
            // sheet_no=''.
            string safeSheetNo = sheetNo == null ? null : sheetNo.Replace("'", "''");
            string sql = string.Format("DELETE FROM {0} WHERE sheet_no='{1}'", table, safeSheetNo);
            return sql;
        }
    }
}
