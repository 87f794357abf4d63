/*
 * Maps membership plan records (t_rm_vip_plus) to and from the DTOs used by the generic base
 * service. QueryEntity reads one plan through the base detail projection, then fills display text
 * for its coupons and coupon bags with separate SQL lookups. CreateEntity builds an entity from an
 * edited DTO. For new plans it assigns the next four-digit plan number, and when no memo is given
 * it composes a summary memo. It writes the number back into the DTO, so CreateDetails must run
 * after it for the gift rows to carry the same number. BeforeModify copies a changed monthly limit
 * onto the plan's t_rm_vip_plusinfo rows.
 */
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.eShopAPI;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class PlusVipPlanAppService : BaseInfoAppService<PlusVipPlanListDTO, PlusVipPlanDTO, t_rm_vip_plus>
    {
        /// <summary>
        /// A missing setting falls back to "0". Any other result counts as on, including a null
        /// one, because "0".Equals(null) is false.
        /// </summary>
        public bool IsVipFuncOn { get { return !"0".Equals(SysSettingSrv.GetSystemValByVarId("vafunc_19", "0", true)); } }

        public override PlusVipPlanDTO QueryEntity(List<System.Linq.Expressions.Expression<Func<t_rm_vip_plus, bool>>> lstWhere)
        {
            // Null predicates are dropped, so a caller can pass unused conditions as null. The
            // remaining ones are chained with Where, which means a row must satisfy all of them.
            List<Expression<Func<t_rm_vip_plus, bool>>> lstWhere2 = lstWhere.Where(e => e != null).ToList();

            var query = Repository.Set<t_rm_vip_plus>().AsQueryable();

            foreach (Expression<Func<t_rm_vip_plus, bool>> tmp in lstWhere2)
            {
                query = query.Where(tmp);
            }

            var data = CreateBaseDetailEntityDTO(query);
            // With no predicates this takes the first plan in whatever order the store returns.
            // When nothing matches, item stays null and null is returned without any lookups.
            var item = data.FirstOrDefault();

            if (item != null)
            {
                // Each lookup runs only when its code is filled, and it leaves null when no row
                // matches. The SQL gives cert_type '0' and '1' their own labels, and every other
                // value, NULL included, gets the discount-coupon label.
                if (!string.IsNullOrEmpty(item.new_cert_no))
                {
                    item.new_cert_type = Repository.Database.SqlQuery<string>("SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code", new SqlParameter("@cert_code", item.new_cert_no)).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(item.static_cert_no))
                {
                    item.static_cert_type =Repository.Database.SqlQuery<string>("SELECT CASE cert_type WHEN '0' THEN '代金券' WHEN '1' THEN '领用券' ELSE '折扣券' END FROM t_rm_giftcert_baseinfo WHERE cert_code=@cert_code", new SqlParameter("@cert_code", item.static_cert_no)).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(item.new_certbag_no))
                {
                    // The bag "type" fields receive the bag's name from t_vip_certbags_set, not a
                    // type code.
                    item.new_certbag_type = Repository.Database.SqlQuery<string>("SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id", new SqlParameter("@certbags_id", item.new_certbag_no)).FirstOrDefault();
                }
                if (!string.IsNullOrEmpty(item.static_certbag_no))
                {
                    item.static_certbag_type = Repository.Database.SqlQuery<string>("SELECT certbags_name FROM t_vip_certbags_set WHERE certbags_id = @certbags_id", new SqlParameter("@certbags_id", item.static_certbag_no)).FirstOrDefault();
                }
            }

            return item;
        }

        protected override Expression<Func<PlusVipPlanListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Generated numbers are zero-padded to four digits, so text order matches numeric
            // order for them.
            Expression<Func<PlusVipPlanListDTO, object>> tmp = t => t.plus_no;

            return tmp;
        }

        protected override t_rm_vip_plus CreateEntity(PlusVipPlanDTO dto, string operId)
        {
            var item = new t_rm_vip_plus()
            {
                flow_id = dto.flow_id,
                plus_no = dto.plus_no,
                plus_name = dto.plus_name,
                demo_flag=dto.demo_flag,
                sale_price = dto.sale_price,
                source_price=dto.source_price,
                vip_type = dto.vip_type,
                valid_days = dto.valid_days,
                dpfm_type=dto.dpfm_type,
                return_rate = dto.return_rate,
                limit_consume=dto.limit_consume,                
            };

            // flow_id 0 marks a plan that is not yet stored. Only then, and only when no number
            // was typed in, is a number generated. Edits keep their number.
            if (dto.flow_id == 0)
            {
                if (string.IsNullOrEmpty(dto.plus_no))
                {
                    // The LIKE pattern matches exactly four digits, so numbers of any other shape
                    // never feed the sequence.
                    string max_no = Repository.Database.SqlQuery<string>("SELECT MAX(plus_no) FROM t_rm_vip_plus WHERE plus_no like '[0-9][0-9][0-9][0-9]'").FirstOrDefault();
                    if (string.IsNullOrEmpty(max_no))
                        dto.plus_no = "0001";
                    else
                    {
                        // Example: MAX returns "0041", trimming gives "41", so the new number is
                        // 42 padded to "0042". An empty result starts at "0001".
                        int no = SIString.TryInt(max_no.TrimStart('0'));
                        dto.plus_no = (no + 1).ToString().PadLeft(4, '0');
                    }
                    // Written to both DTO and entity, because the memo below and the gift rows
                    // built later read plus_no from the DTO.
                    item.plus_no = dto.plus_no;
                }
            }
            StringBuilder memo = new StringBuilder();

            // A memo typed by the user is stored unchanged and never shortened. Only an empty memo
            // gets a composed summary.
            if (string.IsNullOrEmpty(dto.memo))
            {
                //体验方案

                if ("1".Equals(dto.demo_flag))
                {
                    // Only demo_flag exactly "1" adds the demo prefix. Prices use N2 (199 shows as
                    // "199.00"), and the limit uses N4 with current-culture separators.
                    memo.Append("【体验方案】");
                }
                //方案编号：系统自动生成，方案名称：PLUS会员，售价：¥199.00，原售价：¥234.00，有效期：365天，会员等级：PLUS会员，每月消费限额：2000.0000。
                memo.AppendFormat("方案编号：{0}，方案名称：{1}，售价：¥{2:N2}，原售价：¥{3:N2}，有效期：{4:N0}天，会员等级：{5}，每月消费限额：{6:N4}。"
                    , dto.plus_no
                    , dto.plus_name
                    , dto.sale_price
                    , dto.source_price
                    , dto.valid_days
                    , dto.vip_type_name
                    , dto.limit_consume
                    );

                // Each enabled gift appends its own line, in the order new coupon, new bag,
                // monthly coupon, monthly bag.
                if (dto.new_flag)
                {
                    memo.AppendLine();
                    //新购买PLUS会员立即赠送1张优惠券：8元代金券（满10元可用）。
                    //新购买PLUS会员90天后赠送1张优惠券：120元领用券。
                    if (dto.new_date <= 0)
                    {
                        // A day count of 0 or less is worded as an immediate gift. Only a positive
                        // count reads as "after N days".
                        memo.AppendFormat("新购买PLUS会员立即赠送1张优惠券：{0}。", dto.new_cert_name);
                    }
                    else
                    {
                        memo.AppendFormat("新购买PLUS会员{0:N0}天后赠送1张优惠券：{1}。", dto.new_date, dto.new_cert_name);
                    }
                }

                if (dto.new_bag_flag)
                {
                    memo.AppendLine();
                    //新购买PLUS会员立即赠送1个券包：999元购机送100元券包。
                    if (dto.new_bag_date <= 0)
                    {
                        memo.AppendFormat("新购买PLUS会员立即赠送1个券包：{0}。", dto.new_certbag_name);
                    }
                    else
                    {
                        memo.AppendFormat("新购买PLUS会员{0:N0}天后赠送1个券包：{1}。", dto.new_bag_date, dto.new_certbag_name);
                    }
                }

                if (dto.static_flag)
                {
                    memo.AppendLine();
                    //每月固定1号赠送1张优惠券：20件8折领用券。
                    //每月固定8号赠送1张优惠券：3元无门槛代金券。
                    memo.AppendFormat("每月固定{0:N0}号赠送1张优惠券：{1}。", dto.static_date, dto.static_cert_name);
                }
                if (dto.static_bag_flag)
                {
                    memo.AppendLine();
                    memo.AppendFormat("每月固定{0:N0}号赠送1个券包：{1}。", dto.static_bag_date, dto.static_certbag_name);
                }

                // Only the composed summary is capped. With 300 characters, Remove(250, 50) keeps
                // the first 250, which may cut mid-sentence.
                if (memo.Length > 250)
                    memo.Remove(250, memo.Length - 250);
            }
            else
            {
                memo.Append(dto.memo);
            }
            item.memo = memo.ToString();
            return item;
        }

        /// <summary>
        /// Builds one gift row per enabled option, each with quantity 1 and linked to the plan only
        /// by plus_no. A row's flow_id comes from the DTO slot: 0 for a row not yet stored,
        /// otherwise the stored row's id. With all four flags off the list is empty.
        /// </summary>
        private List<t_rm_vip_plus_gift_set> CreateDetails(PlusVipPlanDTO dto, string operId)
        {
            var details = new List<t_rm_vip_plus_gift_set>();
            if (dto.new_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.new_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = eShopAPI.PlusPlanType.New,
                    gift_type = eShopAPI.PlanGiftType.Cert,
                    gift_no = dto.new_cert_no,
                    gift_date = dto.new_date,
                    gift_qty = 1
                });
            }

            if (dto.static_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.static_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = eShopAPI.PlusPlanType.Static,
                    gift_type = eShopAPI.PlanGiftType.Cert,
                    gift_no = dto.static_cert_no,
                    gift_date = dto.static_date,
                    gift_qty = 1
                });
            }

            if (dto.new_bag_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.new_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = eShopAPI.PlusPlanType.New,
                    gift_type = eShopAPI.PlanGiftType.CertBag,
                    gift_no = dto.new_certbag_no,
                    gift_date = dto.new_bag_date,
                    gift_qty = 1
                });
            }

            if (dto.static_bag_flag)
            {
                details.Add(new t_rm_vip_plus_gift_set
                {
                    flow_id = dto.static_bag_flow_id,
                    plus_no = dto.plus_no,
                    plan_type = eShopAPI.PlusPlanType.Static,
                    gift_type = eShopAPI.PlanGiftType.CertBag,
                    gift_no = dto.static_certbag_no,
                    gift_date = dto.static_bag_date,
                    gift_qty = 1
                });
            }

            return details;
        }

        protected override t_rm_vip_plus CreateEntityForDelete(PlusVipPlanListDTO dto)
        {
            var item = new t_rm_vip_plus
            {
                flow_id = dto.flow_id,
                plus_no = dto.plus_no
            };
            return item;
        }

        protected override void BeforeModify(t_rm_vip_plus entity, string operId, string operName, string branchNo, string branchName)
        {
            // Compares with the stored plan before the update is written. "top 1 1" yields 1 when
            // a row with this number holds a different limit, and no row otherwise, which
            // SingleOrDefault reads as 0. Run after the save, it would find the limits equal and
            // skip the copy.
            int num = Repository.Database.SqlQuery<int>("select top 1 1 from t_rm_vip_plus where plus_no=@p0 and limit_consume<>@p1", entity.plus_no, entity.limit_consume).SingleOrDefault();
            if (num > 0)
            {
                // @p0 and @p1 bind by position to the two arguments that follow.
                Repository.Database.ExecuteSqlCommand("update t_rm_vip_plusinfo set limit_consume=@p1 where plus_no=@p0", entity.plus_no, entity.limit_consume);
            }
        }            
    }
}
