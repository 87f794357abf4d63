/*
 * Copies a tax ticket between its DTO and its entity. Null strings become empty, destroy defaults
 * to 0 and printed_times to 0. Only the entity direction copies item_nos, and only the DTO
 * direction copies destroy_date.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
  using System;
  using System.Data.SqlClient;
  using Newtonsoft.Json.Linq;
  using EVMETOR.ESHOP5.Application.Core;
  using EVMETOR.ESHOP5.Domain.Rpt;
  using EVMETOR.ESHOP5.Entity;
  using EVMETOR.ESHOP5.Infrastructure.Repositories;

  public class RptTaxTicketAppServiceForPos
  {
    /// <summary>
    /// Created in the constructor. Each instance uses its own repository.
    /// </summary>
    private Infrastructure.Repositories.EvmetorRepository rep;
    protected EvmetorRepository Repository
    {
      get { return rep; }
    }

    public RptTaxTicketAppServiceForPos()
    {
      this.rep = new EvmetorRepository();
    }

    /// <summary>
    /// DTO转Entity
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private t_rm_tax_ticket ConvertToEntity(RptTaxTicketMasterDTO entity)
    {
      // A null input gives null, and the object created before the check is discarded.
      t_rm_tax_ticket tax = new t_rm_tax_ticket();
      if (entity == null)
        return null;
      tax.Id = entity.Id;
      tax.branch_no = entity.branch_no ?? string.Empty;
      tax.sale_flow_no = entity.sale_flow_no ?? string.Empty;
      tax.payer = entity.payer ?? string.Empty;
      tax.checker = entity.checker ?? string.Empty;
      tax.saler_addr = entity.saler_addr ?? string.Empty;
      tax.saler_tel = entity.saler_tel ?? string.Empty;
      tax.saler_bank = entity.saler_bank ?? string.Empty;
      tax.saler_account = entity.saler_account ?? string.Empty;
      tax.ticket_category = entity.ticket_category ?? string.Empty;
      tax.amount = entity.amount;
      tax.card_id = entity.card_id ?? string.Empty;
      tax.memo = entity.memo ?? string.Empty;
      tax.ticket_no = entity.ticket_no ?? string.Empty;
      tax.ticket_code = entity.ticket_code ?? string.Empty;
      // The date is copied unchanged, including null.
      tax.oper_date = (entity.oper_date == null) ? (DateTime?)null : entity.oper_date;
      tax.oper_id = entity.oper_id ?? string.Empty;
      tax.sale_man = entity.sale_man ?? string.Empty;
      tax.destroy = entity.destroy ?? "0";
      tax.printed_times = entity.printed_times ?? 0;
      // item_nos is passed through without a null default.
      tax.item_nos = entity.item_nos;
      return tax;
    }

    /// <summary>
    /// Entity转DTO
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private RptTaxTicketMasterDTO ConvertToDTO(t_rm_tax_ticket entity)
    {
      RptTaxTicketMasterDTO tax = new RptTaxTicketMasterDTO();
      if (entity == null)
        return null;

      tax.Id = entity.Id;
      tax.branch_no = entity.branch_no ?? string.Empty;
      tax.sale_flow_no = entity.sale_flow_no ?? string.Empty;
      tax.payer = entity.payer ?? string.Empty;
      tax.checker = entity.checker ?? string.Empty;
      tax.saler_addr = entity.saler_addr ?? string.Empty;
      tax.saler_tel = entity.saler_tel ?? string.Empty;
      tax.saler_bank = entity.saler_bank ?? string.Empty;
      tax.saler_account = entity.saler_account ?? string.Empty;
      tax.ticket_category = entity.ticket_category ?? string.Empty;
      tax.amount = entity.amount;
      tax.card_id = entity.card_id ?? string.Empty;
      tax.memo = entity.memo ?? string.Empty;
      tax.ticket_no = entity.ticket_no ?? string.Empty;
      tax.ticket_code = entity.ticket_code ?? string.Empty;
      tax.oper_date = (entity.oper_date == null) ? (DateTime?)null : entity.oper_date;
      tax.oper_id = entity.oper_id ?? string.Empty;
      tax.sale_man = entity.sale_man ?? string.Empty;
      tax.destroy = entity.destroy ?? "0";
      tax.printed_times = entity.printed_times ?? 0;
      // destroy_date is copied as is, so a ticket that has not been voided keeps its empty value.
      tax.destroy_date = entity.destroy_date;
      return tax;
    }
  }
}
