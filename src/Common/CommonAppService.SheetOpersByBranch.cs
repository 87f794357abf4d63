/*
 * Three operator lookups for pickers on document and transfer screens share one pattern. Each
 * builds a list of filter expressions over t_sys_operator from the optional text, document type,
 * status and branch inputs. The list goes to Repository.Query with the paging arguments and
 * oper_id as the key, which also returns the total through the out parameter. The matching rows
 * are projected to OperDTO with trimmed names.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        /// <summary>
        /// 单据 选择采购或销售人员
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<OperDTO> QuerySheetOpers(string query, string operType, string operStatus, int? pageIndex, int? pageSize, string sheetType, out int total)
        {
            // The filters are collected here and passed together to Repository.Query below.
            List<Expression<Func<t_sys_operator, bool>>> conditions = new List<Expression<Func<t_sys_operator, bool>>>();

           
            // query must not be null, because Trim is called on it. Blank text adds no filter, so
            // every operator is a candidate.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                //指定查询方式
                conditions.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            //增加筛选条件
            if (!string.IsNullOrEmpty(sheetType.Trim()))
            {
                // This is a substring test on the list text, not a code lookup. "PI" matches only
                // this list. A value such as "O" occurs in both lists, so it adds both the buyer
                // and the salesman filters.
                if ("PO,PI,RO".Contains(sheetType.Trim()))
                {
                    conditions.Add(x => x.buyer_flag != "0");
                }
                if ("SO,SS,RI".Contains(sheetType.Trim()))
                {
                    conditions.Add(x => x.salesman_flag != "0");
                }
            }

            
            //状态是否为空
            if (operType == null || string.IsNullOrEmpty(operType))
            {
                // operStatus is only read when operType is empty, and then it must not be null.
                // The lowercase compare makes "All" and "ALL" act like "all", which keeps
                // operators with the status 停用.
                if (operStatus.ToLower() != "all")
                {
                    // Operators whose status is 停用 are left out unless "all" was asked for.
                    conditions.Add(e => e.oper_status != "停用");
                }
            }

            // total is filled by the repository from the same conditions and paging values.
            var c = Repository.Query(conditions, m => m.oper_id, true, pageIndex, pageSize, out total);
            // Names are trimmed, while ids are passed through unchanged.
            var dtos = c.Select(e => new OperDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return dtos.ToList();
        }
        /// <summary>
        /// 选择调出调入门店时用到
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<OperDTO> QueryOpers(string query, string operType, string operStatus, int? pageIndex, int? pageSize, string branchNo, string tradeType, out int total)
        {
            List<Expression<Func<t_sys_operator, bool>>> conditions = new List<Expression<Func<t_sys_operator, bool>>>();

            // The query-text filter works the same way as in the first overload.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                //指定查询方式
                conditions.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

           
            //状态是否为空
            if (string.IsNullOrWhiteSpace(operType))
            {
                if (operStatus.ToLower() != "all")
                {
                    conditions.Add(e => e.oper_status != "停用");
                }
            }
            // A blank branchNo leaves out the branch filter, so operators of any branch are
            // returned.
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                if (tradeType == "1")
                {
                    // For tradeType "1", this runs a separate query first and loads the branch
                    // numbers into memory. It selects the given branch and the branches whose
                    // header is that branch, kept only when branch_no is exactly 4 characters. For
                    // example, "0001" yields "0001" plus its 4-character child branches. A
                    // branchNo that is not 4 characters is not in the list itself.
                    var branchList = Repository.t_bd_branch_info.Where(e => (e.branch_no == branchNo || e.branch_header == branchNo) && e.branch_no.Length == 4).Select(e => e.branch_no).ToList();
                    // The in-memory list is matched against each operator's branch_no.
                    conditions.Add(e => branchList.Contains(e.branch_no));
                }
                else
                {
                    // Any other tradeType, including null, limits the result to an exact match on
                    // branchNo.
                    conditions.Add(e => e.branch_no.Equals(branchNo));
                }
            }
            var c = Repository.Query(conditions, m => m.oper_id, true, pageIndex, pageSize, out total);
            var dtos = c.Select(e => new OperDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return dtos.ToList();
        }

        /// <summary>
        /// 选择采购及销售人员时用到
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<OperDTO> QuerySheetOpers(string query, string operType, string operStatus, int? pageIndex, int? pageSize, string branchNo, string tradeType, string sheetType, out int total)
        {
            List<Expression<Func<t_sys_operator, bool>>> conditions = new List<Expression<Func<t_sys_operator, bool>>>();

            if (!string.IsNullOrEmpty(query.Trim()))
            {
                //指定查询方式
                conditions.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }
            //增加筛选条件
            if (!string.IsNullOrEmpty(sheetType.Trim()))
            {
                // This overload combines the document-type filter of the first QuerySheetOpers
                // with the branch filter of QueryOpers. sheetType must not be null.
                if ("PO,PI,RO".Contains(sheetType.Trim()))
                {
                    conditions.Add(x => x.buyer_flag != "0");
                }
                if ("SO,SS,RI".Contains(sheetType.Trim()))
                {
                    conditions.Add(x => x.salesman_flag != "0");
                }
            }

            //状态是否为空
            if (string.IsNullOrWhiteSpace(operType))
            {
                if (operStatus.ToLower() != "all")
                {
                    conditions.Add(e => e.oper_status != "停用");
                }
            }
            if (!string.IsNullOrWhiteSpace(branchNo))
            {
                if (tradeType == "1")
                {
                    // This runs a separate branch query before the operator query, as in
                    // QueryOpers.
                    var branchList = Repository.t_bd_branch_info.Where(e => (e.branch_no == branchNo || e.branch_header == branchNo) && e.branch_no.Length == 4).Select(e => e.branch_no).ToList();
                    conditions.Add(e => branchList.Contains(e.branch_no));
                }
                else
                {
                    conditions.Add(e => e.branch_no.Equals(branchNo));
                }
            }
            var c = Repository.Query(conditions, m => m.oper_id, true, pageIndex, pageSize, out total);
            var dtos = c.Select(e => new OperDTO
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return dtos.ToList();
        }

    }
}
