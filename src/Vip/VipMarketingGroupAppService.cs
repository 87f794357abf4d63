/*
 * Serves VIP marketing groups: it looks up filter items and salesmen, runs four group actions
 * through pr_vip_marketing_group_vip_fetch, and inserts, reads, modifies and deletes a group's
 * master row, its filter detail rows and its stored VIP count. Each action overwrites the
 * request's area setting, binds named parameters and executes under a read-uncommitted
 * transaction, with @flag choosing the action. Insert, Modify and Delete each throw on null data,
 * do their writes in one transaction, run a validation hook first, and turn caught exceptions into
 * the error string. Detail and count rows point at the master's flow_id through group_no, so
 * Insert saves the master before building details. QueryEntity turns stored code lists into
 * readable name[code] text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipMarketingGroupAppService : BaseInfoAppService<VipMarketingGroupDTO, VipMarketingGroupDetailDTO, t_vip_marketing_group_master>
    {
        /// <summary>
        /// Each group action reads the vip_manage_by_area setting through this service and copies
        /// it into its request.
        /// </summary>
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Creates the concrete domain services directly; no instances can be injected.
        /// </summary>
        public VipMarketingGroupAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
            this._sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Returns every filter definition row, with no filter and no ordering applied, renaming
        /// filter_no to item_no. That item_no is the code stored back as a detail's filter_no and
        /// tested against fixed code lists in QueryEntity.
        /// </summary>
        public List<VipMarketingGroupItemsDTO> FetchMarketingGroupItems()
        {
            List<VipMarketingGroupItemsDTO> lstReturn = new List<VipMarketingGroupItemsDTO>();

            var query = from e in this.Repository.t_vip_marketing_group_items
                        select new VipMarketingGroupItemsDTO
                        {
                            item_no = e.filter_no,
                            item_name = e.filter_name,
                            english_name = e.english_name,
                            brief_desc = e.brief_desc,
                            category = e.category,
                            sequence = e.sequence,
                            memo = e.memo
                        };

            lstReturn = query.ToList();

            return lstReturn;
        }

        public bool Recalculate(VipMarketingGroupVipsFetchRequest request)
        {
            bool returnBool = false;

            // The system setting replaces whatever the caller put in this field, and the new value
            // remains on the caller's request.
            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);

            StringBuilder sb = new StringBuilder();

            // Named assignments bind each procedure argument by name, so the order of lstSqlParams
            // does not matter. Every name appended here must have a parameter below.
            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");

            List<System.Data.SqlClient.SqlParameter> lstSqlParams = new List<System.Data.SqlClient.SqlParameter>();
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            // Flag "1" tells this call apart from PasteLabel ("2"), SendSMS ("3") and
            // AllocationSaleman ("4").
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@flag", "1"));

            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            // ReadUncommitted lets the procedure read other transactions' uncommitted rows. The
            // commit follows only once all rows are in memory.
            using (var DbContextTransaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = this.Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sb.ToString(), lstSqlParams.ToArray());
                    // SqlQuery is lazy. ToList runs the procedure here, inside the transaction,
                    // instead of on first enumeration.
                    vips = query.ToList();
                    DbContextTransaction.Commit();
                    returnBool = true;
                }
                catch (Exception ex)
                {
                    returnBool = false;
                    DbContextTransaction.Rollback();
                    throw ex;
                }
            }

            // This runs after the transaction has been disposed, so UpdateVipCount saves the count
            // on its own. An empty result stores a count of 0.
            this.UpdateVipCount(request, vips);

            return returnBool;
        }

        public bool PasteLabel(VipMarketingGroupPasteLabelRequest request)
        {
            bool returnBool = false;

            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);

            StringBuilder sb = new StringBuilder();

            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");
            sb.Append(" ,@tag_ids=@tag_ids");

            List<System.Data.SqlClient.SqlParameter> lstSqlParams = new List<System.Data.SqlClient.SqlParameter>();
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@flag", "2"));
            // Tag ids are comma-joined, so tags 5 and 9 give "5,9". An empty list sends "", and a
            // null labels list throws in Select before the transaction starts.
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@tag_ids", string.Join(",", request.labels.Select(x => x.tag_id))));

            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var DbContextTransaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    this.Repository.Database.ExecuteSqlCommand(sb.ToString(), lstSqlParams.ToArray());
                    DbContextTransaction.Commit();
                    returnBool = true;
                }
                catch (Exception ex)
                {
                    returnBool = false;
                    DbContextTransaction.Rollback();
                    throw ex;
                }
            }

            return returnBool;
        }

        public bool SendSMS(VipMarketingGroupSendSMSRequest request, out string msg)
        {
            bool returnBool = false;

            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);

            StringBuilder sb = new StringBuilder();

            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");

            List<System.Data.SqlClient.SqlParameter> lstSqlParams = new List<System.Data.SqlClient.SqlParameter>();
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@flag", "3"));

            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var DbContextTransaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    var query = this.Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(sb.ToString(), lstSqlParams.ToArray());
                    vips = query.ToList();
                    // Committing here, before sending, keeps the SMS call outside the transaction,
                    // so a send failure cannot undo the query.
                    DbContextTransaction.Commit();
                }
                catch (Exception ex)
                {
                    returnBool = false;
                    DbContextTransaction.Rollback();
                    throw ex;
                }
            }

            msg = this.SendMessageForVips(request, vips);

            // A null msg (no rows fetched) or an empty msg (Send reported nothing) gives true; any
            // error text gives false and is passed out to the caller.
            returnBool = string.IsNullOrEmpty(msg);

            return returnBool;
        }

        /// <summary>
        /// Packs the request's title, content, loan and operator together with one recipient per
        /// row into a single SMSInfo and sends it in one call. A null or empty list returns null
        /// without creating the service; otherwise it returns the error text Send wrote.
        /// </summary>
        private string SendMessageForVips(VipMarketingGroupSendSMSRequest request, List<VipMarketingGroupVipsFetchResponse> response)
        {
            if (response == null || response.Count == 0) return null;

            string msg = string.Empty;

            ISMS service = new SMSAppService();

            SMSInfo smsInfo = new SMSInfo();
            smsInfo.Title = request.title;
            smsInfo.Content = request.content;
            smsInfo.Loan = request.loan;
            smsInfo.OperId = request.oper_id;

            smsInfo.Vips = new List<SMSVipInfo>();

            // Each row becomes exactly one recipient, keeping its mobile, card id and name as
            // given.
            response.ForEach(x =>
            {
                smsInfo.Vips.Add(new SMSVipInfo() { Mobile = x.mobile, CardId = x.card_id, VipName = x.vip_name });
            });

            service.Send(smsInfo, out msg);

            return msg;
        }

        /// <summary>
        /// Upserts the group's count row with the number of fetched rows and the current time; for
        /// example, 120 rows store vip_count 120. SingleOrDefault throws if more than one row
        /// shares the group_no, so there must be at most one count row per group.
        /// </summary>
        private void UpdateVipCount(VipMarketingGroupVipsFetchRequest request
            , List<VipMarketingGroupVipsFetchResponse> response)
        {
            var query = from c in this.Repository.t_vip_marketing_group_vip
                        where c.group_no == request.group_no
                        select c;

            var marketingGroupVip = query.SingleOrDefault();

            // The first recalculation of a group inserts its count row. Later ones overwrite
            // vip_count and task_date on the existing row.
            if (marketingGroupVip == null)
            {
                marketingGroupVip = new t_vip_marketing_group_vip();

                marketingGroupVip.group_no = request.group_no;
                marketingGroupVip.task_date = DateTime.Now;
                marketingGroupVip.vip_count = response.Count();

                this.Repository.Add(marketingGroupVip);
            }
            else
            {
                marketingGroupVip.vip_count = response.Count();
                marketingGroupVip.task_date = DateTime.Now;

                this.Repository.Update(marketingGroupVip);
            }

            this.Repository.Save();
            this.Repository.SaveChanges();
        }

        /// <summary>
        /// Returns one page of salesmen whose sale_status is not "1", optionally matching the
        /// trimmed query against sale_id or sale_name, each with a branch name. query must not be
        /// null because Trim is called on it; a blank query adds no text filter. total is filled by
        /// Repository.Query.
        /// </summary>
        public List<VipAllocationSalesmanDTO> QuerySaleMans(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_rm_saleman, bool>>> lstWheres = new List<Expression<Func<t_rm_saleman, bool>>>();

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The query is trimmed inside the expression as well, so leading and trailing
                // spaces never take part in the match.
                lstWheres.Add(e => e.sale_id.Contains(query.Trim()) || e.sale_name.Contains(query.Trim()));
            }

            lstWheres.Add(e => e.sale_status != "1");

            var queryEntities = this.Repository
                .Query<t_rm_saleman, string>(
                    lstWheres
                    , e => e.sale_id
                    , true
                    , pageIndex
                    , pageSize
                    , out total);

            // This is a left join on branch_no, so a salesman without a matching branch still
            // appears with a null branch_name. The exception is branch_no "ALL" in any case, which
            // gets the fixed all-branches label instead.
            var query1 = from e in queryEntities
                         from b in this.Repository.t_bd_branch_info.Where(b => b.branch_no == e.branch_no).DefaultIfEmpty()
                         select new VipAllocationSalesmanDTO
                         {
                             sale_id = e.sale_id,
                             sale_name = e.sale_name.Trim(),
                             branch_no = e.branch_no.Trim(),
                             branch_name = "ALL".Equals(e.branch_no, StringComparison.CurrentCultureIgnoreCase) ? "所有分店" : b.branch_name
                         };

            return query1.ToList();
        }

        public bool AllocationSaleman(VipMarketingGroupAllocationSalemanRequest request)
        {
            bool returnBool = false;

            request.is_vip_manage_by_area = this._sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true);

            StringBuilder sb = new StringBuilder();

            sb.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sb.Append("  @group_no=@group_no");
            sb.Append(" ,@login_branch_no=@login_branch_no");
            sb.Append(" ,@is_area_login=@is_area_login");
            sb.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sb.Append(" ,@current_branch_trade_type=@current_branch_trade_type");
            sb.Append(" ,@is_vip_only=@is_vip_only");
            sb.Append(" ,@sale_flag=@sale_flag");
            sb.Append(" ,@sale_id=@sale_id");
            sb.Append(" ,@oper_id=@oper_id");
            sb.Append(" ,@flag=@flag");
            sb.Append(" ,@new_sale_id=@new_sale_id");

            List<System.Data.SqlClient.SqlParameter> lstSqlParams = new List<System.Data.SqlClient.SqlParameter>();
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@group_no", request.group_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@login_branch_no", request.login_branch_no));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_area_login", request.is_area_login));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_manage_by_area", request.is_vip_manage_by_area));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@current_branch_trade_type", request.current_branch_trade_type));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@is_vip_only", request.is_vip_only));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_flag", request.sale_flag));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@sale_id", request.sale_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@oper_id", request.oper_id));
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@flag", "4"));
            // request.new_sale_id is passed through string.Join with a comma separator, so the
            // procedure receives it as text.
            lstSqlParams.Add(new System.Data.SqlClient.SqlParameter("@new_sale_id", string.Join(",", request.new_sale_id)));

            List<VipMarketingGroupVipsFetchResponse> vips = new List<VipMarketingGroupVipsFetchResponse>();
            using (var DbContextTransaction = this.Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    this.Repository.Database.ExecuteSqlCommand(sb.ToString(), lstSqlParams.ToArray());

                    DbContextTransaction.Commit();

                    returnBool = true;
                }
                catch (Exception ex)
                {
                    returnBool = false;
                    DbContextTransaction.Rollback();
                    throw ex;
                }
            }

            return returnBool;
        }

        /// <summary>
        /// Stamps the operator and the current time. Insert calls this after CreateNewMaster, so
        /// these values are the ones validated and saved.
        /// </summary>
        protected override void BeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        /// <summary>
        /// Modify calls this after CreateUpdateMaster, so these stamps override the modify fields
        /// copied from the DTO.
        /// </summary>
        protected override void BeforeModify(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName)
        {
            entity.modify_id = operId;
            entity.modify_date = DateTime.Now;
        }

        /// <summary>
        /// Builds the full detail DTO for the first master matching all the filters: its fields,
        /// its stored VIP count, and each filter row with a readable name_value_list. The filters
        /// are expected to match a master, because its fields are read directly below.
        /// </summary>
        public override VipMarketingGroupDetailDTO QueryEntity(List<Expression<Func<t_vip_marketing_group_master, bool>>> lstWhere)
        {
            VipMarketingGroupDetailDTO returnDTO = new VipMarketingGroupDetailDTO();

            VipMarketingGroupDTO masterDTO = new VipMarketingGroupDTO();
            t_vip_marketing_group_master master = null;
            List<VipMarketingGroupFiltersDTO> lstDetailDTO = new List<VipMarketingGroupFiltersDTO>();

            List<Expression<Func<t_vip_marketing_group_master, bool>>> lstFilters = lstWhere.Where(e => e != null).ToList();

            IQueryable<t_vip_marketing_group_master> queryEntities = this.Repository.t_vip_marketing_group_master.Select(i => i);

            // Each filter is chained with Where, so a master must satisfy all of them. With no
            // filters any master may come back, since no ordering is applied.
            if (lstWhere != null && lstWhere.Count > 0) 
            {
                foreach (Expression<Func<t_vip_marketing_group_master, bool>> lstWhereItem in lstWhere)
                {
                    queryEntities = queryEntities.Where(lstWhereItem);
                }
            }

            master = queryEntities.FirstOrDefault();
            
            masterDTO.flow_id = master.flow_id;
            masterDTO.group_name = master.group_name;
            masterDTO.brief_desc = master.brief_desc;
            masterDTO.english_name = master.english_name;
            masterDTO.group_type = master.group_type;
            masterDTO.modify_date = master.modify_date;
            masterDTO.modify_id = master.modify_id;

            // vip_count keeps its default when Recalculate has never stored a count for this
            // group. SingleOrDefault throws if the group has more than one count row.
            var query = this.Repository.t_vip_marketing_group_vip.Where(c => c.group_no == masterDTO.flow_id).SingleOrDefault();

            if (query != null)
            {
                masterDTO.vip_count = query.vip_count;
            }

            IQueryable<t_vip_marketing_group_detail> qDetail = this.Repository.t_vip_marketing_group_detail.Where(c => c.group_no == master.flow_id);

            lstDetailDTO = qDetail.Select(i => new VipMarketingGroupFiltersDTO
            {
                flow_id = i.flow_id,
                group_no = i.group_no,
                item_no = i.filter_no,
                value_text_from = i.value_text_from,
                value_text_to = i.value_text_to,
                value_num_from = i.value_num_from,
                value_num_to = i.value_num_to,
                value_amt_from = i.value_amt_from,
                value_amt_to = i.value_amt_to,
                value_list = i.value_list,
                type = i.type,
            }).ToList();

            if (lstDetailDTO != null && lstDetailDTO.Count > 0)
            {
                // These code sets choose which lookup table resolves a semicolon-separated
                // value_list. A code in none of them, other than "0002" and "0013", leaves
                // name_value_list unset.
                string[] arrBranch = { "0010", "0016", "0017" };
                string[] arrItem = { "0020", "0023" };
                string[] arrClass = { "0021", "0024" };
                string[] arrBrand = { "0022", "0025", "0029" };

                foreach (var detail in lstDetailDTO)
                {
                    // A filter with an empty value_list has nothing to resolve and keeps
                    // name_value_list null.
                    if (!string.IsNullOrEmpty(detail.value_list))
                    {
                        // Under "0002" and "0013", value_list holds a single code rather than a
                        // list. The whole value is looked up as a VIP type id or a sale id, and
                        // the first trimmed name is used, or null if none is found.
                        if ("0002".Equals(detail.item_no))
                        {
                            detail.name_value_list = this.Repository.t_rm_vip_type.Where(b => b.type_id.Equals(detail.value_list)).Select(b => b.type_name.Trim()).FirstOrDefault();
                        }
                        else if ("0013".Equals(detail.item_no))
                        {
                            detail.name_value_list = this.Repository.t_rm_saleman.Where(b => b.sale_id.Equals(detail.value_list)).Select(b => b.sale_name.Trim()).FirstOrDefault();
                        }
                        else
                        {
                            // Other lists are split on ';', so "B01;B02" becomes two codes that
                            // are resolved in one query.
                            string[] arr = detail.value_list.Split(';');

                            if (arrBranch.Contains(detail.item_no))
                            {
                                // Matches are formatted as name[code] and joined with ';':
                                // branches B01 "East" and B02 "West" give "East[B01];West[B02]".
                                // The order follows the rows returned, not value_list, and codes
                                // with no row are dropped. When nothing matches, DefaultIfEmpty
                                // yields a single null, so Aggregate returns null.
                                detail.name_value_list = this.Repository.t_bd_branch_info.Where(b => arr.Contains(b.branch_no))
                                    .Select(b => new { b.branch_no, b.branch_name })
                                    .ToList()
                                    .Select(x => string.Format("{0}[{1}]", x.branch_name.Trim(), x.branch_no.Trim()))
                                    .DefaultIfEmpty()
                                    .Aggregate((x, y) => string.Format("{0};{1}", x, y));
                            }
                            else if (arrItem.Contains(detail.item_no))
                            {
                                detail.name_value_list = this.Repository.t_bd_item_info.Where(b => arr.Contains(b.item_no))
                                    .Select(b => new { b.item_no, b.item_name })
                                    .ToList()
                                    .Select(x => string.Format("{0}[{1}]", x.item_name.Trim(), x.item_no.Trim()))
                                    .DefaultIfEmpty()
                                    .Aggregate((x, y) => string.Format("{0};{1}", x, y));
                            }
                            else if (arrClass.Contains(detail.item_no))
                            {
                                detail.name_value_list = this.Repository.t_bd_item_cls.Where(b => arr.Contains(b.item_clsno))
                                    .Select(b => new { b.item_clsno, b.item_clsname })
                                    .ToList()
                                    .Select(x => string.Format("{0}[{1}]", x.item_clsname.Trim(), x.item_clsno.Trim()))
                                    .DefaultIfEmpty()
                                    .Aggregate((x, y) => string.Format("{0};{1}", x, y));
                            }
                            else if (arrBrand.Contains(detail.item_no))
                            {
                                detail.name_value_list = this.Repository.t_bd_item_brand.Where(b => arr.Contains(b.item_brand))
                                    .Select(b => new { b.item_brand, b.item_brandname })
                                    .ToList()
                                    .Select(x => string.Format("{0}[{1}]", x.item_brandname.Trim(), x.item_brand.Trim()))
                                    .DefaultIfEmpty()
                                    .Aggregate((x, y) => string.Format("{0};{1}", x, y));
                            }
                        }
                    }
                }
            }

            returnDTO.master = masterDTO;
            returnDTO.details = lstDetailDTO;

            return returnDTO;
        }

        protected override bool IsAscOrderBy()
        {
            return false;
        }

        /// <summary>
        /// The default sort is modify_date, then flow_id, in the direction IsAscOrderBy reports to
        /// the base class.
        /// </summary>
        protected override Expression<Func<VipMarketingGroupDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => new { t.modify_date, t.flow_id };
        }

        /// <summary>
        /// Rejects a new master whose group_name is already stored, putting the duplicate name in
        /// message and returning false. Otherwise it returns the base class's validation result.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            var query = from c in this.Repository.t_vip_marketing_group_master where c.group_name == entity.group_name select c;
            var groupMaster = query.FirstOrDefault();
            if (groupMaster != null)
            {
                message = string.Format("已经存在群体名称【{0}】！请使用其它名称。", entity.group_name);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Inserts a master and its filter details in one transaction and returns data with
        /// master.flow_id filled in. A null data throws; any other failure returns null, with error
        /// set either by the validator or from the exception message. A null data.master makes
        /// CreateNewMaster return null and ends in that error path.
        /// </summary>
        public override VipMarketingGroupDetailDTO Insert(VipMarketingGroupDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    var master = CreateNewMaster(data, operId, branchNo);

                    // Stamping comes before validation, so ValidateBeforeInsert sees the entity
                    // exactly as it will be saved.
                    BeforeInsert(master, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    // The master is saved before the details are built. Its flow_id, read back
                    // after Save, is copied into data.master so that CreateNewDetails can set each
                    // detail's group_no.
                    this.Repository.Add(master);
                    this.Repository.Save();

                    data.master.flow_id = master.flow_id;
                    var details = CreateNewDetails(data, operId, branchNo);

                    this.Repository.Add(details);
                    this.Repository.Save();

                    // AfterInsert runs before the commit, so an exception there leaves master and
                    // details uncommitted. DealReturnDTOAfterInsert runs after the commit.
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    trans.Commit();

                    DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                }

                return data;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces a master and all its filter details in one transaction. The master is updated
        /// from the DTO with BeforeModify's stamps; every stored detail for its flow_id is removed
        /// and the request's details are added, so a null or empty details list leaves the group
        /// with no filters. A null data throws; other failures return null with error set.
        /// </summary>
        public override VipMarketingGroupDetailDTO Modify(VipMarketingGroupDetailDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    var master = CreateUpdateMaster(data);
                    var detailDto = data.details;
                    List<t_vip_marketing_group_detail> details = new List<t_vip_marketing_group_detail>();

                    // New detail entities are built before validation, each keyed by the flow_id
                    // from the DTO's master.
                    if (detailDto != null && detailDto.Count > 0) { details = detailDto.Select(t => CreateDetails(t, master)).ToList(); }

                    BeforeModify(master, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }

                    this.Repository.Update(master);

                    // Old rows are loaded and marked for removal before the new ones are added.
                    // The single Save below writes the update, the deletions and the additions
                    // together.
                    var dbDeatils = this.Repository.t_vip_marketing_group_detail.Where(
                        t => t.group_no == master.flow_id).ToList();

                    if (dbDeatils != null && dbDeatils.Count > 0)
                    {
                        this.Repository.Remove(dbDeatils);
                    }

                    if (details != null && details.Count() > 0) { this.Repository.Add(details); }

                    this.Repository.Save();

                    // AfterModify runs inside the transaction, before the commit;
                    // DealReturnDTOAfterModify runs after it.
                    AfterModify(master, operId, operName, branchNo, branchName);

                    trans.Commit();

                    DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                }

                return data;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Refuses deletion when the stored master with this flow_id has group_type "D", setting
        /// message. Otherwise it allows the deletion without calling the base validation; a flow_id
        /// with no stored master also passes.
        /// </summary>
        protected override bool ValidateBeforeDelete(t_vip_marketing_group_master entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            var exsit = this.Repository.t_vip_marketing_group_master.Any(x => x.flow_id == entity.flow_id && x.group_type == "D");

            if (exsit)
            {
                message = "不能删除系统默认的群组";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the master, its filter details and its VIP count row in one transaction. The
        /// child rows are loaded before validation and removed, together with the key-only master,
        /// in one Save. Returns false with error set when validation fails or an exception occurs;
        /// a null data throws.
        /// </summary>
        public override bool Delete(VipMarketingGroupDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    var entity = CreateEntityForDelete(data);

                    var dbDetails = this.Repository.t_vip_marketing_group_detail.Where(t => t.group_no == entity.flow_id).ToList();
                    var dbVips = this.Repository.t_vip_marketing_group_vip.Where(t => t.group_no == entity.flow_id).ToList();

                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }

                    if (entity != null) { this.Repository.Remove(entity); }

                    if (dbDetails != null && dbDetails.Count > 0)
                    { this.Repository.Remove(dbDetails); }

                    if (dbVips != null && dbVips.Count > 0)
                    { this.Repository.Remove(dbVips); }

                    this.Repository.Save();

                    trans.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns null when the DTO or its master is missing. flow_id is left unset, and Insert
        /// reads it back from the master after saving.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateNewMaster(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null || dto.master == null) { return null; }

            t_vip_marketing_group_master master = new t_vip_marketing_group_master
            {
                group_name = dto.master.group_name,
                english_name = dto.master.english_name,
                group_type = dto.master.group_type,
                brief_desc = dto.master.brief_desc,
                modify_id = operId,
                modify_date = DateTime.Now,
            };

            return master;
        }

        /// <summary>
        /// Creates one detail per filter DTO, mapping item_no to filter_no, and keys each by
        /// dto.master.flow_id, which Insert sets after saving the master. A null dto.details or
        /// dto.master throws.
        /// </summary>
        public virtual List<t_vip_marketing_group_detail> CreateNewDetails(VipMarketingGroupDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null) { return null; }

            List<t_vip_marketing_group_detail> details = new List<t_vip_marketing_group_detail>();

            foreach (var detailDto in dto.details)
            {
                var temp = new t_vip_marketing_group_detail
                {
                    group_no = dto.master.flow_id,
                    filter_no = detailDto.item_no,
                    value_text_from = detailDto.value_text_from,
                    value_text_to = detailDto.value_text_to,
                    value_amt_from = detailDto.value_amt_from,
                    value_amt_to = detailDto.value_amt_to,
                    value_num_from = detailDto.value_num_from,
                    value_num_to = detailDto.value_num_to,
                    value_list = detailDto.value_list,
                    type = detailDto.type,
                };

                details.Add(temp);
            }

            return details;
        }

        /// <summary>
        /// Copies the DTO's master fields, including flow_id, which identifies the row that Modify
        /// updates; dto.master must not be null. The copied modify_date and modify_id are
        /// overwritten afterwards by BeforeModify.
        /// </summary>
        public virtual t_vip_marketing_group_master CreateUpdateMaster(VipMarketingGroupDetailDTO dto)
        {
            if (dto == null) { return null; }

            t_vip_marketing_group_master master = new t_vip_marketing_group_master
            {
                flow_id = dto.master.flow_id,
                group_type = dto.master.group_type,
                group_name = dto.master.group_name,
                english_name = dto.master.english_name,
                brief_desc = dto.master.brief_desc,
                modify_date = dto.master.modify_date,
                modify_id = dto.master.modify_id,
            };

            return master;
        }

        /// <summary>
        /// Keys the detail by the flow_id of the master passed in, so master must not be null. A
        /// null detailDto yields a null entry rather than an exception.
        /// </summary>
        public virtual t_vip_marketing_group_detail CreateDetails(VipMarketingGroupFiltersDTO detailDto, t_vip_marketing_group_master master)
        {
            if (detailDto == null) { return null; }

            t_vip_marketing_group_detail detail = new t_vip_marketing_group_detail
            {
                group_no = master.flow_id,
                filter_no = detailDto.item_no,
                value_text_from = detailDto.value_text_from,
                value_text_to = detailDto.value_text_to,
                value_num_from = detailDto.value_num_from,
                value_num_to = detailDto.value_num_to,
                value_amt_from = detailDto.value_amt_from,
                value_amt_to = detailDto.value_amt_to,
                value_list = detailDto.value_list,
                type = detailDto.type
            };

            return detail;
        }

        /// <summary>
        /// Ignores both arguments and returns an empty master. Insert builds its masters with
        /// CreateNewMaster instead.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntity(VipMarketingGroupDetailDTO dto, string operId)
        {
            t_vip_marketing_group_master entity = new t_vip_marketing_group_master();

            return entity;
        }

        /// <summary>
        /// Only the flow_id key is set. Delete uses it to find the child rows and passes this
        /// entity to Repository.Remove.
        /// </summary>
        protected override t_vip_marketing_group_master CreateEntityForDelete(VipMarketingGroupDTO dto)
        {
            return new t_vip_marketing_group_master
            {
                flow_id = dto.flow_id
            };
        }
    }
}
