/*
 * Imports a spreadsheet or text file of item codes and quantities and turns it into detail rows
 * for an outbound document. GetImportData reads the file into a DataTable and collects the
 * distinct codes from the column mapped to item_no. It builds one item query from two builders:
 * itemFromSql holds the stock CTEs, the select list and the joins, and itemConditionSql holds the
 * WHERE clause. Because the two are joined only when the query runs, joins can still be added
 * after filters are written. A second query reports eliminated, stop-purchase and component items
 * in a message with <br> breaks. File rows are then merged into one DYDetailDTO per item, or per
 * item and barcode for stock type P, and codes that match nothing are written to an Excel file
 * whose relative path comes back through txtFilePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
using System.IO;
using System.Data;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 电商出库申请单
    /// </summary>
    public partial class DYAppService
    {
        #region Implementation

        /// <summary>
        /// 有Excel,txt导入时，做不同事情，在子类实现
        /// </summary>
        /// <param name="filePath">导入文件全路径</param>
        /// <param name="hasColumnHeader">文件是否有列头，用于是否跳过Excel第一行数据</param>
        /// <param name="columnMaps">导入字段映射集合</param>
        /// <param name="stockNo">传进来的门店</param>
        /// <param name="dicQueryParams">页面查询条件</param>
        /// <returns>返回非空才表示成功，失败时在此方法抛出异常，问题：无法知道单据有多少重复的商品</returns>
        public override List<DYDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // Every out parameter is set before the first return, so each early exit leaves them
            // defined: empty lists, an empty message and no export path.
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = String.Empty;
            List<DYDetailDTO> ret = new List<DYDetailDTO>();

            #region 数据校验、获取DataTable

            // A missing file is not treated as an error: the caller gets an empty list and no
            // exception. A file that exists but holds no rows throws further down.
            if (!File.Exists(filePath))
            {
                return ret;
            }

            List<int> lstInvalidRowIndex = new List<int>();

            DataTable dtImp = null;
            #region 读取Excel、Txt文件数据

            // The extension is lower-cased before comparing, so ".XLSX" and ".Txt" are accepted.
            // Any other extension leaves dtImp null and ends in the "no data" exception below.
            string extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            if (extension == ".xls" || extension == ".xlsx")
            {
                dtImp = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (extension == ".txt")
            {
                dtImp = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            #endregion

            #region 数据校验

            // Failures past this point are reported by throwing ArgumentException with a
            // user-facing message, not by returning an empty list.
            if (dtImp == null || dtImp.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            if (dtImp.Columns.Count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为货号[必须输入]，次列为数量！");
            }

            #endregion

            #endregion

            #region 取得当前正在导入的数据中，取得商品货号列源位置
            // Destination names must match exactly, and when several maps share a destination only
            // the first one counts. The barcode map is optional and is read only for items whose
            // stock_type is "P".
            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            ImportColumnMap mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            // Without an item_no mapping the code column cannot be found, so an empty list is
            // returned without error.
            if (mapItemNo == null)
            {
                return ret;
            }
            string newItemNoSourceCol = mapItemNo.source;

            #endregion

            //去重后的商品货号数据
            List<string> itemNoStrs = dtImp.AsEnumerable().Select(r => r.Field<string>(newItemNoSourceCol)).Distinct().ToList();

            /*已注销的货号显示为淘汰的，未注销暂停使用的显示为停购的*/

            //筛选属性
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            // A non-empty requirePlace only switches on the location joins (imStock, combItemDis).
            // Its value never reaches the SQL.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            // branchNo and dBranchNo are passed as SQL parameters, and branchNo also fixes the
            // prefix length used to roll up stock. Missing keys give empty strings.
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";

            string dBranchNo = dicQueryParams.ContainsKey("dBranchNo") ? Convert.ToString(dicQueryParams["dBranchNo"]) : "";//配送中心

            #region 为使用的实际数量列添加列，提取查询数据

            ImportColumnMap realQuantityMap = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (realQuantityMap != null)
            {
                // The real_qty source column is added when the file lacks it, so row[map.source]
                // in the merge loop can be read on every row. The added cells hold no value.
                if (!dtImp.Columns.Contains(realQuantityMap.source))
                {
                    dtImp.Columns.Add(realQuantityMap.source);
                }
            }
            #endregion

            #region 数据查询

            #region 条件处理

            // Stock rows are grouped by the first branchCharLength characters of their branch
            // number, so sub-branches roll up into the requested branch. For example, with
            // branchNo "0101" the stock of "010102" counts under "0101". The same length is
            // applied when matching dBranchNo.
            int branchCharLength = branchNo.Length;

            // This flag decides three places in the SQL text: the extra CTEs, the
            // place_no/place_name columns and their joins. All three must stay in step, or the
            // query will refer to an undefined CTE.
            bool itemPlaceFilter = !string.IsNullOrEmpty(requirePlace);
            
            StringBuilder itemFromSql = new StringBuilder();

            // Starting with "where 1=1" lets every later filter begin with "and", whichever ones
            // are appended.
            StringBuilder itemConditionSql = new StringBuilder(" where 1=1 ");
           
            //统一库存数据
            itemFromSql.AppendLine(";with stockQty as (");
            // stockQty sums stock_qty (nulls as 0) and averages avg_cost per branch prefix and
            // item, only for the two requested branches. The main query joins it twice, once for
            // each branch.
            itemFromSql.AppendLine("select branch_no=LEFT(s.branch_no," + branchCharLength +"),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            itemFromSql.AppendLine("where LEFT(s.branch_no," + branchCharLength + ") in ( @branchNo,@dBranchNo )");
            itemFromSql.AppendLine("group by LEFT(s.branch_no," + branchCharLength+"),s.item_no");

            itemFromSql.AppendLine(")");

            //物理仓统一库存
            if (itemPlaceFilter)
            {
                // imStock keeps one stock-target row per item for @stockNo. ROW_NUMBER ordered by
                // status and then place_no picks the row with RowNo = 1, which supplies place_no
                // and place_name.
                itemFromSql.AppendLine(",imStock as(");
                itemFromSql.AppendLine("select * from (");
                itemFromSql.AppendLine("	SELECT ");
                itemFromSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                itemFromSql.AppendLine("		AS RowNo,");
                itemFromSql.AppendLine("	item_no = a.item_no,");
                itemFromSql.AppendLine("	place_no = p.place_no,");
                itemFromSql.AppendLine("	place_name = p.place_name,");
                itemFromSql.AppendLine("	branch_no = a.branch_no,");
                itemFromSql.AppendLine("	status = p.status");
                itemFromSql.AppendLine("	from t_im_stock_target a");
                itemFromSql.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                itemFromSql.AppendLine("	)t");
                itemFromSql.AppendLine("where t.RowNo=1");
                itemFromSql.AppendLine(")");

            //组合商品分拆对应库存
            itemFromSql.AppendLine(",combItemDis as(select * from (");
            itemFromSql.AppendLine("	SELECT ");
            // combItemDis keeps one split row per component item. It carries the @stockNo stock of
            // the combination item (combine_sta '4') that the component belongs to, and the inner
            // joins drop components whose combination item has no stock row there.
            itemFromSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
            itemFromSql.AppendLine("		AS RowNo,");
            itemFromSql.AppendLine("	item_no = a.item_no,");
            itemFromSql.AppendLine("	comb_item_no = a.comb_item_no,");
            itemFromSql.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");
            itemFromSql.AppendLine("	from t_bd_item_combsplit a");
            itemFromSql.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
            itemFromSql.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");//改为门店
            itemFromSql.AppendLine("	)t");
            itemFromSql.AppendLine("where t.RowNo=1");
            itemFromSql.AppendLine(")");
            }
            //核心查询语句
            itemFromSql.AppendLine("select ");
            // Column aliases follow the field names of DYDetailDTO, the row type the query below
            // is read into. Renaming an alias here silently leaves that field empty.
            itemFromSql.AppendLine("item_no = i.item_no,");
            itemFromSql.AppendLine("item_name = i.item_name,");
            itemFromSql.AppendLine("item_subno = i.item_subno,");
            itemFromSql.AppendLine("item_size = i.item_size,");
            itemFromSql.AppendLine("item_price = i.price,");
            itemFromSql.AppendLine("item_sup_flag = i.item_sup_flag,");
            itemFromSql.AppendLine("item_rem = i.item_rem,");
            itemFromSql.AppendLine("item_supcust = i.item_supcust,");
            itemFromSql.AppendLine("item_clsno = i.item_clsno,");
            itemFromSql.AppendLine("item_brand = i.item_brand,");
            itemFromSql.AppendLine("unit_no = i.unit_no,");
            itemFromSql.AppendLine("valid_days = i.valid_days,");

            //商品属性----
            itemFromSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            // Each of the nine attribute codes is replaced by its name from t_bd_base_code,
            // matched with type S1 through S9 in order. '' is used when no name is found.
            itemFromSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            itemFromSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            itemFromSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            itemFromSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            itemFromSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            itemFromSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            itemFromSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            itemFromSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");

            itemFromSql.AppendLine("main_supcust = i.main_supcust,");
            // spec starts out equal to purchase_spec (null becomes 0) and is the divisor for
            // large_qty in the merge loop.
            itemFromSql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");//采购规格
            itemFromSql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");//出货规格
            itemFromSql.AppendLine("spec = isnull(i.purchase_spec,0.00),");//采购规格为初始化规格
            // The tax columns come from the per-branch function when the tax setting is on, and
            // from the item's own fields otherwise.
            if (_sysSetSrv.TaxShow())
            {
                // fn_get_item_tax is called for @stockNo at today's date. Flag '1' is used for
                // both tax and purchase_tax and flag '0' for sale_tax, so tax always equals
                // purchase_tax.
                itemFromSql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");//--取门店,这里传过去的是门店
                itemFromSql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");//--取门店,这里传过去的是门店
                itemFromSql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");//--取门店,这里传过去的是门店
            }
            else
            {
                // Without the function, tax mirrors purchase_tax, and null rates become 0.
                itemFromSql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                itemFromSql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                itemFromSql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            //----
            itemFromSql.AppendLine("combine_sta = i.combine_sta,");            
            itemFromSql.AppendLine("item_stock = i.item_stock,");
            itemFromSql.AppendLine("status = i.status,");
            itemFromSql.AppendLine("try_flag = i.try_flag,");
            itemFromSql.AppendLine("stock_type = i.stock_type,");
            itemFromSql.AppendLine("product_area = i.product_area,");
            itemFromSql.AppendLine("package_ratio = i.package_ratio,");
            // branch_no comes from the branch price row, so it is '' when the item has no price
            // row for that branch.
            itemFromSql.AppendLine("branch_no = ISNULL(p.branch_no,''),");


            // A branch price overrides the item price. When no branch price exists and the
            // branch's trade_type is '8', price, base_price and sale_price fall back to 0 instead
            // of the item's values. For example, with no branch row and trade_type '8', price is
            // 0; with trade_type '1', it is i.price.
            itemFromSql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            itemFromSql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");//0批发的不要给价格
            itemFromSql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            itemFromSql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            itemFromSql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            itemFromSql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            itemFromSql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            itemFromSql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            itemFromSql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            itemFromSql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            itemFromSql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            itemFromSql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            itemFromSql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            itemFromSql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            itemFromSql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            itemFromSql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            itemFromSql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            itemFromSql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");

            // my_stock and avg_cost come from the branchNo roll-up (ss). other_stock and dyqty
            // both come from the dBranchNo roll-up (sd).
            itemFromSql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            itemFromSql.AppendLine("other_stock=ISNULL(sd.stock_qty,0.00),");
            itemFromSql.AppendLine("dyqty=ISNULL(sd.stock_qty,0.00),");

            itemFromSql.AppendLine("avg_cost = ISNULL(ss.avg_cost,0),");

            itemFromSql.AppendLine("not_sale_days = i.not_sale_days,");

            // Without the location filter the imStock CTE is never defined, so constant empty
            // strings stand in for the place columns.
            if (itemPlaceFilter)
            {
                itemFromSql.AppendLine("place_no = ISNULL(iss.place_no,''),");
                itemFromSql.AppendLine("place_name = ISNULL(iss.place_name,''),");
            }
            else
            {

                itemFromSql.AppendLine("place_no = '', ");
                itemFromSql.AppendLine("place_name = '',");
            }

            //本参数用于箱转换数量列没有数据时计算大数量
            itemFromSql.AppendLine("box_conn_qty = i.box_conn_qty,");

            // These constant zeros only give the row its quantity and amount fields. The merge
            // loop fills them from the file and recomputes the amounts.
            itemFromSql.AppendLine("large_qty = 0.00,");
            itemFromSql.AppendLine("real_qty = 0.00,");
            itemFromSql.AppendLine("send_qty = 0.00,");
            itemFromSql.AppendLine("sub_amt = 0.00,");
            itemFromSql.AppendLine("sale_total = 0.00,");
            itemFromSql.AppendLine("tax_amt = 0.00,");
            itemFromSql.AppendLine("memo = ''");
            itemFromSql.AppendLine("from t_bd_item_info i");
            // The branch join is an inner join on @stockNo alone. If @stockNo matches no branch
            // row, the query returns nothing and every code in the file ends up in the invalid
            // list.
            itemFromSql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            itemFromSql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = @branchNo");
            itemFromSql.AppendLine("left join stockQty sd on sd.item_no = i.item_no and sd.branch_no = @dBranchNo");
            // Branch prices are matched on the first four characters of @stockNo. For example,
            // "010203" looks up prices stored under "0102".
            itemFromSql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (itemPlaceFilter)
            {
                // These joins exist only when the CTEs above were generated under the same flag.
                itemFromSql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                itemFromSql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            //商品属性----
            itemFromSql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            itemFromSql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            itemFromSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            itemFromSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            itemFromSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            itemFromSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            itemFromSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            itemFromSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            itemFromSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            itemFromSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            itemFromSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            
            // Builds the quoted, comma-separated code list used in every IN clause, with quotes
            // escaped. For example, codes A and B'C become 'A', 'B''C'.
            StringBuilder sbtempItem = new StringBuilder();
            for (int i = 0; i < itemNoStrs.Count; ++i)
            {
                string strNo = EscapeSqlLiteral(itemNoStrs[i]);
                if (i == 0)
                {
                    sbtempItem.Append(string.Format("'{0}'", strNo));
                }
                else
                {
                    sbtempItem.Append(string.Format(", '{0}' ", strNo));
                }
            }

            #region 取得导入对话框页面填写的条件

            #region 导入选择商品

            // When ImportChoose is set, the primaryKey query value picks which item fields the
            // file codes are matched against. Otherwise only item_no is used.
            if (ImportChoose)
            {
                // A missing primaryKey counts as 0, and a non-numeric value makes Convert.ToInt32
                // throw.
                ImportChooseFlag importChooseFlag = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                    // The group is seeded with the always-false "1 = 2" so each case can add its
                    // alternatives as "or ..." and the group closes at line's end with " ) ".
                    itemConditionSql.Append("and ( 1 = 2 "); ;
                switch (importChooseFlag)
                {
                    case ImportChooseFlag.itemNo:
                        itemConditionSql.AppendFormat(" or i.item_no in ({0}) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.subNo:
                        itemConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.subNo_itemNo:
                        itemConditionSql.AppendFormat(" or i.item_no in ({0}) ", sbtempItem.ToString());
                        itemConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.barCode:
                        // A code matches through its barcode when any row of t_bd_item_barcode for
                        // the item carries that code.
                        itemConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.barCode_itemNo:
                        itemConditionSql.AppendFormat(" or i.item_no in ({0}) ", sbtempItem.ToString());
                        itemConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.barCode_subNo:
                        itemConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sbtempItem.ToString());
                        itemConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbtempItem.ToString());

                        break;
                    case ImportChooseFlag.barCode_subNo_itemNo:
                        itemConditionSql.AppendFormat(" or i.item_no in ({0}) ", sbtempItem.ToString());
                        itemConditionSql.AppendFormat(" or i.item_subno in ({0}) ", sbtempItem.ToString());
                        itemConditionSql.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbtempItem.ToString());
                        break;
                        
                    default:

                        // Unrecognised flags fall back to matching on item_no only.
                        itemConditionSql.AppendFormat(" or i.item_no in ({0}) ", sbtempItem.ToString());

                        break;
                }
                itemConditionSql.Append(" ) ");
            }
            else
            {
                // Without ImportChoose the codes are compared with item_no only, so barcodes or
                // sub-numbers in the file find nothing.
                itemConditionSql.AppendFormat("and (i.item_no in ({0}))", sbtempItem.ToString());
            }

            #endregion

            #region 价格数据授权

            // With price data authorization on, operator data rights narrow the items. An operator
            // with no rights at all gets "1 = 2", which returns no items.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> dataRightList = _grantSrv.GetDataRights(currentOperId);
                if (dataRightList.Count > 0)
                {
                    // A brand right of any kind lifts all restrictions: no type or class filter is
                    // added when one is present.
                    if (!dataRightList.Any(e => e.dataRightType == DataRightType.brandAuth))
                    {
                        foreach (DataRight item in dataRightList)
                        {
                            if (item.dataRightType == DataRightType.itemTypeAuth)
                            {
                                if (item.typeList.Count > 0)
                                {
                                    // When brand_one_level_6bit is "1", brands must match the
                                    // granted values exactly. Otherwise the first one or two
                                    // characters of the brand are compared.
                                    string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                                    if (brand_one_level_6bit == "1")
                                    {
                                        itemConditionSql.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", item.typeList.Select(s => EscapeSqlLiteral(s))));
                                    }
                                    else
                                    {

                                        // Collects the distinct one- and two-character prefixes of
                                        // each granted value. For example, "0102" and "03" give
                                        // "0", "01" and "03", so an item brand starting with "0"
                                        // passes.
                                        List<string> twoValue = new List<string>();
                                        foreach (string s in item.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(s))
                                            {
                                                if (s.Length >= 1 && !twoValue.Contains(s.Substring(0, 1)))
                                                {
                                                    twoValue.Add(s.Substring(0, 1));
                                                }
                                                if (s.Length >= 2 && !twoValue.Contains(s.Substring(0, 2)))
                                                {
                                                    twoValue.Add(s.Substring(0, 2));
                                                }
                                            }


                                        }
                                        itemConditionSql.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", twoValue.Select(s => EscapeSqlLiteral(s))));
                                    }
                                }
                            }
                            if (item.dataRightType == DataRightType.itemClsAuth)
                            {
                                if (item.typeList.Count > 0)
                                {
                                    // Item classes are filtered the same way: a class passes when
                                    // its first one or two characters are among the collected
                                    // prefixes. Empty granted values are skipped.
                                    List<string> twoValue = new List<string>();
                                    foreach (string s in item.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(s))
                                        {
                                            if (s.Length >= 1 && !twoValue.Contains(s.Substring(0, 1)))
                                            {
                                                twoValue.Add(s.Substring(0, 1));
                                            }
                                            if (s.Length >= 2 && !twoValue.Contains(s.Substring(0, 2)))
                                            {
                                                twoValue.Add(s.Substring(0, 2));
                                            }
                                        }
                                    }
                                    itemConditionSql.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", twoValue.Select(s => EscapeSqlLiteral(s))));
                                }
                            }
                        }
                    }
                }
                else
                {
                    itemConditionSql.Append(" and 1 = 2 ");
                }
            }

            #endregion

            #region 过滤已淘汰商品(除了直接调入商品，暂不受限制)

            // This second query feeds only the message returned in invailditems. It does not
            // remove anything from the import.
            string itemVerify = string.Empty;
            StringBuilder strItemNosql = new StringBuilder();
            // noUseFlag is true when the system value nallow_stopbuying is "0", which is also its
            // default. In that case stop-purchase items are neither reported nor excluded.
            bool noUseFlag = _sysSetSrv.GetSystemValByVarId("nallow_stopbuying", "0") == "0" ? true : false;//是否受停购控制 
            // Eliminated items (sale_flag "2") are always reported, and stop-purchase items
            // (sale_flag "3") are added only when noUseFlag is false.
            List<string> saleFlag = new List<string> { "2" }; //淘汰是否受控制 目前不受控制
            if (!noUseFlag)
            {
                saleFlag.Add("3");
            }


            // Selects the imported codes that have a reported sale_flag, or that are components of
            // a split combination item (combine_sta '4') whatever their flag.
            strItemNosql.AppendLine("select");
            strItemNosql.AppendLine("i.item_no,i.sale_flag");
            strItemNosql.AppendLine("from t_bd_item_info i");
            strItemNosql.AppendLine("left join (");
            strItemNosql.AppendLine("	select c.item_no,i.sale_flag");
            strItemNosql.AppendLine("	from t_bd_item_info i");
            strItemNosql.AppendLine("	left join t_bd_item_combsplit c on i.item_no = c.comb_item_no ");
            strItemNosql.AppendLine("	where i.combine_sta = '4' ");
            strItemNosql.AppendLine(") ii on ii.item_no=i.item_no");
            strItemNosql.AppendLine(string.Format("where (i.sale_flag IN ('{0}') OR ii.item_no is not null)", string.Join("','", saleFlag)));
            strItemNosql.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNoStrs.Select(s => EscapeSqlLiteral(s)))));


            // Read-uncommitted is used for both item queries. A null or empty result leaves the
            // message empty.
            List<InnerItemInfo> lstItem = Repository.QueryReadUncommitted<InnerItemInfo>(strItemNosql.ToString());
            if (lstItem == null || lstItem.Count() <= 0)
            {
                itemVerify = string.Empty;
            }
            else
            {
                string matStr = string.Empty;
                string itemStr = string.Empty;
                string noUseStr = string.Empty;
                string elimnateStr = string.Empty;

                itemVerify = string.Empty;

                // Each item lands in exactly one group. Flag "2" means eliminated, flag "3" means
                // stop-purchase, and every other item found here is a component of a combination
                // item.
                foreach (InnerItemInfo item in lstItem)
                {
                    if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(elimnateStr))
                        {
                            elimnateStr = "<br>已淘汰：";
                        }
                        elimnateStr += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(noUseStr))
                        {
                            noUseStr = "<br>已停购：";
                        }
                        noUseStr += string.Format("{0},", item.item_no);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(itemStr))
                        {
                            itemStr = "<br>自动转换的成分商品：";
                        }
                        itemStr += string.Format("{0},", item.item_no);
                    }
                }

                if (!string.IsNullOrWhiteSpace(matStr))
                {
                    matStr = matStr.Substring(0, matStr.Length - 1);
                    itemVerify = itemVerify + matStr + "。";
                }

                // Each group drops its trailing comma and ends with "。". The groups appear in a
                // fixed order: components, then stop-purchase, then eliminated. For example,
                // eliminated items A and B give "<br>已淘汰：A,B。".
                if (!string.IsNullOrWhiteSpace(itemStr))
                {
                    itemStr = itemStr.Substring(0, itemStr.Length - 1);
                    itemVerify = itemVerify + itemStr + "。";
                }
                if (!string.IsNullOrWhiteSpace(noUseStr))
                {
                    noUseStr = noUseStr.Substring(0, noUseStr.Length - 1);
                    itemVerify = itemVerify + noUseStr + "。";
                }

                if (!string.IsNullOrWhiteSpace(elimnateStr))
                {
                    elimnateStr = elimnateStr.Substring(0, elimnateStr.Length - 1);
                    itemVerify = itemVerify + elimnateStr + "。";
                }
            }
            // invailditems stays empty unless at least one group was filled.
            if (!string.IsNullOrWhiteSpace(itemVerify))
            {
                invailditems = itemVerify;
            }


            #endregion

            #region 对于库存逻辑的修改------将t_bd_item_info中的库存判断需求放在这里，同进销存的商品选择逻辑一致

            // Both branches produce the same SQL text, because the join always goes to itemFromSql
            // and the filters to itemConditionSql. The join to t_bd_item_combsplit (alias c)
            // therefore lands before the WHERE clause, whatever the append order.
            if (_sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                //整理后新版的数据库t_bd_items已经没有comb_item_no，组合商品对应的成分商品是在t_bd_item_combsplit里
                itemFromSql.AppendLine("left join t_bd_item_combsplit c on i.item_no = c.comb_item_no and i.combine_sta = '4'");


                //整理后的库存控制
                itemConditionSql.AppendLine(" AND (i.item_stock = '1' OR (i.item_stock != '1' AND (i.item_sup_flag = 'C' OR i.combine_sta IN ('1','P') OR c.item_no is not null)) ) ");

                itemConditionSql.Append(" AND i.sale_flag != '2' ");
                if (!noUseFlag) //单据参数控制是否提示停购
                {
                    itemConditionSql.Append(" AND i.sale_flag != '3' "); //是否是停购商品不可选择
                }
            }
            else
            {
                // Items without stock control (item_stock other than '1') pass only as supplier
                // flag 'C', combine_sta '1' or 'P', or as a combination item with split rows.
                // Eliminated items are always excluded.
                itemConditionSql.AppendLine(" AND (i.item_stock = '1' OR (i.item_stock != '1' AND (i.item_sup_flag = 'C' OR i.combine_sta IN ('1','P') OR c.item_no is not null)) ) ");
                itemConditionSql.Append(" AND i.sale_flag != '2' ");
                if (!noUseFlag) //单据参数控制是否提示停购
                {
                    itemConditionSql.Append(" AND i.sale_flag != '3' "); //是否是停购商品不可选择
                }
                itemFromSql.AppendLine("left join t_bd_item_combsplit c on i.item_no = c.comb_item_no and i.combine_sta = '4'");
            }
            #endregion

            #endregion

            #endregion

            #region 批次效期导入or重量商品

            string itemNoType = String.Empty;
            if (!String.IsNullOrEmpty(filterItemNoType))
                itemNoType = GetItemNoTypeDesc(filterItemNoType);

            #endregion

            #region 查询动作-商品货号

            List<DYDetailDTO> itemInfos = new List<DYDetailDTO>();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Only the three branch values are sent as parameters. Item codes and authorization
            // values are inlined as escaped literals.
            parameters.Add(new SqlParameter("@stockNo", stockNo));
            parameters.Add(new SqlParameter("@branchNo", branchNo));
            parameters.Add(new SqlParameter("@dBranchNo", dBranchNo));

            // The repository query runs the CTEs, the select list and the joins followed by the
            // WHERE clause. With several split rows, a combination item can come back more than
            // once.
            itemInfos = Repository.QueryReadUncommitted<DYDetailDTO>(itemFromSql.ToString() + itemConditionSql.ToString(), parameters.ToArray());

            #endregion

            #endregion

            // A null result returns null, unlike the empty list of the early exits, so callers
            // must handle both.
            if (itemInfos == null)
            {
                return null;
            }

            //查询条机号
            List<t_bd_item_barcode> lstBarCode = new List<t_bd_item_barcode>();

            #region 获取条码信息

            // Barcode rows are loaded only for the barcode-based match flags, and only for the
            // items the main query returned. For other flags lstBarCode stays empty.
            if (ImportChoose && itemInfos != null && itemInfos.Count > 0)
            {
                ImportChooseFlag importChooseFlagBar = GetImportChooseFlag(Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0"));
                switch (importChooseFlagBar)
                {
                    case ImportChooseFlag.barCode:
                    case ImportChooseFlag.barCode_itemNo:
                    case ImportChooseFlag.barCode_subNo:
                    case ImportChooseFlag.barCode_subNo_itemNo:

                        sbtempItem = new StringBuilder();
                        // The list is rebuilt from the item_no values that came back from the
                        // query, not from the file codes, so a barcode in the file is resolved
                        // through these rows.
                        for (int i = 0; i < itemInfos.Count; ++i)
                        {
                            string strNo = EscapeSqlLiteral(itemInfos[i].item_no);
                            if (i == 0)
                            {
                                sbtempItem.Append(string.Format("'{0}'", strNo));
                            }
                            else
                            {
                                sbtempItem.Append(string.Format(", '{0}' ", strNo));
                            }
                        }

                        string sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ",
                                                   sbtempItem.ToString());

                        parameters = new List<SqlParameter>();
                        lstBarCode = Repository.QueryReadUncommitted<t_bd_item_barcode>(sql, parameters.ToArray());

                        break;
                }
            }

            #endregion

            #region 处理商品集合数据

            itemNoStrs = itemNoStrs.Distinct().ToList();
            List<DYDetailDTO> lstDYDetailDTO = new List<DYDetailDTO>();
            // currentDetailRowIndex is the 1-based position of the code in the distinct code list,
            // not its row number in the file. It is what goes into the Excel report beside the
            // invalid code.
            int currentDetailRowIndex = 0;

            foreach (string itemNo in itemNoStrs)
            {
                Predicate<DYDetailDTO> predDY = null;
                Func<DataRow, bool> pred = null;

                // A null cell becomes an empty string, and surrounding spaces are removed before
                // matching against the query results and the file rows.
                string itemNoTrim = (itemNo ?? string.Empty).Trim();
                currentDetailRowIndex++;
                // The queried items and their barcode rows are passed together, so one call
                // resolves the code by whichever fields the query matched on.
                DYDetailDTO itemInfo = GetFirstItem(itemNoTrim, itemInfos, lstBarCode);

                if (itemInfo == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowIndex.Add(currentDetailRowIndex);
                    continue;
                }

                //当前商品已经从商品表查询加载时，需要过滤
                if (!string.IsNullOrEmpty(filterItemNoType))
                {
                    // This is a substring test on the filter string. For example, filter "12"
                    // rejects items whose combine_sta is "1" or "2", and each rejected code is
                    // reported as invalid.
                    if (filterItemNoType.Contains(itemInfo.combine_sta))
                    {
                        lstInvalidItemNo.Add(itemNo);
                        lstInvalidRowIndex.Add(currentDetailRowIndex);
                        continue;
                    }
                }

                string item_barcode = String.Empty;
                DYDetailDTO dto = null;

                #region 列映射、IF条件变量

                if (predDY == null)
                    predDY = p => p.item_no == itemNoTrim && p.item_barcode == item_barcode;

                // File rows are compared with the trimmed code, so rows whose codes differ only by
                // surrounding spaces merge into the same item.
                if (pred == null)
                    pred = r => (r.Field<string>(newItemNoSourceCol) ?? string.Empty).Trim() == itemNoTrim;


                #endregion

                var rows = dtImp.AsEnumerable().Where(pred);
                if (rows == null) continue;

                #region 遍历当前商品数据

                foreach (var row in rows)
                {
                    #region 条件判断、拼接

                    // For stock type "P", the key is the item plus the barcode of the current row,
                    // and predDY is rebuilt on every row because the barcode can change. For other
                    // items, all rows share one key with an empty barcode.
                    if (itemInfo.stock_type == "P")
                    {
                        if (mapItemBarcode != null)
                            item_barcode = row[mapItemBarcode.source].TryStr().Trim();
                        else item_barcode = "";
                        predDY = p => p.item_no == itemNoTrim && p.item_barcode == item_barcode;
                    }
                    else
                        predDY = p => p.item_no == itemNoTrim && p.item_barcode == String.Empty;

                    // An existing DTO for the key is updated in place, so quantities from several
                    // file rows add up on the same object.
                    if (lstDYDetailDTO.Exists(predDY))
                        dto = lstDYDetailDTO.Find(predDY);
                    else
                    {
                        dto = new DYDetailDTO();
                        // A new key starts from a copy of the queried item's values.
                        dto = Mapper<DYDetailDTO, DYDetailDTO>(itemInfo, dto);
                    }

                    #endregion

                    #region 列映射、文件数据 值获取

                    foreach (var map in columnMaps)
                    {
                        switch (map.dest)
                        {
                            //下单数量
                            case "send_qty":
                                // Quantities are added across rows. For example, two rows of item
                                // A with quantities 2 and 3 give real_qty 5.
                                dto.send_qty = dto.send_qty.TryDec() + row[map.source].TryDec();
                                break;
                            //实收数量
                            case "real_qty":
                                dto.real_qty = dto.real_qty.TryDec() + row[map.source].TryDec();
                                break;
                            //单价
                            case "price":
                                // The price always comes from the first file row for this code,
                                // not from the current row.
                                dto.price = rows.First()[map.source].TryDec();
                                break;
                            //条码
                            case "item_barcode":
                                // Only stock type "P" items keep a barcode from the file, so other
                                // items stay on the empty-barcode key.
                                dto.item_barcode = dto.stock_type == "P" ? row[map.source].TryStr().Trim() : "";
                                break;
                            //生产日期
                            case "produce_date":
                                // Dates are overwritten on every row, so the last row of a merged
                                // group wins.
                                dto.produce_date = row[map.source].TryDateTime();
                                break;
                            //有效期
                            case "valid_date":
                                dto.valid_date = row[map.source].TryDateTime();
                                break;
                            default:
                                break;
                        }
                    }

                    #endregion

                    #region 【商品】数据列 - 数据处理

                    //商品数据----大数量/实收金额/税额/均摊均差
                    if (dto.box_conn_qty == "0" || dto.spec.GetValueOrDefault(0) == 0)  //如果没有规格
                    {
                        // A box_conn_qty of "0", or a zero or null spec, means there is no case
                        // size, so large_qty is 0. Otherwise large_qty = real_qty / spec; for
                        // example, 24 / 12 gives 2.
                        dto.large_qty = 0;
                    }
                    else
                    {
                        //大数量
                        dto.large_qty = dto.real_qty.GetValueOrDefault(0) / (dto.spec.GetValueOrDefault(0) == 0 ? 1 : dto.spec.Value);
                    }

                    // The amounts are recomputed after every merged row, so the values after the
                    // last row reflect the totals. sub_amt uses real_qty only, while sale_total at
                    // sale_price counts real_qty plus send_qty.
                    dto.sub_amt = dto.price.GetValueOrDefault(0) * dto.real_qty.GetValueOrDefault(0);
                    dto.sale_total = dto.sale_price.GetValueOrDefault(0) * (dto.real_qty.GetValueOrDefault(0) + dto.send_qty.GetValueOrDefault(0));
                    // The tax is taken out of a tax-inclusive amount. For example, sub_amt 113
                    // with tax 0.13 gives 113 × 0.13 / 1.13 = 13.
                    dto.tax_amt = dto.sub_amt.GetValueOrDefault(0) * dto.tax.GetValueOrDefault(0) / (1 + dto.tax.GetValueOrDefault(0));

                    decimal totalVal = dto.sale_total.GetValueOrDefault(0);
                    // avg_rate is the share of the sale total not covered by sub_amt. For example,
                    // a sale_total of 150 and a sub_amt of 120 give 0.2. A zero total divides by 1
                    // instead, which gives the negated sub_amt.
                    dto.avg_rate = (totalVal - dto.sub_amt.GetValueOrDefault(0)) / (totalVal == 0 ? 1 : totalVal);

                    #endregion

                    // Only DTOs created in this pass are added. A DTO that was found has been
                    // changed in place and is already in the list.
                    if (!lstDYDetailDTO.Exists(predDY))
                    {
                        lstDYDetailDTO.Add(dto);
                    }
                }

                #endregion
            }

            #endregion

            #region 处理上级、批量计算的字段(保障库存/数量/合计...) - 实收/收发金额/含税成本/含税金额
            lstDYDetailDTO.ForEach(j =>
            {
                ret.Add(j);
            });
            #endregion
            // Codes are de-duplicated before export, and the report is created only when at least
            // one code failed.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries a timestamp down to the second, so imports within the same
                // second share a name.
                string exportFileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string exportRootPath = serverMapPath;
                // The file is written under serverMapPath with a backslash separator. The caller
                // gets back the path under _exportDirName with a forward slash.
                string exportRealPath = exportRootPath + "\\" + exportFileName;
                txtFilePath = _exportDirName + "/" + exportFileName;

                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRowIndex, exportRealPath);

            }
            // The list holds one DTO per item, or per item and barcode for stock type "P", in the
            // order the codes first appear in the file.
            return ret;
        }

        #endregion

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal. For
            // example, A'B becomes A''B, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
