/*
 * Reads an uploaded Excel or text file of item numbers into a DataTable and builds one SQL query
 * that looks up the matching items with their branch cost, branch price, class, brand, supplier
 * and attribute names. That query is narrowed by the chosen lookup mode and by the operator's
 * brand and class data rights. A second query finds imported items with sale_flag "2", or listed
 * in t_bd_item_combsplit under an item whose combine_sta is "4", and reports them as an HTML
 * message through invailditems. Each distinct imported number is then resolved to one queried item
 * by GetFirstItem and merged with its file rows by RefreshImportDetailDTO into detail DTOs.
 * Numbers that match nothing, or whose combine_sta is filtered out, are written to an Excel file
 * whose relative path comes back through txtFilePath.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService : BaseBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 导入
        /// </summary>
        public override List<DIDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath , out string txtFilePath)
        {
            // ret is filled only at the very end from listWaitingFix; every early exit before that
            // returns it empty.
            List<DIDetailDTO> ret = new List<DIDetailDTO>();
            lstInvalidItemNo = new List<string>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;
            // Holds, for each rejected number, its 1-based position in the distinct item number
            // list, not its spreadsheet row; it is passed with lstInvalidItemNo to GenerateExcel.
            List<int> lstRowNo = new List<int>();
            // A missing file gives an empty list, not an exception; the out values are already set
            // so the caller can still read them.
            if (!File.Exists(filePath))
            {
                return ret;
            }

            DataTable dataTable = null;
            // The extension is lowercased so ".XLS" and ".Xlsx" are accepted too; any other
            // extension leaves dataTable null and ends in the exception below.
            string extName = Path.GetExtension(filePath);
            extName = extName.ToLower();
            if (extName == ".xls" || extName == ".xlsx")
            {
                dataTable = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (extName == ".txt")
            {

                dataTable = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            // Both an unreadable file and a file without rows end here with an ArgumentException.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            if (dataTable.Columns.Count < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为货号[必须输入]，次列为数量！");
            }
            // Each map pairs a file column (source) with a DTO field (dest); without an item_no
            // map nothing can be matched, so the empty list is returned.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");

            // Optional; it is read only for items whose stock_type is "P", to keep their rows
            // apart by barcode.
            var mapBarCode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");

            if (mapItemNo == null)
            {
                return ret;
            }
            string sourceItemNoCol = mapItemNo.source;
            // "as string" turns non-string cells such as DBNull or numbers into null, and Distinct
            // collapses repeated numbers, so an item on three rows is looked up once; an unknown
            // source column name makes the DataRow indexer throw.
            List<string> itemNoList = dataTable.AsEnumerable().Select(row => row[sourceItemNoCol] as string).Distinct().ToList();
            // A missing filterItemNoType gives an empty string, which turns off the combine_sta
            // rejection in the loop below.
            string diItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType")?dicQueryParams["filterItemNoType"]:"");
            // Any non-empty requirePlace switches on the storage place lookup through getStock.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            var mapQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (mapQty != null)
            {
                // Adding the mapped quantity column when the file lacks it means every row carries
                // that column, holding DBNull, when the rows are merged later.
                if (!dataTable.Columns.Contains(mapQty.source))
                {
                    dataTable.Columns.Add(mapQty.source);
                }
            }
            //查询商品
            StringBuilder sql = new StringBuilder();
            // When true, the query gains the imStock and combItemDis CTEs, their joins and real
            // place columns; otherwise the place columns are empty strings.
            bool getStock = !string.IsNullOrEmpty(requirePlace);
            // The leading semicolon ends any earlier statement, which T-SQL needs before WITH.
            sql.AppendLine(";with stockQty as (");
            // stockQty gives the average cost per item at the stock branch; it feeds cost_price,
            // which falls back to 0.00 when the item has no stock row.
            sql.AppendLine("select branch_no=s.branch_no,s.item_no,avg_cost from t_im_branch_stock s ");
            sql.AppendLine("where s.branch_no=@stockNo");
            sql.AppendLine(")");
            if (getStock)
            {
                sql.AppendLine(",imStock as(");
                sql.AppendLine("select * from (");
                sql.AppendLine("\tSELECT ");
                // Numbering rows per item, ordered by place status and then place_no, and keeping
                // RowNo=1 leaves one place per item: for places A02 with status 1 and A01 with
                // status 2, A02 is kept.
                sql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                sql.AppendLine("\t\tAS RowNo,");
                sql.AppendLine("\titem_no = a.item_no,");
                sql.AppendLine("\tplace_no = p.place_no,");
                sql.AppendLine("\tplace_name = p.place_name,");
                sql.AppendLine("\tbranch_no = a.branch_no,");
                sql.AppendLine("\tstatus = p.status");
                sql.AppendLine("\tfrom t_im_stock_target a");
                // The branch filter sits in the join, so only stock targets of the stock branch
                // take part.
                sql.AppendLine("\tinner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                sql.AppendLine("\t)t");
                sql.AppendLine("where t.RowNo=1");
                sql.AppendLine(")");
                sql.AppendLine(",combItemDis as(select * from (");
                sql.AppendLine("\tSELECT ");
                // Keeps one t_bd_item_combsplit row per item_no, paired with the combined item's
                // branch stock, defaulting to 0.
                sql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                sql.AppendLine("\t\tAS RowNo,");
                sql.AppendLine("\titem_no = a.item_no,");
                sql.AppendLine("\tcomb_item_no = a.comb_item_no,");
                sql.AppendLine("\tstock_qty = ISNULL(c.stock_qty,0) ");
                sql.AppendLine("\tfrom t_bd_item_combsplit a");
                sql.AppendLine("\tinner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                sql.AppendLine("\tinner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                sql.AppendLine("\t)t");
                sql.AppendLine("where t.RowNo=1");
                sql.AppendLine(")");
            }

            sql.AppendLine("select");
            sql.AppendLine("item_no = i.item_no,");
            sql.AppendLine("item_name = i.item_name,");
            sql.AppendLine("item_rem = i.item_rem,");
            sql.AppendLine("item_supcust = i.item_supcust,");
            sql.AppendLine("item_subno = i.item_subno,");
            sql.AppendLine("item_size = i.item_size,");
            sql.AppendLine("valid_days = i.valid_days,");
            sql.AppendLine("spec = i.purchase_spec,");
            sql.AppendLine("tax = i.purchase_tax,");
            sql.AppendLine("unit_no = i.unit_no,");
            sql.AppendLine("item_price = i.price,");
            sql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sql.AppendLine("sup_name = sup.sup_name,");
            sql.AppendLine("supcust_no = sup.supcust_no,");
            sql.AppendLine("item_clsname = cls.item_clsname,");
            sql.AppendLine("item_clsno = i.item_clsno,");
            sql.AppendLine("item_brandname = brand.item_brandname,");
            sql.AppendLine("combine_sta = i.combine_sta,");
            sql.AppendLine("stock_type = i.stock_type,");
            // Quantities and totals start at zero here and are filled from the file rows when they
            // are merged.
            sql.AppendLine("my_stock = 0.00,");
            sql.AppendLine("other_stock = 0.00,");
            sql.AppendLine("large_qty = 0.00,");
            sql.AppendLine("real_qty = 0.00,");
            // The price is taken in order: the branch price row, then 0 when the branch trade_type
            // is "8", else the item's own price; with no branch price, an item at 5.00 gets 0 in a
            // trade_type "8" branch and 5.00 elsewhere.
            sql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            sql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            sql.AppendLine("cost_price = ISNULL(ss.avg_cost,0.00),");
            sql.AppendLine("sub_amt = 0.00,");
            sql.AppendLine("sale_total = 0.00,");
            sql.AppendLine("tax_amt = 0.00,");
            sql.AppendLine("memo = '',");
            if (getStock)
            {
                // Comes from the single place row chosen in imStock, or an empty string when the
                // item has none.
                sql.AppendLine("place_no = ISNULL(iss.place_no,''),");
                sql.AppendLine("place_name = ISNULL(iss.place_name,''),");
            }
            else
            {
                sql.AppendLine("place_no = '', ");
                sql.AppendLine("place_name = '',");
            }
            sql.AppendLine("product_area = i.product_area,");//taskNo-2400 盘点导入新增商品的商品产地字段必须带出
            sql.AppendLine("box_conn_qty = i.box_conn_qty");
            sql.AppendLine("from t_bd_item_info i");
            // The inner join on the branch means a stockNo missing from t_bd_branch_info returns
            // no items at all.
            sql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            sql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = @stockNo");
            // Branch prices are keyed by the first four characters of stockNo, so stockNo "000101"
            // reads the prices of branch "0001".
            sql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (getStock)
            {
                sql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                sql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            sql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            sql.AppendLine("left join t_bd_item_brand brand on i.item_brand = brand.item_brand");
            sql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            sql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            // Builds the quoted list used by the IN filters; single quotes are doubled and null
            // numbers become '', so ["A1","O'K"] becomes "'A1', 'O''K' ".
            StringBuilder itemNos = new StringBuilder();
            for (int j = 0; j < itemNoList.Count; j++)
            {
                string itemNo = (itemNoList[j] ?? string.Empty).Replace("'", "''");
                if (j == 0)
                {
                    itemNos.Append(string.Format("'{0}'", itemNo));
                }
                else
                {
                    itemNos.Append(string.Format(", '{0}' ", itemNo));
                }
            }
            StringBuilder condition = new StringBuilder();
            // "1=1" lets every later filter start with "and" no matter which of them are added.
            condition.Append(" where 1=1 ");

            #region 根据传递过来的 字段type 查询条件
            if (ImportChoose)
            {
                // A missing primaryKey means mode 0; a value that is not an integer makes
                // Convert.ToInt32 throw.
                var primaryKey = dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0";
                int con = Convert.ToInt32(primaryKey);
                ImportChooseFlag chooseFlag = GetImportChooseFlag(con);
                // "1 = 2" is a false seed so each lookup of the chosen mode can be joined with
                // "or"; the group closes after the branches, giving for example "and ( 1 = 2 or
                // i.item_no in ('A1') or i.item_subno in ('A1') )".
                condition.Append("and ( 1 = 2 ");

                if (chooseFlag == ImportChooseFlag.ONLY_ITEM_NO) //仅按货号 查找
                {
                    condition.AppendFormat(" or i.item_no in ({0}) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ONLY_SUBNO) //仅按辅助货号 查找
                {
                    condition.AppendFormat(" or i.item_subno in ({0}) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ONLY_ITEM_AND_SUBNO) //仅按货号或辅助货号 查找
                {
                    condition.AppendFormat(" or i.item_no in ({0}) ", itemNos.ToString());
                    condition.AppendFormat(" or i.item_subno in ({0}) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ONLY_BARCODE)//仅按条码查找
                {
                    // Barcodes live in t_bd_item_barcode, so an item qualifies when any of its
                    // barcodes is in the imported list.
                    condition.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ONLY_ITEM_AND_BARCODE)//仅按货号 | 条码
                {
                    condition.AppendFormat(" or i.item_no in ({0}) ", itemNos.ToString());
                    condition.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ONLY_SUBNO_AND_BARCODE)//仅按辅助货号 | 条码
                {
                    condition.AppendFormat(" or i.item_subno in ({0}) ", itemNos.ToString());
                    condition.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                }
                else if (chooseFlag == ImportChooseFlag.ITEM_BARCODE_SUBNO)//仅按 货号 条码 辅助货号 查找
                {
                    condition.AppendFormat(" or i.item_no in ({0}) ", itemNos.ToString());
                    condition.AppendFormat(" or i.item_subno in ({0}) ", itemNos.ToString());
                    condition.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", itemNos.ToString());
                }
                else //默认按货号 查找
                {
                    condition.AppendFormat(" or i.item_no in ({0}) ", itemNos.ToString());
                }
                condition.Append(" ) ");
            }
            else
            {
                // Without ImportChoose the imported values are matched against item_no only.
                condition.AppendFormat("and (i.item_no in ({0}))", itemNos.ToString());
            }
            #endregion

            #region 商品数据权限
            //商品品牌数据权限
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights only narrow the query when price data authorization is on; an operator
                // with a PRICE_ALL right keeps every item, and an empty list adds a condition that
                // excludes every item.
                List<DataRight> itemOrClsRightList = _grantSrv.GetDataRights(currentOperId);
                if (itemOrClsRightList.Count > 0)
                {
                    //品牌
                    if (!itemOrClsRightList.Any(e => e.dataRightType == DataRightType.PRICE_ALL))
                    {
                        // Each brand or class right with codes adds its own "and" filter, so both
                        // kinds must be met when both are present.
                        foreach (DataRight itemOrClsRight in itemOrClsRightList)
                        {
                            if (itemOrClsRight.dataRightType == DataRightType.PRICE_ITEM_BRAND)
                            {
                                if (itemOrClsRight.typeList.Count > 0)
                                {

                                    // "1" matches item_brand against the full right codes; any
                                    // other value, including the default "0", matches by one and
                                    // two character prefixes.
                                    var str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);

                                    //是否单级编码（支持6位编码）
                                    if (str == "1")
                                    {
                                        condition.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", itemOrClsRight.typeList));

                                    }
                                    else {
                                        // Collects the first one and two characters of each right
                                        // code without repeats: rights ["123","45"] give
                                        // ["1","12","4","45"], and an item passes when the first
                                        // one or first two characters of its brand are in that
                                        // list.
                                        List<string> listBrand = new List<string>();
                                        foreach (string z in itemOrClsRight.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(z))
                                            {

                                                //没有加入，并且截取数值符合条件
                                                if (z.Length >= 1 && !listBrand.Contains(z.Substring(0, 1)))
                                                {
                                                    listBrand.Add(z.Substring(0, 1));
                                                }

                                                if (z.Length >= 2 && !listBrand.Contains(z.Substring(0, 2)))
                                                {
                                                    listBrand.Add(z.Substring(0, 2));
                                                }

                                            }
                                        }
                                        condition.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", listBrand));

                                    }
                                }
                            }

                            //商品类型
                            if (itemOrClsRight.dataRightType == DataRightType.PRICE_ITEM_CLASS)
                            {
                                if (itemOrClsRight.typeList.Count > 0)
                                {
                                    // Same prefix rule as for brands, applied to item_clsno; class
                                    // rights have no full-code mode.
                                    List<string> lsCls = new List<string>();

                                    foreach (string z in itemOrClsRight.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(z))
                                        {

                                            //没有加入，并且截取数值符合条件
                                            if (z.Length >= 1 && !lsCls.Contains(z.Substring(0, 1)))
                                            {
                                                lsCls.Add(z.Substring(0, 1));
                                            }

                                            if (z.Length >= 2 && !lsCls.Contains(z.Substring(0, 2)))
                                            {
                                                lsCls.Add(z.Substring(0, 2));
                                            }

                                        }
                                    }

                                    condition.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", lsCls));
                                }
                            }

                        }
                    }
                }
                else
                {
                    // An operator with no data rights at all gets no item.
                    condition.Append(" and 1 = 2 ");
                }
            }
            #endregion
            #region 获取为上架、已淘汰成分商品
            // A second query, run before the main one, lists the imported items that are reported
            // back to the caller.
            string invalidMsg = string.Empty;
            var strFind = new StringBuilder();
            strFind.AppendLine("select");
            strFind.AppendLine("i.item_no,i.item_sup_flag,i.sale_flag,i.status");
            strFind.AppendLine("from t_bd_item_info i");
            strFind.AppendLine("left join (");
            strFind.AppendLine("\tselect c.item_no,i.sale_flag");
            strFind.AppendLine("\tfrom t_bd_item_info i");
            strFind.AppendLine("\tleft join t_bd_item_combsplit c on i.item_no = c.comb_item_no ");
            strFind.AppendLine("\twhere i.combine_sta = '4' ");
            strFind.AppendLine(") ii on ii.item_no=i.item_no");
            // An item is listed when its sale_flag is "2" or when it appears as item_no in
            // t_bd_item_combsplit under an item whose combine_sta is "4".
            strFind.AppendLine("where (i.sale_flag = '2' OR ii.item_no is not null)");
            // Uses the same quote doubling as the IN list above but joins every number with "','"
            // inside one pair of quotes.
            strFind.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", itemNoList.Select(s => (s ?? string.Empty).Replace("'", "''")))));

            List<InnerItemInfo> innerInfoList = base.Repository.QueryReadUncommitted<InnerItemInfo>(strFind.ToString());
            if (innerInfoList == null || innerInfoList.Count() <= 0)
            {
                invalidMsg = string.Empty;
            }
            else
            {
                string oShelf = string.Empty; //未上架
                string oAutoConvertNo = string.Empty;   //自动转换的成分商品
                string oItemSupFlag = string.Empty; //原厂商品转自采
                string oOff = string.Empty; //已淘汰
                invalidMsg = string.Empty;
                // Rows with sale_flag "2" go under the eliminated heading; any other row got here
                // through the combsplit join and goes under the auto-converted heading; each
                // heading starts with "<br>" and is written the first time an item lands in it.
                foreach (InnerItemInfo innerInfo in innerInfoList)
                {
                    if (innerInfo.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(oOff))
                        {
                            oOff = "<br>已淘汰：";
                        }
                        oOff += string.Format("{0},", innerInfo.item_no);
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(oAutoConvertNo))
                        {
                            oAutoConvertNo = "<br>自动转换的成分商品：";
                        }
                        oAutoConvertNo += string.Format("{0},", innerInfo.item_no);
                    }
                }
                // Each non-empty group loses its trailing comma and gains a full-width period, so
                // "<br>已淘汰：A1,B2," becomes "<br>已淘汰：A1,B2。"; groups are appended in a fixed order.
                if (!string.IsNullOrWhiteSpace(oShelf))
                {
                    oShelf = oShelf.Substring(0, oShelf.Length - 1);
                    invalidMsg += oShelf + "。";
                }

                if (!string.IsNullOrWhiteSpace(oAutoConvertNo))
                {
                    oAutoConvertNo = oAutoConvertNo.Substring(0, oAutoConvertNo.Length - 1);
                    invalidMsg += oAutoConvertNo + "。";
                }
                if (!string.IsNullOrWhiteSpace(oItemSupFlag))
                {
                    oItemSupFlag = oItemSupFlag.Substring(0, oItemSupFlag.Length - 1);
                    invalidMsg += oItemSupFlag + "。";
                }
                if (!string.IsNullOrWhiteSpace(oOff))
                {
                    oOff = oOff.Substring(0, oOff.Length - 1);
                    invalidMsg += oOff + "。";
                }
            }
            //taskNo-1678 导入时屏蔽自动转成分的，区分胆码和组品
            if (!string.IsNullOrWhiteSpace(invalidMsg))
            {
                // invailditems keeps its initial empty string unless at least one item was
                // reported.
                invailditems = invalidMsg;
            }
            // Only sale_flag "2" items are removed from the main result by this filter; the other
            // reported items stay in the query.
            condition.Append(" AND i.sale_flag!='2' ");
            #endregion
            // This join is added to sql, not to condition, so it lands before the WHERE text when
            // the two are joined for the query.
            sql.AppendLine("left join t_bd_item_combsplit c on i.item_no = c.comb_item_no and i.combine_sta = '4'");
            string diItemNoTypeDesc = string.Empty;
            if (!string.IsNullOrEmpty(diItemNoType))
                diItemNoTypeDesc = GetItemNoTypeDesc(diItemNoType);

            List<DIDetailDTO> dataList = new List<DIDetailDTO>();
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // @stockNo is the only parameter; the CTEs, the branch join and the branch price join
            // all read it.
            sqlParameters.Add( new SqlParameter("@stockNo", stockNo));
            dataList = base.Repository.QueryReadUncommitted<DIDetailDTO>(sql.ToString() + condition.ToString(), sqlParameters.ToArray());
            // A null result returns null rather than an empty list, so callers must handle both;
            // the out values have been set by then.
            if (dataList == null)
            {
                return null;
            }

            #region 盘点单商品根据导入依据条件找出唯一条
            var barcode = new List<t_bd_item_barcode>();
            // Barcodes are loaded only in modes that search by barcode, for GetFirstItem to
            // resolve a scanned barcode to its item; the IN list is rebuilt from the item numbers
            // that were found.
            if (ImportChoose && dataList != null && dataList.Count > 0)
            {
                var primaryKey = dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0";
                int con = Convert.ToInt32(primaryKey);
                ImportChooseFlag chooseFlag = GetImportChooseFlag(con);

                List<string> itemNolist = new List<string>();
                if (chooseFlag.Equals(ImportChooseFlag.ONLY_BARCODE) || chooseFlag.Equals(ImportChooseFlag.ONLY_ITEM_AND_BARCODE)
                    || chooseFlag.Equals(ImportChooseFlag.ONLY_SUBNO_AND_BARCODE) || chooseFlag.Equals(ImportChooseFlag.ITEM_BARCODE_SUBNO))
                {
                    itemNos = new StringBuilder();
                    for (int j = 0; j < dataList.Count; j++)
                    {
                        string itemNo = (dataList[j].item_no ?? string.Empty).Replace("'", "''");
                        if (j == 0)
                        {
                            itemNos.Append(string.Format("'{0}'", itemNo));
                        }
                        else
                        {
                            itemNos.Append(string.Format(", '{0}' ", itemNo));
                        }
                    }

                    string strSql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", itemNos);
                    sqlParameters = new List<SqlParameter>();
                    barcode = base.Repository.QueryReadUncommitted<t_bd_item_barcode>(strSql, sqlParameters.ToArray());
                }

            }
            #endregion


            itemNoList = itemNoList.Distinct().ToList();
            #region 补录货号信息
            // Gathers one DTO per item, or per item and barcode for stock_type "P" items, with all
            // matching file rows merged into it.
            List<DIDetailDTO> listWaitingFix = new List<DIDetailDTO>();//taskNo-1540 补录商品的重复性，获取已经补录了的商品名称等信息
            // Counts each distinct number in turn, matched or not, so for the list [A, B, C] with
            // B unmatched the recorded position is 2.
            int iWaitingFix = 0;
            foreach (string itemNo in itemNoList)
            {
                // The trimmed file value and the loaded barcodes are used to pick one queried
                // item; null means the value matched nothing in dataList.
                var item = GetFirstItem((itemNo ?? string.Empty).Trim(), dataList , barcode);
                iWaitingFix++;
                if (item == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstRowNo.Add(iWaitingFix);
                    continue;
                }

                // Contains is a substring test on filterItemNoType, so a filter of "24" rejects
                // items whose combine_sta is "2" or "4".
                if (!string.IsNullOrEmpty(diItemNoType) && diItemNoType.Contains(item.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstRowNo.Add(iWaitingFix);
                    continue;
                }

                //如果仅导入货号，则条码不导入
                string item_barcode = string.Empty;
                DIDetailDTO exist = null;
                // Both sides are trimmed, so " A1" and "A1 " in the file join the rows of the
                // number A1.
                var rows = dataTable.AsEnumerable().Where(p => (itemNo ?? string.Empty).Trim() == ((p[sourceItemNoCol] as string) ?? string.Empty).Trim());
                if (rows == null)
                {
                    continue;
                }
                foreach (var row in rows)
                {
                    Predicate<DIDetailDTO> condiction;
                    // Items with stock_type "P" are kept apart by barcode, so two rows of one item
                    // with different barcodes give two DTOs; without a barcode map every row
                    // counts as barcode "".
                    if (item.stock_type == "P")
                    {
                        if (mapBarCode != null)
                        {
                            item_barcode = SIConverter.TryStr(row[mapBarCode.source]).Trim();
                        }
                        else
                        {
                            item_barcode = "";
                        }
                        condiction = p => p.item_no == itemNo && p.item_barcode == item_barcode;
                    }
                    else
                    {
                        condiction = p => p.item_no == itemNo;
                    }
                    // A DTO already built for the same key is reused, so repeated rows are merged
                    // into one entry instead of adding new ones.
                    if (listWaitingFix.Exists(condiction))
                    {
                        exist = listWaitingFix.Find(condiction);
                    }
                    else
                    {
                        exist = new DIDetailDTO();
                        // A new DTO is filled from the queried item by Mapper, so the file row is
                        // merged into that DTO rather than into the dataList entry.
                        exist = Mapper<DIDetailDTO, DIDetailDTO>(item, exist);
                    }
                    // Each row is merged on its own, as a one-row list, into the found or new DTO.
                    RefreshImportDetailDTO(exist, columnMaps, new List<DataRow>(new[] { row }));
                    // The key is checked again after the merge, and the DTO is added only when no
                    // entry with that key exists yet.
                    if (!listWaitingFix.Exists(condiction))
                    {
                        listWaitingFix.Add(exist);
                    }
                }
            }

            List<DIDetailDTO> list = listWaitingFix;   
            //去掉小数点后的0
            list.ForEach(m =>
            {
                // The five amount fields are read into an anonymous object and written back onto
                // the same DTO by MapTo before it is added to ret.
                new
                {
                    qty = m.qty,
                    real_qty = m.real_qty,
                    sub_amt = m.sub_amt,
                    sale_total = m.sale_total,
                    cost_total = m.cost_total
                }.MapTo(m);
                ret.Add(m);
            });//taskNo-1458 多余的0不应该在商品实体去除，应该单独处理
          
            // Duplicate invalid numbers are dropped before the file is written.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries the current time down to the second, so separate imports
                // get separate files.
                string excelName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string serverPath = serverMapPath;
                // The file is written under serverMapPath with a backslash separator, while
                // txtFilePath gets the _exportDirName path with a forward slash; txtFilePath stays
                // empty when every number matched.
                string excelPath = serverPath + "\\" + excelName;
                txtFilePath = _exportDirName + "/" + excelName;
                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstRowNo, excelPath);
            }
            #endregion
            return ret;
        }
    }
}
