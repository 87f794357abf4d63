using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商进价调整类单据应用服务基类: a business sheet whose item DTO is PFItemDTO and whose
    /// lines are built and read with the isSub overloads (是否包含子商品), which the base
    /// signatures hand on to with isSub set.
    /// </summary>
    public abstract class PFBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TMaster, TDetail>
        : BaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, PFItemDTO, TMaster, TDetail>
        where TMasterDTO : BaseBusinessMasterDTO
        where TDetailDTO : BaseBusinessDetailDTO, new()
        where TMaster : BaseBusinessMaster, new()
        where TDetail : BaseBusinessDetail
    {
        protected PFBusinessAppService(BaseBusinessValidator<TMaster, TDetail> busVal)
            : base(busVal)
        {
        }

        /// <summary>由明细DTO创建明细</summary>
        /// <param name="isSub">是否包含子商品</param>
        protected abstract TDetail CreateDetail(string sheetNo, TDetailDTO dto, bool isSub = true);

        protected override TDetail CreateDetail(string sheetNo, TDetailDTO dto)
        {
            return CreateDetail(sheetNo, dto, true);
        }

        /// <summary>单据的明细; isSub (是否包含子商品) makes no difference to these lines.</summary>
        public virtual List<TDetail> GetDetailBySheetNo(string sheetNo, bool isSub)
        {
            return GetDetailBySheetNo(sheetNo);
        }

        /// <summary>明细到明细DTO</summary>
        /// <param name="isSub">是否包含子商品</param>
        protected abstract List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details, bool isSub = true);

        protected override List<TDetailDTO> GetDetailDTO(IQueryable<TDetail> details)
        {
            return GetDetailDTO(details, true);
        }
    }
}
