using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class LliaoOutAppService : BaseBusinessAppService<LliaoOutMasterDTO, LliaoOutDetailDTO, LliaoOutOrderDTO, LliaoOutItemDTO, t_ms_sheet_master, t_ms_sheet_detail>
    {

        #region 创建过滤条件
        /// <summary>
        /// 创建BranchWhere表达式
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> expList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing login branch becomes "", which is not "0000", so it takes the restricted
            // path.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // When isArea is true, areaNo must not be null, since Trim is called on it.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {//选中区域分支信息

                // An area pick ignores the login branch and lists head-office branches in that
                // area, excluding trade type "1".
                expList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                //如果不是总部 不是客户专柜 才显示自己分支
                if (loginBranchNo.Trim() != "0000")
                {
                    // Trade type "1" adds no branch filter here, so only the base filters apply.
                    if (tradeType == "1")
                    {
                        //不显示自己
                    }
                    else
                    {
                        // Restricts to branches whose number starts with the login branch code, so
                        // the user sees their own branch and any numbered under it.
                        expList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {
                    expList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            return expList;
        }

        #endregion 创建过滤条件

        #region 获取分支区域
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // Without a pid every area is returned; with one, only its direct children.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            var q = query.Distinct()
                .Select(c => new BranchAreaDTO
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim(),
                });
            return q.ToList();
        }
        #endregion 获取分支区域

        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            var ret = new List<Expression<Func<t_bd_branch_area, bool>>>();
            string type = queryParams.ContainsKey("type") ? queryParams["type"].ToObject<string>() : "";
            // Only type "0" gets the base area filters; any other or missing type returns an empty
            // list and leaves areas unfiltered.
            if ("0".Equals(type))
            {
                ret.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return ret;
        }


        protected override LliaoOutMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            return new LliaoOutMasterDTO();
        }

        public override List<LliaoOutDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));

            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            var details = new List<LliaoOutDetailDTO>();

            var goodsDetails = GetDetailBySql(sheetNo);

            if (goodsDetails != null && goodsDetails.Any())
            {
                details.AddRange(goodsDetails);
            }
            // Sorting runs in memory after all lines load, and total counts every line.
            details = OrderByDetailDTOList(details)(sort)(asc);
            total = details.Count;
            return details;
        }
    }
}
