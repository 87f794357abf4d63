/*
 * Manages repurchase marketing plans: a master row plus two child tables of coupon rows
 * (t_vip_repurchase_plan_cert) and jc rows (t_vip_repurchase_plan_jc), joined by plan_no. Insert,
 * Modify and Delete build or load the master and its children first, then do the
 * validate-then-write steps inside one database transaction, and report failures through the ref
 * error string. A plan moves through approve_flag "0" (new or edited), "1" (ApproveSheet) and "2"
 * (StopSheet). Each status change is allowed only from the state its validator checks. Further
 * helpers page a plan's coupon rows, search selectable coupon types, and export plan lists to an
 * Excel file under the site's ExportFiles folder.
 */
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Reuses the generic base CRUD flow for the list DTO, detail DTO and master entity, overriding
    /// its hooks and its write methods so the two child tables are saved with the master.
    /// </summary>
    public class VipRepurchaseMarketingAppService : BaseInfoAppService<VipRepurchaseMarketingDTO, VipRepurchaseMarketingDetailDTO, t_vip_repurchase_plan_master>
    {

        /// <summary>
        /// 系统参数服务
        /// </summary>
        protected ISysSettingService _sysSetSrv;

        /// <summary>
        /// 操作员菜单权限服务
        /// </summary>
        private IOperGrantService _operGrant;

        /// <summary>
        /// Issues plan numbers; CreateNewMaster asks it for an "RP"-prefixed number for the
        /// operator's branch.
        /// </summary>
        protected ISheetNoService _sheetNoSrv;

        /// <summary>
        /// The services are built directly here, so each instance of this class holds its own
        /// service objects.
        /// </summary>
        public VipRepurchaseMarketingAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// The operator and a current timestamp are set after the base hook runs, so these values
        /// win over any the base assigns to the same fields.
        /// </summary>
        protected override void BeforeInsert(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);

            entity.oper_man = operId;
            entity.oper_date = DateTime.Now;


        }

        /// <summary>
        /// Unlike insert, the operator and date are not reset here, so a modified master keeps the
        /// oper_man and oper_date that came in the DTO.
        /// </summary>
        protected override void BeforeModify(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
        }

        /// <summary>
        /// Loads the detail through the base query, then turns the stored branch list into display
        /// text.
        /// </summary>
        public override VipRepurchaseMarketingDetailDTO QueryEntity(List<System.Linq.Expressions.Expression<Func<t_vip_repurchase_plan_master, bool>>> lstWhere)
        {
            var dtoResult = base.QueryEntity(lstWhere);
            if (!string.IsNullOrEmpty(dtoResult.branch_list))
            {
                // branch_list holds branch numbers separated by "|", and empty pieces are dropped;
                // for example "01|02" gives two numbers.
                var branchNos = dtoResult.branch_list.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                var branchs = branchNos.Select(x => {
                    // Matching uses StartsWith, so the first branch whose number begins with the
                    // stored value is taken. A number with no match yields an empty piece, which
                    // can leave an empty slot between ";" separators in the result.
                    var value = Repository.t_bd_branch_info.FirstOrDefault(y => y.branch_no.StartsWith(x));
                    if (value == null)
                        return string.Empty;
                    // Each entry reads as branch name followed by the stored number in brackets,
                    // and entries are joined with ";".
                    return $"{value.branch_name}[{x}]";
                }).Aggregate((x, y) => x + ";" + y);
             
                dtoResult.branch_list = branchs;
            }
            return dtoResult;
        }

        #region 基础数据CRUD-默认排序

        /// <summary>
        /// Lists are ordered by plan number unless the caller supplies an order.
        /// </summary>
        protected override Expression<Func<VipRepurchaseMarketingDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipRepurchaseMarketingDTO, object>> expOrderBy = t =>
                        t.plan_no;
            return expOrderBy;

        }

        #endregion

        #region 基础数据CRUD-新增修改删除相关方法

        /// <summary>
        /// Returns the same DTO that was passed in, filled with the generated plan number and
        /// operator data. On a validation failure or an exception it returns null and puts the
        /// reason in error.
        /// </summary>
        public override VipRepurchaseMarketingDetailDTO Insert(VipRepurchaseMarketingDetailDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // The plan number is fetched here, before the transaction starts, because the
                // child rows below need it as their plan_no.
                var master = CreateNewMaster(data, operId, branchNo);
                var detailDtos = data.detail;
                var jcDetailDtos = data.jcdetail;
                var entities = new List<t_vip_repurchase_plan_cert>();
                var jcEntities = new List<t_vip_repurchase_plan_jc>();
                // Child rows are built only when the DTO carries them; a plan with no coupon or jc
                // rows saves just the master.
                if (detailDtos != null && detailDtos.Count() > 0) 
                   entities = detailDtos.Select(t => CreateDetails(t, master.plan_no)).ToList();

                if (jcDetailDtos != null && jcDetailDtos.Count() > 0)
                    jcEntities = jcDetailDtos.Select(t => CreateJCDetails(t, master.plan_no)).ToList();
                
                // Hook, validation, all three adds and Save share one transaction, so the master
                // is never committed without its child rows.
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // BeforeInsert runs before validation, so the validator sees the operator and
                    // date this hook sets.
                    BeforeInsert(master, operId, operName, branchNo, branchName);

                    // A rejected insert rolls back and returns null. error holds whatever message
                    // the validator wrote.
                    if (!ValidateBeforeInsert(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    Repository.Add(master);
                    if (entities != null && entities.Count() > 0)
                    {
                        Repository.Add(entities);
                    }

                    if (jcEntities != null && jcEntities.Count() > 0)
                    {
                        Repository.Add(jcEntities);
                    }

                    Repository.Save();
                    
                    // AfterInsert runs after Save but before Commit, so its work is inside the
                    // same transaction.
                    AfterInsert(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Copies the generated plan number and operator details back onto the caller's
                // DTO.
                DealReturnDTOAfterInsert(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown while the master is built, becomes error
                // text with a null result. The transaction is left without a commit because the
                // using block exits.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Saves a plan by updating the master and fully replacing both child tables. Every stored
        /// coupon and jc row of the plan is removed and the DTO's rows are added. For example, a
        /// DTO with an empty detail list leaves the plan with no coupon rows.
        /// </summary>
        public override VipRepurchaseMarketingDetailDTO Modify(VipRepurchaseMarketingDetailDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // The master is rebuilt from the DTO rather than loaded, and it carries
                // approve_flag "0".
                var master = CreateUpdateMaster(data);
                var detailDtos = data.detail;
                var entities = new List<t_vip_repurchase_plan_cert>();
                var antityDeleteList = new List<t_vip_repurchase_plan_cert>();
                var jcDetailDtos = data.jcdetail;
                var jcEntities = new List<t_vip_repurchase_plan_jc>();
                var jcDeleteEntities = new List<t_vip_repurchase_plan_jc>();
                if (detailDtos != null && detailDtos.Count() > 0)
                {
                    entities = detailDtos.Select(t => CreateDetails(t, master.plan_no)).ToList();
                }

                if (jcDetailDtos != null && jcDetailDtos.Count() > 0)
                {
                    jcEntities = jcDetailDtos.Select(t => CreateJCDetails(t, master.plan_no)).ToList();
                }

                // The existing child rows are read before the transaction opens; they are what
                // gets removed below.
                antityDeleteList = Repository.t_vip_repurchase_plan_cert.Where(t => t.plan_no == master.plan_no).ToList();
                jcDeleteEntities = Repository.t_vip_repurchase_plan_jc.Where(t => t.plan_no == master.plan_no).ToList();

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // The hook and the validator run before any write, so a rejection leaves the
                    // stored plan untouched.
                    BeforeModify(master, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeModify(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }

                    // Removes and adds for both child tables are only queued here. The single Save
                    // below writes them together with the master update.
                    Repository.Update(master);
                    if (antityDeleteList != null && antityDeleteList.Count() > 0)
                        Repository.Remove(antityDeleteList);
                    if (entities != null && entities.Count() > 0)
                        Repository.Add(entities);
                    if (jcDeleteEntities != null && jcDeleteEntities.Count() > 0)
                        Repository.Remove(jcDeleteEntities);
                    if (jcEntities != null && jcEntities.Count() > 0)
                        Repository.Add(jcEntities);
                    Repository.Save();

                    AfterModify(master, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Lets the base adjust the returned DTO, which is the caller's own object.
                DealReturnDTOAfterModify(data, master, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Removes the master and all of its coupon and jc rows in one transaction. It returns true
        /// on success, and false with error text on a validation failure or an exception.
        /// </summary>
        public override bool Delete(VipRepurchaseMarketingDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                // The master to remove is a new entity that carries only the plan number.
                var entity = CreateEntityForDelete(data);
                var antityList = Repository.t_vip_repurchase_plan_cert.Where(t => t.plan_no == data.plan_no).ToList();
                var jcEntities = Repository.t_vip_repurchase_plan_jc.Where(t => t.plan_no == data.plan_no).ToList();
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    // No BeforeDelete or AfterDelete hook is called; validation is the only check
                    // before removal.
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    Repository.Remove(entity);
                    Repository.Remove(antityList);
                    Repository.Remove(jcEntities);
                    Repository.Save();


                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核单据 - 就是修改单据的审核状态
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool ApproveSheet(VipRepurchaseMarketingDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            // Marks a plan as approved: loads the stored master by plan number, checks its state,
            // then sets approve_flag "1" with the approving operator and time.
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            

            try
            {
                // The master is loaded before the transaction begins, and the same tracked entity
                // is then changed and saved.
                var master = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeApprove(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // CreateApproveMaster changes the loaded entity in place and returns it.
                    var masterEntity = CreateApproveMaster(master, operId);

                    Repository.Update(masterEntity);

                    Repository.Save();
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Approval is allowed only from approve_flag null, empty or "0". A plan already at "1"
        /// (approved) or "2" (stopped) is rejected with a message.
        /// </summary>
        protected virtual bool ValidateBeforeApprove(t_vip_repurchase_plan_master entity, string operId, string operName,
            string branchNo, string branchName, ref string message)
        {
            if (!string.IsNullOrEmpty(entity.approve_flag) && entity.approve_flag != "0")
            {
                message = "单据状态不符合审核条件，请检查！";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops an approved plan the same way ApproveSheet approves one: load by plan number,
        /// validate, set approve_flag "2" with stop operator and time, and save in one transaction.
        /// </summary>
        public virtual bool StopSheet(VipRepurchaseMarketingDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));


            try
            {
                var master = Repository.t_vip_repurchase_plan_master.FirstOrDefault(t => t.plan_no == data.plan_no);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeStop(master, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // Changes the loaded entity in place, like CreateApproveMaster.
                    var masterEntity = CreateStopMaster(master, operId);

                    Repository.Update(masterEntity);

                    Repository.Save();
                    transaction.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        protected virtual bool ValidateBeforeStop(t_vip_repurchase_plan_master entity, string operId, string operName,
            string branchNo, string branchName, ref string message)
        {
            // Only an approved plan ("1") can be stopped. A new plan ("0") or an already stopped
            // one ("2") is rejected, so a plan cannot be stopped twice.
            if (entity.approve_flag != "1")
            {
                message = "单据状态不符合终止条件，请检查！";
                return false;
            }

            return true;
        }

        
        #endregion

        #region 自定义辅助方法

        /// <summary>
        /// Builds a new master from the DTO with a fresh plan number and approve_flag "0". It
        /// returns null for a null DTO.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateNewMaster(VipRepurchaseMarketingDetailDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // end_date is moved to 23:59:59 on its chosen day, so the plan covers that whole last
            // day. dto.end_date must have a value, or .Value throws.
            var result = new t_vip_repurchase_plan_master
            {

                plan_no = _sheetNoSrv.GetSheetNo("RP", branchNo),
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo ,
                approve_flag = "0",
                begin_date = dto.begin_date,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                branch_list = dto.branch_list,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.vip_type,
                chk_amt = dto.chk_amt,
                chk_acc = dto.chk_acc,
                chk_cert = dto.chk_cert,
                chk_jc = dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_acc = dto.send_acc,
                send_amt = dto.send_amt

            };
            return result;
        }

        /// <summary>
        /// Puts the values generated during insert onto the DTO the caller gets back: plan number,
        /// operator id and name, and the save time.
        /// </summary>
        protected override void DealReturnDTOAfterInsert(VipRepurchaseMarketingDetailDTO dto,
            t_vip_repurchase_plan_master entity,
            string operId, string operName, string branchNo, string branchName)
        {
            base.DealReturnDTOAfterInsert(dto, entity, operId, operName, branchNo, branchName);

            dto.plan_no = entity.plan_no;
            dto.oper_man = operId;
            dto.oper_man_name = operName;
            dto.oper_date = entity.oper_date;
        }

        /// <summary>
        /// Builds the master for Modify entirely from the DTO. The plan number picks the row,
        /// operator fields come from the DTO, and the approval flag goes back to "0".
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateUpdateMaster(VipRepurchaseMarketingDetailDTO dto)
        {
            if (dto == null)
                return null;

            // Approval and stop fields are not set here, and end_date gets the same end-of-day
            // adjustment as on insert.
            var updateMaster = new t_vip_repurchase_plan_master
            {
                plan_no = dto.plan_no,
                plan_name = dto.plan_name,
                plan_memo = dto.plan_memo,
                begin_date = dto.begin_date,
                branch_list = dto.branch_list,
                end_date = DateTime.Parse(dto.end_date.Value.ToShortDateString() + " 23:59:59"),
                vip_type = dto.vip_type,
                chk_acc = dto.chk_acc,
                chk_amt = dto.chk_amt,
                chk_cert = dto.chk_cert,
                chk_jc = dto.chk_jc,
                purchase_num = dto.purchase_num,
                send_amt = dto.send_amt,
                send_acc = dto.send_acc,
                approve_flag = "0",
                oper_date = dto.oper_date,
                oper_man = dto.oper_man
        };

            return updateMaster;
        }

        /// <summary>
        /// Sets the approved state with the confirming operator and the current time on the passed
        /// entity. A null entity returns null.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateApproveMaster(t_vip_repurchase_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "1";
            master.confirm_man = operId;
            master.confirm_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Sets the stopped state ("2") with the stop operator and the current time on the passed
        /// entity. A null entity returns null.
        /// </summary>
        public virtual t_vip_repurchase_plan_master CreateStopMaster(t_vip_repurchase_plan_master master, string operId)
        {
            if (master == null)
                return null;

            master.approve_flag = "2";
            master.stop_man = operId;
            master.stop_date = DateTime.Now;

            return master;
        }

        /// <summary>
        /// Maps one coupon row of the DTO to a child entity tied to the given plan number. A null
        /// item maps to null.
        /// </summary>
        public virtual t_vip_repurchase_plan_cert CreateDetails(VipRepurchaseMarketingCertDTO detailDto, string plan_no)
        {
            if (detailDto == null)
                return null;
            return new EVMETOR.ESHOP5.Entity.t_vip_repurchase_plan_cert
            {
                plan_no = plan_no,
                cert_code = detailDto.cert_code,
                send_num = detailDto.send_num
            };
        }

        /// <summary>
        /// Maps one jc row, keeping its own jc_plan_no and branch_no and tying it to the given plan
        /// number.
        /// </summary>
        public virtual t_vip_repurchase_plan_jc CreateJCDetails(VipRepurchaseMarketingJCDTO detailDto, string plan_no)
        {
            if (detailDto == null)
                return null;
            return new t_vip_repurchase_plan_jc
            {
                jc_plan_no = detailDto.jc_plan_no,
                plan_no = plan_no,
                branch_no = detailDto.branch_no
            };
        }

        /// <summary>
        /// Returns an empty master. Insert and Modify here build their masters through
        /// CreateNewMaster and CreateUpdateMaster instead.
        /// </summary>
        protected override t_vip_repurchase_plan_master CreateEntity(VipRepurchaseMarketingDetailDTO dto, string operId)
        {
            var entity = new t_vip_repurchase_plan_master();
            return entity;
        }

        /// <summary>
        /// Only the key is needed to remove a master, so just plan_no is copied.
        /// </summary>
        protected override t_vip_repurchase_plan_master CreateEntityForDelete(VipRepurchaseMarketingDTO dto)
        {
            var entity = new t_vip_repurchase_plan_master
            {
                plan_no = dto.plan_no
            };

            return entity;
        }

        /// <summary>
        /// Defers to the base validation with no extra rules.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_repurchase_plan_master entity, string operId, string operName, string branchNo,
            string branchName, ref string message)
        {
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Lists a plan's coupon rows with amount and a type label. total is the full count, and a
        /// page is returned only when both pageIndex and pageSize are given.
        /// </summary>
        public virtual List<VipRepurchaseMarketingCertDTO> LoadCodeDetail(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            // This is an inner join on cert_code, so a plan coupon with no matching gift
            // certificate row is left out of both the list and the total. Type "2" and "1" get
            // their own labels, and any other value gets the third label.
            IQueryable<VipRepurchaseMarketingCertDTO> result = Repository.t_vip_repurchase_plan_cert
                .Join(Repository.t_rm_giftcert_baseinfo, t => t.cert_code, g => g.cert_code, (t, g) =>
                new { t, g })
                .Where(t => t.t.plan_no == planNo)
                .Select(t => new VipRepurchaseMarketingCertDTO()
                {

                    cert_code = t.t.cert_code,
                    cert_amt = t.g.cert_amt,
                    cert_type = t.g.cert_type == "2"
                    ? "折扣券" : t.g.cert_type == "1" ? "领用券" : "代金券",
                    send_num = t.t.send_num
                   
                });

            // The count is taken before paging, so total reflects every matching row and not just
            // the page.
            total = result.Count();

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based. For example, pageIndex 3 with pageSize 20 skips 40 rows
                // and takes the next 20, ordered by type label and then code.
                return result.OrderBy(t => new { t.cert_type, t.cert_code })
                    .Skip(pageSize.Value * (pageIndex.Value - 1))
                    .Take(pageSize.Value).ToList();
            }

            return result.OrderBy(t => new { t.cert_type, t.cert_code }).ToList();
        }
        #endregion
        /// <summary>
        /// Searches coupon types a plan can offer. Filters cover the search text, validity on
        /// today's date, send_status "0" and the gen_type setting, and the results are paged by
        /// cert_code and mapped to id, label, memo and amount.
        /// </summary>
        public List<CouponTypeDTO> QueryCouponTypes(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo,
            string loginBranchNo, bool isAreaLogin)
        {
            var expsForOr = new List<System.Linq.Expressions.Expression<System.Func<t_rm_giftcert_baseinfo, bool>>>();
            // The type check tests whether a label contains the trimmed query. For example, a
            // query made of the first two characters of the "0" label sets cpType to "0", so
            // coupons of that type match even when their code and memo do not.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                var cpType = "";
                if ("代金券".Contains(query.Trim()))
                {
                    cpType = "0";
                }
                else if ("领用券".Contains(query.Trim()))
                    cpType = "1";
                else if ("折扣券".Contains(query.Trim()))
                    cpType = "2";
                expsForOr.Add(e => e.cert_code.Contains(query.Trim()) || e.memo.Contains(query.Trim()) || e.cert_type.Equals(cpType));//也可以按照优惠券名称查询
            }
            var dtNow = DateTime.Parse(DateTime.Now.ToShortDateString() + " 00:00:00");//判断是否过期只需精确到天,时分秒不考虑
            // validity_type "2" passes whatever its dates are. Type "1" passes only while today's
            // midnight lies between begin_date and end_date.
            expsForOr.Add(e => (e.validity_type == "1" && e.begin_date <= dtNow && e.end_date >= dtNow) || e.validity_type == "2");//有效券、有效日期内的
            expsForOr.Add(e => e.send_status == ("0"));
            // Only coupons with a gen_type "1" or "3" setting are kept, each once, before paging
            // and total are applied.
            var genset = Repository.t_rm_giftcert_genset;
            // Uses the genset table inside the filter, so the check runs as a subquery in the same
            // database query.
            expsForOr.Add(e => genset.Any(s => s.cert_code == e.cert_code && (s.gen_type == "1" || s.gen_type == "3")));

            // cert_code is passed as the sort key, and paging and total are worked out by the
            // repository query.
            var result = Repository.Query<t_rm_giftcert_baseinfo, string>(expsForOr, e => e.cert_code, true, pageIndex, pageSize,
                out total);
            // cert_type is trimmed before it is compared, so padded codes still map to their
            // labels. Codes other than "0", "1" and "2" get the unknown-type label.
            var result1 = result.Select(e => new CouponTypeDTO
                {
                    id = e.cert_code,
                    name = e.cert_type.Trim() == "0" ? "代金券" : e.cert_type.Trim() == "1" ? "领用券" : e.cert_type.Trim() == "2" ? "折扣券" : "未知券类型",
                    memo = e.memo,
                    cert_amt = e.cert_amt,
                    
                });

            return result1.ToList();
        }

        /// <summary>
        /// Exports every row that matches the filters to an Excel file. On success, filePath gets
        /// the client-relative path; otherwise error is set and the method returns false.
        /// </summary>
        public virtual bool Export(List<System.Linq.Expressions.Expression<System.Func<VipRepurchaseMarketingDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            Expression<Func<VipRepurchaseMarketingDTO, object>> orderBy, bool? asc,
            ref string filePath, ref string error)
        {

            try
            {
                int total;
                // Null page arguments load every matching row, not one page.
                var rows = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // Status flags are turned into display text in the loaded rows before the file is
                // written.
                HandleExportDatas(rows);
                var formatters = new Dictionary<string, ExcelColumnFormatter> { };
                var styles = CreateExcelColumnStyleDic();
                var columns2 = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(rows, columns2, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Rewrites the flags in place for the export. approve_flag "1" and stop_flag "1" get their
        /// labels, and every other value, including "0" and "2", becomes empty.
        /// </summary>
        protected virtual void HandleExportDatas(List<VipRepurchaseMarketingDTO> lst)
        {
            foreach (var x in lst)
            {
                if (x.approve_flag == "1") x.approve_flag = "已审核"; else x.approve_flag = string.Empty;

                if (x.stop_flag == "1") x.stop_flag = "已终止"; else x.stop_flag = string.Empty;
            }
        }

        /// <summary>
        /// Maps style keys used by export columns to format strings. Most come from system
        /// settings; datetime, percent and dateNotBySetting are fixed.
        /// </summary>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            return new Dictionary<string, string>{
                    {"date", base.SysSettingSrv.GetDateFormat()},
                    {"datetime", "yyyy-MM-dd HH:mm:ss"},
                    {"outOfDate", base.SysSettingSrv.GetDateFormat()},
                    {"qty", base.SysSettingSrv.GetQtyFormat()},
                    {"amount", base.SysSettingSrv.GetAmountFormat()},
                    {"price", base.SysSettingSrv.GetPriceFormat()},
                    {"rate", base.SysSettingSrv.GetRateFormat()},
                    {"percent", "0.00%"},
                    { "dateNotBySetting", "yyyy-MM-dd"}
                };
        }

        /// <summary>
        /// Writes rows to a file in the server export folder and returns the path the client uses
        /// to fetch it.
        /// </summary>
        protected virtual string createExcel(List<VipRepurchaseMarketingDTO> rows, List<ExcelColumn> columns,
             Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles,
             Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions)
        {
            // From 65535 rows upward the xlsx writer is used, because the older xls format caps a
            // sheet at 65536 rows including the header. So 70000 rows go to xlsx, and 65534 rows
            // still go to xls.
            var is2007 = rows.Count() >= 65535;

            // reportName comes from the request's conditions and becomes part of the file name;
            // when it is absent the name is "report".
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);
            var dir = GetServerExportPath();
            var serverPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, fileName));
            // A separator is added after the folder path so the prefix test matches a whole folder
            // name. Without it, a sibling folder whose name starts with "ExportFiles" would also
            // pass.
            var baseDir = System.IO.Path.GetFullPath(dir).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)
                + System.IO.Path.DirectorySeparatorChar;
            // A reportName that climbs out with ".." or is itself rooted resolves outside the
            // export folder and is refused with an ArgumentException.
            if (!serverPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("报表名称无效！");

            var columns2 = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<VipRepurchaseMarketingDTO>(rows, columns2, formatters, styles, serverPath);
            else
                ExcelHelper.GenerateExcel<VipRepurchaseMarketingDTO>(rows, columns2, formatters, styles, serverPath);

            // The returned path is relative and matches the "~/ExportFiles" folder that
            // GetServerExportPath maps.
            var filePath = GetClientExportFilePath(fileName);
            return filePath;
        }

        /// <summary>
        /// Builds the name as report name, underscore, local time in yyyy-MM-dd_HHmmss format, and
        /// then the xls or xlsx extension.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            var suffix = "xls";
            if (is2007)
            {
                suffix = "xlsx";
            }
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), suffix);
            return fileName;
        }

        /// <summary>
        /// Paired with GetServerExportPath: both point at the same ExportFiles folder, one from the
        /// client's side and one from the server's.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            // Needs HttpContext.Current, so this only works while an ASP.NET request is being
            // handled.
            var path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(path))
            {
                // The folder is created on first use, and only then is an access rule set on it.
                System.IO.DirectoryInfo pathInfo = System.IO.Directory.CreateDirectory(path);

                System.Security.AccessControl.DirectorySecurity pathRuleSec = new System.Security.AccessControl.DirectorySecurity();
                // Grants IIS_IUSRS Modify rights as an inheritable rule for subfolders, using
                // ContainerInherit with InheritOnly.
                pathRuleSec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                pathInfo.SetAccessControl(pathRuleSec);
            }
            return path;
        }

    }
}
