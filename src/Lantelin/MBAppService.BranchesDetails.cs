/*
 * Narrows branch lookups, lists the detail rows of a sheet, and turns branch-area queries into
 * tree nodes for a partial service class. The branch filter appends conditions to the base class's
 * list, chosen by whether an area number is given and whether the login branch is "0000".
 * GetDetails gets every row of a sheet from GetDetailBySql, then sorts, counts and pages them in
 * memory. GetDetailBySql runs one raw SQL query that joins detail, master, item, per-branch stock
 * totals and nine code lookups, then fills two computed amounts on each row.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {
        // D2B-Start

        /// <summary>
        /// 构建机构基础数据查询条件的方法，可被子类重写，扩展自定义查询条件-序时簿
        /// </summary>
        /// <param name="isArea">是否是区域编号</param> 
        /// <param name="areaNo">当前登陆机构所属的区域编号</param> 
        /// <returns>机构基础数据的{t_bd_branch_info}查询条件list</returns> 
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // Conditions added below are appended to whatever the base override returned, so base
            // conditions are kept.
            List<Expression<Func<t_bd_branch_info, bool>>> whereExpressions = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing key yields an empty string rather than an exception, and the same holds
            // for tradeType.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // The area filter applies only when isArea is set and areaNo is non-blank after
            // trimming; otherwise the login branch decides.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Prefix match on the class number: areaNo "01" matches class "0102". Only
                // branches headed by "0000" with trade type other than "1" are kept.
                whereExpressions.Add(tbranch => tbranch.branch_clsno.StartsWith(areaNo.Trim()) && tbranch.branch_header == "0000" && tbranch.trade_type != "1");
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")
                {
                    // Trade type "1" adds no condition here, so only the base conditions apply.
                    if (tradeType == "1")//机构所在区域
                    {
                    }
                    else//本机构
                    { //取前四位，零售公司
                        // Compares the first four characters of branch_no with the login branch:
                        // login "1001" matches branch "100105".
                        whereExpressions.Add(tbranch => tbranch.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                else//0000本部
                {
                    // Head office gets the same header and trade-type rule as the area case, but
                    // without a class prefix.
                    whereExpressions.Add(tbranch => tbranch.branch_header == "0000" && tbranch.trade_type != "1");
                }
            }
            return whereExpressions;
        }
        //D2B-End


        public override List<MBDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");

            // total is the full count; the page (from 1) is taken after sorting.
            if (pageIndex != null && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<MBDetailDTO> detailList = new List<MBDetailDTO>();
            // A null or empty result leaves detailList empty, so total becomes 0.
            List<MBDetailDTO> ps = this.GetDetailBySql(sheetNo);
            if (ps != null && ps.Any())
            {
                detailList.AddRange(ps);
            }
            // Sorting comes before counting and paging so that each page follows the requested
            // order.
            detailList = this.OrderByDetailDTOList(detailList)(sort)(asc);
            total = detailList.Count;
            // Paging happens only when both values are given; otherwise the whole sorted list is
            // returned.
            if (pageIndex != null && pageSize != null)
            {
                // For pageIndex 3 and pageSize 20, this skips 40 rows and takes 20. A pageIndex of
                // 0 or 1 skips none.
                detailList = detailList.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return detailList;
        }

        public List<MBDetailDTO> GetDetailBySql(string sheet_no)
        {

            // Without a master row the method returns an empty list and the query is not run.
            t_ms_sheet_master master = this.Repository.t_ms_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
            if (master == null)
                return new List<MBDetailDTO>();

            // The master's branch becomes @branch_no and limits the stock totals to that branch.
            string sToBranch_no = master.branch_no;

            StringBuilder sb = new StringBuilder();
            // The CTE sums stock per item for the branch, counting nulls as 0, and averages
            // avg_cost. The leading semicolon ends any earlier statement, as a WITH clause needs.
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
            sb.AppendLine("item_size = i.item_size,item_subno=i.item_subno,item_rem=i.item_rem,item_supcust=i.item_supcust,");
            sb.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sb.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sb.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sb.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sb.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sb.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sb.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sb.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sb.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            // D2B-Start
            sb.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00),");
            // D2B-End
            sb.AppendLine("item_price = i.price,");
            sb.AppendLine("spec = i.purchase_spec,");
            sb.AppendLine("unit_no = i.unit_no,");
            sb.AppendLine("real_qty = d.real_qty,");
            sb.AppendLine("sheet_no = d.sheet_no,");
            sb.AppendLine("large_qty = d.large_qty,");
            sb.AppendLine("memo = d.memo,");
            sb.AppendLine("sale_price = d.sale_price,");
            sb.AppendLine("sub_amt = d.sub_amt,");
            // Gross divided by 1 plus tax, which falls back to the item's purchase tax and then to
            // 0: valid_price 11.3, real_qty 10, tax 0.13 gives 113 / 1.13 = 100.
            sb.AppendLine("not_tax_amt = d.valid_price * d.real_qty / (1 + ISNULL(d.tax,ISNULL(i.purchase_tax,0.00))),");
            // Unlike not_tax_amt, this falls back straight to 0 and does not use the item's
            // purchase tax.
            sb.AppendLine("tax = ISNULL(d.tax,0.00),");
            sb.AppendLine("price = d.valid_price,");
            sb.AppendLine("valid_date = d.valid_date,");
            sb.AppendLine("stock_type = i.stock_type,");
            sb.AppendLine("produce_date = d.produce_date,");
            //D2B-Start
            sb.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            //D2B-End
            sb.AppendLine("product_area = i.product_area,");
            sb.AppendLine("box_conn_qty = i.box_conn_qty");
            sb.AppendLine("from t_ms_sheet_detail d");
            // Inner joins drop detail rows whose item has no matching row in t_bd_item_info.
            sb.AppendLine("inner join t_ms_sheet_master m on d.sheet_no = m.sheet_no");
            sb.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // This is a left join, so items with no stock row still appear with my_stock and
            // cost_price of 0.
            sb.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");
            // Each pro_codeN is resolved to its name among base codes of type SN. A missing code
            // shows as '' through ISNULL.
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

            List<object> lists = new List<object>();
            lists.Add(new System.Data.SqlClient.SqlParameter("@sheet_no", sheet_no));
            // A null branch is sent as DBNull, so the stock CTE matches no rows and every stock
            // value becomes 0.
            lists.Add(new System.Data.SqlClient.SqlParameter("@branch_no", (object)sToBranch_no ?? DBNull.Value));
            List<MBDetailDTO> dt = this.Repository.QueryReadUncommitted<MBDetailDTO>(sb.ToString(), lists.ToArray());
            foreach (MBDetailDTO Item in dt)
            {
                // Null price or quantity counts as 0: sale_price 5 and real_qty 4 give 20.
                Item.sale_total = Item.sale_price.GetValueOrDefault(0) * Item.real_qty.GetValueOrDefault(0);

                // Takes out the tax already included in sub_amt: 113 × 0.13 / 1.13 = 13. With a
                // tax of 0 the divisor is 1 and the result is 0.
                Item.tax_amt = Item.sub_amt.GetValueOrDefault(0) * Item.tax.GetValueOrDefault(0) / (Item.tax.GetValueOrDefault(0) + 1);
            }

            return dt;

        }


        // DMO-END 3.4.3

        // D2B-Start

        /// <summary>
        /// 根据查询条件，转换成 BranchAreaDTO，可被子类重写
        /// </summary>
        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // A missing pid gives an empty string, which skips the parent filter.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            //如果不为空，则按树结构显示
            if (!string.IsNullOrEmpty(pid))
            {
                // Keeps only the direct children of pid, so a tree can be loaded one level at a
                // time.
                query = query.Where(p => p.branch_cls_parent == pid);
            }

            // Distinct runs before the projection. A class number "01 " with name "North" becomes
            // id "01" and name "[01]North".
            var whereExpression = query.Distinct().Select(c => new BranchAreaDTO()
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()

            });
            // The query runs against the database only here.
            return whereExpression.ToList();
        }

        // D2B-End

    }
}
