/*
 * Turns an uploaded Excel or text file of item codes into document detail lines for one stock
 * branch. The file is read into a DataTable, and the trimmed, distinct codes from the mapped
 * item_no column drive a single SQL query. That query fetches item master data, branch price,
 * average cost and, optionally, a storage place, filtered by the chosen match mode and the
 * operator's data rights. A separate query builds an HTML-style message listing codes that are
 * barred, joint-operation, phased out or combination components. Each code is then resolved
 * against the query rows, and its file rows are merged into details with stock figures. Codes that
 * find no item are written to an Excel file, whose relative path is returned through txtFilePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.Web.SessionState;
using System.Web;

using EVMETOR.ESHOP5.Entity;

using System.IO;
using System.Data;
using System.Data.SqlClient;

using Newtonsoft.Json;



using EVMETOR.ESHOP5.Domain.Admin.Contract;


using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DOAppService

    {
        /// <summary>
        /// 从txt、excel中得到要导入的数据
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="hasColumnHeader">是否包含列名称（抬头）</param>
        /// <param name="columnMaps">导入列映射定义</param>
        /// <param name="stockNo">店号</param>
        /// <param name="lstInvalidItemNo">输出无效的商品</param>
        /// <param name="invailditems">输出无效的商品[提示信息使用]</param>
        /// <returns>得到导入的明细数据</returns>
        public override List<DODetailDTO> GetImportData(string filePath, bool hasColumnHeader,
           List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // All out parameters are assigned before the first early return, so every return path
            // leaves them set; ret stays empty on those early returns.
            var ret = new List<DODetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // Holds the 1-based position of each rejected code within the distinct code list, not
            // its row in the file; it is written out alongside lstInvalidItemNo.
            var listRow = new List<int>();
            // A missing file is not an error here: it returns an empty list with no message and no
            // invalid-items file.
            if (!File.Exists(filePath)) return ret;
            DataTable dtData = null;
            // The extension is lower-cased so ".XLSX" or ".TXT" are accepted; any other extension
            // leaves dtData null and falls into the exception below.
            var extension = Path.GetExtension(filePath);
            extension = extension.ToLower();
            if (extension == ".xls" || extension == ".xlsx")
            {
                //从Excel中读出
                dtData = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (extension == ".txt")
            {
                //从Txt中读出
                dtData = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            // This covers both an unsupported extension (dtData still null) and a file that
            // produced no rows.
            if (dtData == null || dtData.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // Only one column is actually required; the message also describes the expected
            // separators and column order.
            if (dtData.Columns.Count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为货号[必须输入]，次列为数量！");
            }
            //商品编码对应的原列
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            // Only read for rows whose item has stock_type "P"; when no barcode column is mapped,
            // those rows are keyed by an empty barcode.
            var mapItemBarcode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");//导入条码时才有

            // Without an item_no mapping, nothing can be matched, so an empty list is returned and
            // no invalid codes are reported.
            if (mapItemNo == null) return ret;
            // This must name a column that exists in dtData; indexing a row by a missing column
            // name throws.
            string sourceItemNoCol = mapItemNo.source;
            // Every row's item-code cell is read as text; an empty cell (DBNull) gives "". Codes
            // are trimmed before de-duplication, so " A1" and "A1" count as one code.
            var lstItemNo = dtData.AsEnumerable().Select(a => ((a[sourceItemNoCol] as string) ?? string.Empty).Trim()).Distinct().ToList();
            // Both query options default to an empty string when the key is absent.
            var itemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");//选择类型
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            // When a quantity column is mapped but missing from the file, it is added as an empty
            // column, so code that indexes rows by that name finds it, with DBNull values.
            var mapQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (mapQty != null)
            {
                if (!dtData.Columns.Contains(mapQty.source))
                {
                    dtData.Columns.Add(mapQty.source);
                }
            }
            //一：查询从文件中导入的Item_no
            var isRequirePlace = !string.IsNullOrEmpty(requirePlace);//如果为空，那不包含，不查询
            var strSql = new StringBuilder();
            var strWhere = new StringBuilder(" where 1=1 ");
            // The stockQty CTE holds each item's average cost at the stock branch; the leading
            // semicolon terminates any preceding statement, since a WITH clause must start its own
            // statement.
            strSql.AppendLine(";with stockQty as (");
            strSql.AppendLine("select branch_no=s.branch_no,s.item_no,avg_cost from t_im_branch_stock s ");
            strSql.AppendLine("where s.branch_no=@stockNo");
            strSql.AppendLine(")");
            if (isRequirePlace)
            {
                // ROW_NUMBER partitioned by item, with only RowNo 1 kept, leaves one place per
                // item: the lowest place status, then the lowest place_no. This stops an item
                // stocked in several places from appearing as several result rows.
                strSql.AppendLine(",imStock as(");
                strSql.AppendLine("select * from (");
                strSql.AppendLine("	SELECT ");
                strSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                strSql.AppendLine("		AS RowNo,");
                strSql.AppendLine("	item_no = a.item_no,");
                strSql.AppendLine("	place_no = p.place_no,");
                strSql.AppendLine("	place_name = p.place_name,");
                strSql.AppendLine("	branch_no = a.branch_no,");
                strSql.AppendLine("	status = p.status");
                strSql.AppendLine("	from t_im_stock_target a");
                strSql.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                strSql.AppendLine("	)t");
                strSql.AppendLine("where t.RowNo=1");
                strSql.AppendLine(")");

                // Keeps one row per item_no among combsplit rows whose combination item has
                // combine_sta '4' and has a stock row at the branch; missing stock counts as 0.
                strSql.AppendLine(",combItemDis as(select * from (");
                strSql.AppendLine("	SELECT ");
                strSql.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                strSql.AppendLine("		AS RowNo,");
                strSql.AppendLine("	item_no = a.item_no,");
                strSql.AppendLine("	comb_item_no = a.comb_item_no,");
                strSql.AppendLine("	stock_qty = ISNULL(c.stock_qty,0) ");
                strSql.AppendLine("	from t_bd_item_combsplit a");
                strSql.AppendLine("	inner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                strSql.AppendLine("	inner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                strSql.AppendLine("	)t");
                strSql.AppendLine("where t.RowNo=1");
                strSql.AppendLine(")");
            }

            // my_stock, other_stock, large_qty, real_qty and the amount columns come back as zero
            // or empty here; the stock figures are filled later from lstStock, and other values
            // are set from the file rows.
            strSql.AppendLine("select");
            strSql.AppendLine("item_no = i.item_no,");
            strSql.AppendLine("item_name = i.item_name,");
            strSql.AppendLine("item_rem = i.item_rem,");
            strSql.AppendLine("item_supcust = i.item_supcust,");
            strSql.AppendLine("item_subno = i.item_subno,");
            strSql.AppendLine("item_size = i.item_size,");
            strSql.AppendLine("valid_days = i.valid_days,");
            strSql.AppendLine("spec = i.purchase_spec,");
            strSql.AppendLine("tax = i.purchase_tax,");
            strSql.AppendLine("unit_no = i.unit_no,");
            strSql.AppendLine("item_price = i.price,");
            strSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            strSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            strSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            strSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            strSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            strSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            strSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            strSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            strSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            strSql.AppendLine("sup_name = sup.sup_name,");
            strSql.AppendLine("supcust_no = sup.supcust_no,");
            strSql.AppendLine("item_clsname = cls.item_clsname,");
            strSql.AppendLine("item_clsno = i.item_clsno,");
            strSql.AppendLine("item_brandname = brand.item_brandname,");
            strSql.AppendLine("combine_sta = i.combine_sta,");
            strSql.AppendLine("stock_type = i.stock_type,");
            strSql.AppendLine("my_stock = 0.00,");
            strSql.AppendLine("other_stock = 0.00,");
            strSql.AppendLine("large_qty = 0.00,");
            strSql.AppendLine("real_qty = 0.00,");
            // A branch price row wins. Without one, a branch of trade_type '8' gets 0, and any
            // other branch gets the item's own price. For example, with no price row, trade_type
            // '1' and item sale_price 5.00, the result is 5.00; with trade_type '8' it is 0.
            strSql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            strSql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            // Items with no stock row at the branch get a cost of 0.00.
            strSql.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00),");
            strSql.AppendLine("sub_amt = 0.00,");
            strSql.AppendLine("sale_total = 0.00,");
            strSql.AppendLine("tax_amt = 0.00,");
            strSql.AppendLine("memo = '',");
            if (isRequirePlace)
            {
                strSql.AppendLine("place_no = ISNULL(iss.place_no,''), ");
                strSql.AppendLine("place_name = ISNULL(iss.place_name,''),");
            }
            else
            {
                strSql.AppendLine("place_no = '', ");
                strSql.AppendLine("place_name = '',");
            }
            strSql.AppendLine("product_area = i.product_area,");
            strSql.AppendLine("box_conn_qty = i.box_conn_qty");
            strSql.AppendLine("from t_bd_item_info i");
            // This is an inner join on the branch itself: if stockNo is not in t_bd_branch_info,
            // the query returns nothing and every code becomes invalid.
            strSql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            strSql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = @stockNo");
            // Branch prices are looked up under the first four characters of the stock number, so
            // stock "000101" reads prices stored for branch "0001".
            strSql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (isRequirePlace)
            {
                strSql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                strSql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            strSql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            strSql.AppendLine("left join t_bd_item_brand brand on i.item_brand = brand.item_brand");
            strSql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            strSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            strSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            strSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            strSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            strSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            strSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            strSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            strSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            strSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            // Builds the SQL IN list from the file codes, doubling any single quote so each code
            // stays one string literal. For example, the codes A1 and O'K become 'A1', 'O''K'.
            var itemNoBuilder = new StringBuilder();
            for (var q = 0; q < lstItemNo.Count; q++)
            {
                var itemNoValue = lstItemNo[q].Replace("'", "''");
                if (q == 0)
                {
                    itemNoBuilder.Append(string.Format("'{0}'", itemNoValue));
                }
                else
                {
                    itemNoBuilder.Append(string.Format(", '{0}' ", itemNoValue));
                }
            }
            var strItemNos = itemNoBuilder.ToString();

            // When ImportChoose is on, the primaryKey option picks which columns the file codes
            // are compared with. Starting from "1 = 2" lets every case add its conditions with
            // "or". A primaryKey that is not numeric makes Convert.ToInt32 throw.
            if (ImportChoose)
            {
                var chooseType = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? dicQueryParams["primaryKey"] : "0");
                var importchooseflag = GetImportChooseFlag(chooseType);

                strWhere.Append("and ( 1 = 2 ");
                switch (importchooseflag)
                {
                    case ImportChooseFlag.ItemNo:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", strItemNos);
                        break;
                    case ImportChooseFlag.SubNo:
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", strItemNos);
                        break;
                    case ImportChooseFlag.ItemNoAndSubNo:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", strItemNos);
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", strItemNos);
                        break;
                    case ImportChooseFlag.Barcode:
                        // A barcode match goes through t_bd_item_barcode: an item qualifies when
                        // any of its barcodes is in the file list.
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItemNos);
                        break;
                    case ImportChooseFlag.ItemNoAndBarcode:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", strItemNos);
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItemNos);
                        break;
                    case ImportChooseFlag.SubNoAndBarcode:
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", strItemNos);
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItemNos);
                        break;
                    case ImportChooseFlag.ALLFLAG:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", strItemNos);
                        strWhere.AppendFormat(" or i.item_subno in ({0}) ", strItemNos);
                        strWhere.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", strItemNos);
                        break;
                    // Any other flag value falls back to matching by item_no only, as when
                    // ImportChoose is off.
                    default:
                        strWhere.AppendFormat(" or i.item_no in ({0}) ", strItemNos);
                        break;
                }
                strWhere.Append(" ) ");
            }
            else
            {
                // Without ImportChoose, codes are compared with item_no only.
                strWhere.AppendFormat("and (i.item_no in ({0}))", strItemNos);
            }

            //数据权限
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights are only applied when price data authorization is switched on. A right of
                // type All lifts every restriction; otherwise each brand and class right appends
                // its own AND condition, so the conditions combine.
                var dataRights = _grantSrv.GetDataRights(currentOperId);
                if (dataRights.Count > 0)
                {
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.All))
                    {
                        foreach (var right in dataRights)
                        {
                            if (right.dataRightType == DataRightType.ItemBrand)
                            {
                                if (right.typeList.Count > 0)
                                {
                                    var brandOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    // With the setting "1", brands must match the granted codes
                                    // exactly. Otherwise the 1- and 2-character prefixes of the
                                    // granted codes are collected, and an item passes if the first
                                    // one or two characters of its brand are in that list. For
                                    // example, rights "A12" and "B" give A, A1 and B, so brand
                                    // "A9X" passes through "A".
                                    if (brandOneLevel == "1")
                                    {
                                        strWhere.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", right.typeList));
                                    }
                                    else
                                    {
                                        var brandPrefixes = new List<string>();
                                        foreach (var brand in right.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(brand))
                                            {
                                                if (brand.Length >= 1 && !brandPrefixes.Contains(brand.Substring(0, 1)))
                                                {
                                                    brandPrefixes.Add(brand.Substring(0, 1));
                                                }
                                                if (brand.Length >= 2 && !brandPrefixes.Contains(brand.Substring(0, 2)))
                                                {
                                                    brandPrefixes.Add(brand.Substring(0, 2));
                                                }
                                            }
                                        }
                                        strWhere.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", brandPrefixes));
                                    }
                                }
                            }
                            if (right.dataRightType == DataRightType.ItemCls)
                            {
                                if (right.typeList.Count > 0)
                                {
                                    // Class rights use the same prefix rule as brands, with no
                                    // exact-match setting; empty class codes are skipped.
                                    var clsPrefixes = new List<string>();
                                    foreach (var cls in right.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(cls))
                                        {
                                            if (cls.Length >= 1 && !clsPrefixes.Contains(cls.Substring(0, 1)))
                                            {
                                                clsPrefixes.Add(cls.Substring(0, 1));
                                            }
                                            if (cls.Length >= 2 && !clsPrefixes.Contains(cls.Substring(0, 2)))
                                            {
                                                clsPrefixes.Add(cls.Substring(0, 2));
                                            }
                                        }
                                    }
                                    strWhere.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", clsPrefixes));
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When price data authorization is on and the operator has no data rights at
                    // all, no item matches.
                    strWhere.Append(" and 1 = 2 ");
                }
            }

            //先判断是否有无效货号存在（商品不允许使用；为联营商品；已淘汰）
            var invaliditemstrsql = new StringBuilder();
            // Finds file codes, matched by item_no only, that are barred (status '0'),
            // joint-operation (item_sup_flag 'C'), phased out (sale_flag '2'), or listed as a
            // component of a combine_sta '4' item. This query ignores the match mode and the data
            // rights.
            invaliditemstrsql.AppendLine("select");
            invaliditemstrsql.AppendLine("i.item_no,i.item_sup_flag,i.sale_flag,i.status");
            invaliditemstrsql.AppendLine("from t_bd_item_info i");
            invaliditemstrsql.AppendLine("left join (");
            invaliditemstrsql.AppendLine("	select c.item_no,i.sale_flag");
            invaliditemstrsql.AppendLine("	from t_bd_item_info i");
            invaliditemstrsql.AppendLine("	left join t_bd_item_combsplit c on i.item_no = c.comb_item_no ");
            invaliditemstrsql.AppendLine("	where i.combine_sta = '4' ");
            invaliditemstrsql.AppendLine(") ii on ii.item_no=i.item_no");
            invaliditemstrsql.AppendLine("where (i.sale_flag = '2' OR i.item_sup_flag = 'C' OR i.status = '0' OR ii.item_no is not null)");
            invaliditemstrsql.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", lstItemNo.Select(a => a.Replace("'", "''")))));
            // The values are inlined into the SQL text, so an empty parameter array is passed.
            var invaliditems2 = Repository.QueryReadUncommitted<InnerItemInfo>(invaliditemstrsql.ToString(), new SqlParameter[0]);
            var strInvalidItems = string.Empty;
            if (invaliditems2 == null || invaliditems2.Count() <= 0)
            {
                strInvalidItems = string.Empty;
            }
            else
            {
                var strNotAllowUse = string.Empty;
                var strComposition = string.Empty;
                var strSup_Flag = string.Empty;
                var strSale_Flag = string.Empty;
                strInvalidItems = string.Empty;
                // Each item lands in one category only, checked in this priority: barred,
                // joint-operation, phased out, and otherwise the component case from the subquery.
                foreach (var item in invaliditems2)
                {
                    if (item.status == "0")//禁止使用
                    {
                        if (string.IsNullOrWhiteSpace(strNotAllowUse))
                        {
                            // Each category starts with a "<br>" label and collects codes, each
                            // followed by a comma.
                            strNotAllowUse = "<br>不允许采购：";
                        }
                        strNotAllowUse += string.Format("{0},", item.item_no);
                    }
                    else if (item.item_sup_flag == "C")//联营
                    {
                        if (string.IsNullOrWhiteSpace(strSup_Flag))
                        {
                            strSup_Flag = "<br>联营的商品：";
                        }
                        strSup_Flag += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")//停止销售，不能出库
                    {
                        if (string.IsNullOrWhiteSpace(strSale_Flag))
                        {
                            strSale_Flag = "<br>已淘汰：";
                        }
                        strSale_Flag += string.Format("{0},", item.item_no);
                    }
                    else//自动成分转换
                    {
                        if (string.IsNullOrWhiteSpace(strComposition))
                        {
                            strComposition = "<br>自动转换的成分商品：";
                        }
                        strComposition += string.Format("{0},", item.item_no);
                    }
                }
                // The trailing comma is cut and "。" appended. The message order is barred,
                // components, joint-operation, phased out, which differs from the classification
                // order above.
                if (!string.IsNullOrWhiteSpace(strNotAllowUse))
                {
                    strNotAllowUse = strNotAllowUse.Substring(0, strNotAllowUse.Length - 1);
                    strInvalidItems = strInvalidItems + strNotAllowUse + "。";
                }
                if (!string.IsNullOrWhiteSpace(strComposition))
                {
                    strComposition = strComposition.Substring(0, strComposition.Length - 1);
                    strInvalidItems = strInvalidItems + strComposition + "。";
                }
                if (!string.IsNullOrWhiteSpace(strSup_Flag))
                {
                    strSup_Flag = strSup_Flag.Substring(0, strSup_Flag.Length - 1);
                    strInvalidItems = strInvalidItems + strSup_Flag + "。";
                }
                if (!string.IsNullOrWhiteSpace(strSale_Flag))
                {
                    strSale_Flag = strSale_Flag.Substring(0, strSale_Flag.Length - 1);
                    strInvalidItems = strInvalidItems + strSale_Flag + "。";
                }
            }
            // invailditems stays empty when no code falls into any category.
            if (!string.IsNullOrWhiteSpace(strInvalidItems))
            {
                invailditems = strInvalidItems;
            }

            //最后导入的商品列表中包括无效的商品，也无法导入，强制去除
            strWhere.Append(" AND i.status!='0' ");
            // Only barred and phased-out items are removed from the final result; joint-operation
            // and component items are reported but can still be imported.
            strWhere.Append(" AND i.sale_flag!='2' ");
            // This join is appended after the WHERE text was started but still lands in the FROM
            // clause, because strSql and strWhere are only concatenated at query time. A
            // combine_sta '4' item with several component rows therefore yields several result
            // rows.
            strSql.AppendLine("left join t_bd_item_combsplit c on i.item_no = c.comb_item_no and i.combine_sta = '4'");

            var itemNoTypeShow = string.Empty;
            if (!string.IsNullOrEmpty(itemNoType))
                itemNoTypeShow = GetItemNoTypeDesc(itemNoType);

            // The stock query is fetched for the file codes as written, and the stock lookups in
            // the loop below compare stock rows with the file code rather than with the resolved
            // item_no.
            var _dySrv = new DYAppService();
            //查询库存
            var lstStock = new List<KTStockModel>();
            // Both settings default to "1" when unset; stock is queried only if at least one
            // display is enabled, and otherwise lstStock stays empty.
            var isSetMyStock = _sysSetSrv.GetSystemValByVarId("my_stock_display", "1", true) == "1";
            var isSetOtherStock = _sysSetSrv.GetSystemValByVarId("other_stock_display", "1", true) == "1";
            if (isSetMyStock || isSetOtherStock)
            {
                lstStock = _dySrv.QueryStock(stockNo, "", lstItemNo);
            }

            //查询完成
            var retList = new List<DODetailDTO>();
            var paramItemNo = new List<SqlParameter>();
            paramItemNo.Add(new SqlParameter("@stockNo", stockNo));
            // The query text is the SELECT plus the accumulated WHERE; only @stockNo is passed as
            // a parameter.
            retList = Repository.QueryReadUncommitted<DODetailDTO>(strSql.ToString() + strWhere.ToString(), paramItemNo.ToArray());
            // A null result returns null rather than an empty list; invailditems may already hold
            // the message at this point.
            if (retList == null) return null;

            //查询条码表
            var t_bd_item_barcode_list = new List<t_bd_item_barcode>();

            #region 导入条码
            // The barcode table is loaded only for modes that match by barcode, so that
            // GetFirstItem can resolve a barcode code to its item; in other modes it gets an empty
            // list.
            if (ImportChoose && retList != null && retList.Count > 0)
            {
                var chooseType = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? dicQueryParams["primaryKey"] : "0");
                var importchooseflag = GetImportChooseFlag(chooseType);

                if (importchooseflag == ImportChooseFlag.Barcode
                ||
                    importchooseflag == ImportChooseFlag.ItemNoAndBarcode
                ||
                    importchooseflag == ImportChooseFlag.SubNoAndBarcode
                ||
                    importchooseflag == ImportChooseFlag.ALLFLAG
                )
                {
                    var resultItemNoBuilder = new StringBuilder();
                    // Builds the IN list from the item numbers the main query returned, quoting
                    // them the same way as the file codes.
                    for (var q = 0; q < retList.Count; q++)
                    {
                        var resultItemNo = retList[q].item_no.Replace("'", "''");
                        if (q == 0)
                        {
                            resultItemNoBuilder.Append(string.Format("'{0}'", resultItemNo));
                        }
                        else
                        {
                            resultItemNoBuilder.Append(string.Format(", '{0}' ", resultItemNo));
                        }
                    }
                    var strSqlc = new StringBuilder();
                    strSqlc.Append(string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", resultItemNoBuilder.ToString()));
                    var paramsc = new List<SqlParameter>();
                    t_bd_item_barcode_list = Repository.QueryReadUncommitted<t_bd_item_barcode>(strSqlc.ToString(), paramsc.ToArray());
                }
            }
            #endregion

            var lstDetail = new List<DODetailDTO>();
            lstItemNo = lstItemNo.Distinct().ToList();
            var idx = 0;
            // idx advances once per distinct code, before the code is checked, so rejected codes
            // are reported with their position in this list.
            foreach (var itemNo in lstItemNo)
            {
                Predicate<DODetailDTO> predicate = null;
                Func<DataRow, bool> where = null;
                Func<KTStockModel, bool> whereMystock = null;
                Func<KTStockModel, bool> whereOtherstock = null;
                var result_item_no = itemNo.Trim();
                idx++;
                DODetailDTO item = null;
                // A code that GetFirstItem cannot resolve from the query rows is recorded as
                // invalid, and none of its file rows are used.
                item = GetFirstItem(result_item_no, retList, t_bd_item_barcode_list);
                if (item == null)
                {
                    lstInvalidItemNo.Add(result_item_no);
                    listRow.Add(idx);
                    continue;
                };
                // This is a substring test: a type filter such as "24" rejects items whose
                // combine_sta is "2" or "4", and such codes are reported as invalid too.
                if (!string.IsNullOrEmpty(itemNoType) && itemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(result_item_no);
                    listRow.Add(idx);
                    continue;
                }

                var itemBarcode = string.Empty;

                DODetailDTO detail = null;
                predicate = (m => m.item_no == result_item_no);
                where = (r => r[sourceItemNoCol].ToString().Trim() == result_item_no);

                // Each row's code cell is trimmed again, so every file row whose trimmed code
                // equals this code feeds into the details.
                var rows = dtData.AsEnumerable().Where(where);
                if (rows == null) continue;

                foreach (DataRow dr in rows)
                {

                    // Items of stock_type "P" get one detail per item and barcode. For example,
                    // three rows of one item with barcodes X, X and Y give two details. Other
                    // items merge all their rows into one detail. The key compares the detail's
                    // item_no with the file code.
                    if (item.stock_type == "P")//取得条码
                    {
                        if (mapItemBarcode != null)
                        {
                            itemBarcode = SIConverter.TryStr(dr[mapItemBarcode.source]).Trim();
                        }
                        else {
                            itemBarcode = "";
                        }

                        predicate = (m => m.item_no == result_item_no && m.item_barcode == itemBarcode);

                    }
                    else
                    {
                        predicate = (m => m.item_no == result_item_no);
                    }

                    // An existing detail is reused, so RefreshImportDetailDTO applies this row to
                    // the same object that is already in the list.
                    if (lstDetail.Exists(predicate))
                    {
                        detail = lstDetail.Find(predicate);
                    }
                    else
                    {
                        detail = new DODetailDTO();
                        detail = Mapper(item, detail);
                    }

                    if (isSetMyStock)
                    {
                        // When no stock row matches, FirstOrDefault yields the type's default
                        // value; the value is rewritten for every row of the same code.
                        detail.my_stock = lstStock.Where(whereMystock = ((KTStockModel c) => c.item_no == result_item_no)).
                            Select(c => c.stock_qty).FirstOrDefault();
                    }
                    if (isSetOtherStock)
                    {
                        detail.other_stock = lstStock.Where(whereOtherstock = ((KTStockModel c) => c.item_no == result_item_no)).
                            Select(c => c.other_stock_qty).FirstOrDefault();
                    }

                    // Applies the mapped columns of this file row to the detail.
                    RefreshImportDetailDTO(detail, columnMaps, dr);

                    // The check runs after the row has been applied, so a newly built detail is
                    // added once, and a reused one is not added again.
                    if (!lstDetail.Exists(predicate))
                    {
                        lstDetail.Add(detail);
                    }
                }

            }

            //合计
            lstDetail.ForEach(a => { RefreshLargeQty(a); ret.Add(a); });

            //独立商品个数
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList(); //只输出独立的商品
            // Unmatched codes and their positions are written to an .xls file under serverMapPath.
            // Its name carries a timestamp to the second, and the path returned to the caller is
            // built from _exportDirName instead.
            if (lstInvalidItemNo.Count() > 0)
            {
                var strFileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var dir = serverMapPath;
                var strPath = dir + "\\" + strFileName;
                txtFilePath = _exportDirName + "/" + strFileName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, listRow, strPath);
            }

            // ret holds the details in the order their codes first appear in the file, each passed
            // through RefreshLargeQty before being added.
            return ret;
        }
    }
}
