/*
 * Manages price-change sheets: it builds the header entities that the base sheet service saves and
 * approves, finds items whose per-store prices may change, and turns imported Excel or text files
 * into detail rows. An import reads the file into a DataTable and finds the key column from the
 * column mappings. It can translate item_subno values to item_no, loads details, and copies mapped
 * cells onto them by reflection. CompletePriceInfo then fills the old_* prices from the store
 * price list, and each requested number is matched with GetFirstItem1 before
 * RefreshImportDetailDTO reapplies the file's prices. The constructor reads two system settings
 * once per instance. tradeVersion decides whether counter_price is queried and filled, so a
 * changed setting only takes effect in new instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using System.IO;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Reflection;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Web.UI;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Domain.Pur.Implement;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        #region Constructor and Properties
        /// <summary>
        /// Allocates new sheet numbers in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSetSrv;
        private IPOSetting _poSetSrv;
        /// <summary>
        /// Used only by GetBranchInfo, which passes calls through to it.
        /// </summary>
        private IBranchService _branchSrv;
        /// <summary>
        /// Read once in the constructor. The value "B" adds counter_price to the GetItems query and
        /// switches CompletePriceInfo to the branch that fills counter_price instead of lyrate.
        /// </summary>
        private string tradeVersion = string.Empty;
        /// <summary>
        /// True only when the stored value is exactly "1". The default "0" and any other value give
        /// false.
        /// </summary>
        private bool cost_pc_combined = false;

        /// <summary>
        /// Passes a new PXValidator to the base class, which keeps it as SheetValidator. The
        /// services are created here directly, and both settings are read during construction, so
        /// building an instance already queries the settings store.
        /// </summary>
        public PXAppService()
            : base(new PXValidator())
        {
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _branchSrv = new BranchService();
            _poSetSrv = new POSetting();
            //附加税
            tradeVersion = _sysSetSrv.GetSystemValByVarId("TradeVersions", "0", true);
            //按店调价是否去采购价
            cost_pc_combined = _sysSetSrv.GetSystemValByVarId("cost_pc_combined", "0", true) == "1";
        }

        /// <summary>
        /// Casts the base validator to IPXValidator. A subclass that hands the base a validator not
        /// implementing that interface gets an InvalidCastException on first access.
        /// </summary>
        protected virtual IPXValidator Validator
        {
            get { return (IPXValidator)base.SheetValidator; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Builds detail rows from an uploaded file whose columns are mapped to DTO properties. It
        /// returns an empty list when the file is missing, no mapping targets the key, subno
        /// translation returns null, or nothing loads. It throws ArgumentException when the file
        /// yields no rows or has an unsupported extension. The out list gathers duplicated keys and
        /// requested numbers that match no loaded item.
        /// </summary>
        public List<PXDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo)
        {
            List<PXDetailDTO> resultList = new List<PXDetailDTO>();
            // Assigned before any early return, so callers always get a list, even when the file
            // does not exist.
            lstInvalidItemNo = new List<string>();
            if (!File.Exists(filePath))
                return resultList;

            DataTable dt = null;
            // GetExtension keeps the leading dot, and the comparisons below are case-sensitive. A
            // file named "a.XLSX" leaves dt null and ends in the "no data" exception.
            var fileExtension = Path.GetExtension(filePath);
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                // Also reached for any extension other than .xls, .xlsx and .txt, because dt is
                // still null then.
                throw new ArgumentException("导入文件没有任何数据！");
            }

            // The key defaults to item_no. A caller can name another destination column through
            // dicQueryParams["primaryKey"], and the file's values are then treated as item_subno
            // and translated below.
            var primaryKey = "item_no";
            if (dicQueryParams.ContainsKey("primaryKey") && dicQueryParams["primaryKey"] != null)
            {
                primaryKey = dicQueryParams["primaryKey"].TryStr();
            }



            // The mapping whose destination is the key tells which file column holds the item
            // identifier. Without it no row can be matched, so the import returns nothing.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == primaryKey);
            if (mapItemNo == null)
                return resultList;

            var sourceItemNoCol = mapItemNo.source;
            // Holds one entry per file row in row order. Blank cells and repeated values are kept
            // at this point.
            var itemNos = dt.AsEnumerable().Select(e => e[sourceItemNoCol].TryStr()).ToList();
            if (!primaryKey.Equals("item_no"))
            {
                //去重
                var duplicateItems = (from s in itemNos
                                      group s by s into grp
                                      from grp1 in grp.Skip(1)
                                      select grp1).Distinct().ToList();

                if (duplicateItems != null && duplicateItems.Count > 0)
                {
                    // Replaces the still-empty out list with the duplicated values, so duplicates
                    // are reported before any unmatched numbers are appended later.
                    lstInvalidItemNo = duplicateItems;
                    // Removes every occurrence of a duplicated value, not just the extras. In the
                    // example above, only B is left in the list sent for translation.
                    itemNos.RemoveAll(c => duplicateItems.Contains(c));
                    duplicateItems = null;
                }



                var itemSubnos = itemNos;
                itemNos = new List<string>();
                // A null result from the translation call ends the import with an empty list. The
                // out list may already hold the duplicates at that point.
                var items = convertItemSubno2ItemNo(itemSubnos);
                if (items == null) return resultList;
                // Rewrites the key cell of each row in the DataTable from subno to item_no. Later
                // lookups on sourceItemNoCol then compare against item_no. A subno that matches
                // zero or several items leaves its row unchanged, and nothing is added for it.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var itemSubno = dt.Rows[i][sourceItemNoCol].TryStr();

                    var realItems = items.Where(c => c.item_subno == itemSubno).ToList();
                    if (realItems != null && realItems.Count == 1)
                    {
                        dt.Rows[i][sourceItemNoCol] = realItems[0].item_no;
                        itemNos.Add(realItems[0].item_no);
                    }
                }
            }

            // Collects the destination names of the non-key mappings. CompletePriceInfo later uses
            // this list to leave imported prices alone. A name is added once per loaded item, so
            // it repeats, which is harmless because only Contains is used on it.
            var columns = new List<string>();
            //基础信息
            var items1 = LoadDetails(itemNos.ToArray(), stockNo, currentBranchNo).Select(x =>
            {
                // Finds the first file row whose key cell equals the loaded item's item_no. After
                // translation this also works when the file held subnos.
                var importRow = dt.AsEnumerable().FirstOrDefault(e => e[mapItemNo.source].TryStr() == x.item_no);
                columnMaps.ForEach(col =>
                {
                    // The key column is skipped because the loaded item already carries the right
                    // item_no.
                    if (col.source == mapItemNo.source) return;
                    columns.Add(col.dest);
                    // The column name is recorded before this check, so a mapped price still
                    // counts as imported for CompletePriceInfo even when this item has no row.
                    if (importRow == null) return;
                    object value = importRow[col.source];
                    // Looks up a property by the destination name. A destination with no matching
                    // public property is ignored here, though RefreshImportDetailDTO may still set
                    // it later.
                    PropertyInfo prop = x.GetType().GetProperty(col.dest);
                    if (prop != null)
                    {
                        try
                        {
                            object converted = null;
                            // Convert.ChangeType cannot target Nullable<T>, so nullable properties
                            // are converted to T. Other generic property types leave converted
                            // null, and SetValue then writes null.
                            if (prop.PropertyType.IsGenericType)
                            {
                                if (prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                {
                                    converted = Convert.ChangeType(value, prop.PropertyType.GenericTypeArguments.First());
                                }
                            }
                            else
                            {
                                converted = Convert.ChangeType(value, prop.PropertyType);
                            }
                            // A failed conversion, such as an empty text cell into decimal or
                            // DBNull into a value type, is swallowed. The property keeps the value
                            // LoadDetails gave it.
                            prop.SetValue(x, converted);
                        }
                        catch
                        {
                        }
                    }
                });
                // Returns the same instance after changing it in place, so items1 holds the loaded
                // objects themselves.
                return x;
            }).ToList();

            // Nothing loaded means nothing to match. The out list then contains only the
            // duplicates found earlier.
            if (0 == items1.Count) return resultList;
            // Each number produces at most one result row. Price completion runs next with the
            // collected column names, so imported prices survive while the old_* fields get
            // current prices.
            itemNos = itemNos.Distinct().ToList();

            //库存价格信息
            CompletePriceInfo(items1, stockNo, queryParams: null, curOperId: "", curBranchNo: "", customColumns: columns);

            foreach (var itemNo in itemNos)
            {
                // Matching goes through four fields in turn, so a number may find its item by
                // subno, supcust or rem when no item_no equals it.
                var first = GetFirstItem1(itemNo, items1);

                if (first == null)
                {
                    // Requested numbers that match no loaded item are appended after any
                    // duplicates already in the out list.
                    lstInvalidItemNo.Add(itemNo);
                    continue;
                }

                // The matched item goes through Convert2TDetailDTO, and only the converted model
                // receives the imported prices and is returned.
                var model = Convert2TDetailDTO(first);

                // After translation the key cells hold item_no values. A number with no equal cell
                // is skipped without being reported in the out list.
                var row = dt.AsEnumerable().FirstOrDefault(e => e[sourceItemNoCol].TryStr() == itemNo);
                if (row == null)
                {
                    continue;
                }
                // The listed price columns are reapplied from the row with TryDec. They overwrite
                // what reflection and CompletePriceInfo left on the converted model.
                RefreshImportDetailDTO(model, columnMaps, row);
                resultList.Add(model);
            }
            return resultList;

        }
        /// <summary>
        /// 按货号匹配商品
        /// </summary>
        /// <param name="itemNo">货号</param>
        /// <param name="items">条件商品</param>
        /// <returns>商品信息-匹配到的第一个商品信息</returns>
        protected PXDetailDTO GetFirstItem1(string itemNo, List<PXDetailDTO> items)
        {
            // Tries item_no, then item_subno, then item_supcust, then item_rem, comparing trimmed
            // values, and returns the first hit of the first field that hits. Example: item A has
            // item_no "100" and item_subno "200", and item B has item_no "200". Searching "200"
            // returns B, because item_no is tried first. A null itemNo throws at Trim.
            var model = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());

            if (model != null)
                return model;
            model = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (model != null)
                return model;
            model = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (model != null)
                return model;
            model = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (model != null)
                return model;

            return null;
        }

        /// <summary>
        /// Copies only the price-like columns named in the switch, converting each cell with
        /// TryDec. Other destinations fall to default and are ignored. When two mappings target the
        /// same destination, the later one in columnMaps wins.
        /// </summary>
        protected void RefreshImportDetailDTO(PXDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var col in columnMaps)
            {
                switch (col.dest)
                {
                    case "base_price": d.base_price = importData[col.source].TryDec(); break;
                    case "vip_price": d.vip_price = importData[col.source].TryDec(); break;
                    case "sale_price": d.sale_price = importData[col.source].TryDec(); break;
                    case "scheme_price": d.scheme_price = importData[col.source].TryDec(); break;
                    case "price": d.price = importData[col.source].TryDec(); break;
                    case "sale_min_price": d.sale_min_price = importData[col.source].TryDec(); break;
                    case "counter_price": d.counter_price = importData[col.source].TryDec(); break;
                    case "vip_price2": d.vip_price2 = importData[col.source].TryDec(); break;
                    case "vip_price3": d.vip_price3 = importData[col.source].TryDec(); break;
                    case "vip_price4": d.vip_price4 = importData[col.source].TryDec(); break;
                    case "vip_price5": d.vip_price5 = importData[col.source].TryDec(); break;
                    case "base_price1": d.base_price1 = importData[col.source].TryDec(); break;
                    case "base_price2": d.base_price2 = importData[col.source].TryDec(); break;
                    case "base_price3": d.base_price3 = importData[col.source].TryDec(); break;
                    case "base_price4": d.base_price4 = importData[col.source].TryDec(); break;
                    case "base_price5": d.base_price5 = importData[col.source].TryDec(); break;
                    case "base_price6": d.base_price6 = importData[col.source].TryDec(); break;
                    case "base_price7": d.base_price7 = importData[col.source].TryDec(); break;
                    case "base_price8": d.base_price8 = importData[col.source].TryDec(); break;
                    case "lyrate": d.lyrate = importData[col.source].TryDec(); break;
                    default: break;
                }
            }
        }
        /// <summary>
        /// Lists the DataTable's column names so a caller can build column mappings before calling
        /// GetImportData. Unlike GetImportData, the extension is supplied by the caller rather than
        /// taken from the path. The empty list on a missing file and the exception on no rows
        /// follow the same rules.
        /// </summary>
        public List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            List<string> resultList = new List<string>();
            if (!File.Exists(filePath))
                return resultList;

            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            foreach (DataColumn col in dt.Columns)
            {
                // Names come from the DataTable, so how headerless files are named depends on how
                // the helper builds the columns for hasColumnHeader.
                resultList.Add(col.ColumnName);
            }
            return resultList;
        }
        #endregion


        /// <summary>
        /// Builds a new entity for saving an edited sheet instead of loading the stored one. Only
        /// the fields set here carry the edit. The sheet number and time_stamp come from the DTO,
        /// oper_date is reset to now, and approval fields are not set.
        /// </summary>
        protected override t_pc_price_flow_master CreateUpdateMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            var sheetNo = dto.sheet_no;
            var master = new t_pc_price_flow_master();
            // The same "PX" code is used in CreateNewMaster, so edited and new sheets share one
            // transaction code.
            master.trans_no = "PX";
            master.valid_flag = "0";
            // Stores the full branchNo, whereas CreateNewMaster stores only its first four
            // characters.
            master.branch_flag = branchNo;
            master.sheet_no = sheetNo;
            master.branch_no = dto.branch_area;
            master.oper_date = DateTime.Now;
            master.branch_list = dto.branch_list;
            master.price_list = dto.price_list;
            master.oper_id = operId;
            // The DTO's start_date becomes valid_date on the entity.
            master.valid_date = dto.start_date;
            master.time_stamp = dto.time_stamp;
            master.memo = dto.memo;

            return master;
        }


        protected override PXMasterDTO GetMasterDTO(t_pc_price_flow_master master)
        {
            var dto = new PXMasterDTO();
            return dto;
        }
        /// <summary>
        /// 从excel中读取款号，根据款号加载detail数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total">excel中要导入的款号总数，以在前端提示还有多少条未导入</param>
        /// <returns></returns>
        public List<PXDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total)
        {
            List<PXDetailDTO> resultList = new List<PXDetailDTO>();
            total = 0;
            if (!File.Exists(filePath))
                return resultList;

            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            var cols = dt.Columns.Count;
            // Ensures column 0 exists before e[0] is read below.
            if (cols < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            total = dt.Rows.Count;
            var itemNos = dt.AsEnumerable().Select(e => e[0].TryStr()).ToList();
            // The branch is fixed at "0000" here. stockNo and the query parameters are not passed
            // on.
            var items = LoadDetails(itemNos.ToArray(), "0000");
            var itemDTOList = items.ToList<PXDetailDTO>();
            resultList.AddRange(itemDTOList);
            return resultList;
        }

        /// <summary>
        /// 从excel中读取款号，根据款号加载detail数据，同时生成未找到的款数excel文件
        /// </summary>
        /// <param name="filePath">excel文件路径</param>
        /// <param name="fileExtension">excel文件扩展名</param>
        /// <param name="stockNo"></param>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="total">excel中要导入的款号总数，以在前端提示还有多少条未导入</param>
        /// <param name="txtFilePath">生成的未找到的款数excel文件路径</param>
        /// <param name="serverMapPath">excel文件保存目录</param>
        /// <param name="hasHeadCol">返回excel表头是否为款号</param>
        /// <returns></returns>
        public List<PXDetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId,
            string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol)
        {
            // This variant loads details for a branch chosen by the caller and fills current
            // prices. It returns one matched row per distinct number in file order. It also writes
            // an .xls file listing numbers that matched nothing and returns that file's relative
            // path in txtFilePath. hasHeadCol is always set to false.
            List<PXDetailDTO> resultList = new List<PXDetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            hasHeadCol = false;

            List<string> noHistoryList = new List<string>();
            List<int> NullCols = new List<int>();
            if (!File.Exists(filePath))
                return resultList;
            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false, null);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            var cols = dt.Columns.Count;

            if (cols < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            var itemNos = dt.AsEnumerable().Select(e => e[0].TryStr()).ToList();

            // The branch comes from dicQueryParams["branchNo"]. A missing dictionary, missing key
            // or blank value falls back to "0000".
            var matchedBranch = dicQueryParams != null && dicQueryParams.Keys.Contains("branchNo") ?
                dicQueryParams["branchNo"].TryStr() : string.Empty;
            if (string.IsNullOrWhiteSpace(matchedBranch))
                matchedBranch = "0000";

            var items = LoadDetailsForImportItem(itemNos.ToArray(),
                matchedBranch, currentBranchNo);

            var itemDTOList = items.ToList<PXDetailDTO>();
            // When nothing loads, the method returns before total is set, so callers see total 0
            // and no file path.
            if (0 == itemDTOList.Count) return resultList;


            // Unlike the other overload, total counts distinct numbers. Example: rows A, B, A give
            // total 2.
            itemNos = itemNos.Distinct().ToList();
            total = itemNos.Count;
            // With null customColumns every current price is reset to the store's current value,
            // so the returned rows start with no price change.
            CompletePriceInfo(itemDTOList, stockNo, queryParams: null, curOperId: "", curBranchNo: "", customColumns: null);
            foreach (var itemNo in itemNos)
            {
                var first = GetFirstItem1(itemNo, itemDTOList);

                if (first == null)
                {
                    noHistoryList.Add(itemNo);
                    continue;
                }
                // Results are the loaded instances themselves. Two different file numbers that
                // match the same item, say one by item_no and one by subno, add that instance
                // twice.
                resultList.Add(first);
            }
            //生成不存在历史记录的款号
            if (noHistoryList.Count() > 0)
            {
                // The name has second resolution and an .xls extension, and it is shared by the
                // physical path and the returned relative path.
                string name = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string mapPath = serverMapPath;
                string path = mapPath + "\\" + name;
                // The relative path always starts with "ExportFiles/" whatever serverMapPath is,
                // so it names the written file only when serverMapPath maps to that folder.
                txtFilePath = "ExportFiles/" + name;
                //导出到EXCEL
                ExcelHelper.GenerateExcel(noHistoryList, NullCols, path);
            }
            return resultList;
        }

        #region override nowarn methods
        /// <summary>
        /// Always returns exactly one footer row labelled 合计 in item_no. It sums stock_qty,
        /// price_amount_diff and sale_price_amount_diff, treating nulls as 0. Example: stock_qty 3
        /// and null, with price_amount_diff 1.5 and 2, give qty 3 and amount 3.5.
        /// </summary>
        public override List<PXDetailDTO> GetFooterDTO(List<PXDetailDTO> details)
        {

            var footers = new List<PXDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var qty = 0M;
                var amount = 0M;
                var sale_amount = 0M;
                foreach (var item in details)
                {
                    qty += (item.stock_qty ?? 0);
                    amount += (item.price_amount_diff ?? 0);
                    sale_amount += (item.sale_price_amount_diff ?? 0);
                }
                var dto = new PXDetailDTO();
                dto.item_no = "合计";
                dto.stock_qty = qty;
                dto.price_amount_diff = amount;
                dto.sale_price_amount_diff = sale_amount;

                footers.Add(dto);
            }
            // A null or empty list still yields the label row, with all totals left at their
            // defaults.
            if (footers.Count == 0)
            {
                var dto = new PXDetailDTO();
                dto.item_no = "合计";
                footers.Add(dto);
            }
            return footers;
        }

        /// <summary>
        /// Returns null for a null DTO, otherwise a new unapproved header. A fresh sheet number is
        /// requested from the sheet number service on every call.
        /// </summary>
        protected override t_pc_price_flow_master CreateNewMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pc_price_flow_master();
            master.sheet_no = _sheetNoSrv.GetSheetNo("PX", branchNo);
            master.trans_no = "PX";
            master.valid_flag = "0";
            master.branch_flag = branchNo;
            master.branch_no = dto.branch_area;
            master.oper_date = DateTime.Now;
            master.branch_list = dto.branch_list;
            // This later assignment is the value kept, so new sheets store only the first four
            // characters of branchNo. A branchNo shorter than four characters throws
            // ArgumentOutOfRangeException.
            master.branch_flag = branchNo.Substring(0, 4);
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_id = operId;
            master.valid_date = dto.start_date;
            master.price_list = dto.price_list;
            master.time_stamp = dto.time_stamp;
            master.memo = dto.memo;

            return master;
        }

        /// <summary>
        /// Builds an entity carrying only the key and approval fields: who confirmed, when, and the
        /// Approved flag. Other columns stay at their defaults on this object.
        /// </summary>
        protected override t_pc_price_flow_master CreateApproveMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            var master = new t_pc_price_flow_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// Copies the approval results back onto the DTO returned to the caller. work_date and
        /// time_stamp are taken from the entity, and the confirmer is the current operator.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PXMasterDTO mstDTO, t_pc_price_flow_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion
        //重载CreateDetailDTOOrderBy方法进行排序设置
        protected override Func<PXDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base selector is the fallback, so any order name not listed below keeps the base
            // class's sorting.
            Func<PXDetailDTO, object> detailOrderExpr = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                // Each listed name equals a DTO property, and the matching case returns a selector
                // on that property.
                case "item_no":
                    detailOrderExpr = (e) => e.item_no;
                    break;
                case "item_name":
                    detailOrderExpr = (e) => e.item_name;
                    break;
                case "item_subno":
                    detailOrderExpr = (e) => e.item_subno;
                    break;
                case "item_size":
                    detailOrderExpr = (e) => e.item_size;
                    break;
                case "unit_no":
                    detailOrderExpr = (e) => e.unit_no;
                    break;
                case "avg_rate":
                    detailOrderExpr = (e) => e.avg_rate;
                    break;
                case "old_price":
                    detailOrderExpr = (e) => e.old_price;
                    break;
                case "price":
                    detailOrderExpr = (e) => e.price;
                    break;
                case "old_sale_price":
                    detailOrderExpr = (e) => e.old_sale_price;
                    break;
                case "sale_price":
                    detailOrderExpr = (e) => e.sale_price;
                    break;
                case "old_vip_price":
                    detailOrderExpr = (e) => e.old_vip_price;
                    break;
                case "vip_price":
                    detailOrderExpr = (e) => e.vip_price;
                    break;
                case "old_vip_price2":
                    detailOrderExpr = (e) => e.old_vip_price2;
                    break;
                case "vip_price2":
                    detailOrderExpr = (e) => e.vip_price2;
                    break;
                case "old_vip_price3":
                    detailOrderExpr = (e) => e.old_vip_price3;
                    break;
                case "vip_price3":
                    detailOrderExpr = (e) => e.vip_price3;
                    break;
                case "old_vip_price4":
                    detailOrderExpr = (e) => e.old_vip_price4;
                    break;
                case "vip_price4":
                    detailOrderExpr = (e) => e.vip_price4;
                    break;
                case "old_vip_price5":
                    detailOrderExpr = (e) => e.old_vip_price5;
                    break;
                case "vip_price5":
                    detailOrderExpr = (e) => e.vip_price5;
                    break;
                case "old_base_price":
                    detailOrderExpr = (e) => e.old_base_price;
                    break;
                case "base_price":
                    detailOrderExpr = (e) => e.base_price;
                    break;
                case "old_base_price1":
                    detailOrderExpr = (e) => e.old_base_price1;
                    break;
                case "base_price1":
                    detailOrderExpr = (e) => e.base_price1;
                    break;
                case "old_base_price2":
                    detailOrderExpr = (e) => e.old_base_price2;
                    break;
                case "base_price2":
                    detailOrderExpr = (e) => e.base_price2;
                    break;
                case "old_base_price3":
                    detailOrderExpr = (e) => e.old_base_price3;
                    break;
                case "base_price3":
                    detailOrderExpr = (e) => e.base_price3;
                    break;
                case "old_base_price4":
                    detailOrderExpr = (e) => e.old_base_price4;
                    break;
                case "base_price4":
                    detailOrderExpr = (e) => e.base_price4;
                    break;
                case "old_base_price5":
                    detailOrderExpr = (e) => e.old_base_price5;
                    break;
                case "base_price5":
                    detailOrderExpr = (e) => e.base_price5;
                    break;
                case "old_base_price6":
                    detailOrderExpr = (e) => e.old_base_price6;
                    break;
                case "base_price6":
                    detailOrderExpr = (e) => e.base_price6;
                    break;
                case "old_base_price7":
                    detailOrderExpr = (e) => e.old_base_price7;
                    break;
                case "base_price7":
                    detailOrderExpr = (e) => e.base_price7;
                    break;
                case "old_base_price8":
                    detailOrderExpr = (e) => e.old_base_price8;
                    break;
                case "base_price8":
                    detailOrderExpr = (e) => e.base_price8;
                    break;
                case "old_scheme_price":
                    detailOrderExpr = (e) => e.old_scheme_price;
                    break;
                case "scheme_price":
                    detailOrderExpr = (e) => e.scheme_price;
                    break;
            }
            return detailOrderExpr;
        }

        /// <summary>
        /// 根据选择界面传进来的参数查询可变价的商品
        /// </summary>
        /// <param name="stockNo">分店号</param>
        /// <returns>0：没找到；1：找到一个 ；其它：找到多个</returns>
        public int GetItems(string stockNo, string areaNo, bool isAreaLogin, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out InnerItemInfo itemDTO, ref string msg)
        {
            // Returns 0 when nothing valid is found and 1 when a single item is chosen, in which
            // case itemDTO is filled. Otherwise it returns the number of candidates and itemDTO
            // stays empty. msg is only set by ValidateItems.
            itemDTO = new InnerItemInfo();

            var itemNo = queryParams.ContainsKey("itemNo") ? queryParams["itemNo"].TryStr() : "";
            var isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            // The page size defaults to 200 and caps how many item numbers the inner search
            // returns.
            var popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;

            //获取满足条件的商品 
            List<DistinctInnerItemInfo> items;
            // The query selects item columns with the branch price row and stock row left-joined.
            // It is wrapped in an outer "select *" so the whole statement runs as one derived
            // table.
            var itemWhereSql = new StringBuilder();
            bool matchPredicate = isItemExactMatch;
            List<SqlParameter> sqlParams = new List<SqlParameter>() { };
            itemWhereSql.Append("select * from (");
            itemWhereSql.Append("SELECT distinct item.item_no,item.item_name,item.item_subno,item.item_size,item.price as item_price,");
            itemWhereSql.Append("item.item_clsno,item.item_brand,item.unit_no,item.combine_sta,item.status,item.branch_price,item.purchase_tax,");
            itemWhereSql.Append("item.sale_tax,item.purchase_spec,item.shipment_spec,item.item_sup_flag,item.item_supcust,item.main_supcust,item.item_stock,");
            itemWhereSql.Append("item.item_rem,item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,");
            itemWhereSql.Append("item.valid_days,item.product_area,item.stock_type,pc.branch_no,");
            itemWhereSql.Append("item.sale_min_price,");
            // counter_price is selected only for tradeVersion "B", matching the branch of
            // CompletePriceInfo that fills it.
            if (tradeVersion.Equals("B"))
            {
                itemWhereSql.Append(" item.counter_price, ");
            }
            // sale_flag is empty when no branch price row exists. It is the item's own flag when
            // the branch row has a null flag, and the branch flag otherwise.
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN '' WHEN (pc.sale_flag IS NULL) THEN item.sale_flag ELSE pc.sale_flag END AS sale_flag,");
            // price falls back to item.price both when no branch row exists and when the branch
            // price is null, but gives 0 when the store's trade_type is '8'. Example: no branch
            // row and trade_type '8' gives 0; no branch row and another trade_type gives
            // item.price.
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END WHEN (pc.price IS NULL) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END ELSE pc.price END AS price,");
            // base_price and sale_price check trade_type only when no branch row exists. A branch
            // row with a null value falls back to the item value whatever the trade type.
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.base_price END WHEN (pc.base_price IS NULL) THEN item.base_price ELSE pc.base_price END AS base_price, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.sale_price END WHEN (pc.sale_price IS NULL) THEN item.sale_price ELSE pc.sale_price END AS sale_price, ");
            // The remaining price levels give 0 when no branch row exists, not the item's price.
            // Only a branch row with a null column falls back to the item value.
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price IS NULL) THEN item.vip_price ELSE pc.vip_price END AS vip_price, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.scheme_price IS NULL) THEN item.scheme_price ELSE pc.scheme_price END AS scheme_price, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price2 IS NULL) THEN item.vip_price2 ELSE pc.vip_price2 END AS vip_price2, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price3 IS NULL) THEN item.vip_price3 ELSE pc.vip_price3 END AS vip_price3, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price4 IS NULL) THEN item.vip_price4 ELSE pc.vip_price4 END AS vip_price4, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price5 IS NULL) THEN item.vip_price5 ELSE pc.vip_price5 END AS vip_price5, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price1 IS NULL) THEN item.base_price1 ELSE pc.base_price1 END AS base_price1, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price2 IS NULL) THEN item.base_price2 ELSE pc.base_price2 END AS base_price2,");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price3 IS NULL) THEN item.base_price3 ELSE pc.base_price3 END AS base_price3, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price4 IS NULL) THEN item.base_price4 ELSE pc.base_price4 END AS base_price4, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price5 IS NULL) THEN item.base_price5 ELSE pc.base_price5 END AS base_price5, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price6 IS NULL) THEN item.base_price6 ELSE pc.base_price6 END AS base_price6, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price7 IS NULL) THEN item.base_price7 ELSE pc.base_price7 END AS base_price7, ");
            itemWhereSql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price8 IS NULL) THEN item.base_price8 ELSE pc.base_price8 END AS base_price8, ");
            // Stock quantity and average cost are 0 when the store has no stock row for the item.
            itemWhereSql.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.stock_qty END AS stock_qty, ");
            itemWhereSql.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.avg_cost END AS avg_cost ");
            itemWhereSql.Append(" FROM t_bd_item_info AS item with(nolock) ");
            // Both modes use LIKE on item_no, subno, supcust, rem and name. In exact mode the
            // parameter has no wildcards, so it behaves like equality unless the text itself
            // contains % or _. The barcode is compared with = in exact mode and with LIKE
            // otherwise.
            if (matchPredicate) //精确匹配
            {
                itemWhereSql.AppendFormat(" INNER JOIN\r\n\t(select top {0} i.item_no from t_bd_item_info i with(nolock)\r\n where (i.item_no LIKE @item_no  OR i.item_subno LIKE @item_no  OR\r\n i.item_supcust LIKE @item_no OR i.item_rem LIKE @item_no OR i.item_name LIKE @item_no or\r\n i.item_no in (select item_no from t_bd_item_barcode where item_barcode = @item_no )) and 1=1  ", popPageSizeSet);
            }
            else
            {
                // TOP is applied with no ORDER BY, so when more matches exist than the page size,
                // which ones come back is not defined. The size is an int from TryInt formatted
                // into the SQL text.
                itemWhereSql.AppendFormat(" INNER JOIN\r\n\t(select top {0} i.item_no from t_bd_item_info i with(nolock)\r\n where (i.item_no LIKE @item_no  OR i.item_subno LIKE @item_no  OR\r\n i.item_supcust LIKE @item_no OR i.item_rem LIKE @item_no OR i.item_name LIKE @item_no or\r\n i.item_no in (select item_no from t_bd_item_barcode where item_barcode like @item_no )) and 1=1  ", popPageSizeSet);
            }
            // Throws ArgumentOutOfRangeException for a stockNo shorter than four characters. A
            // prefix other than "0000" requires branch_price='1'.
            if (stockNo.Substring(0, 4) != "0000" || isAreaLogin)
            {//是分店变价，或者大区变价
                if (stockNo.Substring(0, 4) != "0000")
                {
                    itemWhereSql.Append(" and i.branch_price='1'");
                }
                else
                {
                    if (isAreaLogin)
                    {
                        // The EXISTS subquery does not reference i, so it is all-or-nothing. If
                        // branch "0000" belongs to branch class @area_no, every matched item
                        // passes; otherwise only items with branch_price='1' do.
                        itemWhereSql.Append(" and (i.branch_price='1' or exists (select branch_no from t_bd_branch_info where branch_no='0000' and branch_clsno=@area_no ))");
                        // A null areaNo is sent as an empty string, so the EXISTS test finds no
                        // branch for it.
                        sqlParams.Add(new SqlParameter("@area_no", areaNo ?? string.Empty));
                    }
                }
            }
            itemWhereSql.Append(" ) a on item.item_no = a.item_no ");

            // Branch prices are joined on the four-character prefix, while stock and trade_type
            // use the full stockNo.
            itemWhereSql.Append(" LEFT JOIN t_pc_branch_price AS pc with(nolock) ON pc.branch_no=@branch_no1 AND pc.item_no=item.item_no ");
            itemWhereSql.Append(" LEFT JOIN t_im_branch_stock AS s with(nolock) ON s.branch_no=@branch_no AND item.item_no = s.item_no ");
            itemWhereSql.Append(" LEFT JOIN (SELECT trade_type FROM t_bd_branch_info AS info with(nolock) where info.branch_no=@branch_no) AS info ON 1=1  ");
            // Sent as a parameter rather than concatenated into the SQL text.
            sqlParams.Add(new SqlParameter("@branch_no", stockNo));
            sqlParams.Add(new SqlParameter("@branch_no1", stockNo.Substring(0, 4)));
            if (matchPredicate)
            {
                sqlParams.Add(new SqlParameter("@item_no", itemNo));
            }
            else
            {
                // Fuzzy mode wraps the text for a contains match, so "123" becomes "%123%" and
                // also finds "A1234".
                sqlParams.Add(new SqlParameter("@item_no", "%" + itemNo + "%"));
            }

            //未停用才能参加调价
            itemWhereSql.Append(" where (pc.sale_flag IS NULL OR pc.sale_flag<>'2') ) as t ");


            // The final WHERE drops items whose branch row has sale_flag '2' and keeps items with
            // no branch row. The query runs through the repository's Database and returns one row
            // per distinct selected column set.
            items = this.Repository.Database.SqlQuery<DistinctInnerItemInfo>(itemWhereSql.ToString(), sqlParams.ToArray()).ToList();

            //验证是否存在满足条件的商品
            List<DistinctInnerItemInfo> validItems;
            // Only the filtered list from ValidateItems is used below. It may fill msg for the
            // caller.
            var retVal = ValidateItems(items, itemNo, out validItems, areaNo, stockNo.Substring(0, 4), isAreaLogin, ref msg);
            List<DistinctInnerItemInfo> validItemsList = validItems;

            // itemDTO stays as the empty object created at the top.
            if (validItemsList.Count == 0) return 0;


            //存在多个有效商品，则进入商品选择界面
            if (validItemsList.Count > 1)
            {
                //如果在已查出的商品中，存在完全匹配的则返回这个商品
                var exactSearches = validItemsList.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                // An exact hit on item_no, subno or rem picks the item among several candidates.
                // Example: a fuzzy "100" that finds "100", "1001" and "2100" returns 1 for "100".
                // Two exact hits, for instance one item_no and another item's rem, return 3 with
                // itemDTO empty.
                if (exactSearches.Count == 1)
                {
                    // itemDTO is filled from the single exact row through Mapper.
                    Mapper<DistinctInnerItemInfo, InnerItemInfo>(exactSearches[0], itemDTO);
                    return 1;
                }
                return validItemsList.Count;
            }


            //只有一个有效商品则直接返回第一个商品
            var item = validItemsList.First();
            // With exactly one valid item it is returned directly, even if it does not equal the
            // search text exactly.
            Mapper<DistinctInnerItemInfo, InnerItemInfo>(item, itemDTO);

            return 1;
        }

        //验证是否存在满足条件的商品
        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemNo, out List<DistinctInnerItemInfo> validItems, string areaNo, string branchNo, bool isAreaLogin, ref string msg)
        {
            // Decides which query rows are usable for branchNo, the four-character store prefix.
            // With one row it only checks branch_price and returns 0 with msg when the item cannot
            // be changed there. With several rows it silently drops rows with branch_price "0" and
            // sets no message. The count of remaining rows is returned.
            validItems = new List<DistinctInnerItemInfo>();
            // A null list is treated as empty and so reports the "not found" message.
            items = items ?? new List<DistinctInnerItemInfo>();

            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            else
                if (items.Count == 1)
                {
                    validItems = items;
                    var validItem = validItems.First();
                    // A single item with branch_price "0" is refused for any prefix other than
                    // "0000".
                    if (branchNo != "0000" && validItem.branch_price == "0")
                    {
                        msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                        return 0;
                    }



                    if (isAreaLogin && validItem.branch_price == "0")
                    {
                        // For an area login, the area id of branch "0000" is compared with areaNo.
                        // Only that area may change items with branch_price "0".
                        var zoshBranchNo = (new CommonAppService()).QueryBranchAreasByBranchId("0000").id;
                        if (areaNo != zoshBranchNo)
                        {
                            msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                            return 0;
                        }
                    }

                }
                else
                {
                    // validItems is the same list object as items, so the removals below also
                    // shrink the caller's list.
                    validItems = items;

                    if (branchNo != "0000")
                    {
                        // The filter is the same as for a single item, but the rows are dropped
                        // without a message, so msg stays unset if none remain.
                        var invalidItems = validItems.FindAll(c => c.branch_price == "0");
                        validItems.RemoveAll(c => invalidItems.Contains(c));
                    }
                    else if (isAreaLogin)
                    {
                        var zoshBranchNo = (new CommonAppService()).QueryBranchAreasByBranchId("0000").id;
                        if (areaNo != zoshBranchNo)
                        {
                            var invalidItems = validItems.FindAll(c => c.branch_price == "0");
                            validItems.RemoveAll(c => invalidItems.Contains(c));
                        }
                    }
                }

            return validItems.Count;
        }

        /// <summary>
        /// 将InnerItemInfo型List转换为DistinctInnerItemInfo型List并去除重复元素
        /// </summary>
        /// <param name="items">包含重复InnerItemInfo的List</param>
        /// <returns>不包含重复DistinctInnerItemInfo型元素的List</returns>
        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Copies InnerItemInfo fields one by one into DistinctInnerItemInfo. sale_price is the
            // only field given a default, with null becoming 0. Which rows count as duplicates is
            // decided entirely by InnerItemInfoComparer.
            var info2 = items.Select(i => new DistinctInnerItemInfo()
            {
                item_no = i.item_no,
                valid_days = i.valid_days,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_price = i.item_price,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                item_clsno = i.item_clsno,
                item_brand = i.item_brand,
                unit_no = i.unit_no,
                pro_code1 = i.pro_code1,
                pro_code2 = i.pro_code2,
                pro_code3 = i.pro_code3,
                pro_code4 = i.pro_code4,
                pro_code5 = i.pro_code5,
                pro_code6 = i.pro_code6,
                main_supcust = i.main_supcust,
                purchase_spec = i.purchase_spec,
                shipment_spec = i.shipment_spec,
                purchase_tax = i.purchase_tax,
                sale_tax = i.sale_tax,
                combine_sta = i.combine_sta,
                item_stock = i.item_stock,
                status = i.status,
                stock_type = i.stock_type,
                branch_no = i.branch_no,//加上这个不然选择框内分店都是显示一个
                sale_flag = i.sale_flag,
                price = i.price,
                base_price = i.base_price,
                sale_price = i.sale_price ?? 0,
                vip_price = i.vip_price,
                scheme_price = i.scheme_price,
                vip_price2 = i.vip_price2,
                vip_price3 = i.vip_price3,
                vip_price4 = i.vip_price4,
                vip_price5 = i.vip_price5,
                base_price1 = i.base_price1,
                base_price2 = i.base_price2,
                base_price3 = i.base_price3,
                base_price4 = i.base_price4,
                base_price5 = i.base_price5,
                base_price6 = i.base_price6,
                base_price7 = i.base_price7,
                base_price8 = i.base_price8,
                product_area = i.product_area,
                branch_price = i.branch_price,
                stock_qty = i.stock_qty,
                avg_cost = i.avg_cost
            });
            // The projection is materialised first so the comparer works on the built objects.
            return info2.ToList().Distinct(new InnerItemInfoComparer()).ToList();
        }



        /// <summary>
        /// 根据已有detail中的itemNos取商品价格信息
        /// </summary>
        public void CompletePriceInfo(List<PXDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Sets old_* prices to the store's current prices and the editable prices to the same
            // values, so each detail starts with no difference. An empty price list leaves the
            // details untouched. First throws InvalidOperationException when an item has no price
            // or master entry.
            var itemNos = items.Select(p => p.item_no).ToList();

            //调取当前店价格信息
            string bno = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            var priceList = GetPriceList(itemNos, bno);

            if (0 == priceList.Count) return;

            //取商品建档单价
            List<ReferenceInfoDTO> lst = new List<ReferenceInfoDTO>();
            // Makes one master lookup per detail, in list order, so a repeated item number is
            // fetched again. This list supplies sale_min_price and counter_price.
            foreach (var itemNo in itemNos)
            {
                lst.Add(GetItemByNo(itemNo));
            }

            // The trimmed setting selects the branch. Both branches fill the same price levels,
            // but only the non-"B" one fills lyrate and only the "B" one fills counter_price.
            if (!"B".Equals(tradeVersion.Trim()))
            {
                items.ForEach(p =>
                {
                    var p_item_no = p.item_no;
                    // sale_min_price comes from the item master, not the price list. Each old
                    // value is then copied to the editable field.
                    p.old_sale_min_price = lst.First(s => s.item_no == p.item_no).sale_min_price;
                    p.sale_min_price = p.old_sale_min_price;
                    p.old_price = priceList.First(s => s.item_no == p.item_no).price;
                    p.price = p.old_price;
                    p.old_sale_price = priceList.First(s => s.item_no == p.item_no).sale_price;
                    p.sale_price = p.old_sale_price;
                    p.old_vip_price = priceList.First(s => s.item_no == p.item_no).vip_price;
                    p.vip_price = p.old_vip_price;
                    p.old_base_price = priceList.First(s => s.item_no == p.item_no).base_price;
                    p.base_price = p.old_base_price;
                    p.old_scheme_price = priceList.First(s => s.item_no == p.item_no).scheme_price;
                    p.scheme_price = p.old_scheme_price;
                    p.old_vip_price2 = priceList.First(s => s.item_no == p.item_no).vip_price2;
                    p.vip_price2 = p.old_vip_price2;
                    p.old_vip_price3 = priceList.First(s => s.item_no == p.item_no).vip_price3;
                    p.vip_price3 = p.old_vip_price3;
                    p.old_vip_price4 = priceList.First(s => s.item_no == p.item_no).vip_price4;
                    p.vip_price4 = p.old_vip_price4;
                    p.old_vip_price5 = priceList.First(s => s.item_no == p.item_no).vip_price5;
                    p.vip_price5 = p.old_vip_price5;
                    p.old_base_price1 = priceList.First(s => s.item_no == p.item_no).base_price1;
                    p.base_price1 = p.old_base_price1;
                    p.old_base_price2 = priceList.First(s => s.item_no == p.item_no).base_price2;
                    p.base_price2 = p.old_base_price2;
                    p.old_base_price3 = priceList.First(s => s.item_no == p.item_no).base_price3;
                    p.base_price3 = p.old_base_price3;
                    p.old_base_price4 = priceList.First(s => s.item_no == p.item_no).base_price4;
                    p.base_price4 = p.old_base_price4;
                    p.old_base_price5 = priceList.First(s => s.item_no == p.item_no).base_price5;
                    p.base_price5 = p.old_base_price5;
                    p.old_base_price6 = priceList.First(s => s.item_no == p.item_no).base_price6;
                    p.base_price6 = p.old_base_price6;
                    p.old_base_price7 = priceList.First(s => s.item_no == p.item_no).base_price7;
                    p.base_price7 = p.old_base_price7;
                    p.old_base_price8 = priceList.First(s => s.item_no == p.item_no).base_price8;
                    p.base_price8 = p.old_base_price8;
                    // The rate comes from ly_rate in the price list.
                    p.old_lyrate = priceList.First(s => s.item_no == p.item_no).ly_rate;
                    p.lyrate = p.old_lyrate;
                });
            }
            else
            {
                items.ForEach(p =>
                    {
                        var p_item_no = p.item_no;
                        p.old_sale_min_price = lst.First(s => s.item_no == p.item_no).sale_min_price;
                        p.sale_min_price = p.old_sale_min_price;
                        // counter_price is read from the item master, like sale_min_price.
                        p.old_counter_price = lst.First(s => s.item_no == p.item_no).counter_price;
                        p.counter_price = p.old_counter_price;
                        p.old_price = priceList.First(s => s.item_no == p.item_no).price;
                        p.price = p.old_price;
                        p.old_sale_price = priceList.First(s => s.item_no == p.item_no).sale_price;
                        p.sale_price = p.old_sale_price;
                        p.old_vip_price = priceList.First(s => s.item_no == p.item_no).vip_price;
                        p.vip_price = p.old_vip_price;
                        p.old_base_price = priceList.First(s => s.item_no == p.item_no).base_price;
                        p.base_price = p.old_base_price;
                        p.old_scheme_price = priceList.First(s => s.item_no == p.item_no).scheme_price;
                        p.scheme_price = p.old_scheme_price;
                        p.old_vip_price2 = priceList.First(s => s.item_no == p.item_no).vip_price2;
                        p.vip_price2 = p.old_vip_price2;
                        p.old_vip_price3 = priceList.First(s => s.item_no == p.item_no).vip_price3;
                        p.vip_price3 = p.old_vip_price3;
                        p.old_vip_price4 = priceList.First(s => s.item_no == p.item_no).vip_price4;
                        p.vip_price4 = p.old_vip_price4;
                        p.old_vip_price5 = priceList.First(s => s.item_no == p.item_no).vip_price5;
                        p.vip_price5 = p.old_vip_price5;
                        p.old_base_price1 = priceList.First(s => s.item_no == p.item_no).base_price1;
                        p.base_price1 = p.old_base_price1;
                        p.old_base_price2 = priceList.First(s => s.item_no == p.item_no).base_price2;
                        p.base_price2 = p.old_base_price2;
                        p.old_base_price3 = priceList.First(s => s.item_no == p.item_no).base_price3;
                        p.base_price3 = p.old_base_price3;
                        p.old_base_price4 = priceList.First(s => s.item_no == p.item_no).base_price4;
                        p.base_price4 = p.old_base_price4;
                        p.old_base_price5 = priceList.First(s => s.item_no == p.item_no).base_price5;
                        p.base_price5 = p.old_base_price5;
                        p.old_base_price6 = priceList.First(s => s.item_no == p.item_no).base_price6;
                        p.base_price6 = p.old_base_price6;
                        p.old_base_price7 = priceList.First(s => s.item_no == p.item_no).base_price7;
                        p.base_price7 = p.old_base_price7;
                        p.old_base_price8 = priceList.First(s => s.item_no == p.item_no).base_price8;
                        p.base_price8 = p.old_base_price8;
                    });
            }

        }

        //专门为了导入价格使用的
        public void CompletePriceInfo(List<PXDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, List<string> customColumns)
        {
            // Used by imports. old_* fields always get the store's current prices, while most
            // editable prices are reset only when their name is not in customColumns. Example:
            // with customColumns ["sale_price"], sale_price keeps the imported value and price is
            // reset to old_price. sale_min_price, counter_price and lyrate are not touched here.
            var itemNos = items.Select(p => p.item_no).ToList();

            //调取当前店价格信息
            string bno = !string.IsNullOrEmpty(stockNo) ? stockNo.Substring(0, 4) : "";
            // With no price list, imported values and reflection results are left as they are and
            // old_* stay unset.
            var priceList = GetPriceList(itemNos, bno);

            if (0 == priceList.Count) return;


            // A null list means no imported columns, so every editable price listed below is reset
            // to its current value.
            if (customColumns == null)
            {
                customColumns = new List<string>();
            }
            items.ForEach(p =>
            {
                var p_item_no = p.item_no;
                p.old_price = priceList.First(s => s.item_no == p.item_no).price;
                if (!customColumns.Any() || !customColumns.Contains("price"))
                {
                    p.price = p.old_price;
                }
                p.old_sale_price = priceList.First(s => s.item_no == p.item_no).sale_price;
                if (!customColumns.Any() || !customColumns.Contains("sale_price"))
                {
                    p.sale_price = p.old_sale_price;
                }
                p.old_vip_price = priceList.First(s => s.item_no == p.item_no).vip_price;
                if (!customColumns.Any() || !customColumns.Contains("vip_price"))
                {
                    p.vip_price = p.old_vip_price;
                }
                p.old_base_price = priceList.First(s => s.item_no == p.item_no).base_price;
                if (!customColumns.Any() || !customColumns.Contains("base_price"))
                {
                    p.base_price = p.old_base_price;
                }
                p.old_scheme_price = priceList.First(s => s.item_no == p.item_no).scheme_price;
                if (!customColumns.Any() || !customColumns.Contains("scheme_price"))
                {
                    p.scheme_price = p.old_scheme_price;
                }
                p.old_vip_price2 = priceList.First(s => s.item_no == p.item_no).vip_price2;
                if (!customColumns.Any() || !customColumns.Contains("vip_price2"))
                {
                    p.vip_price2 = p.old_vip_price2;
                }
                p.old_vip_price3 = priceList.First(s => s.item_no == p.item_no).vip_price3;
                if (!customColumns.Any() || !customColumns.Contains("vip_price3"))
                {
                    p.vip_price3 = p.old_vip_price3;
                }
                p.old_vip_price4 = priceList.First(s => s.item_no == p.item_no).vip_price4;
                if (!customColumns.Any() || !customColumns.Contains("vip_price4"))
                {
                    p.vip_price4 = p.old_vip_price4;
                }
                p.old_vip_price5 = priceList.First(s => s.item_no == p.item_no).vip_price5;
                if (!customColumns.Any() || !customColumns.Contains("vip_price5"))
                {
                    p.vip_price5 = p.old_vip_price5;
                }
                p.old_base_price1 = priceList.First(s => s.item_no == p.item_no).base_price1;
                if (!customColumns.Any() || !customColumns.Contains("vip_price6"))
                {
                    p.base_price1 = p.old_base_price1;
                }
                p.old_base_price2 = priceList.First(s => s.item_no == p.item_no).base_price2;
                if (!customColumns.Any() || !customColumns.Contains("base_price2"))
                {
                    p.base_price2 = p.old_base_price2;
                }
                p.old_base_price3 = priceList.First(s => s.item_no == p.item_no).base_price3;
                if (!customColumns.Any() || !customColumns.Contains("base_price3"))
                {
                    p.base_price3 = p.old_base_price3;
                }
                p.old_base_price4 = priceList.First(s => s.item_no == p.item_no).base_price4;
                if (!customColumns.Any() || !customColumns.Contains("base_price4"))
                {
                    p.base_price4 = p.old_base_price4;
                }
                p.old_base_price5 = priceList.First(s => s.item_no == p.item_no).base_price5;
                if (!customColumns.Any() || !customColumns.Contains("base_price5"))
                {
                    p.base_price5 = p.old_base_price5;
                }
                p.old_base_price6 = priceList.First(s => s.item_no == p.item_no).base_price6;
                if (!customColumns.Any() || !customColumns.Contains("base_price6"))
                {
                    p.base_price6 = p.old_base_price6;
                }
                p.old_base_price7 = priceList.First(s => s.item_no == p.item_no).base_price7;
                if (!customColumns.Any() || !customColumns.Contains("base_price7"))
                {
                    p.base_price7 = p.old_base_price7;
                }
                p.old_base_price8 = priceList.First(s => s.item_no == p.item_no).base_price8;
                if (!customColumns.Any() || !customColumns.Contains("base_price8"))
                {
                    p.base_price8 = p.old_base_price8;
                }
            });
        }




        /// <summary>
        /// Returns the purchase-settings flag through _poSetSrv on every read, instead of storing
        /// it at construction like tradeVersion.
        /// </summary>
        public bool BranchInOutByCenter
        {
            get { return _poSetSrv.BranchInOutByCenter(); }
        }
        /// <summary>
        /// 查询分店信息
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public virtual t_bd_branch_info GetBranchInfo(string branchNo)
        {
            // Virtual so a derived service can change how branch details are fetched. This version
            // returns whatever the branch service gives.
            var data = _branchSrv.GetBranchInfo(branchNo);
            return data;
        }
    }
}
