/*
 * Builds branch and area query results and sheet detail rows for this service, overriding base
 * behaviour. Branch filtering starts from the base list of predicates and adds at most one more,
 * chosen by the area flag, the login branch and the trade type. Area rows can be narrowed by
 * parent code and are projected into DTOs with bracketed codes in their names. Sheet details come
 * from one parameterized SQL query keyed on the sheet and its master's branch; sale and tax totals
 * are then computed in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService
    {
        /// <summary>
        /// Missing loginBranchNo or tradeType keys become empty strings. An empty login branch is
        /// not "0000", so it takes the store path. areaNo must be non-null when isArea is true,
        /// because Trim is called on it.
        /// </summary>
        public override List<Expression<Func<t_bd_branch_info, Boolean>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            List<Expression<Func<t_bd_branch_info, Boolean>>> whereSearch = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // Example: isArea true and areaNo " 01 " keep branches whose class number starts with
            // "01", whose branch_header is "0000" and whose trade_type is not "1".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {  //区域
                whereSearch.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {//门店
                    // Trade type "1" adds no predicate, so only the base filters apply.
                    if (tradeType == "1")
                    {//发货门店包括部门

                    }
                    else
                    {
                        // Matches on the first four characters of branch_no; login "0101" keeps
                        // "0101001" but not "0102001".
                        whereSearch.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else
                {//总部
                    // The same header and trade-type condition as the area case, without the class
                    // prefix.
                    whereSearch.Add(e => e.branch_header == "0000" && e.trade_type != "1");
                }
            }
            return whereSearch;
        }

        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // pid is converted with ToObject<string>; when the key is absent or the value is
            // empty, every area row is returned.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";

            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            // Distinct runs on the entity rows before projection. Example: code "01 " named
            // "North" becomes id "01" and name "[01]North".
            IQueryable<BranchAreaDTO> queryDTO = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim(),
            });
            return queryDTO.ToList();
        }

        /// <summary>
        /// Ignores the master row and returns a newly constructed DTO.
        /// </summary>
        protected override MKMasterDTO GetMasterDTO(t_ms_sheet_master master)
        {
            MKMasterDTO masterDTO = new MKMasterDTO();

            return masterDTO;
        }

        public List<MKDetailDTO> GetDetailBySql(string sheet_no)
        {
            t_ms_sheet_master model = (from a in this.Repository.t_ms_sheet_master
                                       where a.sheet_no == sheet_no
                                       select a).FirstOrDefault();
            // A sheet number with no master row has no lines.
            if (model == null)
                return new List<MKDetailDTO>();
            // The master's branch restricts the stock totals, so the stock columns describe the
            // branch that owns the sheet.
            string branch_no = model.branch_no;
            StringBuilder strSql = new StringBuilder();

            // The CTE sums stock per item for that branch and averages avg_cost, so each detail
            // row joins to at most one stock row.
            strSql.AppendLine(";with stockQty as (");
            strSql.AppendLine("select branch_no=s.branch_no,s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            strSql.AppendLine("where branch_no = @branch_no");
            strSql.AppendLine("group by s.branch_no,s.item_no");
            strSql.AppendLine(")");

            strSql.AppendLine("select ");
            strSql.AppendLine("flow_id = d.flow_id,");
            strSql.AppendLine("row_id = d.row_id,");
            strSql.AppendLine("branch_no = m.branch_no,");
            strSql.AppendLine("d_branch_no = m.d_branch_no,");
            strSql.AppendLine("item_no = i.item_no,");
            strSql.AppendLine("item_name = i.item_name,");
            strSql.AppendLine("item_size = i.item_size,");
            strSql.AppendLine("item_subno = i.item_subno,");
            strSql.AppendLine("item_rem = i.item_rem,");
            strSql.AppendLine("item_supcust = i.item_supcust,");
            strSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            strSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            strSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            strSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            strSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            strSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            strSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            strSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            strSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            strSql.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00),");
            strSql.AppendLine("item_price = i.price,");
            strSql.AppendLine("spec = i.purchase_spec,");
            strSql.AppendLine("unit_no = i.unit_no,");
            strSql.AppendLine("real_qty = d.real_qty,");
            strSql.AppendLine("sheet_no = d.sheet_no,");
            strSql.AppendLine("large_qty = d.large_qty,");
            strSql.AppendLine("memo = d.memo,");
            strSql.AppendLine("sale_price = d.sale_price,");
            strSql.AppendLine("sub_amt = d.sub_amt,");
            // The line value is treated as tax-inclusive. The detail tax is used, then the item
            // purchase_tax, then 0. Example: 11.5 × 2 / 1.15 = 20.
            strSql.AppendLine("not_tax_amt = d.valid_price * d.real_qty / (1 + ISNULL(d.tax,ISNULL(i.purchase_tax,0.00))),");
            // Unlike not_tax_amt, this column does not fall back to the item purchase tax.
            strSql.AppendLine("tax = ISNULL(d.tax,0.00),");
            strSql.AppendLine("price = d.valid_price,");
            strSql.AppendLine("valid_date = d.valid_date,");
            strSql.AppendLine("stock_type = i.stock_type,");
            strSql.AppendLine("produce_date = d.produce_date,");
            strSql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            strSql.AppendLine("product_area = i.product_area,");
            strSql.AppendLine("box_conn_qty = i.box_conn_qty");
            strSql.AppendLine("from t_ms_sheet_detail d");
            strSql.AppendLine("inner join t_ms_sheet_master m on d.sheet_no = m.sheet_no");
            strSql.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // This is a left join, so items with no stock in the branch still appear, with
            // my_stock and cost_price set to 0.
            strSql.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");

            // Each of the nine item attribute codes is resolved against base codes of type S1
            // through S9. A code with no match yields an empty string.
            strSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            strSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            strSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            strSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            strSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            strSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            strSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            strSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            strSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            strSql.AppendLine("where d.sheet_no=@sheet_no");

            List<SqlParameter> pars = new List<SqlParameter>();

            pars.Add(new SqlParameter("@sheet_no", sheet_no));
            // A null master branch is sent as DBNull, because SqlParameter needs DBNull rather
            // than null.
            pars.Add(new SqlParameter("@branch_no", (object)branch_no ?? DBNull.Value));
            List<MKDetailDTO> list = this.Repository.QueryReadUncommitted<MKDetailDTO>(strSql.ToString(), pars.ToArray());
            foreach (MKDetailDTO item in list)
            {
                // Null price, quantity, amount or tax values count as 0.
                item.sale_total = item.sale_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                // Extracts the tax portion from the tax-inclusive sub_amt. Example: 115 × 0.15 /
                // 1.15 = 15.
                item.tax_amt = item.sub_amt.GetValueOrDefault() * item.tax.GetValueOrDefault() / (1 + item.tax.GetValueOrDefault());
            }
            return list;

        }
    }
}
