/*
 * Builds the detail DTOs for the tourist payment sheet. It joins each detail row to its master
 * sheet and to the record sheet named in other2, then adds the names of that record's guides as
 * one display string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Fim;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 游客实付数据
    /// </summary>
    public partial class TEAppService : BaseSheetAppService<TEMasterDTO, TEDetailDTO, TEOrderDTO, t_fm_recpay_master, t_fm_recpay_detail>
    {
        #region 私有方法
        /// <summary>
        /// 根据detail数据转换为相应的DTO
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected override List<TEDetailDTO> GetDetailDTO(IQueryable<t_fm_recpay_detail> details)
        {
            // Inner joins drop any detail row without a matching master or record sheet. The
            // nested guide-name query runs per record inside the same query, which runs once at
            // ToList.
            var dto = (from p in details
                       join m in Repository.t_fm_recpay_master on p.sheet_no equals m.sheet_no
                       join s in Repository.t_rm_record_sheet on p.other2 equals s.record_no
                       select new TEDetailDTO
                       {
                           // Null amounts become 0. should_amt and sheet_amt both take sheet_amt.
                           // not_amt is num1 minus num2, so num1 100 and num2 30 give 70.
                           row_id = p.row_id ?? 0,
                           voucher_no = p.voucher_no,
                           sheet_amt_native = p.sheet_amt_native,
                           sheet_no = p.sheet_no,
                           chr_selected = p.chr_selected,
                           other_amt = p.other_amt ?? 0,
                           branch_no = p.branch_no,
                           should_amt = p.sheet_amt ?? 0,
                           already_amt = p.num2 ?? 0,
                           extract_amt = p.num1 ?? 0,
                           not_amt = (p.num1 ?? 0) - (p.num2 ?? 0),
                           discount = p.discount ?? 0,
                           sheet_amt = p.sheet_amt ?? 0,
                           acc_date = m.oper_date,
                           memo = p.other1 ?? "",
                           review_date = s.recept_date.ToString(),
                           record_no = p.other2,
                           reception_no = p.other3,
                           person_num = s.person_num.ToString(),
                           guide_names = (from sg in (from e1 in Repository.t_rm_record_sheet_guide where e1.record_no == s.record_no select e1.guide_no)
                                          join sg1 in Repository.t_bd_travel_guide on sg equals sg1.guide_no
                                          select sg1.guide_name).ToList()
                       }).ToList();
            // This joining runs in memory after ToList, because LINQ to Entities cannot turn
            // string.Join into SQL.
            foreach (var d in dto)
            {
                // Two guides A and B give "A、B", and a record with no guides gives an empty
                // string.
                d.guide_name = string.Join("、",d.guide_names);
            }
            return dto;
        }
        #endregion
    }
}
