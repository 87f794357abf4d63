/*
 * Supplies the JO-specific overrides of the shared sheet service: branch-area lookups, detail
 * retrieval and export naming. GetDetails validates its paging arguments, loads every line of a
 * sheet through GetDetailBySql, sorts the result and reports the full count. GetDetailBySql builds
 * one parameterised SQL query. It joins each detail line to its master, its item, the branch's
 * stock totals, its main supplier and nine code-name lookups. It then fills sale_total, tax_amt
 * and avg_rate in memory. The branch-area methods narrow queries from optional "pid" and "type"
 * entries in queryParams.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;

#endregion

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService
    {
        public override System.Collections.Generic.List<BranchAreaDTO> Convert2BranchAreaDTO(System.Linq.IQueryable<Entity.t_bd_branch_area> query,Dictionary<string,object> queryParams)
        {
            // The value is read through a dynamic ToObject<string>() call, so the stored object
            // must provide that method. A missing key yields an empty pid, which leaves the query
            // unfiltered.
            string pid = queryParams.ContainsKey("pid") ? ((dynamic)queryParams["pid"]).ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the entities before projection. Codes are trimmed and the name is
            // prefixed with its bracketed code; for example clsno "01 " with clsname "North" gives
            // id "01" and name "[01]North".
            var bracnArea = query.Distinct().Select(c => new BranchAreaDTO() { id = c.branch_clsno.Trim(), name = "["+c.branch_clsno.Trim()+"]"+c.branch_clsname, pid = c.branch_cls_parent.Trim() });

            return bracnArea.ToList();
        }

 
        public override System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<t_bd_branch_area,bool>>> CreateBranchAreaWhereExpression(bool isArea, string areaNo,Dictionary<string,object> queryParams)
        {
            System.Collections.Generic.List<System.Linq.Expressions.Expression<System.Func<Entity.t_bd_branch_area, bool>>> exps = new System.Collections.Generic.List<System.Linq.Expressions.Expression<Func<t_bd_branch_area,bool>>>();
            // A missing "type" key yields an empty string, which does not match "0".
            string type = queryParams.ContainsKey("type") ? ((dynamic)queryParams["type"]).ToObject<string>() : "";
            // Only the exact string "0" pulls in the base expressions; any other type returns an
            // empty list.
            if ("0".Equals(type))
            {
                exps.AddRange(base.CreateBranchAreaWhereExpression(isArea, areaNo,queryParams));
            }
            return exps;
        }

        protected override JOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // A new JOMasterDTO is returned and no field of master is copied into it.
            return new JOMasterDTO();
        }

        public override System.Collections.Generic.List<JODetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            if (String.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            // Null paging values are accepted. Here pageIndex may be 0, while the next check
            // rejects a pageSize of 0.
            if (pageIndex != null && pageIndex < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize != null && pageSize <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            List<JODetailDTO> materials = new List<JODetailDTO>();

            //商品的详情数据
            List<JODetailDTO> details = GetDetailBySql(sheetNo);
            if (details != null && details.Any())
            {
                materials.AddRange(details);
            }

            // OrderByDetailDTOList is curried: it takes the list and returns a function of sort,
            // which returns a function of asc that yields the ordered list.
            materials = OrderByDetailDTOList(materials)(sort)(asc);
            // The count is taken from the whole ordered list, so total equals the number of rows
            // returned.
            total = materials.Count;
            return materials;
        }

        /// <summary>
        /// 直接用sql查询详情，vm模式下真的很方便很灵活。
        /// </summary>
        public List<JODetailDTO> GetDetailBySql(string sheet_no)
        {
            // The sheet's branch_no scopes the stock query; a sheet number with no master row has
            // no lines.
            var master = Repository.t_im_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
            if (master == null)
                return new List<JODetailDTO>();
            var branch_no = master.branch_no;
            var sb = new StringBuilder();
            // The stockQty CTE totals stock per item for the sheet's branch only. ISNULL inside
            // SUM counts missing quantities as zero, and avg_cost is averaged across that item's
            // stock rows.
            sb.AppendLine(";with stockQty as (");
            sb.AppendLine("select branch_no=s.branch_no,s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            sb.AppendLine("where branch_no = @branch_no");
            sb.AppendLine("group by s.branch_no,s.item_no");
            sb.AppendLine(")");
            sb.AppendLine("select ");
            sb.AppendLine("flow_id = d.flow_id,");
            sb.AppendLine("row_id = d.row_id,");
            sb.AppendLine("item_no = i.item_no,");
            sb.AppendLine("item_name = i.item_name,");
            sb.AppendLine("item_size = i.item_size,");
            sb.AppendLine("item_subno = i.item_subno,");
            sb.AppendLine("item_rem = i.item_rem,");
            sb.AppendLine("item_supcust = i.item_supcust,");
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
            sb.AppendLine("tax = ISNULL(d.tax,0.00),");
            sb.AppendLine("price = d.valid_price,");
            sb.AppendLine("valid_date = d.valid_date,");
            sb.AppendLine("stock_type = i.stock_type,");
            sb.AppendLine("item_barcode = d.item_barcode,");
            sb.AppendLine("produce_date = d.produce_date,");
            sb.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sb.AppendLine("stock_qty=ISNULL(ss.stock_qty,0.00),");
            sb.AppendLine("product_area = i.product_area,");
            sb.AppendLine("sup_no = i.main_supcust,");
            sb.AppendLine("sup_name = sup.sup_name,");
            sb.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sb.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sb.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sb.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sb.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sb.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sb.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sb.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sb.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sb.AppendLine("box_conn_qty = i.box_conn_qty");
            sb.AppendLine("from t_im_sheet_detail d");
            // Both inner joins drop any detail line whose sheet master or item record is absent.
            sb.AppendLine("inner join t_im_sheet_master m on d.sheet_no = m.sheet_no");
            sb.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // This is a left join, so lines with no stock row are kept and get 0 for cost_price,
            // my_stock and stock_qty.
            sb.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");
            // The supplier name is looked up only among rows flagged 'S'; otherwise sup_name is
            // null.
            sb.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            // Each of the nine item codes pro_code1 to pro_code9 resolves against its own type_no,
            // S1 to S9. An unmatched code becomes an empty string.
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

            var pars = new List<SqlParameter>();
            pars.Add(new SqlParameter("@sheet_no",sheet_no));
            // A null branch_no is sent as DBNull. Under standard SQL comparison "branch_no = NULL"
            // matches no rows, so every stock figure falls back to 0.
            pars.Add(new SqlParameter("@branch_no", (object)branch_no ?? DBNull.Value));
            var list = Repository.QueryReadUncommitted<JODetailDTO>(sb.ToString(), pars.ToArray());
            foreach (var item in list)
            {
                // Missing price or quantity count as 0; for example sale_price 2.5 and real_qty 4
                // give sale_total 10.
                item.sale_total = item.sale_price.GetValueOrDefault(0) * item.real_qty.GetValueOrDefault(0);
                // This takes the tax contained in a tax-inclusive amount; for example sub_amt 113
                // at tax 0.13 gives 113 × 0.13 / 1.13 = 13.
                item.tax_amt = item.sub_amt.GetValueOrDefault(0) * item.tax.GetValueOrDefault(0) / (1 + item.tax.GetValueOrDefault(0));
                var zky = item.sale_total.GetValueOrDefault(0);
                // The divisor becomes 1 when sale_total is 0, which avoids division by zero. For
                // example, 10 and 8 give (10 − 8) / 10 = 0.2, while 0 and 5 give −5.
                item.avg_rate = (zky - item.sub_amt.GetValueOrDefault(0)) / (zky == 0 ? 1 : zky);
            }

            return list;


        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // This returns the raw entity rows for the sheet in no set order, with no joins or
            // computed fields.
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            var flag = base.GenerateItemDetailsExportFileName(sheetNo);
            // The fixed label is placed in front of whatever name the base method produced.
            flag = "报损单" + flag;
            return flag;
        }


    }
}
