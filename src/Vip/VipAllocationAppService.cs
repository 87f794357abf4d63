/*
 * Records reassignments of VIP cards from one salesperson to another as rows in
 * t_vip_allocation_flow, and lists active salespeople with how many VIP records each holds.
 * QuerySalesman pages salespeople through Repository.Query, left-joins their branch, and counts
 * matching VIP rows for each under optional card and branch filters. One Save overload inserts one
 * flow row per supplied item inside a transaction. The other builds a parameterized INSERT ...
 * SELECT from a filter, first counting the matching VIPs and stopping when there are none. Both
 * overloads return false with the message in err on failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipAllocationAppService : BaseInfoAppService<VipAllocationListDTO, VipAllocationDTO, t_rm_vip_info>
    {
        /// <summary>
        /// Returns null for any input; allocation records are written by the Save overloads below,
        /// not through this hook.
        /// </summary>
        protected override t_rm_vip_info CreateEntity(VipAllocationDTO dto, string operId)
        {
            return null;
        }


        protected override t_rm_vip_info CreateEntityForDelete(VipAllocationListDTO dto)
        {
            return null;
        }
        /// <summary>
        /// The default ordering key for list results is card_id.
        /// </summary>
        protected override Expression<Func<VipAllocationListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipAllocationListDTO, object>> expr = t => t.card_id;
            return expr;
        }

        //查询导购下的VIP的数量
        public List<VipAllocationSalesmanDTO> QuerySalesman(string cardType, string cardNo, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            // The only condition keeps salespeople whose sale_status is "0". Ordering by sale_id,
            // paging and the out total are left to Repository.Query, so total counts salespeople,
            // not VIPs.
            var where = new List<Expression<Func<t_rm_saleman, bool>>>();
            where.Add(x => x.sale_status == "0");
            var e = Repository.Query(where, x => x.sale_id, true, pageIndex, pageSize, out total);

            // The left join keeps a salesperson in the result even when no branch row matches
            // their branch_no.
            var r = from s in e
                    join b in Repository.t_bd_branch_info on s.branch_no equals b.branch_no into bb
                    from b in bb.DefaultIfEmpty()
                    select new VipAllocationSalesmanDTO()
                    {
                        pid = "",
                        sale_id = s.sale_id.Trim(),
                        sale_name = s.sale_name.Trim(),
                        vip_count = Repository.t_rm_vip_info.Where(i => i.sale_id == s.sale_id && (string.IsNullOrEmpty(cardType) || i.card_type == cardType) && (string.IsNullOrEmpty(cardNo) || i.card_no == cardNo) && (string.IsNullOrEmpty(branchNo) || i.branch_no == branchNo)).Count(i => 1 == 1),
                        branch_no = s.branch_no,
                        branch_name = b.branch_name
                    };

            return r.ToList();
        }

        public bool Save(List<VipAllocationFlowDTO> data, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // An empty or null list throws here, before the try block, so the caller gets an
            // exception rather than a message in err.
            if (data == null || data.Count == 0)
                throw new ArgumentNullException("data");
            try
            {
                // Wrapping every insert in one transaction means either all flow rows are stored
                // or none are.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        foreach (var i in data)
                        {
                            var flow = new t_vip_allocation_flow
                            {
                                card_id = i.card_id,
                                old_oper_id = i.old_sale_id,
                                new_oper_id = i.new_sale_id,
                                oper_id = operId,
                                oper_date = DateTime.Now
                            };
                            Repository.Add(flow);
                        }
                        Repository.Save();
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The rollback undoes any partial work, and the rethrow reaches the outer
                        // catch, which turns the message into err.
                        trans.Rollback();
                        throw ex;
                    }
                }

                return true;
            }
            catch (Exception pe)
            {
                err = pe.Message;
                return false;
            }
        }


  
        public bool Save(VipAllocationFilter filter, string CurrentOperId, string CurrentOperName, string CurrentBranchNo, string CurrentBranchName, ref string err, FocusHelper focus)
        {
            try
            {
                var pars = new List<SqlParameter>();
                var builder = new StringBuilder();
                var baseBuilder = new StringBuilder();
                // The INSERT header is kept apart from the SELECT in dataBuilder because that
                // SELECT is used twice: once for the count and once as the insert source.
                baseBuilder.AppendLine(" insert into t_vip_allocation_flow(card_id, old_oper_id, new_oper_id, oper_id, oper_date) ");
                var dataBuilder = new StringBuilder();
                dataBuilder.AppendLine("select v.card_id as card_id, v.sale_id as old_oper_id, @newsaleid as new_oper_id, @oper_id as oper_id, @oper_date as oper_date  ");
                dataBuilder.AppendLine("from t_rm_vip_info as v  ");
                dataBuilder.AppendLine("left join t_rm_saleman as s on s.sale_id = v.sale_id ");
                // "where 1=1" lets every optional condition below be appended starting with "
                // and".
                dataBuilder.AppendLine("where 1=1 ");
                pars.Add(new System.Data.SqlClient.SqlParameter("@oper_id", CurrentOperId) { SqlDbType = SqlDbType.VarChar, Size = 6 });
                // DateTime.Now is read once, so every inserted row shares the same oper_date.
                pars.Add(new System.Data.SqlClient.SqlParameter("@oper_date", DateTime.Now) { SqlDbType = SqlDbType.DateTime });
                pars.Add(new System.Data.SqlClient.SqlParameter("@newsaleid", filter.newSaleId) { SqlDbType = SqlDbType.VarChar, Size = 6 });
                var saleId = filter.saleId;
                if (!string.IsNullOrEmpty(saleId))
                {
                    // "-1" picks VIPs without a salesperson: s.sale_id is null after the left
                    // join, or empty, or blank. An empty saleId picks the opposite set, meaning
                    // only VIPs that do have one.
                    if (saleId == "-1")
                    {
                        dataBuilder.AppendFormat(" and (s.sale_id is null or s.sale_id = '' or rtrim(s.sale_id) = '') ");
                    }
                    else
                    {
                        dataBuilder.AppendFormat(" and (s.sale_id = @sale_id) ");
                        pars.Add(new System.Data.SqlClient.SqlParameter("@sale_id", saleId) { SqlDbType = SqlDbType.VarChar, Size = 6 });
                    }
                }
                else
                {
                    dataBuilder.AppendFormat(" and (not (s.sale_id is null or s.sale_id = '' or rtrim(s.sale_id) = '')) ");
                }

                var card_type = filter.card_type;   
                if (!string.IsNullOrEmpty(card_type))
                {
                    dataBuilder.AppendFormat(" and (v.card_type = @card_type) ");
                    pars.Add(new System.Data.SqlClient.SqlParameter("@card_type", card_type) { SqlDbType = SqlDbType.VarChar, Size = 2 });
                }
                var card_no = filter.card_no;
                if (!string.IsNullOrEmpty(card_no))
                {
                    // This is a contains match, so "123" also matches card number "A12345".
                    dataBuilder.AppendFormat(" and (v.card_no like '%'+@card_no+'%') ");
                    pars.Add(new System.Data.SqlClient.SqlParameter("@card_no", card_no) { SqlDbType = SqlDbType.VarChar, Size = 20 });
                }
                var branch_no = filter.branch_no;
                if (!string.IsNullOrEmpty(branch_no))
                {
                    dataBuilder.AppendFormat(" and (v.branch_no = @branch_no) ");
                    pars.Add(new System.Data.SqlClient.SqlParameter("@branch_no", branch_no) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }

                // The count wraps the same SELECT as a derived table, so it sees exactly the rows
                // the insert would take.
                builder.AppendFormat(@"select count(1) as cnt from ({0}) as t", dataBuilder.ToString());
                // The parameters are cloned for each command because ADO.NET does not let one
                // SqlParameter belong to two commands' collections, and pars is needed again for
                // the insert.
                var r = this.Repository.QueryReadUncommitted<int?>(builder.ToString(), pars.Select(x => ((ICloneable)x).Clone() as SqlParameter).ToArray());
                // A null result, a null first value or a zero count ends here with "no matching
                // members" and false, and nothing is inserted.
                if (r == null || r.First() == null || !(r.First() > 0))
                {
                    err = string.Format(@"没有符合条件的会员！");
                    return false;
                }

                baseBuilder.AppendLine(dataBuilder.ToString());

                //这里进行移到VIP
                var ret = this.Repository.Database.ExecuteSqlCommand(baseBuilder.ToString(), pars.Select(x => ((ICloneable)x).Clone()).ToArray());
                // The count reported in err comes from the earlier count query, not from the rows
                // affected by the insert.
                var total = r.First().Value;
                err = string.Format(@"实际符合条件的会员数为【{0}】", total);
                return true;
            }
            catch (System.Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }
}
