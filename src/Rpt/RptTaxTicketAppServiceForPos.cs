/*
 * Stores, queries, prints and voids tax tickets through one repository per service instance.
 * SaveTaxTicket validates a whole batch before adding anything and saves once. FindBy and CountBy
 * apply the same condition chain, so a list and its count agree only while the two chains stay
 * identical. UpdatePrint and DestroyTaxTicket change tracked rows in place and persist them with a
 * single Repository.Save. Errors reach callers through the ref err message and a false or null
 * result, except in CountBy, which rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptTaxTicketAppServiceForPos
    {

        private EvmetorRepository rep;
        protected EvmetorRepository Repository { get { return rep; } }

        public RptTaxTicketAppServiceForPos()
        {
            rep = new EvmetorRepository();
        }

        /// <summary>
        /// The batch is all or nothing. Each DTO is converted and checked in turn, and the first
        /// failure returns false with its message before anything is added. Only a fully valid
        /// batch is added and saved in one call.
        /// </summary>
        public bool SaveTaxTicket(List<RptTaxTicketMasterDTO> dtos, ref string err)
        {
            try
            {
                var entities = new List<t_rm_tax_ticket>();
                foreach (RptTaxTicketMasterDTO dto in dtos)
                {
                    var entity = ConvertToEntity(dto);
                    if (entity == null)
                    {
                        err = "数据不足";
                        return false;
                    }
                    // These are forced for every saved ticket, whatever the DTO held.
                    entity.printed_times = 0;//第一次保存时进行清空打印机打印次数
                    entity.destroy = "0";
                    // ConvertToEntity turns null into an empty string, so IsNullOrWhiteSpace
                    // catches both missing and blank values. A missing flow number and a missing
                    // branch give the same message.
                    if (string.IsNullOrWhiteSpace(entity.sale_flow_no))
                    {
                        err = "单据不能为空";
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(entity.branch_no))
                    {
                        err = "单据不能为空";
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(entity.ticket_no))
                    {
                        err = "税票号不能为空";
                        return false;
                    }
                    if (string.IsNullOrWhiteSpace(entity.ticket_code))
                    {
                        err = "税票代码不能为空";
                        return false;
                    }
                    // Each DTO runs one existence query against sale flows and one against
                    // branches, so a batch of n tickets issues 2n lookups.
                    var master = Repository.t_rm_saleflow.Any(p => p.flow_no == entity.sale_flow_no);
                    if (master == false)
                    {
                        err = "单据不存在";
                        return false;
                    }
                    var branch = Repository.t_bd_branch_info.Any(p => p.branch_no == entity.branch_no);
                    if (branch == false)
                    {
                        err = "网点不存在";
                        return false;
                    }
                    // The stored operation time is always the server's current time, not the DTO
                    // value.
                    entity.oper_date = DateTime.Now;
                    entities.Add(entity);
                }
                foreach (var item in entities)
                {
                    Repository.Add(item);
                }
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including in Save, yields a generic message and false. The
                // exception details are not passed on.
                err = "操作失败";
                return false;
            }
        }

        /// <summary>
        /// Filters are optional and combined with AND. A missing key or a blank value is ignored. A
        /// null or empty dictionary returns every ticket. The result is null rather than an empty
        /// list when nothing matches or an error occurs, so callers must check for null.
        /// </summary>
        public IList<RptTaxTicketMasterDTO> FindBy(Dictionary<string, object> dic)
        {
            try
            {
                var tickets = Repository.t_rm_tax_ticket.AsQueryable<t_rm_tax_ticket>();
                //条件处理
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey("beginDT"))
                    {
                        // If the conversion yields no value, the lower bound is skipped.
                        DateTime? beginDT = SIConverter.TryDateTime(dic["beginDT"]);
                        if (beginDT.HasValue)
                            tickets = tickets.Where(p => p.oper_date >= beginDT.Value);
                    }
                    if (dic.ContainsKey("endDT"))
                    {
                        DateTime? endDT = SIConverter.TryDateTime(dic["endDT"]);
                        if (endDT.HasValue)
                        {
                            // Moving the bound one day on and using < makes the end day inclusive.
                            // An end date at midnight on day D keeps tickets up to the end of D.
                            endDT = endDT.Value.AddDays(1);
                            tickets = tickets.Where(p => p.oper_date < endDT.Value);
                        }
                    }
                    if (dic.ContainsKey("flow_no"))
                    {
                        var sale_flow_no = dic["flow_no"].ToString();
                        if (!string.IsNullOrWhiteSpace(sale_flow_no))
                            tickets = tickets.Where(p => p.sale_flow_no.Contains(sale_flow_no));
                    }
                    if (dic.ContainsKey("destroy"))
                    {
                        var destroy = dic["destroy"].ToString();
                        if (!string.IsNullOrWhiteSpace(destroy))
                        {
                            // Value 1 selects only voided tickets. Any other non-blank value
                            // selects tickets whose flag is not 1.
                            if (destroy != "1")//不是查询已经作废
                                tickets = tickets.Where(p => p.destroy != "1");//使用混合查询
                            else
                                tickets = tickets.Where(p => p.destroy == destroy);
                        }
                    }
                    if (dic.ContainsKey("key"))
                    {
                        // Matches the key as a substring of the flow number, ticket code or ticket
                        // number.
                        var key = dic["key"].ToString();
                        if (!string.IsNullOrWhiteSpace(key))
                            tickets = tickets.Where(p => p.sale_flow_no.Contains(key) || p.ticket_code.Contains(key) || p.ticket_no.Contains(key));
                    }
                }
                //获取数据
                var entitys = tickets.ToList<t_rm_tax_ticket>();

                if (entitys != null && entitys.Count > 0)
                {
                    IList<RptTaxTicketMasterDTO> returnList = new List<RptTaxTicketMasterDTO>();
                    // ConvertToDTO returns null only for null input, so every loaded row is
                    // mapped.
                    entitys.ForEach(p =>
                    {
                        var dto = new RptTaxTicketMasterDTO();
                        dto = ConvertToDTO(p);
                        if (dto != null)
                            returnList.Add(dto);
                    });
                    return returnList;
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Must mirror the FindBy filter chain exactly for counts to match the listed rows. Unlike
        /// the other methods, failures propagate to the caller.
        /// </summary>
        public int CountBy(Dictionary<string, object> dic)
        {
            try
            {
                var tickets = Repository.t_rm_tax_ticket.AsQueryable<t_rm_tax_ticket>();

                //条件处理
                if (dic != null && dic.Count > 0)
                {
                    if (dic.ContainsKey("beginDT"))
                    {
                        DateTime? beginDT = SIConverter.TryDateTime(dic["beginDT"]);
                        if (beginDT.HasValue)
                            tickets = tickets.Where(p => p.oper_date >= beginDT.Value);
                    }
                    if (dic.ContainsKey("endDT"))
                    {
                        DateTime? endDT = SIConverter.TryDateTime(dic["endDT"]);
                        if (endDT.HasValue)
                        {
                            endDT = endDT.Value.AddDays(1);
                            tickets = tickets.Where(p => p.oper_date < endDT.Value);
                        }
                    }
                    if (dic.ContainsKey("flow_no"))
                    {
                        var sale_flow_no = dic["flow_no"].ToString();
                        if (!string.IsNullOrWhiteSpace(sale_flow_no))
                            tickets = tickets.Where(p => p.sale_flow_no.Contains(sale_flow_no));
                    }
                    if (dic.ContainsKey("destroy"))
                    {
                        var destroy = dic["destroy"].ToString();
                        if (!string.IsNullOrWhiteSpace(destroy))
                        {
                            if (destroy != "1")//不是查询已经作废
                                tickets = tickets.Where(p => p.destroy != "1");//使用混合查询
                            else
                                tickets = tickets.Where(p => p.destroy == destroy);
                        }
                    }
                    if (dic.ContainsKey("key"))
                    {
                        var key = dic["key"].ToString();
                        if (!string.IsNullOrWhiteSpace(key))
                            tickets = tickets.Where(p => p.sale_flow_no.Contains(key) || p.ticket_code.Contains(key) || p.ticket_no.Contains(key));
                    }
                }
                return tickets.Count();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Every ticket with this code and number is incremented by one, and all changes are saved
        /// together. No match sets err and returns false.
        /// </summary>
        public bool UpdatePrint(string ticket_code, string ticket_no, ref string err)
        {
            try
            {
                var list = Repository.t_rm_tax_ticket.Where(p => p.ticket_code == ticket_code && p.ticket_no == ticket_no).ToList();
                if (list == null || list.Count <= 0)
                {
                    err = "已被更改或者删除";
                    return false;
                }
                foreach (var item in list)
                {
                    item.printed_times += 1;
                }
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = "操作失败";
                return false;
            }
        }

        /// <summary>
        /// Only tickets of this flow that are not yet voided are changed. Each gets flag 1 and the
        /// current time. Calling again for the same flow finds none and returns false with err.
        /// </summary>
        public bool DestroyTaxTicket(string flow_no, ref string err)
        {
            try
            {
                var list = Repository.t_rm_tax_ticket.Where(p => p.sale_flow_no == flow_no && p.destroy != "1").ToList();
                if (list == null || list.Count <= 0)
                {
                    err = "已被更改或者删除";
                    return false;
                }
                foreach (var item in list)
                {
                    item.destroy = "1";
                    item.destroy_date = DateTime.Now;
                }
                Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                err = "操作失败";
                return false;
            }
        }

        #region private methods
        /// <summary>
        /// 转换到Entity
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private t_rm_tax_ticket ConvertToEntity(RptTaxTicketMasterDTO entity)
        {
            // A null DTO gives null. Strings default to empty, destroy to 0 and printed_times to
            // 0. item_nos is copied as is, and destroy_date is not copied.
            var returnEntity = new t_rm_tax_ticket();
            if (entity == null)
                return null;
            returnEntity.Id = entity.Id;
            returnEntity.branch_no = entity.branch_no ?? string.Empty;
            returnEntity.sale_flow_no = entity.sale_flow_no ?? string.Empty;
            returnEntity.payer = entity.payer ?? string.Empty;
            returnEntity.checker = entity.checker ?? string.Empty;
            returnEntity.saler_addr = entity.saler_addr ?? string.Empty;
            returnEntity.saler_tel = entity.saler_tel ?? string.Empty;
            returnEntity.saler_bank = entity.saler_bank ?? string.Empty;
            returnEntity.saler_account = entity.saler_account ?? string.Empty;
            returnEntity.ticket_category = entity.ticket_category ?? string.Empty;
            returnEntity.amount = entity.amount;
            returnEntity.card_id = entity.card_id ?? string.Empty;
            returnEntity.memo = entity.memo ?? string.Empty;
            returnEntity.ticket_no = entity.ticket_no ?? string.Empty;
            returnEntity.ticket_code = entity.ticket_code ?? string.Empty;
            returnEntity.oper_date = entity.oper_date ?? default(DateTime?);
            returnEntity.oper_id = entity.oper_id ?? string.Empty;
            returnEntity.sale_man = entity.sale_man ?? string.Empty;
            returnEntity.destroy = entity.destroy ?? "0";
            returnEntity.printed_times = entity.printed_times ?? 0;
            returnEntity.item_nos = entity.item_nos;
            return returnEntity;
        }
        /// <summary>
        /// 转换到DTO
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private RptTaxTicketMasterDTO ConvertToDTO(t_rm_tax_ticket entity)
        {
            // Mirrors ConvertToEntity, but copies destroy_date and leaves item_nos unset.
            var dto = new RptTaxTicketMasterDTO();
            if (entity == null)
                return null;
            dto.Id = entity.Id;
            dto.branch_no = entity.branch_no ?? string.Empty;
            dto.sale_flow_no = entity.sale_flow_no ?? string.Empty;
            dto.payer = entity.payer ?? string.Empty;
            dto.checker = entity.checker ?? string.Empty;
            dto.saler_addr = entity.saler_addr ?? string.Empty;
            dto.saler_tel = entity.saler_tel ?? string.Empty;
            dto.saler_bank = entity.saler_bank ?? string.Empty;
            dto.saler_account = entity.saler_account ?? string.Empty;
            dto.ticket_category = entity.ticket_category ?? string.Empty;
            dto.amount = entity.amount;
            dto.card_id = entity.card_id ?? string.Empty;
            dto.memo = entity.memo ?? string.Empty;
            dto.ticket_no = entity.ticket_no ?? string.Empty;
            dto.ticket_code = entity.ticket_code ?? string.Empty;
            dto.oper_date = entity.oper_date ?? default(DateTime?);
            dto.oper_id = entity.oper_id ?? string.Empty;
            dto.sale_man = entity.sale_man ?? string.Empty;
            dto.destroy = entity.destroy ?? "0";
            dto.printed_times = entity.printed_times ?? 0;
            dto.destroy_date = entity.destroy_date;
            return dto;
        }
        #endregion
    }
}
