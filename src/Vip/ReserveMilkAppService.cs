/*
 * Manages member milk reservation plans, each stored as a plan row plus child rows for excluded
 * weekdays and delivery times, all keyed by the plan id. Insert validates the member, branch,
 * salesperson, item and member area. It then writes the plan first and uses the generated id for
 * the child rows, all in one transaction. Modify reads the stored plan untracked and recalculates
 * the used and left quantities depending on whether the item changed. It then replaces all child
 * rows, or falls back to Insert when no stored plan exists. Delete removes a plan and its children
 * together, DtoToEntity and EntityConvertToDto map between the DTO and the rows, and
 * GetTotalDeliveryDays runs the DeliveryCount calculation without touching the database.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Every method here works against the Repository context supplied by BaseDataAppService; the
    /// transactions are opened on that context's Database.
    /// </summary>
    public class ReserveMilkAppService : BaseDataAppService<ReserveMilkDTO, t_rm_vip_reserve_milk_plan>
    {
        #region Overrides

        /// <summary>  
        /// 创建一个实体对象。  
        /// </summary>
        protected override t_rm_vip_reserve_milk_plan CreateEntity(ReserveMilkDTO dto)
        {
            // Insert and Modify build their own plan entities, so this empty instance is not the
            // one they save.
            return new t_rm_vip_reserve_milk_plan();
        }

        /// <summary>
        /// 获取实体DTO并支持查询。
        /// </summary>  
        protected override IQueryable<ReserveMilkDTO> CreateEntityDTO(IQueryable<t_rm_vip_reserve_milk_plan> entities, string query)
        {
            #region 查询

            return null;

            #endregion
        }

        /// <summary>  
        /// 获取默认的排序表达式。  
        /// </summary>  
        protected override Expression<Func<ReserveMilkDTO, object>> CreateDefaultOrderByExpression()
        {
            return null;
        }

        /// <summary>
        /// 向仓储上下文中插入实体，并更新其相关数据。
        /// </summary>
        public override ReserveMilkDTO Insert(ReserveMilkDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null DTO throws, while every later failure sets error and returns null without
            // writing anything.
            if (data == null) throw new ArgumentNullException("data");
            // Checks run in a fixed order (member, branch, non-centre branch, salesperson, item,
            // member area) and the first failure decides the error text.
            if (!new VipMemberValidator().IsExisits(data.CardId))
            {
                error = string.Format("会员[{0}]不存在或无效！", data.CardId);
                return null;
            }

            //判断分店是否存在
            if (!new BranchService().IsExisits(data.BranchNo))
            {
                error = string.Format("分店[{0}]不存在或无效！", data.BranchNo);
                return null;
            }
            // A branch that exists is still rejected when IsExisitsCenter reports it as a
            // distribution centre.
            if (new BranchService().IsExisitsCenter(data.BranchNo))
            {
                error = string.Format("分店[{0}]为配送中心，请重新选择！", data.BranchNo);
                return null;
            }
            //判断业务员是否存在
            var saleMan = new SaleManService().QuerySaleManById(data.SaleId);
            if (saleMan == null)
            {
                error = string.Format("营业员[{0}]不存在或无效！", data.SaleId);
                return null;
            }
            //判断商品明细是否存在
            if (!new ItemInfoService().IsExisits(data.ItemNo))
            {
                error = string.Format("商品[{0}]不存在或无效！", data.ItemNo);
                return null;
            }
            //判断区域是否异常
            if (!new VipAreaValidator().IsExisits(data.CardId))
            {
                error = "该会员无效不存在或没有关联区域！";
                return null;
            }
            try
            {
                // A new plan starts with nothing delivered, so ordering 30 stores used 0 and left
                // 30; the operator date comes from the local clock.
                var plan = new t_rm_vip_reserve_milk_plan
                {
                    begin_date = data.BeginDate,
                    end_date = data.EndDate,
                    card_id = data.CardId,
                    item_no = data.ItemNo,
                    delivery_type = data.DeliveryType,
                    sale_id = data.SaleId,
                    item_quantity = data.ItemQuantity,
                    used_quantity = 0,//已派送数量
                    left_quantity = data.ItemQuantity, //data.ItemQuantity - 0(②　剩余数量 = 订奶数量 – 已派送数量)
                    delivery_once_quantity = data.DeliveryOnceQuantity,
                    delivery_days = data.DeliveryDays,
                    unit_price = data.UnitPrice,
                    total_price = data.TotalPrice,
                    oper_id = operId,
                    oper_date = DateTime.Now,
                    memo = data.Memo,
                    branch_no = data.BranchNo,
                    plan_state = data.PlanState,
                    continuity_delivery_days = data.ContinuityDeliveryDays,
                    interval_days = data.IntervalDays
                };
                // The transaction covers both saves, so the plan and its child rows commit
                // together; disposing it without Commit rolls back.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    Repository.Add(plan);
                    // The plan is saved first so that plan.id holds the generated key before any
                    // child row references it; if this save reports zero rows, no child rows are
                    // written but the transaction still commits.
                    if (Repository.Save() > 0)
                    {
                        // Each list element becomes its own row, duplicates included; a null list
                        // throws and ends in the catch below.
                        var notDeliveryWeek = (from o in data.NotDeliveryWeek
                                               select new t_rm_vip_notdelivery_week { plan_id = plan.id, notdelivery_week = o }).ToList();

                        var deliveryTime = (from o in data.DeliveryTime
                                            select new t_rm_vip_delivery_time { plan_id = plan.id, delivery_time = o }).ToList();
                        Repository.Add(deliveryTime);
                        Repository.Add(notDeliveryWeek);
                        Repository.Save();
                    }
                    trans.Commit();
                }

                // The generated key is copied back, and the same DTO instance is returned to the
                // caller.
                data.Id = plan.id;
                return data;
            }
            catch (Exception ex)
            {
                // Any exception, from validation services aside, becomes the error message with a
                // null result.
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 查询。
        /// </summary>
        public ReserveMilkDTO QueryEntity(int planId)
        {
            // Find returns null for an unknown id, in which case the converter below yields a DTO
            // with default values.
            var plan = Repository.t_rm_vip_reserve_milk_plan.Find(planId);
            var notDeliveryWeek = Repository.t_rm_vip_notdelivery_week.Where(u => u.plan_id == planId);
            var deliveryTimes = Repository.t_rm_vip_delivery_time.Where(u => u.plan_id == planId);

            DeliveryCount count = new DeliveryCount();
            var ret = count.CountForDeliveryDate(plan, notDeliveryWeek.ToList().Select(i => i.notdelivery_week).ToList(), deliveryTimes.Select(u => u.delivery_time).ToList());

            // The child queries are passed unenumerated and run inside the converter.
            return EntityConvertToDto(plan, notDeliveryWeek, deliveryTimes);
        }

        /// <summary>
        /// 从仓储上下文中删除实体。
        /// </summary>
        public override bool Delete(ReserveMilkDTO data)
        {
            int ret = 0;

            using (var trans = Repository.Database.BeginTransaction())
            {
                // A stub holding only the key is attached and marked deleted, so the plan row is
                // removed without loading it.
                var plan = new t_rm_vip_reserve_milk_plan { id = data.Id };
                Repository.t_rm_vip_reserve_milk_plan.Attach(plan);
                Repository.t_rm_vip_reserve_milk_plan.Remove(plan);

                // Child rows are loaded and removed before the single Save, so the plan and its
                // children disappear in one commit.
                var notDeliveryWeek = Repository.t_rm_vip_notdelivery_week.Where(u => u.plan_id == data.Id);
                Repository.t_rm_vip_notdelivery_week.RemoveRange(notDeliveryWeek.ToList());

                var deliveryTime = Repository.t_rm_vip_delivery_time.Where(u => u.plan_id == data.Id);
                Repository.t_rm_vip_delivery_time.RemoveRange(deliveryTime.ToList());

                ret = Repository.Save();
                trans.Commit();
            }

            // Success means Save reported at least one affected row.
            return ret > 0;
        }

        /// <summary>  
        /// 修改。  
        /// </summary>
        public override ReserveMilkDTO Modify(ReserveMilkDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                var plan = new t_rm_vip_reserve_milk_plan();
                var notDeliveryWeek = new List<t_rm_vip_notdelivery_week>();
                var deliveryTimes = new List<t_rm_vip_delivery_time>();
                // The plan is detached and carries data.Id; the new child rows carry the same id.
                DtoToEntity(data, ref plan, ref notDeliveryWeek, ref deliveryTimes);
                plan.oper_id = operId;
                plan.oper_date = DateTime.Now;

                // The stored row is read without tracking, so the context holds only the detached
                // plan for this key when it is updated.
                var planInfo = Repository.t_rm_vip_reserve_milk_plan.AsNoTracking().FirstOrDefault(u => u.id == data.Id);
                if (planInfo == null)
                {
                    // When no stored plan matches, the DTO goes through Insert with full
                    // validation and receives a newly generated id.
                    return Insert(data, operId, operName, branchNo, branchName, ref error);
                }
                //修改不判断订奶模式

                //判断是否可修改
                if (planInfo.item_quantity >= 0 && planInfo.used_quantity >= planInfo.item_quantity && planInfo.left_quantity <= 0)
                {
                    error = string.Format("该订奶单[{0}]已派送完订奶数，不允许修改！", planInfo.id);
                    return null;
                }
                // For the same item, the delivered count is kept. If the ordered quantity changed,
                // left is the new quantity minus used, so a stored 30 with 12 used, changed to 40,
                // gives 28. An unchanged quantity keeps the stored left value.
                if (planInfo.item_no == plan.item_no)
                {
                    plan.used_quantity = planInfo.used_quantity;
                    plan.left_quantity = planInfo.item_quantity != plan.item_quantity
                        ? (plan.item_quantity - planInfo.used_quantity)
                        : planInfo.left_quantity;
                }
                else
                {
                    //保存商品变更记录
                    var msg = "";
                    // For a different item, the change record is saved first; if that fails, its
                    // message is returned and the plan is not touched.
                    var result = new ItemInfoService().AddItemChangeRecord(data.Id, data.CardId, data.ItemNo, data.UnitPrice, operId, data.PlanState, data.SaleId, ref msg);

                    if (!result)
                    {
                        error = msg;
                        return null;
                    }
                    // Left is reset to the full new quantity for the new item.
                    plan.left_quantity = plan.item_quantity;
                }
                // The old child rows are read untracked here, then removed inside the transaction
                // before the new rows are added, so the lists are replaced wholesale.
                var notDeliveryWeekList = Repository.t_rm_vip_notdelivery_week.AsNoTracking().Where(u => u.plan_id == data.Id);
                var deliveryTimeList = Repository.t_rm_vip_delivery_time.AsNoTracking().Where(u => u.plan_id == data.Id);

                using (var trans = Repository.Database.BeginTransaction())
                {
                    Repository.Update(plan);
                    //先全部删除原有记录，再添加新的记录
                    Repository.Remove(notDeliveryWeekList.ToList());
                    Repository.Add(notDeliveryWeek);
                    Repository.Remove(deliveryTimeList.ToList());
                    Repository.Add(deliveryTimes);
                    Repository.Save();
                    trans.Commit();
                }
                // The input DTO is returned as given; its Id is not refreshed.
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// A null plan gives an empty DTO without running the child queries. Used and left
        /// quantities and operator fields are not copied into the DTO.
        /// </summary>
        private ReserveMilkDTO EntityConvertToDto(t_rm_vip_reserve_milk_plan plan, IQueryable<t_rm_vip_notdelivery_week> notDeliveryWeek, IQueryable<t_rm_vip_delivery_time> deliveryTimes)
        {
            var dat = new ReserveMilkDTO();
            if (plan == null) return dat;

            dat.BeginDate = plan.begin_date;
            dat.BranchNo = plan.branch_no;
            dat.CardId = plan.card_id;
            dat.DeliveryDays = plan.delivery_days;
            dat.DeliveryOnceQuantity = plan.delivery_once_quantity;
            dat.DeliveryTime = deliveryTimes.Select(u => u.delivery_time).ToList();
            dat.DeliveryType = plan.delivery_type;
            dat.EndDate = plan.end_date;
            dat.Id = plan.id;
            dat.ItemNo = plan.item_no;
            dat.ItemQuantity = plan.item_quantity;
            dat.Memo = plan.memo;
            dat.UnitPrice = plan.unit_price;
            dat.TotalPrice = plan.total_price;
            dat.SaleId = plan.sale_id;
            dat.IntervalDays = plan.interval_days;
            dat.ContinuityDeliveryDays = plan.continuity_delivery_days;
            dat.NotDeliveryWeek = notDeliveryWeek.Select(u => u.notdelivery_week).ToList();
            dat.PlanState = plan.plan_state;
            return dat;
        }

        /// <summary>
        /// Copies every DTO field into the plan except used and left quantities and the operator id
        /// and date, which callers set themselves. A null NotDeliveryWeek or DeliveryTime list
        /// throws.
        /// </summary>
        private void DtoToEntity(ReserveMilkDTO data, ref t_rm_vip_reserve_milk_plan plan, ref List<t_rm_vip_notdelivery_week> notDeliveryWeek, ref List<t_rm_vip_delivery_time> deliveryTimes)
        {
            plan.id = data.Id;
            plan.continuity_delivery_days = data.ContinuityDeliveryDays;
            plan.interval_days = data.IntervalDays;
            plan.item_quantity = data.ItemQuantity;
            plan.item_no = data.ItemNo;
            plan.plan_state = data.PlanState;
            plan.sale_id = data.SaleId;
            plan.total_price = data.TotalPrice;
            plan.unit_price = data.UnitPrice;
            plan.begin_date = data.BeginDate;
            plan.branch_no = data.BranchNo;
            plan.end_date = data.EndDate;
            plan.card_id = data.CardId;
            plan.delivery_days = data.DeliveryDays;
            plan.delivery_once_quantity = data.DeliveryOnceQuantity;
            plan.delivery_type = data.DeliveryType;
            plan.memo = data.Memo;
            notDeliveryWeek.AddRange(data.NotDeliveryWeek.Select(i => new t_rm_vip_notdelivery_week { plan_id = data.Id, notdelivery_week = i }));
            deliveryTimes.AddRange(data.DeliveryTime.Select(u => new t_rm_vip_delivery_time { plan_id = data.Id, delivery_time = u }));
        }

        #endregion Private Methods

        #region 计算

        /// <summary>
        /// The entity is built only in memory and nothing is saved. DeliveryDays is overwritten
        /// with the number of dates DeliveryCount returns, so 20 computed dates give 20.
        /// </summary>
        public ReserveMilkDTO GetTotalDeliveryDays(ReserveMilkDTO data)
        {
            var plan = new t_rm_vip_reserve_milk_plan();
            var notDeliveryWeek = new List<t_rm_vip_notdelivery_week>();
            var deliveryTimes = new List<t_rm_vip_delivery_time>();
            DtoToEntity(data, ref plan, ref notDeliveryWeek, ref deliveryTimes);

            DeliveryCount count = new DeliveryCount();
            var ret = count.CountForDeliveryDate(plan, notDeliveryWeek.ToList().Select(u => u.notdelivery_week).ToList(), deliveryTimes.Select(u => u.delivery_time).ToList());
            data.DeliveryDays = ret.DeliveryDate.Count;
            return data;
        }

        /// <summary>
        /// 判断会员是乜存在区域里面
        /// </summary>
        public bool GetVipDeliveryZone(ReserveMilkDTO data)
        {
            // Applies the same member-area check that Insert uses before saving a plan.
            var result = new VipAreaValidator().IsExisits(data.CardId);

            return result;
        }
        #endregion

    }
}
