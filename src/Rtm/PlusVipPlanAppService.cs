/*
 * Stores membership plans together with their gift settings. A plan row (t_rm_vip_plus) has up to
 * four gift rows (t_rm_vip_plus_gift_set) tied to it by plus_no: a coupon and a coupon bag for new
 * buyers, and a coupon and a bag given monthly. Insert and Modify first build the plan with
 * CreateEntity, which may assign its number, then the gift rows with CreateDetails. They write
 * both inside one database transaction, and Modify also removes gift rows whose option was
 * switched off. Delete keeps the rows and marks the plan stopped. Failures other than a null
 * argument come back through the error text and a null or false result.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.eShopAPI;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL.Backup;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class PlusVipPlanAppService
        : BaseInfoAppService<PlusVipPlanListDTO, PlusVipPlanDTO, t_rm_vip_plus>
    {
        /// <summary>
        /// plus会员卡开启标识
        /// </summary>
        public bool IsVipFuncOn
        {
            get
            {
                // A missing setting falls back to "0". Any other value, a null result included,
                // counts as on.
                var ret = SysSettingSrv.GetSystemValByVarId("vafunc_19", "0", true);
                return !"0".Equals(ret);
            }
        }

        public override PlusVipPlanDTO QueryEntity(List<Expression<Func<t_rm_vip_plus, bool>>> lstWhere)
        {
            // Dropping nulls lets a caller leave optional conditions empty. The remaining
            // predicates are chained, so every one must hold.
            var exps = lstWhere.Where(e => e != null).ToList();

            IQueryable<t_rm_vip_plus> q = Repository.Set<t_rm_vip_plus>();
            foreach (Expression<Func<t_rm_vip_plus, bool>> exp in exps)
            {
                q = q.Where(exp);
            }

            IQueryable<PlusVipPlanDTO> qdto = CreateBaseDetailEntityDTO(q);
            // An empty filter list yields the first plan in store order. No match returns null and
            // skips all four lookups.
            PlusVipPlanDTO detailDTO = qdto.FirstOrDefault();
            if (detailDTO != null)
            {
                // Each lookup runs only for a filled code and leaves null when nothing matches.
                // The coupon query maps cert_type '0' and '1' to two labels, and every other
                // value, NULL included, to the discount label.
                if (!string.IsNullOrEmpty(detailDTO.new_cert_no))
                {
                    detailDTO.new_cert_type = Repository.Database
                        .SqlQuery<string>(
                            "SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code",
                            new SqlParameter("@cert_code", detailDTO.new_cert_no)).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(detailDTO.static_cert_no))
                {
                    detailDTO.static_cert_type = Repository.Database
                        .SqlQuery<string>(
                            "SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code",
                            new SqlParameter("@cert_code", detailDTO.static_cert_no)).FirstOrDefault();
                }
                // The bag "type" fields are filled with the bag's name, not a code.
                if (!string.IsNullOrEmpty(detailDTO.new_certbag_no))
                {
                    detailDTO.new_certbag_type = Repository.Database
                        .SqlQuery<string>(
                            @"SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id",
                            new SqlParameter("@certbags_id", detailDTO.new_certbag_no)).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(detailDTO.static_certbag_no))
                {
                    detailDTO.static_certbag_type = Repository.Database
                        .SqlQuery<string>(
                            @"SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id",
                            new SqlParameter("@certbags_id", detailDTO.static_certbag_no)).FirstOrDefault();
                }
            }
            return detailDTO;
        }

        protected override IQueryable<PlusVipPlanListDTO> CreateBaseEntityDTO(IQueryable<t_rm_vip_plus> entities)
        {
            // GroupJoin followed by SelectMany over DefaultIfEmpty forms a left outer join, so
            // plans whose vip_type matches no level are still listed. vip_type "ALL", in any
            // letter case, shows the all-levels label instead of a joined name. Each flag is true
            // when any gift row of that plan type exists, whether coupon or bag.
            return entities.GroupJoin(Repository.t_rm_vip_type, e => e.vip_type, t => t.type_id, (e, ts) => new { e = e, ts = ts })
                .SelectMany(h => h.ts.DefaultIfEmpty(), (h, t) => new PlusVipPlanListDTO()
                {
                    flow_id = h.e.flow_id,
                    plus_no = h.e.plus_no,
                    plus_name = h.e.plus_name,
                    sale_price = h.e.sale_price,
                    valid_days = h.e.valid_days,
                    vip_type = "ALL".Equals(h.e.vip_type, StringComparison.CurrentCultureIgnoreCase) ? "所有等级" : t.type_name,
                    new_flag = Repository.t_rm_vip_plus_gift_set.Any(x => x.plus_no == h.e.plus_no && x.plan_type == PlusPlanType.New),
                    static_flag = Repository.t_rm_vip_plus_gift_set.Any(x => x.plus_no == h.e.plus_no && x.plan_type == PlusPlanType.Static),
                    demo_flag=h.e.demo_flag,
                    memo=h.e.memo,
                    stop_flag=h.e.stop_flag
                });
        }

        protected override Expression<Func<PlusVipPlanListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Zero-padding keeps text order and numeric order in step for generated numbers.
            return t => t.plus_no;
        }

        /// <summary>
        /// 创建实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_rm_vip_plus CreateEntity(PlusVipPlanDTO dto, string operId)
        {
            var entity = new t_rm_vip_plus
            {
                flow_id = dto.flow_id,
                plus_no = dto.plus_no,
                plus_name = dto.plus_name,
                demo_flag = dto.demo_flag,
                sale_price = dto.sale_price,
                source_price = dto.source_price,
                vip_type = dto.vip_type,
                valid_days = dto.valid_days,
                dpfm_type=dto.dpfm_type,
                return_rate=dto.return_rate,
                limit_consume=dto.limit_consume
            };
            // Only a new plan (flow_id 0) with no typed number gets one generated. Edited plans
            // keep the number they carry.
            if (dto.flow_id == 0)
            {
                if (string.IsNullOrEmpty(dto.plus_no))
                {
                    // MAX considers only four-digit numbers, so codes of any other shape do not
                    // affect the sequence.
                    var strMaxNo =
                        Repository.Database.SqlQuery<string>(
                            @"SELECT MAX(plus_no) FROM t_rm_vip_plus WHERE plus_no like '[0-9][0-9][0-9][0-9]'")
                            .FirstOrDefault();
                    if (string.IsNullOrEmpty(strMaxNo))
                    {
                        dto.plus_no = "0001";
                    }
                    else
                    {
                        // Example: "0099" trims to "99" and becomes 100, padded to "0100". A null
                        // or empty MAX starts at "0001".
                        var maxNo = strMaxNo.TrimStart('0').TryInt();
                        dto.plus_no = (maxNo + 1).ToString().PadLeft(4, '0');
                    }
                    // The write-back matters: the memo below and CreateDetails both read plus_no
                    // from the DTO.
                    entity.plus_no = dto.plus_no;
                }
            }
            var memo = new StringBuilder();
            // A user memo is kept unchanged and is not shortened. The summary is composed only
            // when it is empty.
            if (string.IsNullOrEmpty(dto.memo))
            {
                if ("1".Equals(dto.demo_flag))
                {
                    memo.Append("【体验方案】");
                }
                // N2 shows 199 as "199.00", and N4 shows four decimals. Both use the current
                // culture's separators.
                memo.AppendFormat("方案编号：{0}，方案名称：{1}，售价：¥{2:N2}，原售价：¥{3:N2}，有效期：{4:N0}天，会员等级：{5}，每月消费限额：{6:N4}。",
                    dto.plus_no, dto.plus_name, dto.sale_price, dto.source_price, dto.valid_days, dto.vip_type_name, dto.limit_consume);
                // The lines follow the order new coupon, new bag, monthly coupon, monthly bag,
                // which differs from the order of gift rows in CreateDetails.
                if (dto.new_flag)
                {
                    memo.AppendLine();
                    // Only a positive day count is worded as a delay. 0 or a negative value reads
                    // as an immediate gift.
                    if (dto.new_date > 0)
                    {
                        memo.AppendFormat("新购买PLUS会员{0:N0}天后赠送1张优惠券：{1}。", dto.new_date, dto.new_cert_name);
                    }
                    else
                    {
                        memo.AppendFormat("新购买PLUS会员立即赠送1张优惠券：{0}。", dto.new_cert_name);
                    }
                }
                if (dto.new_bag_flag)
                {
                    memo.AppendLine();
                    if (dto.new_bag_date > 0)
                    {
                        memo.AppendFormat("新购买PLUS会员{0:N0}天后赠送1个券包：{1}。", dto.new_bag_date, dto.new_certbag_name);
                    }
                    else
                    {
                        memo.AppendFormat("新购买PLUS会员立即赠送1个券包：{0}。", dto.new_certbag_name);
                    }
                }
                // Monthly gifts print their date value as the day of the month.
                if (dto.static_flag)
                {
                    memo.AppendLine();
                    memo.AppendFormat("每月固定{0:N0}号赠送1张优惠券：{1}。", dto.static_date, dto.static_cert_name);
                }
                if (dto.static_bag_flag)
                {
                    memo.AppendLine();
                    memo.AppendFormat("每月固定{0:N0}号赠送1个券包：{1}。", dto.static_bag_date, dto.static_certbag_name);
                }
                // Only the composed summary is cut: a 260-character text keeps its first 250.
                if (memo.Length > 250)
                {
                    memo.Remove(250, memo.Length - 250);
                }
            }
            else
            {
                memo.Append(dto.memo);
            }
            entity.memo = memo.ToString();
            return entity;
        }

        /// <summary>
        /// 创建条目实体集合
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        private List<t_rm_vip_plus_gift_set> CreateDetails(PlusVipPlanDTO dto, string operId)
        {
            // Adds one row per enabled option, each with quantity 1, in the order new coupon,
            // monthly coupon, new bag, monthly bag. flow_id comes from the DTO slot: Modify adds
            // rows with 0 and updates rows with a positive id. No flags set gives an empty list.
            var items = new List<t_rm_vip_plus_gift_set>();
            if (dto.new_flag)
            {
                items.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.new_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.New,
                    gift_type = PlanGiftType.Cert,
                    gift_no = dto.new_cert_no,
                    gift_date = dto.new_date,
                    gift_qty = 1
                });
            }
            if (dto.static_flag)
            {
                items.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.static_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.Static,
                    gift_type = PlanGiftType.Cert,
                    gift_no = dto.static_cert_no,
                    gift_date = dto.static_date,
                    gift_qty = 1
                });
            }
            if (dto.new_bag_flag)
            {
                items.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.new_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.New,
                    gift_type = PlanGiftType.CertBag,
                    gift_no = dto.new_certbag_no,
                    gift_date = dto.new_bag_date,
                    gift_qty = 1
                });
            }
            if (dto.static_bag_flag)
            {
                items.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.static_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = PlusPlanType.Static,
                    gift_type = PlanGiftType.CertBag,
                    gift_no = dto.static_certbag_no,
                    gift_date = dto.static_bag_date,
                    gift_qty = 1
                });
            }
            return items;
        }

        protected override t_rm_vip_plus CreateEntityForDelete(PlusVipPlanListDTO dto)
        {
            // Only the key fields are set. Delete uses this object only for validation, and its
            // update goes by plus_no.
            var enitity =
                new t_rm_vip_plus
                {
                    flow_id = dto.flow_id,
                    plus_no = dto.plus_no,
                };
            return enitity;
        }

        /// <summary>
        /// Plan and gift rows are built before the transaction opens, so the MAX query for a new
        /// number runs outside it. Inside, BeforeInsert and validation come first. Then gift rows
        /// and plan are added, saved in one Save, and AfterInsert runs before the commit. Any
        /// exception, including one from CreateEntity, becomes the error text and a null result. A
        /// transaction left uncommitted is rolled back when the using block disposes it.
        /// </summary>
        public override PlusVipPlanDTO Insert(PlusVipPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                // Thrown before the try block, so a null argument reaches the caller as an
                // exception rather than as error text.
                throw new ArgumentNullException("data");
            }

            try
            {
                t_rm_vip_plus entity = CreateEntity(data, operId);
                var items = CreateDetails(data, operId);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        // A failed validation returns null and leaves error as the validator set
                        // it.
                        transaction.Rollback();
                        return null;
                    }
                    if (items != null && items.Count > 0)
                    {
                        // Gift rows reference the plan by plus_no rather than by its generated
                        // flow_id, so they can be added before the plan.
                        Repository.Add(items);
                    }
                    Repository.Add(entity);
                    Repository.Save();

                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                // Runs after the commit, outside the transaction.
                DealReturnDTOAfterInsert(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        protected override void BeforeModify(t_rm_vip_plus entity, string operId, string operName, string branchNo, string branchName)
        {
            // Compares with the stored plan before the update below is saved. "top 1 1" yields 1
            // when a row with this number holds a different limit; otherwise it returns no row,
            // which reads as 0. Because this runs inside Modify's transaction, a later validation
            // failure also undoes the copied limit.
            var result = Repository.Database.SqlQuery<int>("select top 1 1 from t_rm_vip_plus where plus_no=@p0 and limit_consume<>@p1", entity.plus_no, entity.limit_consume)
                .SingleOrDefault();
            // Copies the new limit onto every t_rm_vip_plusinfo row of the plan. @p0 and @p1 bind
            // by position.
            if(result>0)
                Repository.Database.ExecuteSqlCommand("update t_rm_vip_plusinfo set limit_consume=@p1 where plus_no=@p0", entity.plus_no, entity.limit_consume);
        }

        /// <summary>
        /// Follows the Insert pattern but reconciles gift rows. BeforeModify and validation run
        /// first. Then stale rows are removed and the rest are added or updated by flow_id. Plan
        /// and gifts are saved together before the commit, and exceptions become error text with a
        /// null result.
        /// </summary>
        public override PlusVipPlanDTO Modify(PlusVipPlanDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            try
            {
                t_rm_vip_plus entity = CreateEntity(data, operId);
                var items = CreateDetails(data, operId);

                using (var transaction = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return null;
                    }
                    // A positive slot id means a stored row existed. If the rebuilt list holds no
                    // row with that id, the option was switched off and the row is removed.
                    // Example: clearing static_flag with static_flow_id 17 leaves no item 17, so
                    // row 17 is removed. A slot id of 0 is never checked.
                    if (data.new_flow_id > 0 && (items == null || !items.Any(x => x.flow_id == data.new_flow_id)))
                    {
                        Repository.Remove(new t_rm_vip_plus_gift_set { flow_id = data.new_flow_id });
                    }
                    if (data.static_flow_id > 0 && (items == null || !items.Any(x => x.flow_id == data.static_flow_id)))
                    {
                        Repository.Remove(new t_rm_vip_plus_gift_set { flow_id = data.static_flow_id });
                    }
                    if (data.new_bag_flow_id > 0 && (items == null || !items.Any(x => x.flow_id == data.new_bag_flow_id)))
                    {
                        Repository.Remove(new t_rm_vip_plus_gift_set { flow_id = data.new_bag_flow_id });
                    }
                    if (data.static_bag_flow_id > 0 && (items == null || !items.Any(x => x.flow_id == data.static_bag_flow_id)))
                    {
                        Repository.Remove(new t_rm_vip_plus_gift_set { flow_id = data.static_bag_flow_id });
                    }
                    if (items != null && items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            // Rows with flow_id 0 have not been stored and are added. Rows with an
                            // id are updated in place.
                            if (item.flow_id == 0)
                            {
                                Repository.Add(item);
                            }
                            else
                            {
                                Repository.Update(item);
                            }
                        }
                    }
                    // Plan and gift changes reach the database in the single Save that follows.
                    Repository.Update(entity);
                    Repository.Save();

                    AfterModify(entity, operId, operName, branchNo, branchName);
                    transaction.Commit();
                }

                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Soft delete: after validation, the plan's rows get stop_flag '1' and stay in place, and
        /// gift rows are untouched. A failed validation or an exception returns false with error
        /// set.
        /// </summary>
        public override bool Delete(PlusVipPlanListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            try
            {
                var entity = CreateEntityForDelete(data);
                using (var transaction = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        transaction.Rollback();
                        return false;
                    }
                    // Matches on plus_no rather than flow_id, so every row sharing that number is
                    // stopped.
                    Repository.Database.ExecuteSqlCommand("UPDATE t_rm_vip_plus SET stop_flag='1' WHERE plus_no = @plus_no", new SqlParameter("@plus_no", data.plus_no));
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
    }
}
