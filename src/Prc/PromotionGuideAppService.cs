/*
 * Manages promotion plans, each stored as one t_rm_plan_master row with t_rm_plan_branch and
 * t_rm_plan_detail rows, and looks up single items while a plan is entered. SavePlan turns the
 * DTO's item, tier and gift lists into detail rows through ConvertDetails. The three Get...Deatils
 * readers decode the same rule_para keys back into lists, so the key scheme written and the one
 * read must stay in step. Approve, stop and delete each have a wrapper that opens a transaction
 * and reports failure through an error string, and an inner overload that changes the rows and
 * calls Save. GetItems resolves a typed code to at most one item, first parsing codes that start
 * with the configured fresh prefix through DoFreshItemParse, then filling prices through
 * _priceSrv.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Vip;

namespace EVMETOR.ESHOP5.Application.Prc
{
    public partial class PromotionGuideAppService : BaseDataAppService<PromotionGuideFEMasterDTO, t_rm_plan_master>
    {
        /// <summary>
        /// Price source used only by CompletePriceInfo for the sale price and average cost; the
        /// constructor gives each instance its own PriceService.
        /// </summary>
        private IPriceService _priceSrv;

        public PromotionGuideAppService()
        {
            this._priceSrv = new PriceService();
        }

        /// <summary>
        /// Returns a plan's promoted items. Detail rows whose rule_para contains "ITEM" are joined
        /// to t_bd_item_info on item_no = rule_val, so a code with no item-info row is dropped
        /// silently. A missing plan, or one whose rule_no is not "FE" or whose range_flag is not
        /// "I", gives an empty list.
        /// </summary>
        public List<FEPromotionItemDTO> GetFEPromotionItemDeatils(string planNo)
        {
            List<FEPromotionItemDTO> rlt = new List<FEPromotionItemDTO>();
            var master = Repository.t_rm_plan_master.FirstOrDefault(a => a.plan_no == planNo);
            if (master != null)
            {
                if (master.rule_no.Equals("FE") && master.range_flag.Equals("I"))
                {
                    var items = Repository.t_rm_plan_detail.Where(a => a.plan_no == planNo && a.rule_para.Contains("ITEM"));
                    // The join runs in the database when ToList is called; there is no OrderBy, so
                    // the result is not ordered by ITEM number.
                    var itemAll = Repository.t_bd_item_info.Join(items, a => a.item_no, b => b.rule_val, (bs, fr) => new FEPromotionItemDTO
                    {
                        item_name = bs.item_name,
                        item_no = bs.item_no,
                        item_subno = bs.item_subno,
                        price = bs.price ,
                        vip_price = bs.vip_price ,
                        sale_price = bs.sale_price ,
                    }).ToList();
                    rlt = itemAll;
                }
            }
            return rlt;
        }
        #region 满赠
        /// <summary>
        /// Rebuilds the threshold tiers that ConvertDetails writes. Tier n (counting from 1) is a
        /// "T n" row holding full_qty plus two L rows numbered 2n-1 and 2n holding limit_qty and
        /// limit_amt. Example: tier 2 reads T2, L3 and L4. A missing plan or a plan that is not
        /// FE/I gives an empty list.
        /// </summary>
        public List<FEPromotionRuleDTO> GetFEPromotionRuleDeatils(string planNo)
        {
            List<FEPromotionRuleDTO> rlt = new List<FEPromotionRuleDTO>();
            var master = Repository.t_rm_plan_master.FirstOrDefault(a => a.plan_no == planNo);
            if (master != null)
            {
                if (master.rule_no.Equals("FE") && master.range_flag.Equals("I"))
                {
                    // The "ITEM" exclusion is needed because "ITEM" contains the letter T; without
                    // it, promoted-item rows would be read as tiers. ToList loads the rows once,
                    // so the L lookups in the loop run in memory.
                    var items = Repository.t_rm_plan_detail.Where(a => a.plan_no == planNo && (a.rule_para.Contains("L") || a.rule_para.Contains("T")) && !a.rule_para.Contains("ITEM")).ToList();
                    // Sorting on the number after "T" rather than on the text keeps T10 after T9.
                    // A T row whose suffix is not an integer makes Convert.ToInt32 throw.
                    var itemAll = items.Where(a => a.rule_para.Contains("T")).OrderBy(A => Convert.ToInt32(A.rule_para.Substring(1))).ToList();
                    FEPromotionRuleDTO tmpRule = null;
                    for (int i = 0; i < itemAll.Count; i++)
                    {
                        tmpRule = new FEPromotionRuleDTO();
                        tmpRule.full_qty = 0;
                        tmpRule.limit_qty = 0;
                        tmpRule.limit_amt = 0;

                        tmpRule.full_qty = Convert.ToDecimal(itemAll[i].rule_val);
                        // With i counting from 0, "L"+(i+1+i) is L(2i+1): i=0 gives L1 and i=1
                        // gives L3. Each T row needs both of its L rows; if one is absent,
                        // FirstOrDefault yields null and reading rule_val throws
                        // NullReferenceException.
                        tmpRule.limit_qty = Convert.ToDecimal(items.Where(a => a.rule_para == "L" + (i + 1 + i)).FirstOrDefault().rule_val);
                        // The second row of the pair is L(2i+2): i=0 gives L2 and i=1 gives L4. It
                        // holds limit_amt.
                        tmpRule.limit_amt = Convert.ToDecimal(items.Where(a => a.rule_para == "L" + (i + 2 + i)).FirstOrDefault().rule_val);
                        rlt.Add(tmpRule);
                    }
                }
            }
            return rlt;
        }
        /// <summary>
        /// Returns a plan's gift items. Each BARCODE n row is joined to item info on the item code
        /// and given the quantity stored in the R n row with the same n. A missing plan or a plan
        /// that is not FE/I gives an empty list.
        /// </summary>
        public List<FEPromotionSendDTO> GetFEPromotionSendDeatils(string planNo)
        {
            List<FEPromotionSendDTO> rlt = new List<FEPromotionSendDTO>();
            var master = Repository.t_rm_plan_master.FirstOrDefault(a => a.plan_no == planNo);
            if (master != null)
            {
                if (master.rule_no.Equals("FE") && master.range_flag.Equals("I"))
                {
                    var items = Repository.t_rm_plan_detail.Where(a => a.plan_no == planNo && a.rule_para.Contains("BARCODE"));
                    // rule_para is carried into the DTO only so that the loop below can find the
                    // matching R row. send_qty starts at 0 and is set there.
                    var itemAll = Repository.t_bd_item_info.Join(items, a => a.item_no, b => b.rule_val, (bs, fr) => new FEPromotionSendDTO
                    {
                        item_name = bs.item_name,
                        item_no = bs.item_no,
                        unit = bs.unit_no,
                        price = bs.price,
                        send_qty = 0,
                        rule_para = fr.rule_para,
                        sale_price = bs.sale_price
                    }).ToList();
                    rlt = itemAll;
                    // "BARCODE" also contains the letter R, so this set holds the BARCODE rows as
                    // well. The exact Equals below is what picks out only the R n row.
                    var plandetail = Repository.t_rm_plan_detail.Where(a => a.plan_no == planNo && a.rule_para.Contains("R")).ToList();
                    foreach (var ite in rlt)
                    {
                        // "BARCODE" is seven characters long, so Substring(7) leaves only the
                        // number: "BARCODE3" gives 3 and looks up "R3". If that R row is absent,
                        // FirstOrDefault yields null and reading rule_val throws.
                        int index = Convert.ToInt32(ite.rule_para.Substring(7));
                        var granted_qty = plandetail.FirstOrDefault(a => a.rule_para.Equals("R" + index)).rule_val;
                        ite.send_qty = Convert.ToDecimal(granted_qty);
                    }
                }
            }
            return rlt;
        }
        #endregion
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="wheres"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<PromotionGuideQueryDTO> GetOrders(List<System.Linq.Expressions.Expression<System.Func<t_rm_plan_master, bool>>> wheres,
           int? pageIndex, int? pageSize, System.Linq.Expressions.Expression<Func<PromotionGuideQueryDTO, object>> orderBy, bool asc, out int total)
        {
            //参数校验
            if (pageIndex != null && pageIndex < 0)
                throw new System.ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            // A null pageIndex or pageSize is allowed and gives every row; Repository.Query fills
            // total.
            if (pageSize != null && pageSize <= 0)
                throw new System.ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            //业务逻辑
            var lstResult = new List<PromotionGuideQueryDTO>();
            //总数
            var q = Repository.Query<t_rm_plan_master, DateTime?>(wheres,

                a => a.oper_date, false, null, null, out total);
            // Query is called with null paging, so total counts every master row that matches
            // wheres. Paging is applied only after the DTO projection and the sort below.
            var qdto = GetOrderDTO(q);
            //排序
            if (orderBy != null)
            {
                // The requested sort replaces the default one (oper_date descending); the page is
                // taken after it.
                if (asc)
                    qdto = qdto.OrderBy(orderBy);
                else
                    qdto = qdto.OrderByDescending(orderBy);
            }
            var dtolist = PropertyAccess.Page(qdto, pageIndex, pageSize).ToList();
            if (dtolist.Count > 0)
            {
                lstResult.AddRange(dtolist);
            }
            return lstResult;
        }

        /// <summary>
        /// Encodes the DTO lists into detail rows, the inverse of the three readers above.
        /// Numbering starts at 1 in list order: items become ITEM n; each tier becomes T n plus
        /// L(2n-1) for limit_qty and L(2n) for limit_amt; each gift becomes BARCODE n plus R n for
        /// send_qty. Example: two tiers give T1, L1, L2, T2, L3, L4. Every row gets row_id 1 and
        /// stop_flag "0". dto.PlanNo must already be set, because every row copies it.
        /// </summary>
        public List<t_rm_plan_detail> ConvertDetails(PromotionGuideFEMasterDTO dto)
        {
            List<t_rm_plan_detail> lstdetail = new List<t_rm_plan_detail>();
            for (int i = 0; i < dto.Item_details.Count; i++)
            {
                var item = dto.Item_details[i];
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "ITEM" + (i + 1),
                    rule_val = item.item_no,
                    stop_flag = "0"
                });
            }
            for (int i = 0; i < dto.rule_details.Count; i++)
            {
                var item = dto.rule_details[i];
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "T" + (i + 1),
                    rule_val = item.full_qty.ToString(),
                    stop_flag = "0"
                });
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "L" + (i + 1 + i),
                    rule_val = item.limit_qty.ToString(),
                    stop_flag = "0"
                });
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "L" + (i + 2 + i),
                    rule_val = item.limit_amt.ToString(),
                    stop_flag = "0"
                });
            }
            for (int i = 0; i < dto.send_details.Count; i++)
            {
                var item = dto.send_details[i];
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "BARCODE" + (i + 1),
                    rule_val = item.item_no,
                    stop_flag = "0"
                });
                // R n shares its n with BARCODE n, which is how GetFEPromotionSendDeatils pairs
                // each gift with its quantity.
                lstdetail.Add(new t_rm_plan_detail()
                {
                    row_id = 1,
                    plan_no = dto.PlanNo,
                    rule_para = "R" + (i + 1),
                    rule_val = item.send_qty.ToString(),
                    stop_flag = "0"
                });
            }
            return lstdetail;
        }
        /// <summary>
        /// Builds the seven-character week mask stored on the master. Position d (1 to 7) is "1"
        /// when the string d is an element of weeks. Example: {"1","3","5"} gives "1010100".
        /// Matching is by whole element, so " 3" with a space, or "8", sets nothing.
        /// </summary>
        private string PlanDay(string[] weeks)
        {
            string week = string.Empty;
            for (int i = 1; i <= 7; i++)
            {
                if (!weeks.Contains(i.ToString()))
                {
                    week += "0";
                }
                else
                {
                    week += "1";
                }
            }
            return week;
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="dto"></param>
        public void SavePlan(PromotionGuideFEMasterDTO dto)
        {
            // All steps share one transaction. If anything throws before Commit, disposing the
            // uncommitted transaction rolls the work back.
            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    t_rm_plan_master master = new t_rm_plan_master();
                    List<t_rm_plan_branch> branchNo = new List<t_rm_plan_branch>();
                    // dto.Week is a comma-separated list of day numbers such as "1,3,5"; a null
                    // Week throws here.
                    string[] weeks = dto.Week.Split(',');
                    string plan_day = PlanDay(weeks);
                    // Each bound is rebuilt as text from the year, month and day of the date
                    // followed by TimeStart or TimeEnd, then parsed by Convert.ToDateTime under
                    // the current culture. A time string that cannot be parsed makes the save
                    // throw.
                    string begDate = dto.BeginDate.Year + "-" + dto.BeginDate.Month + "-" + dto.BeginDate.Day + " " + dto.TimeStart;
                    string endDate = dto.EndDate.Year + "-" + dto.EndDate.Month + "-" + dto.EndDate.Day + " " + dto.TimeEnd;
                    if (!string.IsNullOrEmpty(dto.PlanNo))
                    {
                        // A plan number with no master row gives null, and the approve_flag check
                        // below then throws.
                        master = Repository.t_rm_plan_master.FirstOrDefault(a => a.plan_no == dto.PlanNo);
                        // Only plans still at approve_flag "0" are edited. For approved or stopped
                        // plans nothing is changed, yet Save and Commit below still run, so the
                        // call returns normally.
                        if (master.approve_flag.Equals("0"))
                        {
                            master.plan_name = dto.PlanName;
                            master.plan_memo = dto.PlanMemo;
                            master.week = plan_day;
                            master.begin_date = Convert.ToDateTime(begDate);
                            master.end_date = Convert.ToDateTime(endDate);
                            master.vip_type = dto.VipType;
                            master.rule_no = dto.rule_type;
                            master.range_flag = dto.range_type;
                            // Branch and detail rows are replaced wholesale: the old rows are
                            // removed and new ones are built from the DTO, and all of it goes out
                            // at the single Save. An edit keeps the original oper_date, oper_man,
                            // oper_branch and plan_no.
                            var branch = Repository.t_rm_plan_branch.Where(a => a.plan_no == master.plan_no).ToList();
                            Repository.Remove(branch);
                            foreach (var s in dto.BranchNoList)
                            {
                                var item = s;
                                branchNo.Add(new t_rm_plan_branch()
                                {
                                    branch_no = item.BranchNo,
                                    plan_no = master.plan_no
                                });
                            }
                            Repository.Add(branchNo);
                            var detail = Repository.t_rm_plan_detail.Where(a => a.plan_no == master.plan_no).ToList();
                            Repository.Remove(detail);

                            Repository.Add(ConvertDetails(dto));
                            Repository.Update(master);
                        }
                    }
                    else
                    {
                        master.plan_name = dto.PlanName;
                        master.plan_memo = dto.PlanMemo;
                        master.week = plan_day;
                        master.begin_date = Convert.ToDateTime(begDate);
                        master.end_date = Convert.ToDateTime(endDate);
                        master.vip_type = dto.VipType;
                        master.rule_no = dto.rule_type;
                        master.range_flag = dto.range_type;
                        // New plans start at "0", the only state in which SavePlan will edit them
                        // later.
                        master.approve_flag = "0";
                        master.oper_date = DateTime.Now;
                        master.oper_man = dto.OperMan;
                        master.oper_branch = dto.OperBranch;
                        // The new number comes from CommonBLL.GetSheetNo with "PS" and the
                        // operator's branch. It must be set before the branch rows are built,
                        // because they copy it.
                        master.plan_no = CommonBLL.GetSheetNo("PS", dto.OperBranch);
                        Repository.Add(master);
                        foreach (var s in dto.BranchNoList)
                        {
                            var item = s;
                            branchNo.Add(new t_rm_plan_branch()
                            {
                                branch_no = item.BranchNo,
                                plan_no = master.plan_no
                            });
                        }
                        Repository.Add(branchNo);
                        // Writing the number back onto the DTO before ConvertDetails is what puts
                        // it into the detail rows. It also leaves the caller's DTO carrying the
                        // new number.
                        dto.PlanNo = master.plan_no;
                        Repository.Add(ConvertDetails(dto));
                    }
                    // Save sends every added, removed and updated row at once; Commit then makes
                    // the changes permanent.
                    Repository.Save();
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 审核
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
            // Runs the inner ApproveSheet inside a transaction. Any exception from it, from Save
            // or from Commit is caught: error receives the full exception text and false is
            // returned. Only a null list throws, and it does so before the try.
            if (planNoList == null) throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    ApproveSheet(planNoList, operId);
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        public void ApproveSheet(List<string> planNoList, string operId)
        {
            // Updates every master row whose plan_no is in the list, whatever its current
            // approve_flag; numbers that match no row are ignored. All rows share one confirm
            // timestamp. Flag "1" takes a plan out of the "0" state that SavePlan requires, so an
            // approved plan can no longer be edited there.
            var master = Repository.t_rm_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();
            var confirmDate = DateTime.Now;
            master.ForEach(u =>
            {
                u.confirm_date = confirmDate;
                u.confirm_man = operId;
                u.approve_flag = "1";
            });
            Repository.Update(master);
            Repository.Save();
        }

        /// <summary>
        /// 停售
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
            // Same transaction wrapper as the ApproveSheet one: failures come back as false with
            // the exception text in error, and only a null list throws.
            if (planNoList == null) throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    StopSheet(planNoList, operId);
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// 停售
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        public void StopSheet(List<string> planNoList, string operId)
        {
            // Sets approve_flag "2" on each listed master row regardless of its current flag, with
            // one shared stop timestamp. Like approval, this leaves the plan no longer editable
            // through SavePlan.
            var master = Repository.t_rm_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();
            var stopDate = DateTime.Now;
            master.ForEach(u =>
            {
                u.stop_date = stopDate;
                u.stop_man = operId;
                u.approve_flag = "2";
            });
            Repository.Update(master);
            Repository.Save();
        }

        /// <summary>
        /// 删除促销方案
        /// </summary>
        /// <param name="planNoList"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public bool Delete(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // Same transaction wrapper as the ApproveSheet one. The inner Delete always returns
            // true, so the outcome here depends only on whether an exception occurs.
            if (planNoList == null) throw new ArgumentNullException("planNoList");

            try
            {
                using (var trans = Repository.Database.BeginTransaction())
                {
                    Delete(planNoList);
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// 删除促销方案
        /// </summary>
        /// <param name="planNoList"></param>
        /// <returns></returns>
        public bool Delete(List<string> planNoList)
        {
            // Detail and branch rows are removed before their masters, and all removals go out in
            // one Save. Plans are deleted whatever their approve_flag. The return value is always
            // true; failure shows up only as an exception.
            var detail = Repository.t_rm_plan_detail.Where(u => planNoList.Contains(u.plan_no)).ToList();
            Repository.Remove(detail);
            var branchNo = Repository.t_rm_plan_branch.Where(u => planNoList.Contains(u.plan_no)).ToList();
            Repository.Remove(branchNo);
            var queryMaster = Repository.t_rm_plan_master.Where(u => planNoList.Contains(u.plan_no)).ToList();
            Repository.Remove(queryMaster);
            Repository.Save();
            return true;
        }
        #region 商品查询
        /// <summary>
        /// 商品明细查询
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="msg"></param>
        /// <returns>0-参数查询有错，0查询失败,1-成功；大于1为查询到了多笔不同商品的信息,需用户二次选择</returns>
        public virtual int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out VSItemDTO itemDTO, ref string msg)
        {
            // Returns 0 with msg set when nothing usable is found, when the single item is of a
            // filtered type, or when the item is eliminated. Returns 1 with itemDTO filled when
            // one item remains. Otherwise it returns the number of distinct candidates and leaves
            // itemDTO null, so the caller can ask the user to choose.
            itemDTO = null;
            string itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "");
            string filterItemNoType = Convert.ToString(queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "");
            string requirePlace = Convert.ToString(queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "");
            var isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? queryParams["isItemExactMatch"] : false;
            var exactMatch = SIConverter.TryBool(isItemExactMatch);
            // Missing keys fall back to empty strings, false, and a cap of 200 rows. The cap
            // limits the read below, so a fuzzy search can never report more candidates than this.
            var popPageSizeSet = Convert.ToInt32(queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200);

            #region Fresh_item_parse
            var strFreshNo = _sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            var strFreshItem = string.Empty;
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0.00m;
            decimal decFreshQty = 0.00m;
            // When the code starts with the configured prefix (default "22") and parses as a
            // fresh-item code, the typed code is replaced by the inner item code it carries.
            if (!string.IsNullOrEmpty(strFreshNo) && itemNo.StartsWith(strFreshNo))
            {
                FreshItemParse(strFreshNo, itemNo.Trim(), out strFreshItem, out bFreshItem, out bFreshWgt, out decFreshAmt, out decFreshQty);
                if (bFreshItem == true)
                {
                    itemNo = strFreshItem;
                }
            }
            #endregion

            IQueryable<InnerItemInfo> queryItems = null;
            // A non-empty requirePlace switches the search to the GetAllQueryableItemsWithPlaces
            // source; the text matching is the same in both branches.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, exactMatch);
            }
            else
            {
                queryItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, exactMatch);
            }
            // The base filters, which by default exclude sale_flag "1" and "2", are added as
            // further Where clauses before the row cap is applied.
            var itemEnterExprList = CreateOnItemEnterWhereExpr(queryParams);
            if (itemEnterExprList != null && itemEnterExprList.Count > 0)
            {
                foreach (var exp in itemEnterExprList)
                {
                    queryItems = queryItems.Where(exp);
                }
            }
            var items = queryItems.Take(popPageSizeSet).ToList();
            // The type filter runs only when exactly one row came back. If that row's combine_sta
            // appears in filterItemNoType, the call fails with a message naming the blocked types
            // from GetItemNoTypeDesc. With several rows no type filtering happens.
            if (items.Count == 1)
            {
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    items = items.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                    if (items.Count == 0)
                    {
                        var desc = GetItemNoTypeDesc(filterItemNoType);
                        msg = "该商品【" + itemNo + "】属于【" + desc + "】,不允许" + desc + "发生业务！";
                        return 0;
                    }
                }
            }
            List<InnerItemInfo> validItems = null;
            // ValidateItems' count is used here only to detect 0. The choice below is made on the
            // distinct list of the rows it kept.
            var code = ValidateItems(items, itemNo, out validItems, ref msg);
            if (code == 0)
                return 0;
            var distinctItems = DistinctQueryableItems(validItems);
            // When there are several distinct candidates, the one whose item_no, item_subno or
            // item_rem equals the code exactly wins; matches on item_supcust, barcode or name do
            // not count here. If no candidate matches exactly, or more than one does, the
            // candidate count is returned.
            if (distinctItems.Count != 1)
            {
                var tmp = distinctItems.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (tmp.Count == 1)
                {
                    itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, tmp[0]);
                    return 1;
                }
                return distinctItems.Count;
            }
            else
            {
                var item = distinctItems.First();
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, item);
                return 1;
            }
        }
        /// <summary>
        /// Override point for the filters GetItems adds; the default returns only the sale-flag
        /// filter from CreateBaseWhereExpr.
        /// </summary>
        protected virtual List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //这里可以根据调用方的IsOnItemEnter传进来的值根据业务创建对应值查询表达式
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Matches exactly as GetLikeQueryableItems does, but over GetAllQueryableItemsWithPlaces:
        /// blank input returns everything, exact mode uses trimmed equality and fuzzy mode uses
        /// Contains on the same six fields.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameAndPlaceQuery(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            var allItems = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            var queryText = string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim()) ? "" : itemNo.Trim();
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return allItems;
            if (exactMatch)
            {
                allItems = allItems.Where(i => i.item_no.Trim() == queryText.Trim()//精准比对条形码
                                                || (i.item_subno != null && i.item_subno.Trim() == queryText.Trim())
                                                || (i.item_supcust != null && i.item_supcust.Trim() == queryText.Trim())//精准比对货号
                                                || (i.item_rem != null && i.item_rem.Trim() == queryText.Trim())//精准比对备注
                                                || (i.item_barcode != null && i.item_barcode.Trim() == queryText.Trim())//精准比对多条码
                                                || i.item_name.Trim() == queryText.Trim());//精准比对名称
            }
            else
            {
                allItems = allItems.Where(i => i.item_no.Contains(queryText)//匹配条形码
                                                || (i.item_subno != null && i.item_subno.Contains(queryText))
                                                || (i.item_supcust != null && i.item_supcust.Contains(queryText))//匹配货号
                                                || (i.item_rem != null && i.item_rem.Contains(queryText))//匹配备注
                                                || (i.item_barcode != null && i.item_barcode.Contains(queryText))//匹配多条码
                                                || (i.item_name.Contains(queryText))//匹配名称
                                                );
            }
            return allItems;
        }
        /// <summary>
        /// Fills the prices on item first and then converts it; the itemDTO argument is replaced,
        /// not read.
        /// </summary>
        private VSItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, VSItemDTO itemDTO, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            itemDTO = Convert2ItemDTO(item);
            return itemDTO;
        }

        /// <summary>
        /// spec and tax come from the purchase fields and cost_price from avg_cost. Ori_Sale_Price
        /// copies sale_price as it stands at conversion, which after CompletePriceInfo is the price
        /// service's value.
        /// </summary>
        protected VSItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var itemDTO = new VSItemDTO
            {
                item_no = item.item_no, item_name = item.item_name, item_rem = item.item_rem, item_supcust = item.item_supcust,
                item_subno = item.item_subno, item_size = item.item_size, item_price = item.item_price, spec = item.purchase_spec,
                tax = item.purchase_tax, unit_no = item.unit_no, pro_code1 = item.pro_code1, pro_code2 = item.pro_code2, pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4, pro_code5 = item.pro_code5, pro_code6 = item.pro_code6, stock_type = item.stock_type,
                price = item.price, cost_price = item.avg_cost, sale_price = item.sale_price, valid_days = item.valid_days, stock_qty = item.stock_qty,
                Ori_Sale_Price = item.sale_price
            };
            return itemDTO;
        }

        /// <summary>
        /// 填充商品价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // stockNo is passed to the price service as the branch number. Each call sends a
            // one-item list and reads First(), so an empty result throws
            // InvalidOperationException. The sale price and average cost that came from the query
            // rows are overwritten.
            var branchNo = stockNo;
            var salePrices = _priceSrv.GetItemPriceBase(new List<string> { item.item_no }, branchNo, "2");
            item.sale_price = salePrices.First().price;
            var avgCosts = _priceSrv.GetAvgCost(new List<string> { item.item_no }, branchNo);
            item.avg_cost = avgCosts.First().price;
        }

        /// <summary>
        /// 对查询结果进行去重
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Projects each row to DistinctInnerItemInfo; a null sale_price becomes 0, and
            // item_barcode is not carried over. Duplicates are then removed with
            // InnerItemInfoComparer, whose equality rule decides how many candidates count as
            // distinct.
            var query = (from i in items
                         select new DistinctInnerItemInfo
                         {
                             item_no = i.item_no,
                             valid_days = i.valid_days,
                             item_name = i.item_name,
                             item_subno = i.item_subno,
                             item_size = i.item_size,
                             item_price = i.item_price,
                             item_rem = i.item_rem,
                             item_supcust = i.item_supcust,
                             item_clsno = i.item_clsno,
                             item_brand = i.item_brand,
                             unit_no = i.unit_no,
                             pro_code1 = i.pro_code1,
                             pro_code2 = i.pro_code2,
                             pro_code3 = i.pro_code3,
                             pro_code4 = i.pro_code4,
                             pro_code5 = i.pro_code5,
                             pro_code6 = i.pro_code6,
                             pro_code7 = i.pro_code7,
                             pro_code8 = i.pro_code8,
                             pro_code9 = i.pro_code9,
                             main_supcust = i.main_supcust,
                             purchase_spec = i.purchase_spec,
                             shipment_spec = i.shipment_spec,
                             purchase_tax = i.purchase_tax,
                             sale_tax = i.sale_tax,
                             combine_sta = i.combine_sta,
                             item_stock = i.item_stock,
                             status = i.status,
                             stock_type = i.stock_type,
                             branch_no = i.branch_no,
                             sale_flag = i.sale_flag,
                             price = i.price,
                             base_price = i.base_price,
                             sale_price = i.sale_price ?? 0,
                             vip_price = i.vip_price,
                             scheme_price = i.scheme_price,
                             vip_price2 = i.vip_price2,
                             vip_price3 = i.vip_price3,
                             vip_price4 = i.vip_price4,
                             vip_price5 = i.vip_price5,
                             base_price1 = i.base_price1,
                             base_price2 = i.base_price2,
                             base_price3 = i.base_price3,
                             base_price4 = i.base_price4,
                             base_price5 = i.base_price5,
                             base_price6 = i.base_price6,
                             base_price7 = i.base_price7,
                             base_price8 = i.base_price8,
                             product_area = i.product_area,
                             stock_qty = i.stock_qty,
                             avg_cost = i.avg_cost,
                             not_sale_days = i.not_sale_days,
                             place_no = i.place_no,
                             place_name = i.place_name
                         });
            return query.Distinct(new InnerItemInfoComparer()).ToList();
        }

        /// <summary>
        /// 验证条件查询出的结果集是否无效，如果无效返回其提示信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns>返回过滤无效后的结果集(1-查询到了一笔合理的商品信息，0-查询出来的商品信息无效且能确认无法纠正的错误，大于1-表示查询到多笔商品信息，需要用户进一步确认)，当结果集为1时有效，反之需要进一步人机交互</returns>
        protected virtual int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Null or empty input returns 0 with a not-found message. When all rows collapse to
            // one distinct item, only the first raw row is checked for elimination. Otherwise
            // validItems keeps the rows that pass GetValidItems, but the count returned is the
            // distinct count before that filter, so it can exceed the number of rows kept.
            validItems = new List<InnerItemInfo>();
            items = items ?? new List<InnerItemInfo>();
            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            var item = items.First();
            var distinctQueryableItems = DistinctQueryableItems(items);
            //目前返回的商品信息对同条码来说也可能出来4条
            if (distinctQueryableItems.Count == 1)
            {
                if (CheckItemIsValid(item, ref msg))
                {
                    validItems.Add(item);
                    return 1;
                }
                return 0;
            }
            validItems = GetValidItems(items);
            return distinctQueryableItems.Count;
        }
        /// <summary>
        /// 返回未淘汰且库存标志或组合状态为1的商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Returns the rows to keep: those not eliminated (sale_flag other than "2") that have
            // item_stock "1" or combine_sta "1".
            var invalidItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return invalidItems;
        }

        /// <summary>
        /// 检查商品是否是否已淘汰,已淘汰则无法进行任何业务
        /// </summary>
        /// <param name="item"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected virtual bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Only flag "2" is rejected here. Stopped items (flag "1") pass this check; in
            // GetItems they are removed earlier by CreateBaseWhereExpr.
            if (item.sale_flag == "2")//已淘汰的商品无法恢复
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 生鲜Plu内码解析
        /// </summary>
        /// <param name="strFreshNo"></param>
        /// <param name="itemNo"></param>
        /// <param name="strFreshItem"></param>
        /// <param name="bFreshItem"></param>
        /// <param name="bFreshWgt"></param>
        /// <param name="decFreshAmt"></param>
        /// <param name="decFreshQty"></param>
        public virtual void FreshItemParse(string strFreshNo, string itemNo, out string strFreshItem, out bool bFreshItem, out bool bFreshWgt, out decimal decFreshAmt, out decimal decFreshQty)
        {
            // Resets every output to empty, false or zero and hands scratch locals to
            // DoFreshItemParse, so callers always receive defined values even when parsing stops
            // early.
            strFreshItem = "";
            bFreshItem = false;
            bFreshWgt = false;
            decFreshAmt = 0.00m;
            decFreshQty = 0.00m;
            int iFreshLen = 0;
            string strValue = "";
            decimal decAmtPercent = 0.00m;
            decimal decWgtPercent = 0.00m;
            DoFreshItemParse(strFreshNo, itemNo, ref strFreshItem, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty, ref iFreshLen, ref strValue, ref decAmtPercent, ref decWgtPercent);
        }
        /// <summary>
        /// Splits a code that begins with strFreshNo into an inner item code plus an amount and/or
        /// a quantity. Three system settings drive it: the ID format ("0/0" by default, where a
        /// leading "1" means a weight field whose length follows the slash), the amount decimals
        /// and the weight decimals. Only the 13- and 18-character layouts are parsed. A parse that
        /// reaches the item lookup is kept only when the inner code names an item whose
        /// measure_flag is "1" or "2".
        /// </summary>
        private void DoFreshItemParse(string strFreshNo, string itemNo, ref string strFreshItem, ref bool bFreshItem, ref bool bFreshWgt, ref decimal decFreshAmt, ref decimal decFreshQty, ref int iFreshLen, ref string strValue, ref decimal decAmtPercent, ref decimal decWgtPercent)
        {
            try
            {
                //sysset
                //1.生鲜PLU ID格式 0/0,1/0,1/xx
                string strFormat = _sysSetSrv.GetSystemValByVarId("pos_plu_id_format", "0/0");
                //2.金额取小数类型 2,0,1,3 
                strValue = _sysSetSrv.GetSystemValByVarId("pos_plu_freshamt", "2");
                // The amount setting picks the divisor for the five amount digits: "0" gives 1,
                // "1" gives 10, "3" gives 1000, and "2" or anything else gives 100. Example: the
                // digits 01250 under "2" give 12.50.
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
                //3.重量取小数类型 0,1,3,4,2
                strValue = _sysSetSrv.GetSystemValByVarId("pos_plu_freshqty");
                // The weight setting gives the number of decimals: "0", "1", "3" and "4" keep that
                // many, and anything else means 2.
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
                // Turns the decimal count n into the multiplier 1/10^n: 3 gives 0.001 and 0 gives
                // 1. It is applied only to weights of measure_flag "1" items, at the end.
                decWgtPercent = Convert.ToDecimal(1 / Math.Pow(10, Convert.ToDouble(decWgtPercent)));

                int iItemLen = itemNo.Length;
                // For a format such as "1/6", the weight-field length 6 is read, and the length
                // compared below is reduced by length minus 5. So a 14-character code with a
                // six-digit weight is handled as the 13-character layout, and "1/5" leaves the
                // length unchanged. If the text after the slash is not a number, iFreshLen stays
                // 0.
                if (strFormat.Length > 2 && strFormat.IndexOf('/') > 0)
                {
                    if (strFormat.Substring(0, 1) == "1")
                    {
                        int.TryParse(strFormat.Substring(2), out iFreshLen);
                        iItemLen -= iFreshLen - 5;
                    }
                }
                #region 解析
                if (iItemLen == 13)
                {
                    bFreshItem = true;
                    if (strFormat.Length > 2 && strFormat.IndexOf('/') > 0)
                    {
                        if (strFormat.Substring(0, 1) == "1")
                        {
                            // With a "1/n" format, the inner code lies between the prefix and the
                            // last n+1 characters, and the n digits before the final character are
                            // the quantity. Example with prefix "22" and "1/5": "2212345001230"
                            // gives code "12345" and quantity 00123, that is 123 before scaling.
                            if (iFreshLen > 0)
                            {
                                bFreshWgt = true;
                                strFreshItem = itemNo.Substring(strFreshNo.Length, itemNo.Length - strFreshNo.Length - iFreshLen - 1);
                                decFreshQty = Convert.ToDecimal(itemNo.Substring(strFreshNo.Length + strFreshItem.Length, iFreshLen));
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            bFreshWgt = false;
                            // Other formats take the code from after the prefix up to position 7,
                            // and five amount digits at positions 7 to 11, divided by the amount
                            // divisor. Example with prefix "22": "2212345001230" gives code
                            // "12345" and amount 123/100 = 1.23.
                            strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length);
                            decFreshAmt = Convert.ToDecimal(itemNo.Substring(7, 5));
                            decFreshAmt = decFreshAmt / decAmtPercent;
                        }
                    }
                }
                else if (iItemLen == 18)
                {
                    // An 18-character code carries both values: the code runs up to position 7,
                    // the amount is five digits at 7 to 11 and the quantity five digits at 12 to
                    // 16; the last character is not read. Example: "221234500123004560" gives code
                    // "12345", amount 1.23 with divisor 100, and quantity 456 before scaling. An
                    // amount or quantity of zero or less rejects the code.
                    bFreshItem = true;
                    bFreshWgt = true;
                    strFreshItem = itemNo.Substring(strFreshNo.Length, 7 - strFreshNo.Length);
                    decFreshAmt = Convert.ToDecimal(itemNo.Substring(7, 5));
                    decFreshQty = Convert.ToDecimal(itemNo.Substring(12, 5));
                    decFreshAmt = decFreshAmt / decAmtPercent;
                    if ((decFreshAmt <= 0) || (decFreshQty <= 0))
                    {
                        bFreshItem = false;
                        bFreshWgt = false;
                        return;
                    }
                }
                else
                {
                    return;
                }
                #endregion
                var itemNO = strFreshItem;
                // The inner code must match an item_no in t_bd_item_info. A missing item counts as
                // measure_flag "0", so an unknown item or any other flag clears every output, and
                // GetItems then keeps the typed code.
                var item = Repository.t_bd_item_info.Where(e => e.item_no == itemNO).FirstOrDefault();//限定具体散装商品的特征
                string strFreshType = item != null ? item.measure_flag : "0";
                if ((strFreshType != "1") && (strFreshType != "2"))
                {
                    strFreshItem = "";
                    bFreshItem = false;
                    bFreshWgt = false;
                    decFreshAmt = 0.00m;
                    decFreshQty = 0.00m;
                    return;
                }
                if (strFreshType == "1")
                {
                    // Only measure_flag "1" items have their quantity scaled: with three weight
                    // decimals, 00456 becomes 0.456. Items with flag "2" keep the raw digits.
                    decFreshQty = decFreshQty * decWgtPercent;
                }
            }
            catch (Exception)
            {
                // Any exception, such as a non-numeric digit field or a code too short for
                // Substring, clears all outputs, so the code is treated as an ordinary one.
                strFreshItem = "";
                bFreshItem = false;
                bFreshWgt = false;
                decFreshAmt = 0.00m;
                decFreshQty = 0.00m;
            }
        }

        /// <summary>
        /// 根据除特殊场合外需要满足的基本查询要求生成表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> wheres = new List<Expression<Func<InnerItemInfo, bool>>>();
            //过滤掉已经禁售或者淘汰的商品
            wheres.Add(t => t.sale_flag != "1" && t.sale_flag != "2");
            return wheres;
        }

        /// <summary>
        /// Maps each type character found in itemNoTypes to a label, in a fixed order, and joins
        /// them with commas, trimming the trailing one. Example: "30" gives "普通商品,制单组合", because
        /// "0" is checked before "3". Characters with no label are ignored, and null or empty input
        /// gives "".
        /// </summary>
        public string GetItemNoTypeDesc(string itemNoTypes)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(itemNoTypes))
            {
                if (itemNoTypes.Contains("0")) sb.Append("普通商品,");
                if (itemNoTypes.Contains("1")) sb.Append("捆绑商品,");
                if (itemNoTypes.Contains("2")) sb.Append("制单拆分,");
                if (itemNoTypes.Contains("3")) sb.Append("制单组合,");
                if (itemNoTypes.Contains("4")) sb.Append("自动转货,");
                if (itemNoTypes.Contains("A")) sb.Append("混售商品,");
            }

            if (sb.Length > 0) return sb.ToString().TrimEnd(',');
            return sb.ToString();
        }

        /// <summary>
        /// 按条形码,货号,商品定义码的优先顺序取第一个值
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected virtual InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            // Tries trimmed equality on item_no, then item_subno, item_supcust, item_rem and
            // item_barcode in turn. An item_no match therefore beats a match on a later field even
            // when it sits further down the list. Names are not compared, and null means no field
            // matched.
            var item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null) return item;

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null) return item;

            item = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (item != null) return item;

            item = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (item != null) return item;

            item = items.FirstOrDefault(p => p.item_barcode != null && p.item_barcode.Trim() == itemNo.Trim());
            if (item != null) return item;

            return null;
        }
        /// <summary>
        /// 获取模糊查询的结果集
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="exactMatch"></param>
        /// <returns></returns>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItems(string stockNo, string curOperId, string itemNo, bool exactMatch = false)
        {
            // Text search over GetAllQueryableItems. Blank or whitespace-only input returns every
            // item unfiltered. Exact mode compares trimmed item_no, item_subno, item_supcust,
            // item_rem, item_barcode and item_name for equality; otherwise a Contains substring
            // test runs on the same six fields, the nullable four being guarded against null.
            var allItems = GetAllQueryableItems(stockNo, curOperId);
            var queryText = string.IsNullOrEmpty(itemNo) || string.IsNullOrWhiteSpace(itemNo.Trim()) ? "" : itemNo.Trim();
            if (string.IsNullOrEmpty(queryText) || string.IsNullOrWhiteSpace(queryText.Trim()))
                return allItems;
            if (exactMatch)
            {
                allItems = allItems.Where(i => i.item_no.Trim() == queryText.Trim()//精准比对条形码
                                                || (i.item_subno != null && i.item_subno.Trim() == queryText.Trim())
                                                || (i.item_supcust != null && i.item_supcust.Trim() == queryText.Trim())//精准比对货号
                                                || (i.item_rem != null && i.item_rem.Trim() == queryText.Trim())//精准比对备注
                                                || (i.item_barcode != null && i.item_barcode.Trim() == queryText.Trim())//精准比对多条码
                                                || i.item_name.Trim() == queryText.Trim());//精准比对名称
            }
            else
            {
                allItems = allItems.Where(i => i.item_no.Contains(queryText)//匹配条形码
                                                || (i.item_subno != null && i.item_subno.Contains(queryText))
                                                || (i.item_supcust != null && i.item_supcust.Contains(queryText))//匹配货号
                                                || (i.item_rem != null && i.item_rem.Contains(queryText))//匹配备注
                                                || (i.item_barcode != null && i.item_barcode.Contains(queryText))//匹配多条码
                                                || (i.item_name.Contains(queryText))//匹配名称
                                                );
            }
            return allItems;
        }

        /// <summary>
        /// 根据筛选出的商品条码列表精确查询查询结果集(目前只有批量新增商品时批量查询商品资料时使用)
        /// </summary>
        /// <param name="lstItemNo"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetInQueryableItems(string stockNo, string curOperId, List<string> lstItemNo)
        {
            // Exact list lookup: an item is kept when any of item_no, item_subno, item_supcust,
            // item_rem or item_barcode is one of the given codes; names are not compared. A null
            // or empty list returns every item.
            var allItems = GetAllQueryableItems(stockNo, curOperId);
            if (lstItemNo != null && lstItemNo.Count > 0)
                allItems = allItems.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno)
                                                || lstItemNo.Contains(i.item_supcust) || lstItemNo.Contains(i.item_rem)//匹配货号
                                                || lstItemNo.Contains(i.item_barcode)//匹配多条码
                                      );
            return allItems;
        }

        /// <summary>
        /// Same list lookup as GetInQueryableItems, run over the GetAllQueryableItemsWithPlaces
        /// source.
        /// </summary>
        protected IQueryable<InnerItemInfo> GetInQueryableItemsWithPlaces(string stockNo, string curOperId, List<string> lstItemNo)
        {
            var allItems = GetAllQueryableItemsWithPlaces(stockNo, curOperId);
            if (lstItemNo != null && lstItemNo.Count > 0)
                allItems = allItems.Where(i => lstItemNo.Contains(i.item_no) || lstItemNo.Contains(i.item_subno)
                                                || lstItemNo.Contains(i.item_supcust) || lstItemNo.Contains(i.item_rem)//匹配货号
                                                || lstItemNo.Contains(i.item_barcode)//匹配多条码
                                      );
            return allItems;
        }

        /// <summary>
        /// 精准查询验证,验证结果集合是否存在有效记录(目前只有批量新增商品时批量查询商品资料时使用)
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Gathers stopped (sale_flag "1") and eliminated ("2") items into an HTML-ready
            // message: one "<br>" section per kind, with the trailing comma cut and "。" appended.
            // Example: A and B stopped and C eliminated give "<br>已停售：A,B。<br>已淘汰：C。". It returns
            // true in every case, so callers learn of invalid items only from a non-empty msg.
            var allItems = items;
            msg = string.Empty;
            //过滤出淘汰商品和停售商品,检查结果里是否存在淘汰和停售商品的信息
            var queryableInvalidItems = allItems.Where(e => e.sale_flag == "1" || e.sale_flag == "2");
            var invalidItems = queryableInvalidItems.ToList();
            if (invalidItems.Count > 0)
            {
                string sDisable = string.Empty;
                string sNoSale = string.Empty;
                foreach (var item in invalidItems)
                {
                    if (item.sale_flag == "1")
                    {
                        if (string.IsNullOrWhiteSpace(sDisable))
                        {
                            sDisable = "<br>已停售：";
                        }
                        sDisable += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(sNoSale))
                        {
                            sNoSale = "<br>已淘汰：";
                        }
                        sNoSale += string.Format("{0},", item.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(sDisable))
                {
                    sDisable = sDisable.Substring(0, sDisable.Length - 1);
                    msg += sDisable + "。";
                }
                if (!string.IsNullOrWhiteSpace(sNoSale))
                {
                    sNoSale = sNoSale.Substring(0, sNoSale.Length - 1);
                    msg += sNoSale + "。";
                }
            }
            return true;
        }
        #endregion

        private class TempCS
        {
            public string comb_item_no { get; set; }
            public string item_no { get; set; }
            public string stock_type { get; set; }
            public string product_area { get; set; }
            public string main_supcust { get; set; }
            public decimal? valid_days { get; set; }
            public short? not_sale_days { get; set; }
            public decimal? avg_cost { get; set; }
            public string sale_flag { get; set; }
        }
    }
}
