/*
 * Maintains salesman target plans and the commission settings stored beside them. The data spans
 * three tables (plan, deduct set and deduct detail), keyed by sale_id and flag. The overridden
 * base hooks serve the single-plan path: they stamp the operator and the time, and check that the
 * salesman exists and has no plan yet. Insert, InsertBatch and Modify first turn one
 * SaleManDeductDTO into a plan, its set rows and its detail rows through the private CreateEntity,
 * then validate and write all three in one database transaction. Delete finds and removes all
 * three for a sale_id and flag. Apart from a null argument to Delete, exceptions in these methods
 * are caught and returned through the error argument with a null or false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;

using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class SaleManPlanAppService : BaseInfoAppService<SaleManPlanDTO, SaleManPlanDetailDTO, t_vip_saleman_plan>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        /// <summary>
        /// Creates its own settings and grant service instances with new; nothing is passed in.
        /// </summary>
        public SaleManPlanAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }


        /// <summary>
        /// Calls the base hook first and only then sets oper_id and oper_date, so these two values
        /// win over anything the base step assigned. oper_date is local server time.
        /// </summary>
        protected override void BeforeInsert(t_vip_saleman_plan entity, String operId, String operName
          , string branchNo, string branchName)
        {
            base.BeforeInsert(entity, operId, operName, branchNo, branchName);
            entity.oper_id = operId;
            entity.oper_date = DateTime.Now;
        }

        /// <summary>
        /// Same stamping as BeforeInsert, so a modified row records who changed it last and when.
        /// </summary>
        protected override void BeforeModify(t_vip_saleman_plan entity, String operId, String operName
            , string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        /// <summary>
        /// Inner-joins each plan to deduct set rows on sale_id only, then keeps the set rows whose
        /// deduct_no is "0020" to take min_sale from. A plan with no such set row is left out of
        /// the result. A sale_id with two matching set rows, for example under two flags, appears
        /// twice, since flag takes no part in the join.
        /// </summary>
        protected override IQueryable<SaleManPlanDetailDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_saleman_plan> entities)
        {
           return entities.Join(Repository.t_vip_saleman_deduct_set,
                 sp => sp.sale_id,
                 sm => sm.sale_id,
                 (sp, sm) => new { sp = sp, sm = sm })
                 .Where(w => w.sm.deduct_no=="0020")
                .Select(w => new SaleManPlanDetailDTO()
                {
                    sale_id = w.sp.sale_id  ,

                    vip_qty = w.sp.vip_qty  ,

                    vip_qty_n = w.sp.vip_qty_n  ,

                    vip_qty_o = w.sp.vip_qty_o  ,

                    yf_qty = w.sp.yf_qty  ,

                    yf_qty_n = w.sp.yf_qty_n  ,

                    yf_qty_o = w.sp.yf_qty_o  ,

                    sale_qty = w.sp.sale_qty  ,

                    sale_qty_n = w.sp.sale_qty_n  ,

                    sale_qty_o = w.sp.sale_qty_o  ,

                    sale_amt = w.sp.sale_amt  ,

                    sale_amt_n = w.sp.sale_amt_n  ,

                    sale_amt_o = w.sp.sale_amt_o  ,

                    allsale_qty = w.sp.allsale_qty  ,

                    allsale_qty_n = w.sp.allsale_qty_n  ,

                    allsale_qty_o = w.sp.allsale_qty_o  ,

                    allsale_amt = w.sp.allsale_amt  ,

                    allsale_amt_n = w.sp.allsale_amt_n  ,

                    allsale_amt_o = w.sp.allsale_amt_o  ,

                    ret_qty = w.sp.ret_qty  ,

                    ret_qty_n = w.sp.ret_qty_n  ,

                    ret_qty_o = w.sp.ret_qty_o  ,

                    avg_price = w.sp.avg_price  ,

                    avg_price_n = w.sp.avg_price_n  ,

                    avg_price_o = w.sp.avg_price_o ,  
                  
                    memo = w.sp.memo ,



                    min_sale=w.sm.min_sale
                    
                }
            );
        }

        /// <summary>
        /// Default ordering key when the caller supplies none: sale_id.
        /// </summary>
        protected override Expression<Func<SaleManPlanDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.sale_id;
        }

        /// <summary>
        /// Maps a detail DTO field by field to a new plan row for the base insert path, stamping
        /// the operator and the current time. Unlike the private CreateEntity overload, it builds
        /// no set or detail rows and does not assign flag.
        /// </summary>
        protected override t_vip_saleman_plan CreateEntity(SaleManPlanDetailDTO dto, string operId)
        {
            return new t_vip_saleman_plan
            {
                sale_id = dto.sale_id,

                vip_qty = dto.vip_qty,

                vip_qty_n = dto.vip_qty_n,

                vip_qty_o = dto.vip_qty_o,

                yf_qty = dto.yf_qty,

                yf_qty_n = dto.yf_qty_n,

                yf_qty_o = dto.yf_qty_o,

                sale_qty = dto.sale_qty,

                sale_qty_n = dto.sale_qty_n,

                sale_qty_o = dto.sale_qty_o,

                sale_amt = dto.sale_amt,

                sale_amt_n = dto.sale_amt_n,

                sale_amt_o = dto.sale_amt_o,

                allsale_qty = dto.allsale_qty,

                allsale_qty_n = dto.allsale_qty_n,

                allsale_qty_o = dto.allsale_qty_o,

                allsale_amt = dto.allsale_amt,

                allsale_amt_n = dto.allsale_amt_n,

                allsale_amt_o = dto.allsale_amt_o,

                ret_qty = dto.ret_qty,

                ret_qty_n = dto.ret_qty_n,

                ret_qty_o = dto.ret_qty_o,

                avg_price = dto.avg_price,

                avg_price_n = dto.avg_price_n,

                avg_price_o = dto.avg_price_o,

                memo = dto.memo,

                oper_id = operId,

                oper_date = DateTime.Now
            };


        }

        /// <summary>
        /// Runs in this order: the salesman must exist (the id "ALL" always passes), then no plan
        /// with this sale_id may exist under any flag. Only after both does the base validation
        /// run; on failure, message holds the reason and false is returned.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_vip_saleman_plan entity, String operId, String operName,
            string branchNo, string branchName, ref string message)
        {
          if(!IsExistsSaleMan(entity.sale_id))
          {
              message = string.Format("不存在营销员[{0}]，请核实！", entity.sale_id);
              return false;
          }
          else
          {
              if (HaveSaleManPlanYet(entity.sale_id))
              {
                  message = string.Format("已为营销员[{0}]设定目标！", entity.sale_id);
                  return false;
              }
          }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName,ref message);
        }

        /// <summary>
        /// True when any plan row has this sale_id, whatever its flag; only the argument is
        /// trimmed.
        /// </summary>
        private bool HaveSaleManPlanYet(string saleId)
        {
            var query = Repository.t_vip_saleman_plan.Where(t => t.sale_id.Equals(saleId.Trim()));

            return query.Count() > 0;
        }

        /// <summary>
        /// The literal "ALL" is accepted without a lookup; any other id must have a row in
        /// t_rm_saleman.
        /// </summary>
        private bool IsExistsSaleMan(string saleId)
        {
            if (saleId == "ALL")
                return true;
            var query = Repository.t_rm_saleman.Where(t => t.sale_id.Equals(saleId.Trim()));

            return query.Count() > 0;
        }

        /// <summary>
        /// Resolves the branch a sale_id belongs to, returning null with a message when it cannot.
        /// Unless onlyBranch is true, an existing plan for the id fails first. "ALL" with no branch
        /// found falls back to branch "0000", and message stays empty even if that lookup also
        /// returns null.
        /// </summary>
        public SimpleBranchDTO ValidSaleManAndGetBranch(string saleId, out string message, bool onlyBranch = false)
        {
            message = "";
            if (!onlyBranch)
            {
                if (HaveSaleManPlanYet(saleId))
                {
                    message = string.Format("已为营销员[{0}]设定目标！", saleId);
                    return null;
                }
            }

           var branches = GetBranchBySaleId(saleId);
            if (saleId == "ALL" && branches == null)
            {
                 return Repository.t_bd_branch_info.Where(bb => bb.branch_no == "0000")
                    .Select(bb => new SimpleBranchDTO
                    {
                        branch_no = bb.branch_no,
                        branch_name = bb.branch_name
                    }).FirstOrDefault();
            }

            // For an id other than "ALL" with no branch found, a message is returned instead.
            if (branches == null)
            {
                message = string.Format("未找到营销员[{0}]所属门店，请核实！", saleId);
                return null;
            }

            return new SimpleBranchDTO
            {
                branch_no = branches.branch_no,
                branch_name = branches.branch_name
            };

        }

        /// <summary>
        /// 根据营销员载入营销员设定
        /// </summary>
        /// <param name="sale_id">营销员代码</param>
        /// <param name="flag">标志</param>
        /// <param name="total">记录数</param>
        /// <returns></returns>
        public List<SaleManDeductDetailDTO> LoadSaleManDeductDetailBySaleMan(string sale_id, string flag, out int total)
        {
            // Matches sale_id and flag exactly, without trimming. Count runs one query and ToList
            // a second, which is skipped when the count is zero, so nothing matching yields an
            // empty list, not null.
            List<SaleManDeductDetailDTO> LstDetails = new List<SaleManDeductDetailDTO>();
            var query = Repository.t_vip_saleman_deduct_detail
                .Where(d => d.sale_id == sale_id && d.flag == flag)
                .Select(d => new SaleManDeductDetailDTO
                {
                    flow_id = d.flow_id,
                    sale_id = d.sale_id,
                    deduct_no = d.deduct_no,
                    start_goal = d.start_goal,
                    end_goal = d.end_goal,
                    flag = d.flag,
                    deduct_rate = d.deduct_rate
                });

            total = query.Count();

            if (total > 0)
            {
                LstDetails.AddRange(query.ToList());
            }

            return LstDetails;
        }

        /// <summary>
        /// Creates a plan with its set and detail rows in one transaction. A trimmed flag of "B"
        /// sends the whole call to InsertBatch, which uses data.branchNoList as the ids. Returns
        /// the same data object on success, or null with error set on a duplicate or an exception.
        /// </summary>
        public SaleManDeductDTO Insert(SaleManDeductDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            try
            {
                if (data.flag.Trim() == "B")
                {
                   return InsertBatch(data, operId, operName, branchNo, branchName, ref error);
                }
                var plan = new t_vip_saleman_plan();
                var sets = new List<t_vip_saleman_deduct_set>();
                var details = new List<t_vip_saleman_deduct_detail>();

                // Entities are built before the transaction opens; nothing is added to the context
                // until validation passes.
                CreateEntity(data, operId, ref plan, ref sets, ref details);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    // With a SaleManDeductDTO argument this resolves to the public overload below,
                    // which only rejects an existing plan with the same sale_id and flag. The
                    // salesman-existence check of the entity overload does not run on this path.
                    if (!ValidateBeforeInsert(data, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return null;
                    }
                    Repository.t_vip_saleman_plan.Add(plan);

                    Repository.t_vip_saleman_deduct_set.AddRange(sets);
                    Repository.t_vip_saleman_deduct_detail.AddRange(details);

                    // One Save writes plan, sets and details together, and the Commit after it
                    // makes all three permanent at once.
                    Repository.Save();
                    trans.Commit();
                }

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 按门店批量设置
        /// </summary>
        public SaleManDeductDTO InsertBatch(SaleManDeductDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            try
            {
                // Repeats the single insert once per branch number in branchNoList, all inside one
                // transaction. The caller's DTO is rewritten in place each round: sale_id and
                // every master and detail sale_id become the trimmed branch number, so after the
                // call data.sale_id holds the last branch.
                var LstBranchNo = data.branchNoList;
                var plan = new t_vip_saleman_plan();
                var sets = new List<t_vip_saleman_deduct_set>();
                var details = new List<t_vip_saleman_deduct_detail>();

                using (var trans = Repository.Database.BeginTransaction())
                {
                    foreach (var item in LstBranchNo)
                    {
                        var singleBranchNO = item.Trim();
                        data.sale_id = singleBranchNO;
                        data.deduct_detail.ForEach(w => w.sale_id = singleBranchNO);
                        data.deduct_master.ForEach(w => w.sale_id = singleBranchNO);

                        // Fresh lists are needed each round because CreateEntity appends to sets
                        // and details; reusing them would add earlier branches' rows again.
                        plan = new t_vip_saleman_plan();
                        sets = new List<t_vip_saleman_deduct_set>();
                        details = new List<t_vip_saleman_deduct_detail>();

                        CreateEntity(data, operId, ref plan, ref sets, ref details);

                        // Save has already run for earlier branches inside this transaction, so
                        // the duplicate check sees them. Example: branchNoList ["01","02","01"]
                        // saves 01 and 02, then fails on the second 01. The rollback undoes both
                        // earlier saves and null is returned.
                        if (!ValidateBeforeInsert(data, operId, operName, branchNo, branchName, ref error))
                        {
                            trans.Rollback();
                            return null;
                        }
                        Repository.t_vip_saleman_plan.Add(plan);

                        Repository.t_vip_saleman_deduct_set.AddRange(sets);
                        Repository.t_vip_saleman_deduct_detail.AddRange(details);

                        Repository.Save();

                    }

                    // Commit runs only after every branch passed. An empty branchNoList commits
                    // nothing and returns data.
                    trans.Commit();
                }

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Replaces rather than merges the plan and its set and detail rows for the trimmed sale_id
        /// and flag. Old rows are removed, the new ones are added, and one Save writes both inside
        /// the same transaction. When no old rows exist, it behaves as an insert.
        /// </summary>
        public SaleManDeductDTO Modify(SaleManDeductDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            try
            {
                t_vip_saleman_plan plan = new t_vip_saleman_plan();
                List<t_vip_saleman_deduct_set> sets = new List<t_vip_saleman_deduct_set>();
                List<t_vip_saleman_deduct_detail> details = new List<t_vip_saleman_deduct_detail>();

                CreateEntity(data, operId, ref plan, ref sets, ref details);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeModify())
                    {
                        trans.Rollback();
                        return null;
                    }

                    // Only the first matching plan is loaded for removal, while all matching set
                    // and detail rows are loaded.
                    var oldplan = Repository.t_vip_saleman_plan.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).FirstOrDefault();
                    var oldset = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).ToList();
                    var olddetail = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).ToList();

                    //先删除以前的数据
                    if (oldplan != null)
                    {
                        Repository.Remove<t_vip_saleman_plan>(oldplan);
                    }

                    if (oldset.Any())
                    {
                        Repository.t_vip_saleman_deduct_set.RemoveRange(oldset);
                    }

                    if (olddetail.Any())
                    {
                        Repository.t_vip_saleman_deduct_detail.RemoveRange(olddetail);
                    }

                    Repository.t_vip_saleman_plan.Add(plan);

                    Repository.t_vip_saleman_deduct_set.AddRange(sets);
                    Repository.t_vip_saleman_deduct_detail.AddRange(details);

                    Repository.Save();
                    trans.Commit();
                }

                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Removes the plan and all set and detail rows for the trimmed sale_id and flag. A null
        /// data throws before the try, so it is not turned into an error message. Any other failure
        /// sets error and returns false. True is returned even when no row matched.
        /// </summary>
        public override bool Delete(SaleManPlanDTO data, string operId, string operName,
            string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");

            try
            {
                t_vip_saleman_plan plan;
                List<t_vip_saleman_deduct_set> sets;
                List<t_vip_saleman_deduct_detail> details;

                // Rows are read before the transaction begins; only validation and removal run
                // inside it.
                plan = Repository.t_vip_saleman_plan.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).FirstOrDefault();
                sets = Repository.t_vip_saleman_deduct_set.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).ToList();

                details = Repository.t_vip_saleman_deduct_detail.Where(e => e.sale_id == data.sale_id.Trim() && e.flag == data.flag.Trim()).ToList();
                using (var trans = Repository.Database.BeginTransaction())
                {
                    // The plan passed for validation is null when no plan row matched.
                    if (!ValidateBeforeDelete(plan, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }

                    if (plan != null)
                    {
                        Repository.Remove<t_vip_saleman_plan>(plan);
                    }

                    if (sets.Any())
                    {
                        Repository.Remove<t_vip_saleman_deduct_set>(sets);
                    }


                    if (details.Any())
                    {
                        Repository.Remove<t_vip_saleman_deduct_detail>(details);
                    }

                    Repository.Save();
                    trans.Commit();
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
        /// Turns one deduct DTO into a plan row plus its set and detail rows. plan is replaced, but
        /// sets and details are appended to, so callers must pass empty lists. Set and detail rows
        /// take sale_id from each item, not from data.sale_id, while all three take flag from data.
        /// </summary>
        private void CreateEntity(SaleManDeductDTO data, string operId, ref t_vip_saleman_plan plan
                                , ref List<t_vip_saleman_deduct_set> sets, ref List<t_vip_saleman_deduct_detail> details)
        {
            //生成销售设定档
            plan = new t_vip_saleman_plan
            {
                sale_id = data.sale_id,
                oper_id = operId,
                oper_date = DateTime.Now,
                flag = data.flag,
                memo = data.memo
            };

            //销售提成
            List<t_vip_saleman_deduct_set> deductMasters = new List<t_vip_saleman_deduct_set>();
            // min_sale is kept only on set rows whose deduct_no is "0020". With data.min_sale =
            // 500 such a row gets 500 and every other row 0; with data.min_sale null, all rows get
            // 0.
            data.deduct_master.ForEach(master => deductMasters.Add(new t_vip_saleman_deduct_set()
            {
                flow_id = master.flow_id,
                sale_id = master.sale_id,
                oper_id = operId,
                oper_date = DateTime.Now,
                deduct_no = master.deduct_no,
                deduct_way = master.deduct_way,
                ladder_flag = master.ladder_flag,
                saleplan_flag = master.saleplan_flag,
                saleplan_id = master.saleplan_id,
                memo = master.memo,
                flag = data.flag,
                min_sale = master.deduct_no != "0020" ? 0 : (data.min_sale.HasValue ? data.min_sale : 0)
            }));
            if (deductMasters.Any()) sets.AddRange(deductMasters);

            //销售提成明细
            List<t_vip_saleman_deduct_detail> decustDetails = new List<t_vip_saleman_deduct_detail>();
            data.deduct_detail.ForEach(detail => decustDetails.Add(new t_vip_saleman_deduct_detail()
            {
                flow_id = detail.flow_id,
                deduct_rate = detail.deduct_rate,
                sale_id = detail.sale_id,
                deduct_no = detail.deduct_no,
                end_goal = detail.end_goal,
                flag = data.flag,
                start_goal = detail.start_goal
            }));
            // Details are added only when at least one master row was built, so a DTO with details
            // but no masters produces no detail rows.
            if (deductMasters.Any()) details.AddRange(decustDetails);
        }

        /// <summary>
        /// Rejects an insert when a plan with this exact sale_id and flag already exists; values
        /// are compared as given, without trimming. The message names a store when flag is "B" and
        /// a salesman otherwise. error is cleared first, so a passing call leaves it empty.
        /// </summary>
        public bool ValidateBeforeInsert(SaleManDeductDTO data, string operId, string operName,
                                     string branchNo, string branchName, ref string error)
        {
            error = string.Empty;

            var sale_id = data.sale_id;
            var flag = data.flag;
            var existsPlan = Repository.t_vip_saleman_plan.Where(e => e.sale_id == sale_id && e.flag == flag).FirstOrDefault();

            if (existsPlan != null)
            {
                error = string.Format("已存在此{0}[{1}]的考核提成设定！", flag == "B" ? "门店" : "营销员", sale_id);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always passes; Modify calls it as its only check before writing.
        /// </summary>
        public bool ValidateBeforeModify()
        {

            return true;
        }

        public bool ValidateBeforeDelete()
        {
            return true;
        }

        /// <summary>
        /// Supplies no entity; Delete above finds its rows by sale_id and flag itself and does not
        /// call this.
        /// </summary>
        protected override t_vip_saleman_plan CreateEntityForDelete(SaleManPlanDTO dto)
        {
            return null;
        }
    }
}
