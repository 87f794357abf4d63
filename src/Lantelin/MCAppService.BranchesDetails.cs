/*
 * Builds the branch filters, branch-area tree nodes and sheet detail rows for MCAppService by
 * overriding base members. CreateBranchWhereExpression starts from the base filter list and
 * appends conditions chosen by the selected area, the login branch and the trade type.
 * Convert2BranchAreaDTO turns area rows into id/name/pid nodes, optionally for one parent only.
 * GetDetails checks its paging arguments, loads every detail row of one sheet through
 * GetDetailBySql, then sorts, counts and pages them in memory. GetDetailBySql runs one raw SQL
 * query over the detail, master, item, stock and base-code tables and then fills in two derived
 * amounts.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// ☆☆☆被服采购订单☆☆☆
    /// </summary>
    public partial class MCAppService
    {
        #region "入出库"
        /// <summary>
        /// 重写入出库选择 仓库时 仓库不能是他自己
        /// </summary>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <param name="queryParams">
        /// loginBranchNo 登录工作站号
        /// tradeType 1 是配货中心 2 是门店
        /// </param>
        /// <returns></returns>
        public override List<Expression<Func<t_bd_branch_info, bool>>> CreateBranchWhereExpression(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams)
        {
            // The base filters are kept, and the branches below only append further expressions to
            // that list.
            var retList = base.CreateBranchWhereExpression(isArea, areaNo, queryParams);
            // A missing key falls back to an empty string, and an empty loginBranchNo is not
            // "0000", so it takes the second branch below.
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string tradeType = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            // areaNo is trimmed before the emptiness test, so it must be non-null whenever isArea
            // is true; an area choice takes priority over the login branch.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps header-"0000" branches whose class number starts with the area code and
                // whose trade type is not "1", e.g. area "01" matches class numbers "01" and
                // "0105".
                retList.Add(e => e.branch_clsno.StartsWith(areaNo.Trim()) && e.branch_header == "0000" && e.trade_type != "1");
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // For a distribution center login nothing is appended, so only the base filters
                // apply.
                if (tradeType == "1")//如果是配送中心
                {

                }
                else
                {
                    // Keeps only branches whose first four characters equal the login branch, e.g.
                    // login "0012" keeps "0012" and "001201".
                    retList.Add(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // A "0000" login sees every header-"0000" branch except those with trade type "1".
                retList.Add(e => e.branch_header == "0000" && e.trade_type != "1");
            }
            return retList;
        }

        public override List<BranchAreaDTO> Convert2BranchAreaDTO(IQueryable<t_bd_branch_area> query, Dictionary<string, dynamic> queryParams)
        {
            // pid is read with ToObject<string>(), unlike the plain casts above; an empty or
            // missing pid leaves the whole query unfiltered.
            string pid = queryParams.ContainsKey("pid") ? queryParams["pid"].ToObject<string>() : "";
            if (!string.IsNullOrEmpty(pid))
            {
                query = query.Where(p => p.branch_cls_parent == pid);
            }
            // Distinct runs on the area rows before projection; ids and parents are trimmed and
            // the name becomes "[code]name", e.g. code "01 " with name "North" gives id "01" and
            // name "[01]North".
            var dtoQuery = query.Distinct().Select(c => new BranchAreaDTO
            {
                id = c.branch_clsno.Trim(),
                name = "[" + c.branch_clsno.Trim() + "]" + c.branch_clsname,
                pid = c.branch_cls_parent.Trim()
            });
            return dtoQuery.ToList();
        }

        /// <summary>
        /// 获取配货单明细行数据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public override List<MCDetailDTO> GetDetails(string sheetNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // All checks run before any query: sheetNo must be non-empty, pageIndex non-negative
            // and pageSize positive whenever they are given.
            if (string.IsNullOrEmpty(sheetNo))
            {
                throw new ArgumentNullException(nameof(sheetNo));
            }
            if (pageIndex.HasValue && pageIndex.Value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex), string.Format(Message.ArgOutOfRange, ">=0"));
            }
            if (pageSize.HasValue && pageSize.Value <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(pageSize), string.Format(Message.ArgOutOfRange, ">0"));
            }
            var detailDTOList = new List<MCDetailDTO>();
            // Every row of the sheet is loaded here, so sorting and paging below happen in memory.
            var mySql = GetDetailBySql(sheetNo);
            if (mySql != null && mySql.Any())
            {
                detailDTOList.AddRange(mySql);
            }
            // OrderByDetailDTOList returns a function that is applied first to the sort key and
            // then to the direction.
            detailDTOList = OrderByDetailDTOList(detailDTOList)(sort)(asc);
            // total counts all rows of the sheet, taken before paging cuts the list.
            total = detailDTOList.Count;
            // Paging needs both values; pages count from 1 and 0 acts as 1, so pageIndex 3 with
            // pageSize 20 skips 40 rows and takes 20.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                detailDTOList = detailDTOList.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return detailDTOList;
        }

        public List<MCDetailDTO> GetDetailBySql(string sheet_no)
        {
            // An unknown sheet number yields an empty list rather than an error; the master row
            // supplies the branch whose stock is shown.
            var entity = Repository.t_ms_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
            if (entity == null)
                return new List<MCDetailDTO>();

            var branch_no = entity.branch_no;
            var sb = new System.Text.StringBuilder();
            // The stockQty CTE sums stock per item for that one branch, counting null quantities
            // as 0, and averages avg_cost.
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
            sb.AppendLine("real_qty =  d.real_qty,");
            sb.AppendLine("sheet_no = d.sheet_no,");
            sb.AppendLine("large_qty = d.large_qty,");
            sb.AppendLine("memo = d.memo,");
            sb.AppendLine("sale_price = d.sale_price,");
            sb.AppendLine("sub_amt = d.sub_amt,");
            // If the line tax is null the item's purchase tax is used, e.g. price 10, qty 3, tax
            // 0.13 gives 30 / 1.13 ≈ 26.55.
            sb.AppendLine("not_tax_amt = d.valid_price * d.real_qty / (1 + ISNULL(d.tax,ISNULL(i.purchase_tax,0.00))),");
            // The returned tax column falls back to 0 only, not to the purchase tax used in
            // not_tax_amt.
            sb.AppendLine("tax = ISNULL(d.tax,0.00),");
            sb.AppendLine("price = d.valid_price,");
            sb.AppendLine("valid_date = d.valid_date,");
            sb.AppendLine("stock_type = i.stock_type,");
            sb.AppendLine("produce_date = d.produce_date,");
            sb.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sb.AppendLine("product_area = i.product_area,");
            sb.AppendLine("box_conn_qty = i.box_conn_qty");
            sb.AppendLine("from t_ms_sheet_detail d");
            sb.AppendLine("inner join t_ms_sheet_master m on d.sheet_no = m.sheet_no");
            sb.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            // Left joins keep detail rows that have no stock or code rows; the ISNULL calls above
            // then give 0 stock, 0 cost and empty code names.
            sb.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");
            // Each of the nine item codes is resolved against t_bd_base_code under its own type,
            // S1 to S9.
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
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@sheet_no", sheet_no));
            // A null branch becomes DBNull; branch_no = @branch_no then matches no stock row, so
            // every line shows zero stock and cost.
            parameters.Add(new SqlParameter("@branch_no", (object)branch_no ?? DBNull.Value));
            var retObjects = Repository.QueryReadUncommitted<MCDetailDTO>(sb.ToString(), parameters.ToArray());
            foreach (var item in retObjects)
            {
                // Derived amounts are computed after the query with nulls read as 0; sale_total is
                // sale price times real quantity.
                item.sale_total = item.sale_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                // tax_amt takes the tax share out of the tax-inclusive sub_amt, e.g. sub_amt 113
                // with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
                item.tax_amt = item.sub_amt.GetValueOrDefault() * item.tax.GetValueOrDefault() / (item.tax.GetValueOrDefault() + 1);
            }
            return retObjects;
        }
        #endregion
    }
}
