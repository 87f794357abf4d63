/*
 * Application service for VB plans, each stored as a t_vip_birthday_plan_master row with
 * t_vip_birthday_plan_detail and t_vip_birthday_plan_branch rows keyed by plan_no. Insert and
 * Modify build all three kinds of entity from one VBMasterDTO and write them in a single
 * DbContextTransaction between the Before, Validate and After steps. After the commit they rebuild
 * the DTO with operator, branch and member-type display names. Delete, StopSheet and ApproveSheet
 * each pair a public wrapper that opens the transaction with an inner overload that does the work
 * and saves once. Queries page masters and details through Repository.Query, and DoFreshItemParse
 * decodes fresh-item barcodes using layout and scaling values read from system settings on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VBAppService : BaseDataAppService<VBMasterDTO, t_vip_birthday_plan_master>
    {
        /// <summary>
        /// Source of new plan numbers; CreateNewMaster is its only caller.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private VBValidator _vbValidator;
        private IPriceService _priceSrv;
        /// <summary>
        /// Read on every fresh-barcode check for the prefix, the barcode format, and the amount and
        /// quantity scaling settings.
        /// </summary>
        private ISysSettingService _sysSetSrv;

        public VBAppService()
            : base()
        {
            this._sheetNoSrv = new SheetNoService();
            this._vbValidator = new VBValidator();
            this._priceSrv = new PriceService();
            this._sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// 将实体转换为Master 数据转换对象
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected VBMasterDTO GetMasterDto(t_vip_birthday_plan_master master)
        {
            var dto = new VBMasterDTO
            {
                PlanNo = master.plan_no,
                PlanName = master.plan_name,
                PlanMemo = master.plan_memo,
                BeginDate = master.begin_date,
                EndDate = master.end_date,
                Weeks = master.weeks,
                VipType = master.vip_type,
                OperDate = master.oper_date,
                OperMan = master.oper_man,
                ConfirmDate = master.confirm_date,
                ConfirmMan = master.confirm_man,
                StopDate = master.stop_date,
                StopMan = master.stop_man,
                PlanType = master.plan_type,
                DayType = master.day_type,
                DiscountValue = master.discount_value,
                MaxNum = master.max_num
            };

            // Each operator id is resolved with its own Find call, so one DTO can cost up to three
            // lookups. A missing operator gives an empty name, while a blank id leaves the name
            // unassigned.
            if (!string.IsNullOrWhiteSpace(dto.OperMan))
            {
                var tOper = this.Repository.t_sys_operator.Find(dto.OperMan);
                dto.OperManName = tOper == null ? string.Empty : tOper.oper_name;             
            }

            if (!string.IsNullOrWhiteSpace(dto.ConfirmMan))
            {
                var tOper = this.Repository.t_sys_operator.Find(dto.ConfirmMan);

                dto.ConfirmManName = tOper == null ? string.Empty : tOper.oper_name;
            }

            if (!string.IsNullOrWhiteSpace(dto.StopMan))
            {
                var tOper = this.Repository.t_sys_operator.Find(dto.StopMan);
                
                dto.StopManName = tOper == null ? string.Empty : tOper.oper_name;
            }

            return dto;
        }

        /// <summary>
        /// 将详细实体转换为详细数据转换对象
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected List<VBDetailDTO> GetDetailDto(IQueryable<t_vip_birthday_plan_detail> details)
        {
            // Projects inside the query and materialises it. No brand, class or item names are
            // filled, unlike in GetDetailDTO.
            return details.Select(u => new VBDetailDTO
                {
                    item_no = u.code_no,
                    PlanNo = u.plan_no,
                    PlanType = u.plan_type
                })
                .ToList();
        }

        /// <summary>
        /// 根据从界面返回的 集合数据，以及调价单中已保存数据，组装成dto数据集
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public List<VBDetailDTO> GetFooterDTO(List<VBDetailDTO> details)
        {
            List<VBDetailDTO> dtoDetails = new List<VBDetailDTO>();
            return dtoDetails;
        }

        /// <summary>
        /// 获取会员制定部灵活的门店列表
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        public List<string> QueryBranchList(string planNo)
        {
            // Branch numbers attached to planNo; an unknown plan number gives an empty list.
            return this.Repository.t_vip_birthday_plan_branch
                .Where(u => u.plan_no == planNo)
                .Select(u => u.branch_no)
                .ToList();
        }

        protected override IQueryable<VBMasterDTO> CreateEntityDTO(IQueryable<t_vip_birthday_plan_master> entities, string query)
        {
            return null;
        }

        protected override Expression<Func<VBMasterDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        /// <summary>
        /// Creates a plan from data. Master, detail and branch rows are built first and then saved
        /// in one transaction between BeforeInsert, ValidateBeforeInsert and AfterInsert. Finally
        /// data is replaced by a DTO rebuilt from what was saved. Failures come back as null with
        /// the exception message in error; a null data argument is the one case thrown to the
        /// caller.
        /// </summary>
        public override VBMasterDTO Insert(VBMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // The new plan number is requested here, before the transaction opens, and every
                // detail and branch row takes it as plan_no.
                var entity = this.CreateNewMaster(data, operId, branchNo);
                // A null data.details or data.BranchNoList throws inside the try, so it appears as
                // a null result with the message in error.
                var details = data.details.Select(d => this.CreateDetail(entity.plan_no, d)).ToList();
  
                var branches = this.CreateBranches(data, entity.plan_no);

                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    // These checks run inside the try block, so an empty operId or branchNo is
                    // reported through error and a null result rather than reaching the caller as
                    // an exception.
                    if (String.IsNullOrEmpty(operId))
                        throw new ArgumentNullException("operId");
                    if (String.IsNullOrEmpty(branchNo))
                        throw new ArgumentNullException("branchNo");


                    this.BeforeInsert(entity, operId, operName, branchNo, branchName);

                    // A failed validation rolls back explicitly and returns null, leaving whatever
                    // ValidateBeforeInsert wrote into error.
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();

                        return null;
                    }

                    // SaveNewEntity may already have written some rows when it reports failure.
                    // Returning here without Commit lets the disposed transaction discard them,
                    // and error carries its message.
                    if (!SaveNewEntity(entity, details, branches, operId, branchNo, ref error))
                    {
                        return null;
                    }

                    this.AfterInsert(entity, operId, operName, branchNo, branchName);

                    trans.Commit();
                }

                // Runs after Commit, so an exception from here on returns null even though the
                // plan is already stored.
                this.DealReturnDtoAfterSave(ref data, entity, branches, details);

                // data is a by-value parameter, so the ref call above only rebinds this local. The
                // caller's original object is left as it was, and the rebuilt DTO is what is
                // returned.
                return data;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces dto with a new DTO built from the saved entity, then adds display data: branch
        /// names from t_bd_branch_info, a readable member-type string, and detail DTOs without item
        /// names.
        /// </summary>
        protected void DealReturnDtoAfterSave(ref VBMasterDTO dto, t_vip_birthday_plan_master entity, List<t_vip_birthday_plan_branch> branches, List<t_vip_birthday_plan_detail> details)
        {
            #region 将实体类转换为前台master类

            dto = GetMasterDto(entity);
            #region 构造门店数据源
            // Only branch numbers found in t_bd_branch_info make it into BranchNoList, in the
            // order the database returns them; a saved branch with no info row is left out of the
            // returned DTO.
            var branchNos = branches.Select(u => u.branch_no).ToList();
            List<VBMasterDTO.BranchInfo> branchInfoList = this.Repository.t_bd_branch_info.Where(u => branchNos.Contains(u.branch_no))
                .Select(u => new VBMasterDTO.BranchInfo()
                {
                    BranchNo = u.branch_no,
                    BranchName = u.branch_name
                })
                .ToList();
            dto.BranchNoList = branchInfoList; 
            #endregion
            #region 构造会员数据源
            // The "all" test ignores case through ToLower, so VipType must be non-null here.
            if (dto.VipType.ToLower() == "all")
            {
                dto.VipType = "不做限制[ALL]";
            }
            else
            {
                // Example: VipType "A,B" with both ids present becomes "nameA[A];nameB[B]", with
                // names and ids trimmed. Ids with no t_rm_vip_type row are dropped, and the split
                // parts are not trimmed, so "A, B" looks up " B".
                var types = dto.VipType.Split(',');
                var vipTypeList = this.Repository.t_rm_vip_type.Where(v => types.Contains(v.type_id)).Select(v => v.type_name.Trim() + "[" + v.type_id.Trim() + "]");
                dto.VipType = string.Join(";", vipTypeList.ToList()); 
            }
            #endregion
            #region 构造明细数据源
            // Built from the entity lists, so item_name stays unset; GetDetails is the path that
            // fills names.
            dto.details = details.Select(u=>new VBDetailDTO()
            {
                PlanType = u.plan_type,
                PlanNo = u.plan_no,
                item_no = u.code_no
            }).ToList();
            #endregion

            #endregion
        }

        #region 写独立的方法

        /// <summary>
        /// 保存新增Master以及对应的detail
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected virtual bool SaveNewEntity(t_vip_birthday_plan_master master, List<t_vip_birthday_plan_detail> details,
            List<t_vip_birthday_plan_branch> branches, string operId, string branchNo, ref string err)
        {
            // Exceptions become their Message in err and a false result. Rows from earlier Save
            // calls remain in the caller's transaction, which Insert then leaves without Commit.
            try
            {
                // save detail
                if (details != null && details.Count > 0)
                {
                    // Details are saved first, then branches, then the master, each group with its
                    // own Save; a null or empty list is skipped.
                    this.Repository.Add(details);
                    this.Repository.Save();
                }

                // save branch
                if (branches != null && branches.Count > 0)
                {
                    this.Repository.Add(branches);
                    this.Repository.Save();
                }

                // save parent
                this.Repository.Add(master);
                this.Repository.Save();

                return true;
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }

        /// <summary>
        /// A new master gets a freshly allocated number, the current operator and the current time.
        /// Confirm, stop and approve_flag are left unset.
        /// </summary>
        protected t_vip_birthday_plan_master CreateNewMaster(VBMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_vip_birthday_plan_master
            {
                plan_no = _sheetNoSrv.GetSheetNo("VB", branchNo),  // 从单号生成服务获取单号
                plan_name = dto.PlanName,
                plan_memo = dto.PlanMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                weeks = dto.Weeks,
                oper_man = operId,
                oper_date = DateTime.Now,  // 操作时间
                vip_type = dto.VipType,
                plan_type = dto.PlanType,
                discount_value = dto.DiscountValue,
                max_num = dto.MaxNum,
                day_type = dto.DayType
            };

            return master;
        }

        /// <summary>
        /// Same flow as Insert but for an existing plan: the entity keeps data.PlanNo, and
        /// SaveUpdate replaces every detail and branch row of that plan before updating the master.
        /// operId and branchNo are not checked here. SaveUpdate's result goes untested because it
        /// only signals failure by throwing.
        /// </summary>
        public override VBMasterDTO Modify(VBMasterDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var entity = this.CreateUpdateEntity(data, operId, branchNo);

                var details = data.details.Select(d => this.CreateDetail(entity.plan_no, d)).ToList();
                var branches = this.CreateBranches(data, entity.plan_no);

                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    this.BeforeModify(entity, operId, operName, branchNo, branchName);

                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();

                        return null;
                    }

                    // If SaveUpdate throws, control leaves the using block without Commit, so its
                    // earlier Save calls are discarded and the catch below fills error.
                    this.SaveUpdate(entity, branches, details, operId, branchNo, ref error);

                    this.AfterModify(entity, operId, operName, branchNo, branchName);

                    trans.Commit();
                }

                this.DealReturnDtoAfterSave(ref data,entity, branches, details);

                return data;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }

        /// <summary>
        /// oper_man and oper_date are overwritten with the editor and the current time, while
        /// confirm and stop values are copied back from the DTO. approve_flag is not set on this
        /// object.
        /// </summary>
        protected t_vip_birthday_plan_master CreateUpdateEntity(VBMasterDTO dto, string operId, string branchNo)
        {
            var entity = new t_vip_birthday_plan_master
            {
                plan_no = dto.PlanNo,
                plan_name = dto.PlanName,
                plan_memo = dto.PlanMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                weeks = dto.Weeks,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type = dto.VipType,
                plan_type = dto.PlanType,
                discount_value = dto.DiscountValue,
                max_num = dto.MaxNum,
                confirm_man = dto.ConfirmMan,
                confirm_date = dto.ConfirmDate,
                stop_man = dto.StopMan,
                stop_date = dto.StopDate,
                day_type = dto.DayType
            };

            return entity;
        }

        /// <summary>
        /// 修改全部的保存操作
        /// </summary>
        /// <param name="master"></param>
        /// <param name="branches"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected bool SaveUpdate(t_vip_birthday_plan_master master, List<t_vip_birthday_plan_branch> branches,
            List<t_vip_birthday_plan_detail> details, string operId, string branchNo, ref string err)
        {
            // update detail , delete all and insert from scratch
            var old = this.Repository.t_vip_birthday_plan_detail.Where(u => u.plan_no == master.plan_no)
                .AsNoTracking().ToList();

            // Replace-all update: every current detail row of the plan is read untracked, removed,
            // and replaced by the new list in one Save, so rows absent from details are deleted.
            // Branches go through the same step before the master row is updated.
            this.Repository.Remove(old);
            this.Repository.Add(details);
            this.Repository.Save();

            // update branch , delete all and insert from scratch
            var current = this.Repository.t_vip_birthday_plan_branch.Where(u => u.plan_no == master.plan_no)
                .AsNoTracking().ToList();

            this.Repository.Remove(current);
            this.Repository.Add(branches);
            this.Repository.Save();

            // update parent
            this.Repository.Update(master);
            this.Repository.Save();

            return true;
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="planNoList"></param>
        /// <returns></returns>
        public bool Delete(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null list is thrown to the caller. Other failures come back as false with the
            // exception's full ToString text, stack trace included, rather than only the message
            // as in Insert.
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                // Delete(planNoList) does its own Save, so its changes are kept only once this
                // transaction commits.
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    Delete(planNoList);
                    trans.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 删除活动
        /// </summary>
        /// <param name="planNoList">单号集合</param>
        public bool Delete(List<string> planNoList)
        {
            // Masters are removed through stub entities that carry only plan_no, without being
            // loaded first. Branch and detail rows are loaded by plan number and removed, and one
            // Save at the end writes all three deletions together. An empty list removes nothing
            // but still calls Save. The method returns true whenever it does not throw.
            var lstSheet = planNoList.Select(planNo => new t_vip_birthday_plan_master { plan_no = planNo }).ToList();

            this.Repository.Remove(lstSheet);


            // set branch
            var lstDetail = this.Repository.t_vip_birthday_plan_branch.Where(planNo => planNoList.Contains(planNo.plan_no)).ToList();

            this.Repository.Remove(lstDetail);


            // set detail
            var detailList = this.Repository.t_vip_birthday_plan_detail.Where(u => planNoList.Contains(u.plan_no)).ToList();

            this.Repository.Remove(detailList);


            this.Repository.Save();

            return true;
        }

        /// <summary>
        /// 停用操作
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool StopSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // Same shape as the batch Delete: a null list is thrown, and other failures return
            // false with the full exception text.
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    StopSheet(planNoList, operId);

                    trans.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 停止活动
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        public void StopSheet(List<string> planNoList, string operId)
        {
            // Plan numbers with no master row are ignored without notice. Every matched master
            // gets the same stop timestamp, taken once before the loop.
            var lstMaster = this.Repository.t_vip_birthday_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();

            DateTime stopDate = DateTime.Now;

            lstMaster.ForEach(u =>
                {
                    u.stop_date = stopDate;
                    u.stop_man = operId;
                    // approve_flag becomes ApprovalStatus.Stop whatever its current value; no
                    // prior status is checked.
                    u.approve_flag = ApprovalStatus.Stop;
                });

            this.Repository.Update(lstMaster);
            this.Repository.Save();
        }

        /// <summary>
        /// 审核活动
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool ApproveSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // One transaction around ApproveSheet(planNoList, operId), committed only when that
            // call returns normally.
            if (planNoList == null)
                throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    ApproveSheet(planNoList, operId);

                    trans.Commit();
                }

                return true;
            }
            catch (Exception e)
            {
                error = e.ToString();
                return false;
            }
        }

        /// <summary>
        /// 审核活动
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        public void ApproveSheet(List<string> planNoList, string operId)
        {
            // Same pattern as StopSheet. Matching masters get one shared confirm timestamp,
            // confirm_man set to operId, and approve_flag ApprovalStatus.Approve, whatever their
            // current state.
            var lstMaster = this.Repository.t_vip_birthday_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();

            DateTime confirmDate = DateTime.Now;

            lstMaster.ForEach(u =>
            {
                u.confirm_date = confirmDate;
                u.confirm_man = operId;
                u.approve_flag = ApprovalStatus.Approve;
            });

            this.Repository.Update(lstMaster);
            this.Repository.Save();
        }
        #endregion

        #region [私有方法]

        /// <summary>
        /// code_no holds the DTO's item_no; GetDetailDTO later reads it as a brand, class or item
        /// code according to plan_type.
        /// </summary>
        protected t_vip_birthday_plan_detail CreateDetail(string planNo, VBDetailDTO dto)
        {
            return new t_vip_birthday_plan_detail
            {
                plan_no = planNo,
                plan_type = dto.PlanType,
                code_no = dto.item_no
            };
        }

        /// <summary>
        /// BranchNoList must be non-null, since Select throws on a null source. Each entry becomes
        /// one branch row under planNo, duplicates included.
        /// </summary>
        private List<t_vip_birthday_plan_branch> CreateBranches(VBMasterDTO masterDto, string planNo)
        {
            var lstBranchs = new List<t_vip_birthday_plan_branch>();

            lstBranchs.AddRange(masterDto.BranchNoList.Select(b => new t_vip_birthday_plan_branch()
            {
                branch_no = b.BranchNo,
                plan_no = planNo
            }));

            return lstBranchs;

        }


        #endregion

        /// <summary>
        /// 将DTO类转换为实体类
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_vip_birthday_plan_master CreateEntity(VBMasterDTO dto)
        {
            // Override that maps a DTO straight to a master. Unlike CreateNewMaster, it keeps the
            // DTO's PlanNo and OperMan, and uses the current time only when OperDate is null.
            t_vip_birthday_plan_master master = new t_vip_birthday_plan_master();
            master.plan_no = dto.PlanNo;
            master.plan_name = dto.PlanName;
            master.plan_memo = dto.PlanMemo;
            master.begin_date = dto.BeginDate;
            master.end_date = dto.EndDate;
            master.weeks = dto.Weeks;
            master.vip_type = dto.VipType;
            master.oper_man = dto.OperMan;
            master.oper_date = dto.OperDate ?? DateTime.Now;
            master.confirm_man = dto.ConfirmMan;
            master.confirm_date = dto.ConfirmDate;
            master.stop_man = dto.StopMan;
            master.stop_date = dto.StopDate;

            master.plan_type = dto.PlanType;

            master.discount_value = dto.DiscountValue;
            master.max_num = dto.MaxNum;
            return master;
        }     

        /// <summary>
        /// Validation allows pageIndex 0 or more and pageSize 1 or more. total is taken from
        /// Repository.Query and is not recomputed after the orderBy page is cut.
        /// </summary>
        public List<VBOrderDTO> GetOrders(List<Expression<Func<t_vip_birthday_plan_master, bool>>> wheres, int? pageIndex, int? pageSize, Expression<Func<VBOrderDTO, object>> orderBy, bool asc, out int total)
        {
            #region 验证参数

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));


            #endregion

            var returnList = new List<VBOrderDTO>();

            #region  构造查询
            // Repository.Query is given oper_date descending as its own order, and pages only when
            // no orderBy is given; a caller's orderBy is applied afterwards and then paged.
            var entities = this.Repository.Query(wheres, e => e.oper_date, false, orderBy == null ? pageIndex : null, orderBy == null ? pageSize : null, out total);

            // GetOrderDTO yields a query, since OrderBy accepts an expression below, so the
            // ordering and paging still run before materialisation.
            var q = GetOrderDTO(entities);
            #endregion

            #region 排序
            if (orderBy != null)
            {
                q = asc
                    ? q.OrderBy(orderBy)
                    : q.OrderByDescending(orderBy);
                // pageIndex counts from 1 here: page 2 of size 50 skips (2 - 1) * 50 = 50 rows and
                // takes 50. Unless both values are given, the sorted set is returned whole.
                if (pageIndex.HasValue && pageSize.HasValue)
                {
                    q = q.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);
                }
            }
            #endregion

            #region 获取数据

            // The result is a new list, empty when nothing matched.
            var list = q.ToList();
            if (list.Count > 0)
            {
                returnList.AddRange(list);
            }

            #endregion

            return returnList;
        }

        /// <summary>
        /// planNo is required. Rows are paged by GetInnerDetails and then given names by
        /// GetDetailDTO, and the result is a new list, empty when the plan has no rows.
        /// </summary>
        public List<VBDetailDTO> GetDetails(string planNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {

            #region 验证参数

            if (string.IsNullOrEmpty(planNo))
                throw new ArgumentNullException("planNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            #endregion

            var returnList = new List<VBDetailDTO>();

            #region  构造查询
            var entities = this.GetInnerDetails(planNo, pageIndex, pageSize, out total);
            #endregion

            var dtoList = GetDetailDTO(entities);
            if (dtoList != null && dtoList.Any())
            {
                returnList.AddRange(dtoList);
            }

            return returnList;
        }

        /// <summary>
        /// 获取会员制定活动主表明细
        /// </summary>
        /// <param name="planNo" ></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        protected IQueryable<t_vip_birthday_plan_detail> GetInnerDetails(string planNo, int? pageIndex, int? pageSize, out int total)
        {
            var returnList = new List<VBDetailDTO>();

            #region  构造查询
            var lstWheres = new List<Expression<Func<t_vip_birthday_plan_detail, bool>>>();
            lstWheres.Add(d => d.plan_no == planNo);

            // Query takes the key type of its ordering expression as a type argument, and a bare
            // null gives the compiler nothing to infer it from. The cast supplies object as that
            // key type.
            var details = this.Repository.Query(
                lstWheres,
                (Expression<Func<t_vip_birthday_plan_detail, object>>)null,
                true,
                pageIndex,
                pageSize,
                out total);
            #endregion

            return details;
        }

        /// <summary>
        /// Runs the details query once to check for rows and read the first row's plan_type. It
        /// then runs the query again as a left join against the lookup table for that type. Every
        /// row is taken to share the first row's plan_type.
        /// </summary>
        protected List<VBDetailDTO> GetDetailDTO(IQueryable<t_vip_birthday_plan_detail> details)
        {
            var detailList = details.ToList();
            var returnList = new List<VBDetailDTO>();

            if (detailList.Count == 0)
            {
                return returnList;
            }

            // 如果是品牌
            if (detailList[0].plan_type == PlanType.Item)
            {
                // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join: a
                // code_no with no matching t_bd_item_brand row still yields a DTO, with item_name
                // null.
                returnList =
                   details.GroupJoin(this.Repository.t_bd_item_brand,
                        detail => detail.code_no,
                        brand => brand.item_brand,
                        (detail, brandInto) => new { detail, brandInto })
                       .SelectMany(
                        q => q.brandInto.DefaultIfEmpty(),
                        (q, brandFrom) => new VBDetailDTO
                        {
                            PlanNo = q.detail.plan_no,
                            PlanType = q.detail.plan_type,
                            item_no = q.detail.code_no,
                            item_name = brandFrom.item_brandname    // 增加品牌名称
                        }).ToList();
            }

            // 如果是商品类别
            else if (detailList[0].plan_type == PlanType.Class)
            {
                // PlanType.Class joins code_no to t_bd_item_cls.item_clsno and takes the class
                // name; the lambda parameters keep the brand names.
                returnList =
                    details.GroupJoin(this.Repository.t_bd_item_cls,
                        detail => detail.code_no,
                        brand => brand.item_clsno,
                        (detail, brandInto) => new { detail, brandInto })
                        .SelectMany(
                         q => q.brandInto.DefaultIfEmpty(),
                         (q, brandFrom) => new VBDetailDTO
                         {
                             PlanNo = q.detail.plan_no,
                             PlanType = q.detail.plan_type,
                             item_no = q.detail.code_no,
                             item_name = brandFrom.item_clsname     // 增加商品类别名称
                         }
                    ).ToList();
            }
            else if (detailList[0].plan_type == PlanType.ItemNo)
            {
                // PlanType.ItemNo joins code_no to t_bd_item_info by item number for the item
                // name. Any other plan_type matches none of these branches, so an empty list is
                // returned even when rows exist.
                returnList =
                    details.GroupJoin(this.Repository.t_bd_item_info,
                        detail => detail.code_no,
                        itemInfo => itemInfo.item_no,
                        (detail, itemInfoInto) => new { detail, itemInfoInto })
                        .SelectMany(
                         q => q.itemInfoInto.DefaultIfEmpty(),
                         (q, itemInfoFrom) => new VBDetailDTO
                         {
                             PlanNo = q.detail.plan_no,
                             PlanType = q.detail.plan_type,
                             item_no = q.detail.code_no,
                             item_name = itemInfoFrom.item_name     // 增加商品名称
                         }
                    ).ToList();
            }

            return returnList;
        }

     
        /// <summary>
        /// 验证传入的商品编码是否是称重码，如果是，返回编码标识，默认为 true，不是返回false
        /// </summary>
        /// <param name="queryParams"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            bool bFreshItem = false;
            // strSupplierNo holds the itemNo value from queryParams; a missing key or a null value
            // becomes an empty string.
            string strSupplierNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";

            string strFreshNo = this._sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);

            string strFreshItem = "";
            bool bFreshWgt = false, bItemOk = false;
            decimal decFreshAmt = 0, decFreshQty = 0;


            // 生鲜供应商代码只能设置唯一的前缀
            if (!string.IsNullOrEmpty(strFreshNo) && strSupplierNo.StartsWith(strFreshNo))
            {
                // The reported length is of the trimmed input, before parsing. An empty configured
                // prefix skips parsing altogether, and the prefix test above uses the untrimmed
                // text.
                int orgItemLen = strSupplierNo.Trim().Length;

                FreshItemParse(strFreshNo, strSupplierNo.Trim(), out strFreshItem, out bItemOk, out bFreshWgt, out decFreshAmt, out decFreshQty);

                if (bItemOk)
                {
                    strSupplierNo = strFreshItem;
                    bFreshItem = true;
                    // Example: an accepted 13-character code whose item part is 12345 gives msg
                    // "13|12345".
                    msg = orgItemLen + "|" + strSupplierNo;
                }
                else
                {
                    msg = "不是生鲜条码";
                }

            }
            else
            {
                msg = "不是生鲜条码";
            }

            return bFreshItem;
        }

        /// <summary>
        /// [获取生鲜编码下的商品编码，数量和金额]
        /// </summary>
        /// <param name="strFreshNo">生鲜供应类</param>
        /// <param name="strItemNo">商品编码</param>
        /// <param name="strFreshItem">生鲜子类编码</param>
        /// <param name="bFreshItem">生鲜子类标识</param>
        /// <param name="bFreshWgt">生鲜称重标识</param>
        /// <param name="decFreshAmt">生鲜码的金额</param>
        /// <param name="decFreshQty">生鲜码的重量</param>
        public virtual void FreshItemParse(string strFreshNo, string itemNo, out string strFreshItem, out bool bFreshItem, out bool bFreshWgt, out decimal decFreshAmt, out decimal decFreshQty)
        {
            // The outs start cleared because DoFreshItemParse takes them by ref, and ref arguments
            // must be definitely assigned. The four locals only catch its intermediate width,
            // setting text and scaling factors, which are then dropped.
            strFreshItem = ""; bFreshItem = false; bFreshWgt = false; decFreshAmt = 0; decFreshQty = 0;
            int iFreshLen = 0; string strValue = ""; decimal decAmtPercent = 0, decWgtPercent = 0;

            DoFreshItemParse(strFreshNo, itemNo, ref strFreshItem, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty, ref iFreshLen, ref strValue, ref decAmtPercent, ref decWgtPercent);

        }

        /// <summary>
        /// Splits a fresh barcode into item code, amount and quantity, choosing the layout from its
        /// length and the pos_plu_id_format setting. It scales the values by the amount and
        /// quantity settings and accepts the code only if the item exists with measure_flag "1" or
        /// "2". Any exception, such as a Substring out of range or a non-numeric field, resets
        /// every output to the not-fresh state.
        /// </summary>
        private void DoFreshItemParse(string strFreshNo, string itemNo, ref string strFreshItem, ref bool bFreshItem, ref bool bFreshWgt, ref decimal decFreshAmt, ref decimal decFreshQty, ref int iFreshLen, ref string strValue, ref decimal decAmtPercent, ref decimal decWgtPercent)
        {
            try
            {
                //不定长条码解析规则
                string strFormat = this._sysSetSrv.GetSystemValByVarId("pos_plu_id_format", "0/0", true);

                // 金额系数
                strValue = this._sysSetSrv.GetSystemValByVarId("pos_plu_freshamt", "2", true);

                // The amount divisor is 10 to the power of the setting for "0" to "3"; any other
                // value gives 100. Example: with setting "2", the field 01250 becomes 12.50.
                switch (strValue)
                {
                    case "2":
                        decAmtPercent = 100;
                        break;
                    case "0":
                        decAmtPercent = 1;
                        break;
                    case "1":
                        decAmtPercent = 10;
                        break;
                    case "3":
                        decAmtPercent = 1000;
                        break;
                    default:
                        decAmtPercent = 100;
                        break;
                }

                // 数量系数
                strValue = this._sysSetSrv.GetSystemValByVarId("pos_plu_freshqty", null, true);

                // The quantity digit count is 2 for any value other than "0", "1", "3" or "4",
                // including null, which a string switch sends to default.
                switch (strValue)
                {
                    case "0":
                        decWgtPercent = 0;
                        break;
                    case "1":
                        decWgtPercent = 1;
                        break;
                    case "3":
                        decWgtPercent = 3;
                        break;
                    case "4":
                        decWgtPercent = 4;
                        break;
                    default:
                        decWgtPercent = 2;
                        break;
                }

                // Turns the digit count n into the factor 10^-n, so 3 becomes 0.001. The factor is
                // applied at the end, and only for measure_flag "1".
                decWgtPercent = Convert.ToDecimal(1.0 / Math.Pow(10.0, Convert.ToDouble(decWgtPercent)));

                //如果是变长 检验 有几位数量

                iFreshLen = 0;
                int itemLen = itemNo.Length;

                // A format whose first character is "1" is variable-length, and the text from
                // index 2 on is parsed as the quantity width; a failed parse leaves the width 0.
                // The item length is then shifted by width - 5, so with width 6 a 14-character
                // code is treated as 13.
                if (strFormat.Length > 2 && strFormat.IndexOf('/') > 0)
                {
                    if ((strFormat.Substring(0, 1) == "1"))
                    {
                        //取多个5后的表示变长几位数量
                        Int32.TryParse(strFormat.Substring(2), out iFreshLen);
                        //用于校验商品长度是否满足格式，13位不定长条码需减去99之外的个数
                        itemLen -= iFreshLen - 5;
                    }
                }


                //定长基码 + 不定长部分
                if ((itemLen == 13))
                {
                    // Any code of effective length 13 is marked fresh before its layout is
                    // checked; the branches below fill the fields.
                    bFreshItem = true;

                    if (strFormat.Length > 2 && strFormat.IndexOf('/') > 0)
                    {
                        if ((strFormat.Substring(0, 1) == "1"))
                        {
                            if (iFreshLen > 0)
                            {
                                // Variable layout: prefix, item code, width quantity digits, and
                                // one final character that is not read. Example: with a
                                // two-character prefix, width 6 and a 14-character code, the item
                                // code is the 14 - 2 - 6 - 1 = 5 characters from index 2, and the
                                // quantity is the 6 characters from index 7.
                                bFreshWgt = true;
                                //去除后面不定长部分，截取中间商品编码部分
                                strFreshItem = itemNo.Substring(strFreshNo.Length, itemNo.Length - strFreshNo.Length - iFreshLen - 1);
                                decFreshQty = Convert.ToDecimal(itemNo.Substring(strFreshNo.Length + strFreshItem.Length, iFreshLen));
                            }
                            else
                            {
                                //取消原有的格式，全都采用要求的格式
                                return;
                            }
                        }
                        else
                        {
                            // Fixed 13-character layout: the item code runs from the end of the
                            // prefix to index 6, and the amount is the five characters from index
                            // 7 divided by the amount factor. Example: 2212345012505 with a
                            // two-character prefix gives item 12345 and amount 01250 / 100 =
                            // 12.50.
                            bFreshWgt = false;
                            strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length);
                            decFreshAmt = Convert.ToDecimal(itemNo.Substring(7, 5));
                            decFreshAmt = decFreshAmt / decAmtPercent;
                        }
                    }
                }
                else if (itemLen == 18)
                {
                    // 18-character layout: the item code is taken as in the 13-character case, the
                    // amount from index 7 and the quantity from index 12, five characters each. A
                    // zero or negative amount or quantity rejects the code.
                    bFreshItem = true; bFreshWgt = true;
                    strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length);
                    decFreshAmt = Convert.ToDecimal(itemNo.Substring(7, 5));
                    decFreshQty = Convert.ToDecimal(itemNo.Substring(12, 5));
                    decFreshAmt = decFreshAmt / decAmtPercent;

                    if (decFreshAmt <= 0 || decFreshQty <= 0)
                    {
                        bFreshItem = false;
                        bFreshWgt = false;
                        return;
                    }

                }
                else
                {
                    // Any other effective length is not a fresh code, and the outputs keep their
                    // cleared values.
                    return;
                }

                // 取配置的生鲜码的计量方式
                string itemNO = strFreshItem;
                // The code is copied to a local first because a ref parameter cannot be used
                // inside a lambda. An item that is not found counts as measure_flag "0" and is
                // rejected below.
                var item = this.Repository.t_bd_item_info.Where(e => e.item_no == itemNO).FirstOrDefault();
                var measure = item != null ? item.measure_flag : "0";

                // Only measure_flag "1" or "2" is accepted; any other value clears every output.
                if (measure != "1" && measure != "2")
                {
                    strFreshItem = "";
                    bFreshItem = false; bFreshWgt = false; decFreshAmt = 0; decFreshQty = 0;
                    return;
                }

                // Only measure_flag "1" scales the quantity: raw 01500 with 3 quantity digits
                // becomes 1500 * 0.001 = 1.5. With "2" the raw number is kept.
                if (measure == "1")
                {
                    // 处理不同生鲜条码数量
                    decFreshQty = decFreshQty * decWgtPercent;
                }
            }
            catch (Exception)
            {
                // A parse or conversion failure anywhere above ends here and reports the code as
                // not fresh.
                strFreshItem = "";
                bFreshItem = false; bFreshWgt = false; decFreshAmt = 0; decFreshQty = 0;
            }
        }
    }
}
