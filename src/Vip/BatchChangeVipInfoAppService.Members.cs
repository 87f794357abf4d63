/*
 * Lists members for the batch-change screen and checks a salesman transfer. CreateEntityDTO builds
 * a deferred query that left-joins members with branch, card type and salesman, projects each row
 * into a DTO, then applies the caller's filters. LoadDetails narrows that query to card numbers
 * from an import file. ValidateBeforeChangeSaleManExpress returns false with the reason in
 * message, or true with message left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class BatchChangeVipInfoAppService
    {
        /// <summary>
        /// The members as the batch-change screen lists them (the columns of GetSqlString: card,
        /// person, issuing branch, type name, points left, stored-value balance as stored, status
        /// text, parent card, salesman, referrer), with every condition applied.
        /// </summary>
        protected virtual IQueryable<BatchChangeVipInfoDTO> CreateEntityDTO(List<Expression<Func<BatchChangeVipInfoDTO, bool>>> wheres)
        {
            // The left joins through DefaultIfEmpty keep members with no matching branch, type or
            // salesman. For such a member type_name and sale_name come back null, while
            // branch_name comes back as "".
            var query = from a in Repository.t_rm_vip_info
                        join b in Repository.t_bd_branch_info on a.branch_no equals b.branch_no into bs
                        from b in bs.DefaultIfEmpty()
                        join t in Repository.t_rm_vip_type on a.card_type equals t.type_id into ts
                        from t in ts.DefaultIfEmpty()
                        join c in Repository.t_rm_saleman on a.sale_id equals c.sale_id into cs
                        from c in cs.DefaultIfEmpty()
                        select new BatchChangeVipInfoDTO
                        {
                            // now_acc_num is acc_num minus dec_num with nulls counted as 0, so 120
                            // and null give 120. card_status codes "0" to "4" become status text,
                            // and any other code gives "".
                            card_id = a.card_id,
                            card_no = a.card_no,
                            vip_name = a.vip_name,
                            mobile = a.mobile,
                            vip_end_date = a.vip_end_date,
                            branch_no = a.branch_no ?? "",
                            branch_name = b.branch_name ?? "",
                            card_type = a.card_type,
                            type_name = t.type_name,
                            now_acc_num = (a.acc_num ?? 0) - (a.dec_num ?? 0),
                            residual_amt = a.residual_amt,
                            consum_amt = a.consum_amt ?? 0,
                            card_status = a.card_status == "0" ? "正常" : a.card_status == "1" ? "无效" : a.card_status == "2" ? "挂失"
                                : a.card_status == "3" ? "作废" : a.card_status == "4" ? "黑名单" : "",
                            father_card = a.father_card,
                            sale_id = a.sale_id,
                            sale_name = c.sale_name,
                            referrer_id = a.referrer_id
                        };
            // A null list counts as no conditions. Each expression adds its own Where, so all
            // conditions must hold, and nothing runs until the caller enumerates.
            foreach (var where in wheres ?? new List<Expression<Func<BatchChangeVipInfoDTO, bool>>>())
                query = query.Where(where);
            return query;
        }

        /// <summary>The members whose card numbers an import file lists.</summary>
        protected virtual List<BatchChangeVipInfoDTO> LoadDetails(string[] cardNos)
        {
            // Null or empty numbers and duplicates are dropped. If no number is left, the Contains
            // filter matches no member and the result is empty.
            var numbers = cardNos.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToList();
            return CreateEntityDTO(new List<Expression<Func<BatchChangeVipInfoDTO, bool>>> { d => numbers.Contains(d.card_no) }).ToList();
        }

        /// <summary>
        /// Before the members of one salesman go to another: both salesmen are given, they differ,
        /// and the new one is a salesman of the archive.
        /// </summary>
        protected virtual bool ValidateBeforeChangeSaleManExpress(string oldSaleMan, string newSaleMan, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrWhiteSpace(oldSaleMan) || string.IsNullOrWhiteSpace(newSaleMan))
            {
                message = "原营业员和新营业员不能为空！";
                return false;
            }
            // The two salesmen are compared after trimming, so "S01 " and "S01" count as the same.
            if (oldSaleMan.Trim() == newSaleMan.Trim())
            {
                message = "原营业员和新营业员不能相同！";
                return false;
            }
            // The existence check uses newSaleMan as given, without trimming.
            if (!Repository.t_rm_saleman.Any(s => s.sale_id == newSaleMan))
            {
                message = string.Format("营业员【{0}】不存在！", newSaleMan);
                return false;
            }
            return true;
        }
    }
}
