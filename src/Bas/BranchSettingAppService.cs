/*
 * Manages branch item settings: stop sale, stop purchase, retire (淘汰) and recover item rows in the
 * branch price data, and builds the listing query for the reporting base class. Each action method
 * filters the selected rows and joins the kept item and branch numbers into one "item/branch/"
 * string for ItemOutBll. When that call succeeds, combined items (combine_sta "4") get a sale flag
 * update, grouped per branch. Retire and recover set the shared description and modify_values
 * fields and then call InsertLog, which reads them. Each action returns a bool and puts a user
 * message into the ref err argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data.Entity.SqlServer;
using Newtonsoft.Json.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Extends the report base class, which calls the GetSqlString, GetSumSqlString, GetDefaultSort
    /// and GetParams overrides below; Repository, used by InsertLog, comes from the base class.
    /// </summary>
    public class BranchSettingAppService : BaseReportAppService<BranchSettingDTO>
    {
        private BDItemInfoBll _BDItemInfoBll;
        private ItemOutBll _sio;
        private PCPriceFlowMasterBll _objPcPriceFlowMasterBll;
        private BDItemElementBll itemElementBll;
        private SYSOperatorLogBll sysLogBll;
        private BDItemCombsplitBll comBll;

        /// <summary>
        /// Shared state for each log entry. OutService and RecoverService reset both fields at
        /// their start and fill them before InsertLog reads them, so the order of those steps
        /// matters.
        /// </summary>
        string description = "";
        string modify_values = "";
        /// <summary>
        /// Written unchanged into the table_name column of every operator log row.
        /// </summary>
        string table_name = "t_pc_branch_price";
        private PCBranchPriceBll pcBranchPriceBll;
        protected ISysSettingService _sysSetSrv;

        /// <summary>
        /// Each business layer object and the settings service is created directly here, so each
        /// service instance gets its own set.
        /// </summary>
        public BranchSettingAppService()
        {
            _BDItemInfoBll = new BDItemInfoBll();
            _sio = new ItemOutBll();
            _objPcPriceFlowMasterBll = new PCPriceFlowMasterBll();  //分店与总部相关的bll
            itemElementBll = new BDItemElementBll();  //商品与成分商品关系
            sysLogBll = new SYSOperatorLogBll();
            comBll = new BDItemCombsplitBll();
            pcBranchPriceBll = new PCBranchPriceBll();
            _sysSetSrv = new SysSettingService();
        }

        #region 停售
        /// <summary>
        /// Stops sale for the selected branch rows. The return value tells whether the stop call
        /// succeeded, and err always receives a user message, whether the call succeeded or failed.
        /// </summary>
        public bool StopService(List<BranchSettingItemDto> itemNos, ref string err)
        {
            // Accumulates "item/branch/" pairs, for example "I1/0603/I2/0603/", in the form
            // ItemOutBll.StopItem parses.
            string items = string.Empty;
            string branchNo = string.Empty;

            StringBuilder str = new StringBuilder();
            // Maps a branch number to a comma list of its combined items, so the flag update below
            // runs once per branch and not once per item.
            Dictionary<string, string> combItemsByBranch = new Dictionary<string, string>();

            foreach (BranchSettingItemDto its in itemNos)
            {
                // Only rows whose current sale_flag is "0" are acted on. Rows with any other flag
                // are skipped silently, so a selection with no "0" rows ends in the "nothing
                // selected" message.
                if (its.sale_flag != "0")
                    continue;
                // The item master lookup only decides whether the item is a combined item. The
                // pair is still added to items when no master row is found.
                DataTable da = _BDItemInfoBll.GetItemInfoByItem(its.item_no);
                if (da.Rows.Count > 0)
                {
                    branchNo = its.branch_no;
                    string combine_sta = da.Rows[0]["combine_sta"].ToString();
                    //判断是否组合商品
                    if (combine_sta == "4")
                    {
                        str.Append(its.item_no + ",");
                        // Appends to any list already kept for this branch. Two combined items in
                        // branch 0603 give "I1,I2,", and the trailing comma is trimmed before use.
                        combItemsByBranch[branchNo] = (combItemsByBranch.ContainsKey(branchNo) ? combItemsByBranch[branchNo] : "") + its.item_no + ",";
                    }
                }
                items += its.item_no + "/" + its.branch_no + "/";
            }

            // An empty items string means no row had sale_flag "0", so the stop call is never
            // made.
            if (items.Length == 0)
            {
                err = "您没有选择任何需要停售的商品！";
                return false;
            }
            else
            {
                if ( _sio.StopItem(items))
                {
                    // str only serves as a flag that at least one combined item was collected.
                    if (str.Length > 0)
                    {
                        foreach (var kv in combItemsByBranch)
                        {
                            // Runs only after StopItem succeeds, and passes "1", the stop-sale
                            // code shown in the query's commented flag mapping. A failure here
                            // does not change the success result.
                            _sio.UpdateCombineItemSaleFlag(kv.Key, kv.Value.TrimEnd(','), "1", "0");
                        }
                    }
                    err = "商品停售成功！";
                    return true;
                }
                else
                {
                    err = "商品停售失败！";
                    return false;
                }
            }
        }
        #endregion

        #region 停购
        /// <summary>
        /// Same flow as StopService, but it calls StopBuyItem and uses flag code "3" for combined
        /// items.
        /// </summary>
        public bool StopBuyService(List<BranchSettingItemDto> itemNos, ref string err)
        {
            string items = string.Empty;
            string branchNo = string.Empty;
            StringBuilder str = new StringBuilder();
            Dictionary<string, string> combItemsByBranch = new Dictionary<string, string>();
            foreach (BranchSettingItemDto its in itemNos)
            {
                // As in StopService, only rows that currently have sale_flag "0" can be stopped
                // for purchase.
                if (its.sale_flag != "0")
                    continue;

                DataTable da = _BDItemInfoBll.GetItemInfoByItem(its.item_no);
                if (da.Rows.Count > 0)
                {
                    branchNo = its.branch_no;
                    string combine_sta = da.Rows[0]["combine_sta"].ToString();
                    //判断是否组合商品
                    if (combine_sta == "4")
                    {
                        str.Append(its.item_no + ",");
                        combItemsByBranch[branchNo] = (combItemsByBranch.ContainsKey(branchNo) ? combItemsByBranch[branchNo] : "") + its.item_no + ",";
                    }
                }
                items += its.item_no + "/" + its.branch_no + "/";
            }

            if (items.Length == 0)
            {
                err = "您没有选择任何需要停购的商品！";
                return false;
            }

            else
            {
                if (_sio.StopBuyItem(items))
                {
                    if (str.Length > 0)
                    {
                        foreach (var kv in combItemsByBranch)
                        {
                            // Flag "3" matches the stop-purchase code in the commented mapping
                            // inside GetSqlString.
                            _sio.UpdateCombineItemSaleFlag(kv.Key, kv.Value.TrimEnd(','), "3", "0");
                        }
                    }
                    err = "商品停购成功！";
                    return true;
                }
                else
                {
                    err = "商品停购失败！";
                    return false;
                }
            }
        }
        #endregion

        #region 淘汰
        /// <summary>
        /// Retires the selected branch rows. A row is kept only if its own stock_qty is 0, the
        /// price flow stock check also returns 0, and no component items are bound to it. Rejected
        /// rows are collected into err2 (stock) or err3 (bound components) and reported in the
        /// message. OperId and LoginBranchNo are used only for the log entry.
        /// </summary>
        public bool OutService(List<BranchSettingItemDto> itemNos, string OperId, string LoginBranchNo, ref string err)
        {
            description = string.Empty;
            modify_values = string.Empty;
            string items = string.Empty;
            string err2 = string.Empty;
            string err3 = string.Empty;
            // Used only as a flag that at least one combined item was kept.
            StringBuilder str = new StringBuilder();
            Dictionary<string, string> combItemsByBranch = new Dictionary<string, string>();
            string branchNo = string.Empty;
            string itemNo = string.Empty;
            string ItemNos = string.Empty;
            foreach (var its in itemNos)
            {
                // Stock reported on the row rejects it without any database check. Rows with a
                // blank item or branch number are dropped without a message.
                if (its.stock_qty != 0)
                {
                    if (!string.IsNullOrEmpty(its.item_no) && !string.IsNullOrEmpty(its.branch_no))
                    {
                        err2 = err2 + "门店：" + its.branch_no + "货号：" + its.item_no + "/";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(its.item_no) && !string.IsNullOrEmpty(its.branch_no))
                    {
                        // A zero stock on the row is checked again against GetStockQty. A nonzero
                        // result rejects the item, with the same message text as row stock.
                        branchNo = its.branch_no;
                        itemNo = its.item_no;
                        //根据货号获取和t_pc_pricemaster中是否存在相关库存
                        if (_objPcPriceFlowMasterBll.GetStockQty(itemNo.Trim(), branchNo) != 0)
                        {
                            err2 = err2 + "门店：" + branchNo + "货号：" + itemNo + "/";
                           
                        }
                        else
                        {
                            //检查是否存在成分商品
                            string ser = itemElementBll.itemCombExists(itemNo);
                            // A non-empty result means component items are still bound to this
                            // item. The row is skipped, and the item is listed in err3 with a
                            // request to unbind them first.
                            if (!string.IsNullOrEmpty(ser))
                            {
                                err3 = err3 + "货号：" + itemNo + "/";
                                continue;
                            }

                            DataTable da = _BDItemInfoBll.GetItemInfoByItem(itemNo);
                            if (da.Rows.Count > 0)
                            {
                                string combine_sta = da.Rows[0]["combine_sta"].ToString();
                                //判断是否组合商品
                                if (combine_sta == "4")
                                {
                                    str.Append(itemNo + ",");
                                    combItemsByBranch[branchNo] = (combItemsByBranch.ContainsKey(branchNo) ? combItemsByBranch[branchNo] : "") + itemNo + ",";
                                }
                            }

                            // ItemNos gathers the kept item numbers, comma separated, only for the
                            // log text. items gathers the "item/branch/" pairs for OutItem.
                            ItemNos = ItemNos + itemNo + ",";

                            items = items + itemNo + "/" + branchNo + "/";
                        }
                    }
                }

            }

            // No row passed the checks. The bound-component message takes priority over the
            // generic stock or empty-selection message.
            if (items.Length == 0)
            {
                if (err3.Length > 0)
                {
                    err = "存在以下商品[" + err3 + "]的成分商品，需解绑然后再进行停售或者淘汰！";

                }
                else
                {
                    err = "你选择了库存量不为0的商品，或没有选择任何需要淘汰的商品！";

                }


                return false;

            }
            else
            {
                #region 淘汰
                //Exmple "outItem(I14070003/060301/,I14070004/060301/)"
                if (_sio.OutItem(items))
                {
                    // Combined items in each branch get flag code "2", the retire code, after
                    // OutItem succeeds.
                    if (str.Length > 0)
                    {
                        foreach (var kv in combItemsByBranch)
                        {
                            _sio.UpdateCombineItemSaleFlag(kv.Key, kv.Value.TrimEnd(','), "2", "0");
                        }
                    }
                    // err2 is either empty or at least one full entry long, so this test means
                    // some rows were rejected for stock. In that branch the call reports success
                    // but writes no log entry.
                    if (err2.Length > 1)
                    {
                        if (err3.Length > 1)
                        {
                            err = "商品淘汰成功！存在以下商品[" + err2 + "]库存不为0，所以未被淘汰！存在以下商品[" + err3 + "]的成分商品，需解绑然后再进行停售或者淘汰！！";
                        }
                        else
                        {
                            err = "商品淘汰成功！存在以下商品[" + err2 + "]库存不为0，所以未被淘汰！";
                        }

                        return true;
                    }
                    else
                    {
                        description = "商品淘汰成功";
                        // ItemNos is non-empty here because it grows together with items, so
                        // dropping its trailing comma is in range.
                        ItemNos = ItemNos.Substring(0, ItemNos.Length - 1);
                        modify_values = "淘汰商品：" + ItemNos;
                        // InsertLog may write an exception text into err, but the lines below
                        // overwrite err, so only the success message reaches the caller.
                        InsertLog(OperId, LoginBranchNo, ref err);
                        if (err3.Length > 1)
                        {
                            err = "商品淘汰成功！存在以下商品[" + err3 + "]的成分商品，需解绑然后再进行停售或者淘汰！！";
                        }
                        else
                        {
                            err = "商品淘汰成功！";
                        }
                        return true;
                    }


                }
                else
                {
                    // The failure entry is logged with the prefix "恢复商品：" and the description
                    // "商品淘汰失败". The logged err is replaced by the failure message.
                    description = "商品淘汰失败";
                    ItemNos = ItemNos.Substring(0, ItemNos.Length - 1);
                    modify_values = "恢复商品：" + ItemNos;
                    InsertLog(OperId, LoginBranchNo, ref err);
                    err = "商品淘汰失败！";
                    return false;
                }
                #endregion
            }
        }
        #endregion

        #region 恢复
        /// <summary>
        /// Recovers selected rows back to sale. A row is held back when its combined item has a
        /// price row in the same branch and the selected row's sale_flag is 1, 2 or 3. When the
        /// open_sku_func setting is "1", the recovery is also checked against SKU limits per branch
        /// and two-character class. Any limit breach aborts the whole call before ItemRecover runs.
        /// </summary>
        public bool RecoverService(List<BranchSettingItemDto> itemNos, string OperId, string LoginBranchNo, ref string err)
        {
            description = string.Empty;
            modify_values = string.Empty;
            string recoverItemNos = string.Empty;
            string items = string.Empty;
            StringBuilder str = new StringBuilder();
            System.Data.DataTable skuDt = new System.Data.DataTable();
            // SKU limit rows. They are read below by branch_no and item_clsno and give the limit
            // in the sku column.
            skuDt = pcBranchPriceBll.GetSkuDt(null);
            List<string> itemNos1 = new List<string>();
            List<string> branchNos = new List<string>();
            BranchSettingItemDto dto = new BranchSettingItemDto();
            foreach (var its in itemNos)
            {
                dto = its;
                itemNos1.Add(dto.item_no);
                branchNos.Add(dto.branch_no);
            }
            // Branch price rows for the selected item and branch arrays, read once and then
            // filtered in memory with DataTable.Select.
            System.Data.DataTable branchPriceDt=pcBranchPriceBll.GetBranchPriceDtForSku(itemNos1.ToArray(),branchNos.ToArray());
            bool isOpenSkuFunc = _sysSetSrv.GetSystemValByVarId("open_sku_func", "0", true) == "1";
            // Key "class prefix|branch", for example "01|0603", mapped to the count of selected
            // rows for that branch and class prefix that are currently retired (sale_flag '2').
            Dictionary<string, int> skuUpItemClsNo = new Dictionary<string, int>();
            foreach (var its in itemNos)
            {
                dto = its;
                string itemNo = dto.item_no.Trim();
                string branchNo = dto.branch_no;
                DataTable da = _BDItemInfoBll.GetItemInfoByItem(itemNo);
                // Added before the combined item check, so items that are held back still appear
                // in the logged list of recovered items.
                recoverItemNos += itemNo + ",";
                string itemClsNo = da.Rows[0]["item_clsno"].ToString();
                // A non-empty result is the combined item related to this item, checked for a
                // price row in the same branch.
                string combItemNo = comBll.GetCombItemNo(itemNo);
                if (!string.IsNullOrEmpty(combItemNo))
                {
                    System.Data.DataTable temp = pcBranchPriceBll.SelectPCBranchPriceInfo(branchNo, combItemNo);
                    if (temp.Rows.Count>0)
                    {
                        // The test reads the selected row's own sale_flag, not the combined item's
                        // flag. Rows that pass it are listed in str and left out of items.
                        if(dto.sale_flag=="1" || dto.sale_flag=="2" || dto.sale_flag=="3"){
                                str.Append(itemNo+",");
                                continue;
                        }
                    }
                }
                items += itemNo + "/" + its.branch_no + "/";
                // Filter expression for DataTable.Select. EscapeSql doubles single quotes, so
                // quoted values stay literals in that syntax too. Only rows that are retired now
                // add to the SKU count.
                DataRow[] bRows3 = branchPriceDt.Select("item_no = '" + EscapeSql(itemNo) + "' and branch_no = '" + EscapeSql(branchNo) + "' and sale_flag = '2'");
                if (bRows3.Count()>0)
                {
                    // Takes the first two characters of item_clsno as the class prefix, so the
                    // class number needs at least two characters.
                    string selectPar = itemClsNo.Substring(0, 2) + "|" + branchNo;
                    if (!skuUpItemClsNo.ContainsKey(selectPar))
                    {
                        skuUpItemClsNo.Add(selectPar, 1);
                    }
                    else
                    {
                        skuUpItemClsNo[selectPar] = skuUpItemClsNo[selectPar] + 1;
                    }
                }
            }

            // Every selected row was held back, or nothing was selected. str tells which message
            // applies.
            if (items.Length == 0)
            {
                if (str.Length > 0) {
                    err = "以下商品的主商品是被淘汰、停购或者停售，所以商品为 " + str.ToString().TrimEnd(',') + " 不允许恢复！";
                    return false;
                }
                else
                {
                    err = "您没有选择任何需要恢复的商品！";
                    return false;
                }
            }
            else
            {
                if (isOpenSkuFunc)
                {
                    foreach (var key in skuUpItemClsNo.Keys)
                    {
                        string itemClsNo = key.Split('|')[0];
                        string branchNo = key.Split('|')[1];
                        // A branch and class prefix with no row in skuDt has no limit and is not
                        // checked.
                        DataRow[] sRows = skuDt.Select(" branch_no = '" + EscapeSql(branchNo) + "' and item_clsno = '" + EscapeSql(itemClsNo.Substring(0, 2)) + "'");
                        if (sRows.Count() > 0)
                        {
                            int sku = System.Convert.ToInt32(sRows[0]["sku"]);
                            // Projected SKU count, computed as rows for that branch and prefix
                            // whose flag is not '2' plus the rows being recovered. For example, a
                            // limit of 50, 48 such rows and 3 recovered items give 51, which is
                            // over 50, so the call fails.
                            int sum = branchPriceDt.Select(" branch_no = '" + EscapeSql(branchNo) + "' and substring(item_clsno,1,2) = '" + EscapeSql(itemClsNo.Substring(0, 2)) + "' and sale_flag <> '2'").Count() + skuUpItemClsNo[key];
                            if (sum > sku)
                            {
                                err = "分店" + branchNo + "商品类别[" + itemClsNo.Substring(0, 2) + "]SKU数已饱和，恢复失败，恢复操作终止！";
                                return false;
                            }
                        }
                    }
                }
                // Passes the same "item/branch/" format as the other actions. Rows that were held
                // back are not included.
                if (_sio.ItemRecover(items))
                {
                    description = "商品恢复成功";
                    // recoverItemNos is non-empty here because every row in items also added to
                    // it.
                    recoverItemNos = recoverItemNos.Substring(0, recoverItemNos.Length - 1);
                    modify_values = "恢复商品：" + recoverItemNos;
                    InsertLog(OperId, LoginBranchNo, ref err);
                    if (str.Length > 0)
                    {
                        // A partial recovery still returns true, and the message lists the items
                        // that were held back.
                        err = "商品恢复成功！存在以下商品的主商品是被淘汰、停购或者停售，所以商品为 " + str.ToString().TrimEnd(',') + " 不允许恢复！";
                    }
                    else
                    {
                        err = "商品恢复成功！";
                    }
                    return true;
                }
                else
                {
                    description = "商品恢复失败";
                    recoverItemNos = recoverItemNos.Substring(0, recoverItemNos.Length - 1);
                    modify_values = "恢复商品：" + recoverItemNos;
                    InsertLog(OperId, LoginBranchNo, ref err);
                    err = "商品恢复失败！";
                    return false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the full list query as SQL text for the base class. Filter values are inlined
        /// into the text after quote doubling, which is why GetParams returns no parameters. If
        /// is_out is "0", rows with sale_flag 1, 2 or 3 are listed. Otherwise every row not flagged
        /// '2' is listed, and the sales volume and purchase filters become available.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder suffix = new StringBuilder();
            // Starts true, so a missing or blank is_out selects the query for rows not flagged
            // '2'.
            bool isStrategyQuery = true;
            if (conditions.ContainsKey("is_out") && !string.IsNullOrEmpty(conditions["is_out"].ToObject<string>().Trim()))
            {
                string is_out = conditions["is_out"].ToString();
                if (!string.IsNullOrEmpty(is_out))
                {
                    // Any value other than "0" keeps the query for rows not flagged '2'.
                    isStrategyQuery = is_out.Equals("0") ? false : true;
                }
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string branch_no = EscapeSql(conditions["branch_no"].ToString());
                if (!string.IsNullOrEmpty(branch_no))
                {
                    suffix.Append(" and b.branch_no ='" + branch_no + "' ");
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                string item_clsno = EscapeSql(conditions["item_clsno"].ToString());
                if (!string.IsNullOrEmpty(item_clsno))
                {
                    // Class numbers match by prefix, so "01" also matches "0101" and "0102".
                    suffix.Append("  and a.item_clsno like '" + item_clsno + "%' ");
                }
            }
            //<----20170306 RESHAPE
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string itemBrand = EscapeSql(conditions["item_brand"].ToString());
                // A setting value of "1" makes the brand match exact. Any other value makes it a
                // prefix match.
                string sysv = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if ("1".Equals(sysv))
                {
                    suffix.Append(" and a.item_brand = '" + itemBrand+"'");
                }
                else
                {
                    suffix.Append(" and a.item_brand like '" + itemBrand + "%'");
                }
            }
            //20170306 RESHAPE---->
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = EscapeSql(conditions["supcust_no"].ToString());
                if (!string.IsNullOrEmpty(supcust_no))
                {
                    // Matches main_supcust by prefix, left unqualified because the column exists
                    // only on the item table.
                    suffix.Append("  AND main_supcust like '" + supcust_no + "%' ");
                }
            }
            if (conditions.ContainsKey("keyword") && !string.IsNullOrEmpty(conditions["keyword"].ToObject<string>().Trim()))
            {
                string keyword = EscapeSql(conditions["keyword"].ToString());
                if (!string.IsNullOrEmpty(keyword))
                {
                    // One keyword is matched as a prefix against item number, name, sub number and
                    // the item_rem column.
                    suffix.Append("  and (a.item_no like '" + keyword + "%' or a.item_name like '" + keyword + "%' or a.item_subno like '" + keyword + "%' or a.item_rem like '" + keyword + "%') ");
                }
            }
            if (!isStrategyQuery)
            {
                StringBuilder sql = new StringBuilder();
                // Stock per row is the sum over t_im_branch_stock rows whose branch_no has six
                // characters and begins with the four-character branch_no of the price row.
                // Missing stock counts as 0.
                string strSql = @"SELECT  a.item_clsno,
                            b.branch_no,
		                    a.item_no,
	                        a.item_subno,
		                    a.item_name,
		                    a.item_size,
                            a.item_brand,
                            b.price,
                            b.sale_price,
                            b.sale_flag,
                            --(case b.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,
                            a.main_supcust,
                            isnull((select sum(stock_qty) from t_im_branch_stock c  with(nolock) where c.item_no=a.item_no and len(c.branch_no) = 6 and left(c.branch_no , 4) = b.branch_no ),0)  stock_qty
                            FROM  t_bd_item_info a  with(nolock)  , t_pc_branch_price b  with(nolock)
                             where (b.sale_flag = '2'or b.sale_flag='1'or b.sale_flag='3' ) and b.item_no = a.item_no
                            ";
                // Repeats the stock subquery as a filter, keeping only rows whose summed stock is
                // 0.
                if (conditions.ContainsKey("isNoStock") && conditions["isNoStock"].ToObject<bool>())
                {
                    strSql += "and isnull((select sum(stock_qty) from t_im_branch_stock c  with(nolock) where c.item_no=a.item_no and len(c.branch_no) = 6 and left(c.branch_no,4) = b.branch_no),0) = 0";
                }
                // The filter applies only when isZhItem is present and false. It drops items that
                // appear as comb_item_no in t_bd_item_combsplit.
                if (conditions.ContainsKey("isZhItem") && !conditions["isZhItem"].ToObject<bool>())
                {
                    // Each added clause starts with " and", so it chains onto the WHERE text
                    // above. The suffix clauses are appended after all of them.
                    strSql += " and  not exists(select item_no from t_bd_item_combsplit  with(nolock) where comb_item_no=a.item_no) ";
                }
                sql.Append(strSql);
                sql.Append(suffix.ToString());
                return sql.ToString();
            }
            else
            {
                StringBuilder sql = new StringBuilder();
                string strSql = @"SELECT  a.item_clsno,
		                    a.item_no,
                            b.branch_no,
	                        a.item_subno,

		                    a.item_name,

		                    a.item_size,
                            a.item_brand,
                            b.price,
                            b.sale_price,
                            b.sale_flag,
                            --(case b.sale_flag when '0' then '正常' when '1' then '停售' when '2' then '淘汰' when '3' then '停购'  end) as sale_flag,
                            a.main_supcust,
                            isnull((select sum(stock_qty) from t_im_branch_stock c  with(nolock) where c.item_no=a.item_no and len(c.branch_no) = 6 and left(c.branch_no,4) = b.branch_no),0)  stock_qty

                            FROM  t_bd_item_info a  with(nolock), t_pc_branch_price b  with(nolock)
                             where b.sale_flag != '2' and b.item_no = a.item_no
                            --and  CHARINDEX( b.branch_no, @branchNo ) > 0
                        ";
                if (conditions.ContainsKey("isNoStock") && conditions["isNoStock"].ToObject<bool>())
                {
                    strSql += "and isnull((select sum(stock_qty) from t_im_branch_stock c  with(nolock) where c.item_no=a.item_no and len(c.branch_no) = 6 and left(c.branch_no,4) = b.branch_no),0) = 0";
                }
                if (conditions.ContainsKey("isZhItem") && !conditions["isZhItem"].ToObject<bool>())
                {
                    strSql += " and  not exists(select item_no from t_bd_item_combsplit  with(nolock) where comb_item_no=a.item_no) ";
                }
                // The sales volume filter applies only when isSalesVolume is true. It then
                // requires sales_volume, and when the volume is positive also sale_begin and
                // sale_end.
                if (conditions.ContainsKey("isSalesVolume") && conditions["isSalesVolume"].ToObject<bool>())
                {
                    decimal salesVolume = conditions["sales_volume"].ToObject<decimal>();
                    if (salesVolume > 0)
                    {
                        string saleBegin = EscapeSql(conditions["sale_begin"].ToObject<string>().Trim());
                        string saleEnd = EscapeSql(conditions["sale_end"].ToObject<string>().Trim());
                        // Net sales are counted as so_qty plus pos_qty minus pos_ret_qty, summed
                        // per item over the date range, and must be below salesVolume. An item
                        // with no daysum rows in the range gives NULL, which fails the comparison,
                        // so that item is not returned.
                        strSql += " and (select sum(isnull(so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0)) from t_da_jxc_daysum  with(nolock) where item_no = a.item_no and (oper_date BETWEEN '" + saleBegin + "' and '" + saleEnd + "') group by item_no) < " + salesVolume + " ";
                    }
                }
                if (conditions.ContainsKey("isNotStockPur") && conditions["isNotStockPur"].ToObject<bool>())
                {
                    string stockPurBegin = EscapeSql(conditions["stockpur_begin"].ToObject<string>().Trim());
                    string stockPurEnd = EscapeSql(conditions["stockpur_end"].ToObject<string>().Trim());
                    // Keeps items whose summed purchase quantity in the range is exactly 0. As
                    // above, an item with no daysum rows in the range yields NULL and is left out.
                    strSql += " and (select sum(pi_qty) from t_da_jxc_daysum  with(nolock) where item_no = a.item_no and (oper_date BETWEEN '" + stockPurBegin + "' and '" + stockPurEnd + "') group by item_no) = 0 ";
                }
                sql.Append(strSql);
                sql.Append(suffix.ToString());
                return sql.ToString();
            }

        }

        /// <summary>
        /// Returns an empty string, so no sum query text is supplied to the base class.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// Default ordering by item number, descending.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return " item_no desc";
        }

        /// <summary>
        /// Always returns an empty list because GetSqlString puts every value directly into the
        /// text.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            return paras;
        }
        /// <summary>
        /// 淘汰、恢复日志
        /// </summary>
        /// <param name="OperId"></param>
        /// <param name="LoginBranchNo"></param>
        private void InsertLog(string OperId, string LoginBranchNo, ref string err)
        {
            // Writes one operator log row from the description and modify_values fields, so
            // callers must set those fields first. The transaction type is "分店商品配置", the memo is
            // fixed, and the modify type is "U".
            StringBuilder strSql = new StringBuilder();
            strSql.AppendFormat(@"insert into t_sys_operator_log(
									oper_date,oper_id,computer_name,trans_no,
									branch_no,description,memo,modify_type,modify_values,table_name");
            strSql.AppendFormat(") values (");
            // modify_values is shortened to 30 width units by GetSubString before quoting. The
            // machine name is stored in upper case.
            strSql.AppendFormat("'{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}'", DateTime.Now, EscapeSql(OperId), EscapeSql(Environment.MachineName.ToUpper()), "分店商品配置", EscapeSql(LoginBranchNo), EscapeSql(description),
                "后台数据库日志", "U", EscapeSql(GetSubString(modify_values, 30)), table_name);
            strSql.AppendFormat(") ");
            //拿到事务
            var trans = Repository.Database.BeginTransaction();
            try
            {
                // The insert runs in its own transaction on the base repository's database.
                Repository.Database.ExecuteSqlCommand(strSql.ToString());
                trans.Commit();
            }
            catch (System.Exception ex)
            {
                // Stores the full exception text in err and rolls the insert back. Both callers
                // overwrite err afterwards.
                err = ex.ToString();
                trans.Rollback();
            }
        }
        /// <summary>
        /// Cuts str to a display width of length units. Each character in the CJK range
        /// U+4E00–U+9FA5 counts 2 and every other character counts 1. At the first character that
        /// pushes the total past length, it returns the characters that fit plus "..". With length
        /// 30 and 16 CJK characters, the first 15 reach 30, the 16th reaches 32, so the result is
        /// 15 characters plus "..".
        /// </summary>
        private string GetSubString(string str, int length)
        {
            string temp = str;
            int j = 0;
            int k = 0;
            for (int i = 0; i < temp.Length; i++)
            {
                // 正则表达式，如果匹配到中文
                if (System.Text.RegularExpressions.Regex.IsMatch(temp.Substring(i, 1), @"[\u4e00-\u9fa5]+"))
                {
                    j += 2;
                }
                else
                {
                    j++;
                }
                // k counts the characters that still fit within length. It stops growing once j
                // passes length, at which point the method returns.
                if (j <= length)
                {
                    k++;
                }

                if (j > length)
                {
                    return temp.Substring(0, k) + "..";
                }
            }

            // The whole string fits within length and is returned unchanged, without "..".
            return temp;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a quoted SQL or DataTable filter literal.
        /// A null value is returned as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
