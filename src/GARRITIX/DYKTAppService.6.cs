using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYKTAppService : BaseBusinessAppService<DYKTMasterDTO, DYKTDetailDTO, DYKTOrderDTO, DYKTItemDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region  重写基类虚方法
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, object> queryParams)
        {
            // A missing key gives "", which means no filter. Present values are JSON tokens read
            // through ToObject.
            string type = !queryParams.ContainsKey("type") ? "" : ((dynamic)queryParams["type"]).ToObject<string>();
            string pid = !queryParams.ContainsKey("pid") ? "" : ((dynamic)queryParams["pid"]).ToObject<string>();

            if (!string.IsNullOrEmpty(type))
            {
                // Type "1" without a parent keeps only top-level areas, whose parent is null or
                // empty. With a parent, the children filter below applies instead. Other non-empty
                // types add nothing here.
                if ("1".Equals(type) && string.IsNullOrEmpty(pid))
                {
                    query = query.Where(p => p.branch_cls_parent == null || p.branch_cls_parent == "");
                }
            }
            if (!string.IsNullOrEmpty(pid))
            {
                //上级
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            //  排除重复项
            IQueryable<t_bd_branch_area> query2 = query.Distinct();

            // For example, code " 01 " named "Fruit" gives id "01" and name "[01]Fruit".
            var result = query2.Select(c => new BranchAreaDTO()
                {
                    id = c.branch_clsno.Trim(),
                    name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                    pid = c.branch_cls_parent.Trim()
                });

            return result.ToList();
        }

        /// <summary>
        ///     生成分类表达式查询条件(是否增加排除机构条件）
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_area, bool>>> CreateBranchAreaWhereExpression(
            bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            var result = new List<Expression<Func<t_bd_branch_area, bool>>>();

            string type = !queryParams.ContainsKey("type") ? "" : ((dynamic)queryParams["type"]).ToObject<string>();
            // Base area conditions apply only when type is "0". Any other type, including a
            // missing one, returns an empty list, so areas are not restricted.
            if ("0".Equals(type))
            {
                result.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo, queryParams));
            }
            return result;
        }

        public override List<DYKTDetailDTO> GetFooterDTO(List<DYKTDetailDTO> details)
        {
            var footerRows = new List<DYKTDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal send_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                foreach(var detail in details)
                {
                    // Null values count as zero, e.g. 2, null and 3 sum to 5.
                    large_qty += detail.large_qty.GetValueOrDefault(0);
                    real_qty += detail.real_qty.GetValueOrDefault(0);
                    send_qty += detail.send_qty.GetValueOrDefault(0);
                    sub_amt += detail.sub_amt.GetValueOrDefault(0);
                    sale_total += detail.sale_total.GetValueOrDefault(0);
                    tax_amt += detail.tax_amt.GetValueOrDefault(0);
                }
                footerRows.Add(new DYKTDetailDTO {
                    item_no="合计",
                    large_qty=large_qty,
                    real_qty = real_qty,
                    send_qty = send_qty,
                    sub_amt = sub_amt,
                    sale_total = sale_total,
                    tax_amt = tax_amt
                });
            }
            // With null or empty details there is still exactly one totals row, carrying only the
            // label, so the footer always has one row.
            if(footerRows.Count==0)
            {
                footerRows.Add(new DYKTDetailDTO
                {
                    item_no = "合计"
                });
            }
            return footerRows;
        }
        #endregion

        #region 重写基类受保护的虚方法
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(
            Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        #endregion
    }
}
