/*
 * Adds three query helpers to OOAppService. One builds branch filter expressions on top of the
 * base class's list, one turns branch-area rows into id/name/parent DTOs, and one loads a sheet's
 * detail lines through raw SQL. Query parameters arrive in a dynamic dictionary, and an absent key
 * becomes an empty string. The detail loader reads the sheet master first to get its branch
 * number. It then runs the SQL, which joins item info, nine code names and that branch's stock
 * totals, and finally computes per-line totals in memory.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService
    {
        /// <summary>
        /// 创建分店调用条件表达式
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // The conditions below are appended to whatever the base class already returned, not
            // substituted for it.
            List<Expression<Func<t_bd_branch_info, bool>>> expressionList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // An absent key leaves an empty string, which the tests below treat as a login branch
            // other than "0000".
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";//归属分店
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";

            // Area mode keeps branches whose class number starts with the trimmed area number,
            // whose header is "0000" and whose trade type is not "1".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                expressionList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && (e.branch_header == "0000" && e.trade_type != "1"));
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // When tradeType is "1", nothing is added, so only the base filters apply.
                if (tradeType != "1")
                {
                    // Matches on the first four characters of the branch number; for example,
                    // login "0012 " trims to "0012", so branch "001205" passes and "001305" does
                    // not.
                    expressionList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // Reached only when the trimmed login branch is "0000" outside area mode.
                expressionList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
            }
            return expressionList;
        }


        /// <summary>
        /// 转换分店区域DTO
        /// </summary>
        /// <param name="query"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // An empty or absent pid leaves the query unfiltered, so all areas are returned.
            string pid=queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";

            if (!String.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the rows before projection, and ids are trimmed; for example, code
            // "01 " named "East" becomes id "01" and name "[01]East".
            return query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            }).ToList();
        }





        public List<OODetailDTO> GetDetailBySql(string sheet_no)
        {
            // A sheet number with no master row has no lines.
            var sheet = this.Repository.t_im_sheet_master.FirstOrDefault(a => a.sheet_no == sheet_no);
            // A sheet number with no master row returns an empty list before any SQL runs.
            if (sheet == null)
                return new List<OODetailDTO>();
            // The master's branch number scopes the stock totals below; a null value is passed as
            // DBNull.
            string branch_no = sheet.branch_no;

            StringBuilder sb = new StringBuilder();
            // The CTE sums stock and averages cost per item for that one branch, so each detail
            // line joins to at most one stock row.
            sb.AppendLine(";with stockQty as (");
            sb.AppendLine("select branch_no=s.branch_no,s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            sb.AppendLine("where branch_no = @branch_no");
            sb.AppendLine("group by s.branch_no,s.item_no");
            sb.AppendLine(")");
            sb.AppendLine("select ");
            sb.AppendLine("flow_id = d.flow_id,");
            sb.AppendLine("row_id = d.row_id,");
            sb.AppendLine("branch_no = m.branch_no,");
            sb.AppendLine("d_branch_no = m.d_branch_no,");
            sb.AppendLine("item_no = i.item_no,");
            sb.AppendLine("item_name = i.item_name,");

            sb.AppendLine("item_size = i.item_size,");
            sb.AppendLine("item_subno = i.item_subno,");
            sb.AppendLine("item_rem = i.item_rem,");
            sb.AppendLine("item_supcust = i.item_supcust,");
            // The nine classification codes are looked up by type S1 to S9, and each one is empty
            // when it has no matching code row.
            sb.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sb.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sb.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sb.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sb.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sb.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sb.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sb.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sb.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sb.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00),");
            sb.AppendLine("item_price = i.price,");
            sb.AppendLine("spec = i.purchase_spec,");
            sb.AppendLine("unit_no = i.unit_no,");
            sb.AppendLine("real_qty = d.real_qty,");
            sb.AppendLine("sheet_no = d.sheet_no,");
            sb.AppendLine("large_qty = d.large_qty,");
            sb.AppendLine("memo = d.memo,");
            sb.AppendLine("sale_price = d.sale_price,");

            sb.AppendLine("sub_amt = d.sub_amt,");
            // Worked example: valid price 11, quantity 2 and tax 0.1 give 22 / 1.1 = 20. The
            // line's tax falls back to the item's purchase tax and then to 0.
            sb.AppendLine("not_tax_amt = d.valid_price * d.real_qty / (1 + ISNULL(d.tax,ISNULL(i.purchase_tax,0.00))),");
            // This column falls back directly to 0, without using the item's purchase tax.
            sb.AppendLine("tax = ISNULL(d.tax,0.00),");
            sb.AppendLine("price = d.valid_price,");
            sb.AppendLine("valid_date = d.valid_date,");
            sb.AppendLine("stock_type = i.stock_type,");
            sb.AppendLine("item_barcode = d.item_barcode,");
            sb.AppendLine("produce_date = d.produce_date,");

            sb.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sb.AppendLine("product_area = i.product_area,");
            sb.AppendLine("box_conn_qty = i.box_conn_qty");

            sb.AppendLine("from t_im_sheet_detail d");
            sb.AppendLine("inner join t_im_sheet_master m on d.sheet_no = m.sheet_no");
            sb.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // It is a left join, so items with no stock row in the branch still appear, with stock
            // and cost shown as 0.
            sb.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");
            sb.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sb.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sb.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sb.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sb.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sb.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sb.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sb.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sb.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");


            sb.AppendLine("where d.sheet_no=@sheet_no");
            var paramList = new List<SqlParameter>();
            // Both values are sent as parameters, so neither is spliced into the SQL text.
            paramList.Add(new SqlParameter("@sheet_no", sheet_no));
            paramList.Add(new SqlParameter("@branch_no", (object)branch_no ?? DBNull.Value));
            var dtoList2 = this.Repository.QueryReadUncommitted<OODetailDTO>(sb.ToString(), paramList.ToArray());
            foreach (var item in dtoList2)
            {
                // Null values count as zero; for example, sale price 5 and quantity 3 give 15.
                item.sale_total = (item.sale_price.HasValue ? item.sale_price.Value : 0) * (item.real_qty.HasValue ? item.real_qty.Value : 0);
                // Extracts the tax contained in the tax-inclusive sub_amt; for example, 22 at tax
                // 0.1 gives 22 × 0.1 / 1.1 = 2.
                item.tax_amt = (item.sub_amt.HasValue ? item.sub_amt.Value : 0) * (item.tax.HasValue ? item.tax.Value : 0) / ((item.tax.HasValue ? item.tax.Value : 0) + 1);
                var s_amt = (item.sale_total.HasValue ? item.sale_total.Value : 0);
                // This is the margin as a share of the sale total; for example, a sale total of 15
                // and sub_amt of 12 give 0.2. A zero sale total divides by 1 instead, so the
                // result is minus sub_amt.
                item.avg_rate = (s_amt - (item.sub_amt.HasValue ? item.sub_amt.Value : 0)) / (s_amt == 0 ? 1 : s_amt);
            }

            return dtoList2;
        }
    }
}
