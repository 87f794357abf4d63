/*
 * Application service for VB plans: a t_vip_birthday_plan_master row plus detail and branch rows
 * that share its plan_no. It maps between entities and DTOs, saves new plans, and runs batch
 * delete, stop and approve, each inside one database transaction. It also pages order and detail
 * queries and recognises fresh-item barcodes. Writes go through the inherited Repository, and
 * their Save calls are held by the caller's DbContextTransaction until it commits. Public batch
 * methods report failures as false plus an error string, but a null list argument is thrown
 * straight to the caller. Fresh-code checks read their prefix from system settings on every call
 * and pass the parsing to DoFreshItemParse.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VBAppService : BaseDataAppService<VBMasterDTO, t_vip_birthday_plan_master>
    {
        /// <summary>
        /// Source of plan numbers; CreateNewMaster asks it for a new number with the "VB" prefix
        /// for the given branch.
        /// </summary>
        private Domain.Common.Contract.ISheetNoService _sheetNoSrv;
        private VBValidator _vbValidator;
        private Domain.Common.Contract.IPriceService _priceSrv;
        /// <summary>
        /// Read on every fresh-barcode check for the prefix, and by DoFreshItemParse for the layout
        /// and scaling settings.
        /// </summary>
        private Domain.Admin.Contract.ISysSettingService _sysSetSrv;
        public VBAppService()
        {
            _sheetNoSrv = new SheetNoService();
            _vbValidator = new VBValidator();
            _priceSrv = new PriceService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Copies every master column into a new DTO, then turns each of the three operator ids
        /// into a display name with its own t_sys_operator lookup. An id with no matching operator
        /// gives an empty name. A blank id leaves that name unassigned.
        /// </summary>
        protected VBMasterDTO GetMasterDto(t_vip_birthday_plan_master master)
        {
          
            var d = new VBMasterDTO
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
                DayType = master.day_type ,
                DiscountValue = master.discount_value,
                MaxNum = master.max_num
                };
            if (!string.IsNullOrWhiteSpace(d.OperMan))
            {
                var oper = Repository.t_sys_operator.Find(d.OperMan);
                d.OperManName = oper == null ? string.Empty : oper.oper_name;
            }
            if (!string.IsNullOrWhiteSpace(d.ConfirmMan))
            {
                var confirmer = Repository.t_sys_operator.Find(d.ConfirmMan);
                d.ConfirmManName = confirmer == null ? string.Empty : confirmer.oper_name;
            }
            if (!string.IsNullOrWhiteSpace(d.StopMan))
            {
                var confirmer = Repository.t_sys_operator.Find(d.StopMan);
                d.StopManName = confirmer == null ? string.Empty : confirmer.oper_name;
            }
            return d;
        }

        public List<VBDetailDTO> GetFooterDTO(List<VBDetailDTO> details)
        {
            return new List<VBDetailDTO>();
            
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
        /// Saves details first, then branches, then the master, with one Save per group; a null or
        /// empty list is skipped. Any exception becomes its Message in err and a false result. Rows
        /// already written by earlier Save calls stay in the caller's open transaction, which must
        /// end without Commit for them to be discarded.
        /// </summary>
        protected virtual bool SaveNewEntity(t_vip_birthday_plan_master master, List<t_vip_birthday_plan_detail> details, List<t_vip_birthday_plan_branch> branches, string operId, string branchNo, ref string err)
        {
            try
            {

                if (details != null && details.Count > 0)
                {
                    Repository.Add<t_vip_birthday_plan_detail>(details);
                    Repository.Save();
                }
                if (branches != null && branches.Count > 0)
                {
                    Repository.Add<t_vip_birthday_plan_branch>(branches);
                    Repository.Save();
                }
                Repository.Add(master);
                Repository.Save();

                return true;
            }
            catch (Exception ee)
            {
                err = ee.Message;
                return false;
            }

        }

        /// <summary>
        /// Allocates a new plan number from the sheet-number service with the "VB" prefix and the
        /// given branch, and stamps the creating operator and the current time. Confirm and stop
        /// fields stay unset on a new plan.
        /// </summary>
        protected t_vip_birthday_plan_master CreateNewMaster(VBMasterDTO dto, string operId, string branchNo)
        {
            return new t_vip_birthday_plan_master()
            {
                plan_no = _sheetNoSrv.GetSheetNo("VB", branchNo),
                plan_name = dto.PlanName,
                plan_memo = dto.PlanMemo,
                begin_date = dto.BeginDate,
                end_date = dto.EndDate,
                weeks = dto.Weeks,
                oper_man = operId,
                oper_date = DateTime.Now,
                vip_type=dto.VipType,
                plan_type=dto.PlanType,
                discount_value=dto.DiscountValue,
                max_num=dto.MaxNum,
                day_type=dto.DayType
            };
        }

        /// <summary>
        /// Keeps the DTO's existing PlanNo so the row can be matched. It overwrites oper_man and
        /// oper_date with the current operator and time, and copies confirm and stop values over
        /// from the DTO.
        /// </summary>
        protected t_vip_birthday_plan_master CreateUpdateEntity(VBMasterDTO dto, string operId, string branchNo)
        {
            return new t_vip_birthday_plan_master()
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
        }

        /// <summary>
        /// 批量删除
        ///  </summary>
        public bool Delete(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null list is thrown before the try block, so it reaches the caller as an exception
            // rather than as an error string. Any later failure returns false with the exception's
            // full ToString text, stack trace included.
            if (planNoList == null) throw new System.ArgumentNullException("planNoList");
            try
            {
                // Delete(planNoList) saves inside this transaction; if it throws, the using block
                // is left without Commit and those changes are discarded.
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    this.Delete(planNoList);
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ee)
            {
                error = ee.ToString();
                return false;
            }
        }

        /// <summary>
        /// Same shape as the batch Delete: one transaction around StopSheet(planNoList, operId),
        /// committed only if that call returns normally.
        /// </summary>
        public bool StopSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (planNoList == null) throw new ArgumentNullException("planNoList");
            try
            {
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    this.StopSheet(planNoList, operId);
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ee)
            {
                error = ee.ToString();
                return false;
            }
        }

        /// <summary>
        /// Wraps ApproveSheet(planNoList, operId) in its own transaction. The inner call stamps
        /// confirm_date, confirm_man and approve_flag on every matching master.
        /// </summary>
        public bool ApproveSheet(List<string> planNoList, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (planNoList == null) throw new ArgumentNullException("planNoList");
            try
            {
                using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                {
                    this.ApproveSheet(planNoList, operId);
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ee)
            {
                error = ee.ToString();
                return false;
            }
        }

        /// <summary>
        /// Maps one detail DTO to a row under planNo. The DTO's item_no is stored in code_no, which
        /// GetDetailDTO later reads as a brand, class or item code depending on plan_type.
        /// </summary>
        protected t_vip_birthday_plan_detail CreateDetail(string planNo, VBDetailDTO dto)
        {
            return new t_vip_birthday_plan_detail()
            {
                  plan_no=planNo,
                  plan_type=dto.PlanType,
               code_no = dto.item_no 
            };
        }
        /// <summary>
        /// BranchNoList must not be null, because Select throws on a null source. An empty list
        /// gives an empty result, and SaveNewEntity then skips the branch save.
        /// </summary>
        private List<t_vip_birthday_plan_branch> CreateBranches(VBMasterDTO masterDto, string planNo)
        {
            var ret = new List<t_vip_birthday_plan_branch>();
            ret.AddRange(masterDto.BranchNoList.Select(u => new t_vip_birthday_plan_branch() { plan_no = planNo, branch_no = u.BranchNo }));
            return ret;
        }

          /// <summary>
          /// Override that maps a DTO straight to a master. It keeps the DTO's plan number and
          /// operator, and falls back to the current time only when OperDate has no value.
          /// </summary>
          protected override  t_vip_birthday_plan_master CreateEntity(VBMasterDTO dto)
        {
            return new t_vip_birthday_plan_master
            {
                plan_no = dto.PlanNo,
                plan_name= dto.PlanName,
                plan_memo=dto.PlanMemo,
                begin_date=dto.BeginDate,
                end_date=dto.EndDate,
                weeks=dto.Weeks,
                vip_type=dto.VipType,
                oper_man=dto.OperMan,
                oper_date=dto.OperDate.HasValue?dto.OperDate.Value:DateTime.Now,
                confirm_man=dto.ConfirmMan,
                confirm_date=dto.ConfirmDate,
                stop_man=dto.StopMan,
                stop_date=dto.StopDate,
                plan_type=dto.PlanType,
                discount_value=dto.DiscountValue,
                max_num=dto.MaxNum
            };
        }
        /// <summary>
        /// Returns one page of order DTOs for the masters filtered by wheres. When given, pageIndex
        /// must be 0 or more and pageSize 1 or more.
        /// </summary>
        public List<VBOrderDTO> GetOrders(List<Expression<Func<t_vip_birthday_plan_master, bool>>> wheres,
            int? pageIndex,
            int? pageSize,
            System.Linq.Expressions.Expression<Func<VBOrderDTO, object>> orderBy,
            bool asc,
            out  int total)
        {
            if (pageIndex != null && pageIndex < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var ret = new List<VBOrderDTO>();
            // Paging is applied on oper_date newest first only without an orderBy; with one, the
            // page is taken from the rows it orders.
            var entities = Repository.Query<t_vip_birthday_plan_master, DateTime?>(wheres,
                e => e.oper_date, false,
                orderBy == null ? pageIndex : null, orderBy == null ? pageSize : null, out total);
            // GetOrderDTO yields a query, since OrderBy accepts an expression here, so the
            // ordering and paging below run before it is materialised.
            var dtos = GetOrderDTO(entities);
            if (orderBy != null)
            {
                dtos = asc ? dtos.OrderBy(orderBy) : dtos.OrderByDescending(orderBy);
                // pageIndex counts from 1 on this path: pageIndex 3 with pageSize 20 skips (3 - 1)
                // * 20 = 40 rows and takes 20. Paging needs both values; if either is missing,
                // every sorted row is returned.
                if (pageIndex.HasValue && pageSize.HasValue)
                    dtos = dtos.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value);

            }
            // The result is a new list, empty when nothing matched.
            var resultList = dtos.ToList();
            if (resultList.Count > 0)
            {
                ret.AddRange(resultList);
            }
            return ret;

        }

        /// <summary>
        /// Detail rows for one plan, paged by GetInnerDetails and then given names by GetDetailDTO.
        /// An empty planNo is rejected before any query runs.
        /// </summary>
        public List<VBDetailDTO> GetDetails(string planNo,
        string branchNo,
            int? pageIndex,
            int? pageSize,
            out  int total)
        {
            if (string.IsNullOrEmpty(planNo)) throw new System.ArgumentNullException("planNo");
            if (pageIndex != null && pageIndex < 0) throw new System.ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0) throw new System.ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            var ret = new List<VBDetailDTO>();
            var entities = GetInnerDetails(planNo, pageIndex, pageSize, out total);


            var dtos = GetDetailDTO(entities);
            if (dtos != null && dtos.Any())
            {
                ret.AddRange(dtos);
            }
            return ret;

        }

        /// <summary>
        /// Returns true only when itemNo starts with the configured fresh prefix and FreshItemParse
        /// accepts it. In that case msg is the trimmed input length, a bar, and the extracted item
        /// code; otherwise msg holds the not-fresh text.
        /// </summary>
        public virtual bool ValidateItemNoIsOrNotFreshNo(Dictionary<string, object> queryParams, ref string msg)
        {
            var isOrNotFresh = false;
            // A missing itemNo key, or a null value under it, becomes an empty string, which then
            // fails the prefix test.
            var itemNo = Convert.ToString(queryParams.ContainsKey("itemNo") ? queryParams["itemNo"] : "");
            var freshNo = _sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22", true);
            //商品参数,如果生鲜商品
            var freshItem = ""; var bfreshItem = false; var bfreshWgt = false; var decfreshAmt = 0.0M; var decfreshQty = 0.0M;

            // An empty prefix setting turns off fresh parsing altogether. The prefix test uses the
            // untrimmed input, while the parser receives the trimmed one.
            if (!string.IsNullOrEmpty(freshNo) && itemNo.StartsWith(freshNo))
            {
                //判断是否是重量码，获取生鲜对照码
                var length = itemNo.Trim().Length;
                FreshItemParse(freshNo, itemNo.Trim(), out freshItem, out bfreshItem, out bfreshWgt, out decfreshAmt, out decfreshQty);
                if (bfreshItem)
                {
                    itemNo = freshItem;

                    isOrNotFresh = true;
                    // Example: an accepted 13-character code whose item part is 12345 gives msg
                    // "13|12345".
                    msg = length + "|" + itemNo;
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
            return isOrNotFresh;

        }

        /// <summary>
        /// Clears every out value and then hands over to DoFreshItemParse. The outs must be set
        /// first because DoFreshItemParse takes them by ref, and ref arguments must be definitely
        /// assigned. The four extra locals only receive its intermediate width, setting text and
        /// scaling factors, which are then dropped.
        /// </summary>
        public virtual void FreshItemParse(string strFreshNo, string itemNo, out string strFreshItem, out bool bFreshItem,
                                            out bool bFreshWgt, out decimal decFreshAmt, out decimal decFreshQty)
        {
            strFreshItem = "";
            bFreshItem = false;
            bFreshWgt = false;
            decFreshAmt = 0;
            decFreshQty = 0;

            int intItemCount = 0;
            string strItemCode = "";
            decimal decItemAmt = 0;
            decimal decWeight = 0;



            DoFreshItemParse(strFreshNo, itemNo, ref strFreshItem, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshQty,
                               ref intItemCount, ref strItemCode, ref decItemAmt, ref decWeight);
        }
    }
}
