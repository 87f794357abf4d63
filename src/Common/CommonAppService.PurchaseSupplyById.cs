/*
 * Looks up purchase suppliers and delivery staff, and applies supplier visibility rules.
 * QueryPurchaseSupplyById matches suppliers by partial number, name or sub number. It narrows the
 * match with SupCustWhere, drops suppliers excluded from purchasing, and fills a SupplyDTO when
 * exactly one supplier can be chosen. SupCustWhere and both SupCustGrant methods read the same
 * keys from the conditions dictionary: branch_no, IsSupVisible, OperId, TradeType, IsBranchLeague
 * and BranchHeader. In each of them an OperId that is empty or "1001" skips the restrictions.
 * QueryDeliveryStaffById is separate from the others and searches drivers by partial id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 描述：通用应用服务类
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 采购订单-按ID精确查询供应商信息
        /// </summary>
        /// <param name="id">供应商id</param>
        /// <param name="currentBranchNo">当前机构编码</param>
        /// <param name="supDTO">供应商DTO</param>
        /// <param name="msg">消息提示</param>
        /// <param name="conditions">额外的过滤条件</param>
        /// <returns>0未找到，1找到一条，大于1找到多条</returns>
        public int QueryPurchaseSupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg, Dictionary<string, string> conditions)
        {
            // supDTO is set to null first so the early returns below always leave the out
            // parameter assigned; it becomes non-null only once some supplier has passed the
            // filters.
            supDTO = null;

            // A null id throws here. An empty or blank id returns 0 without setting msg.
            if (string.IsNullOrEmpty(id.Trim())) return 0;

            //组织条件
            IQueryable<t_bd_supcust_info> query = Repository.t_bd_supcust_info
                .Where(e =>
                    (
                        e.supcust_no.Contains(id.Trim()) ||
                        e.sup_name.Contains(id.Trim()) ||
                        e.sub_no.Contains(id.Trim())
                    )
                    && e.supcust_flag == "S"
                    && !e.sale_way.Equals("C")
                    );

            // The branch_grant filter is added while the query is still an IQueryable, so it
            // becomes part of the database query rather than being applied in memory.
            query = SupCustWhere(conditions, currentBranchNo, query);

            List<t_bd_supcust_info> supInfos = new List<t_bd_supcust_info>();

            // Any() runs as its own database round trip before ToList(). The message quotes id as
            // passed in, untrimmed.
            if (!query.Any())
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }

            //执行查询
            supInfos = query.ToList();


            //当前地点是否可见供应商详细信息
            bool blShowSupName = branchIsSupVisible(currentBranchNo);

            //过滤不能参与采购业务的供应商(联营)
            var sups = supInfos.Where(e => { return !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e); }).ToList();

            // Reached when every match was a joint-venture supplier or a frozen one, as judged by
            // _supSrv.
            if (sups.Count == 0)
            {
                msg = "没有符合条件的供应商！";
                return 0;
            }

            supDTO = new SupplyDTO();
            if (sups.Count == 1)
            {
                var sup = sups.First();

                if (_supSrv.CheckIsFrozenBussiness(sup))
                {
                    msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
                    return 0;
                }
                if (_supSrv.CheckIsJointVenture(sup))
                {
                    msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", sup.supcust_no);
                    return 0;
                }


                supDTO.id = sup.supcust_no;
                // When the current branch may not see supplier details, the name is masked as
                // "****" but the supplier number is still returned.
                supDTO.name = blShowSupName ? sup.sup_name : "****";
                supDTO.pay_flag = sup.pay_flag;
                supDTO.check_out_flag = sup.check_out_flag;
                supDTO.check_out_date = sup.check_out_date;
                supDTO.check_out_day = sup.check_out_day;
                DealRelativeSupplyInfo(sup, supDTO);
                return 1;
            }
            else
            {
                // With several matches, an exact number match wins: the supplier number is
                // uppercased and compared to id exactly as passed, with no trim or uppercase. For
                // example, id "S01" with matches "s01" and "S010" selects "s01" and returns 1,
                // whereas id "s01" selects neither.
                var sup = sups.FirstOrDefault(e => e.supcust_no.ToUpper() == id);
                if (sup != null)
                {
                    supDTO.id = sup.supcust_no;
                    supDTO.name = blShowSupName ? sup.sup_name : "****";
                    supDTO.pay_flag = sup.pay_flag;
                    supDTO.check_out_flag = sup.check_out_flag;
                    supDTO.check_out_date = sup.check_out_date;
                    supDTO.check_out_day = sup.check_out_day;
                    DealRelativeSupplyInfo(sup, supDTO);
                    return 1;
                }
                else
                    return sups.Count;
            }
        }


        /// <summary>
        /// 供应商可见授权总控制
        /// </summary>
        /// <param name="conditions">额外的过滤条件</param>
        /// <param name="list">供应商基本信息列表</param>
        /// <returns>授权过滤后的供应商信息列表</returns>
        public List<SupplyDTO> SupCustGrant(Dictionary<string, string> conditions, List<SupplyDTO> list)
        {
            string branch_no = conditions.ContainsKey("branch_no") ? SIConverter.TryStr(conditions["branch_no"]) : "";
            // bool.Parse accepts only "true" or "false" (case-insensitive), so any other text
            // stored under IsSupVisible or IsBranchLeague throws a FormatException.
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(SIConverter.TryStr(conditions["IsSupVisible"], "false")) : false;
            string operId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
            string TradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
            bool IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"], "false")) : false;
            string _branchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
            if (list != null && list.Any())
            {
                // For an empty OperId or "1001", the list is returned untouched, with no masking
                // and no filtering.
                if (operId != "" && operId != "1001")//超级管理员不受限制
                {
                    // For TradeType "1", league grants are checked against the caller's own
                    // branch_no; otherwise they are checked against BranchHeader, which defaults
                    // to "0000".
                    string branchHeader = TradeType == "1" ? branch_no : _branchHeader;
                    list.ForEach(v =>
                    {
                        // Every name is masked before filtering unless IsSupVisible is true.
                        v.name = blShowSupName ? v.name : "****";
                        v.name = v.name;
                    });
                    if (IsBranchLeague)
                        list = list.Where(x => x.branch_grant == branchHeader).ToList();
                    else
                    {
                        // A missing branch_no key leaves "", which also counts as a store, so only
                        // company suppliers (branch_no "0000") remain.
                        if (branch_no != "0000")//属于门店
                        {
                            list = list.Where(x => x.branch_no == "0000").ToList();//公司所属供应商
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Same rules as SupCustGrant, except that unrestricted operators get each name prefixed
        /// with its id: id "S01" and name "Acme" become "[S01]Acme".
        /// </summary>
        public List<SupplyDTO> SupCustGrant1(Dictionary<string, string> conditions, List<SupplyDTO> list)
        {
            string branch_no = conditions.ContainsKey("branch_no") ? SIConverter.TryStr(conditions["branch_no"]) : "";
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(SIConverter.TryStr(conditions["IsSupVisible"], "false")) : false;
            string operId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
            string TradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
            bool IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"], "false")) : false;
            string _branchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
            if (list != null && list.Any())
            {
                if (operId != "" && operId != "1001")//超级管理员不受限制
                {
                    string branchHeader = TradeType == "1" ? branch_no : _branchHeader;
                    list.ForEach(v =>
                    {
                        v.name = blShowSupName ? v.name : "****";
                        v.name = v.name;
                    });
                    if (IsBranchLeague)
                        list = list.Where(x => x.branch_grant == branchHeader).ToList();
                    else
                    {
                        if (branch_no != "0000")//属于门店
                        {
                            list = list.Where(x => x.branch_no == "0000").ToList();//公司所属供应商
                        }
                    }
                }
                else
                {
                    // Only the unrestricted path adds the prefix, so restricted callers get plain
                    // or masked names.
                    list.ForEach(v =>
                    {
                        v.name = "[" + v.id + "]" + v.name;
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// 供应商可见过滤总控制
        /// </summary>
        private IQueryable<t_bd_supcust_info> SupCustWhere(Dictionary<string, string> conditions, string currentBranchNo, IQueryable<t_bd_supcust_info> q)
        {
            // Unlike the grant methods, a missing branch_no key falls back to currentBranchNo
            // instead of "".
            string branch_no = conditions.ContainsKey("branch_no") ? SIConverter.TryStr(conditions["branch_no"]) : currentBranchNo;
            bool blShowSupName = conditions.ContainsKey("IsSupVisible") ? bool.Parse(SIConverter.TryStr(conditions["IsSupVisible"], "false")) : false;
            string operId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
            string TradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
            bool IsBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"], "false")) : false;
            string _branchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
            if (operId != "" && operId != "1001")//超级管理员不受限制
            {
                if (IsBranchLeague)
                {
                    // The branch is chosen the same way as in SupCustGrant, but here the filter
                    // runs on branch_grant in the query itself.
                    if (TradeType == "1")
                        q = q.Where(e => e.branch_grant == branch_no);
                    else
                        q = q.Where(e => e.branch_grant == _branchHeader);
                }
                else
                {
                    // Restricted non-league operators see only suppliers granted to "0000",
                    // whatever their own branch is. SupCustGrant, by contrast, filters on
                    // branch_no and only for store branches.
                    q = q.Where(e => e.branch_grant == "0000");
                }
            }
            return q;
        }

        /// <summary>
        /// 采购-配送司机查询
        /// </summary>
        public List<DeliveryStaffDTO> QueryDeliveryStaffById(string id, bool is_use, string branchNo)
        {
            // A null id throws, and an empty or blank id returns null rather than an empty list,
            // so callers must check for null.
            if (string.IsNullOrEmpty(id.Trim())) return null;

            List<Expression<Func<t_rm_delivery_staff, bool>>> conditions = new List<Expression<Func<t_rm_delivery_staff, bool>>>();
            // The id match is a partial match on the trimmed id, so "12" also finds "0123".
            conditions.Add(e => e.id.Contains(id.Trim()));
            conditions.Add(e => e.is_use == is_use);
            // Branch "0000" gets no branch condition and so sees drivers of every branch; any
            // other branch sees only its own drivers.
            if (branchNo != "0000")
                conditions.Add(e => e.branch_no == branchNo);

            // The condition list is passed to Repository.Query together with the id selector and
            // withDefaultQuery: true.
            var query = Repository.Query<t_rm_delivery_staff, string>(conditions, e => e.id, withDefaultQuery: true);

            //执行查询
            var result = query
                .Select(o => new DeliveryStaffDTO()
                {
                    id = o.id,
                    name = o.name.Trim()
                });

            // Only the name is trimmed in the projection; the id is returned as stored.
            return result.ToList();
        }
    }
}
