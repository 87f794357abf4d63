/*
 * Holds the server-side logic for sheets stored as t_pc_price_auto_master and
 * t_pc_price_auto_detail: the overrides build master entities for new, updated and approved sheets
 * and copy the saved values back into the returned DTO. Detail rows are imported from Excel or
 * text files by renaming Chinese headers to PADetailDTO property names and filling those
 * properties by reflection. Item-number lists are imported by resolving each number through a
 * lookup, and numbers that do not resolve are written to an Excel file. GetItems runs one raw SQL
 * query that joins item, branch price, branch stock and branch trade type, then filters the result
 * by the branch_price flag. Two system settings are read once in the constructor, and one of them
 * changes the columns that GetItems selects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PAAppService : BaseSheetAppService<PAMasterDTO, PADetailDTO, PAOrderDTO, t_pc_price_auto_master, t_pc_price_auto_detail>
    {
        /// <summary>
        /// Issues the sheet number that CreateNewMaster writes into a new master.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IOperGrantService _operGrant;
        private ISysSettingService _sysSetSrv;
        /// <summary>
        /// Backs the BranchInOutByCenter property.
        /// </summary>
        private IPOSetting _poSetSrv;
        private IBranchService _branchSrv;

        /// <summary>
        /// Read from the TradeVersions setting, with "0" as the default; when it equals "B",
        /// GetItems also selects item.counter_price.
        /// </summary>
        private string tradeVersion = string.Empty;
        /// <summary>
        /// True only when the cost_pc_combined setting is exactly "1".
        /// </summary>
        private bool cost_pc_combined = false;

        /// <summary>
        /// Passes a PAValidator to the base class, which Validator later casts back. Both settings
        /// are read here once, so a setting changed later is not seen by an instance that already
        /// exists.
        /// </summary>
        public PAAppService()
            : base(new PAValidator())
        {
            _operGrant = new OperGrantService();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _branchSrv = new BranchService();
            _poSetSrv = new POSetting();
            tradeVersion = _sysSetSrv.GetSystemValByVarId("TradeVersions", "0", true);
            cost_pc_combined = _sysSetSrv.GetSystemValByVarId("cost_pc_combined", "0", true) == "1";
        }
    #region 导入

    /// <summary>
    /// Exposes the validator held by the base class as IPAValidator; the cast throws
    /// InvalidCastException if SheetValidator does not implement that interface.
    /// </summary>
    protected virtual IPAValidator Validator
        {
            get { return (IPAValidator)SheetValidator; }
        }

        /// <summary>
        /// Returns one PADetailDTO per file row. A missing file gives an empty list. A file with no
        /// rows, or an extension other than .xls, .xlsx or .txt, throws ArgumentException because
        /// dt stays null. lstInvalidItemNo receives duplicate key values only when the primary key
        /// is not oper_code.
        /// </summary>
        public List<PADetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo)
        {
            List<PADetailDTO> lstDetails = new List<PADetailDTO>();
            lstInvalidItemNo = new List<string>();
            if (!System.IO.File.Exists(filePath))
                return lstDetails;
            DataTable dt = null;
            var ext = System.IO.Path.GetExtension(filePath);
            // The extension comparison is case-sensitive, so a file ending in ".XLSX" is not read
            // and ends in the no-data exception.
            if (ext == ".xls" || ext == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (ext == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (null == dt || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            // oper_code is the default key; a non-null "primaryKey" entry in dicQueryParams
            // replaces it.
            var primaryKey = "oper_code";

            if (dicQueryParams.ContainsKey("primaryKey") && dicQueryParams["primaryKey"] != null)
            {
                primaryKey = SIConverter.TryStr(dicQueryParams["primaryKey"]);
            }

            // The key column is found by destination name. Without a map for it, the method
            // returns an empty list and does not throw.
            var sourceItemNoCol = columnMaps.FirstOrDefault(m => m.dest == primaryKey);

            if (null == sourceItemNoCol)
                return lstDetails;
            // Holds one key string per row, in row order, taken from the mapped source column.
            var itemSubnos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol.source]))
                .ToList();


            // Only non-oper_code keys take this branch. With the default key, the cells are not
            // rewritten and go straight to header renaming.
            if (primaryKey.Equals("oper_code") == false) //主题词不是商品，先不处理
            {
                Predicate<string> removeSrcByDupCondi = null;
                // GroupBy followed by Skip(1) yields every occurrence after the first, and
                // Distinct keeps one of each. Example: ["A","B","A","A"] gives "A". RemoveAll then
                // removes every "A", including the first one, so no copy of a duplicated value
                // reaches the lookup.
                var duplicateItems =
                    itemSubnos.GroupBy(s => s)
                        .SelectMany(grp => grp.Skip(1))
                        .ToList().Distinct();
                if (null != duplicateItems && duplicateItems.Count() > 0)
                {
                    lstInvalidItemNo = duplicateItems.ToList();
                    removeSrcByDupCondi = c => duplicateItems.Contains(c);
                    itemSubnos.RemoveAll(removeSrcByDupCondi);
                    duplicateItems = null;
                }


                // itemSubnosOri keeps the de-duplicated list for the lookup, while itemSubnos
                // starts empty again to collect resolved item_no values.
                var itemSubnosOri = itemSubnos;
                itemSubnos = null;
                itemSubnos = new List<string>();

                // A null lookup result ends the import with an empty list.
                var prices = convertItemSubno2ItemNo(itemSubnosOri);
                if (prices == null)
                    return lstDetails;
                // This loop walks the DataTable rows, not the de-duplicated list. A cell is
                // rewritten to item_no only when exactly one lookup entry has that item_subno;
                // with zero or several matches the cell keeps its original text.
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    string itemSubno = SIConverter.TryStr(dt.Rows[i][sourceItemNoCol.source]);
                    var queryRst = prices.Where(c=>c.item_subno==itemSubno).ToList();
                    if (null != queryRst && queryRst.Count == 1)
                    {
                        dt.Rows[i][sourceItemNoCol.source] = queryRst[0].item_no;
                        itemSubnos.Add(queryRst[0].item_no);
                    }
                }
            }
            
            #region 转换成要求的列名
            //转换成要求的列名，导入的列名为中文，且顺序任意，转化时，需要把导入的列名改为展示出的列名以便转换为具体的对象
            List<string> lstHeader = new List<string>();
            List<PADetailDTO> dtoDetails = new List<PADetailDTO>();

            // Each header is trimmed and compared with the ten known Chinese titles, so " 编号 "
            // becomes oper_code. Columns with any other title keep their name, and convertToList
            // ignores them unless that name already matches a DTO property.
            foreach (DataColumn col in dt.Columns)
            {
                switch (col.ColumnName.Trim()) {
                    case "操作对象":
                        col.ColumnName = "oper_type";
                        break;
                    case "编号":
                        col.ColumnName = "oper_code";
                        break;
                    case "名称":
                        col.ColumnName = "code_name";
                        break;
                    case "价格选项":
                        col.ColumnName = "price_type";
                        break;
                    case "基准价格":
                        col.ColumnName = "baseprice_type";
                        break;
                    case "运算符号":
                        col.ColumnName = "compute_sign";
                        break;
                    case "数值":
                        col.ColumnName = "compute_val";
                        break;
                    case "尾数处理方式":
                        col.ColumnName = "lastnum_type";
                        break;
                    case "小数位数":
                        col.ColumnName = "dec_num";
                        break;
                    case "备注":
                        col.ColumnName = "memo";
                        break;
                }
            }
            // The DTO properties are filled from the renamed columns; the column maps are not
            // consulted again here.
            dtoDetails = convertToList(dt);
            #endregion
            // A table without rows would give no DTOs, and the caller then gets an empty list.
            if (0 == dtoDetails.Count)
                return lstDetails;
            lstDetails.AddRange(dtoDetails);
            return lstDetails;
        }

        /// <summary>
        /// 列名转换为具体能接收的对象列名
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<PADetailDTO> convertToList(DataTable dt)
        {
            // Builds one PADetailDTO per DataRow, in row order. Only writable properties whose
            // name is also a column of dt are assigned; every other property keeps the default of
            // a freshly constructed DTO.
            List<PADetailDTO> list = new List<PADetailDTO>();
            Type type = typeof(PADetailDTO);
            string tempName = "";
            foreach (DataRow dr in dt.Rows)
            {
                //先实例化，每一行就是一个实例 
                PADetailDTO itemImport = new PADetailDTO();

                //先获取类的属性 
                System.Reflection.PropertyInfo[] P = itemImport.GetType().GetProperties();
                // The property list is fetched again for every row; the same PropertyInfo set
                // serves every row.
                foreach (System.Reflection.PropertyInfo pi in P)
                {
                    tempName = pi.Name;  //属性名称                    
                    if (dt.Columns.Contains(tempName))
                    {
                        //属性是否可写 
                        if (!pi.CanWrite) continue;

                        //检查DataTable是否包含此列 
                        object value = dr[tempName];
                        // DBNull is set as null, and a non-convertible cell makes
                        // ChangeType throw, which aborts the whole import.
                        if (value != DBNull.Value)
                            value = Convert.ChangeType(value, pi.PropertyType);
                        else
                            value = null;
                        //根据指定的属性为对象进行复制 
                        pi.SetValue(itemImport, value, null);
                    }
                }
                // The row is added even if no column matched a property, so the list length always
                // equals dt.Rows.Count.
                list.Add(itemImport);
            } return list;
        }

        /// <summary>
        /// Returns the first item whose oper_code, after trimming, equals the trimmed itemNo; "
        /// 123" matches "123 ". Items with a null oper_code are skipped, and null is returned when
        /// nothing matches.
        /// </summary>
        protected PADetailDTO GetFirstItem1(string itemNo, List<PADetailDTO> items)
        {
            var itemDetail = items.FirstOrDefault(p => p.oper_code != null && p.oper_code.Trim() == itemNo.Trim());
            if (null != itemDetail)
                return itemDetail;
            else
                return null;
        }

        /// <summary>
        /// Copies the ten imported fields into a new DTO; any other property of the copy is left at
        /// its default.
        /// </summary>
        protected PADetailDTO Convert2TDetailDTO(PADetailDTO item)
        {
            return new PADetailDTO
            {
                oper_type = item.oper_type,
                oper_code = item.oper_code,
                code_name = item.code_name,
                price_type = item.price_type,
                baseprice_type= item.baseprice_type,
                compute_sign = item.compute_sign,
                compute_val = item.compute_val,
                lastnum_type = item.lastnum_type,
                dec_num = item.dec_num,
                memo = item.memo
            };
        }

        /// <summary>
        /// Fills d from one import row using the column maps. compute_val goes through TryDec, and
        /// every other field, including dec_num, goes through TryStr. Maps with an unknown dest are
        /// ignored, and when two maps share a dest the later one wins.
        /// </summary>
        protected void RefreshImportDetailDTO(PADetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            foreach (var col in columnMaps)
            {
                switch (col.dest)
                {
                    case "oper_type": 
                        d.oper_type = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "oper_code":
                        d.oper_code = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "code_name":
                        d.code_name = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "price_type":
                        d.price_type = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "baseprice_type":
                        d.baseprice_type = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "compute_sign":
                        d.compute_sign = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "compute_val":
                        d.compute_val = SIConverter.TryDec(importData[col.source]);
                        break;
                    case "lastnum_type":
                        d.lastnum_type = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "dec_num":
                        d.dec_num = SIConverter.TryStr(importData[col.source]);
                        break;
                    case "memo":
                        d.memo = SIConverter.TryStr(importData[col.source]);
                        break;
                
                }
            }
        }

        /// <summary>
        /// 提取导入文件中的列名
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="hasColumnHeader"></param>
        /// <returns></returns>
        public List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            // Returns the column names of the import file in table order. It uses the
            // fileExtension argument rather than the path's extension, and it still throws when
            // the file has headers but no data rows.
            List<string> lstColumns = new List<string>();
            if (!System.IO.File.Exists(filePath))
                return lstColumns;
            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader, null, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }

            if (null == dt || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            foreach (DataColumn col in dt.Columns)
            {
                lstColumns.Add(col.ColumnName);
            }

            return lstColumns;

        }
        #endregion

        /// <summary>
        /// Builds the master entity used for an update. sheet_no and time_stamp come from the DTO,
        /// and unlike CreateNewMaster it sets no approve_flag, branch_flag or oper_man.
        /// </summary>
        protected override t_pc_price_auto_master CreateUpdateMaster(PAMasterDTO dto, string operId, string branchNo)
        {
            var sheetNo = dto.sheet_no;
            // end_date gains 23:59:59, so an end date at midnight covers the whole last day. An
            // end date already at 10:00 becomes 09:59:59 of the next day. A null end_date becomes
            // DateTime.MinValue plus 23:59:59.
            var master = new t_pc_price_auto_master
            {
                trans_no = "PA",
                branch_no = branchNo,
                sheet_no = sheetNo,
                branch_clsno = dto.branch_area, 
                oper_date = System.DateTime.Now,
                oper_id=operId,
                start_date=dto.start_date,
                end_date=(Convert.ToDateTime(dto.end_date)).AddHours(23).AddMinutes(59).AddSeconds(59),
                time_stamp=dto.time_stamp,
                memo=dto.memo
            
        };
            
            return master;
        }


        protected override PAMasterDTO GetMasterDTO(t_pc_price_auto_master master)
        {
            var mstDTO = new PAMasterDTO{};
            return mstDTO;
        }
        #region 导入货号列表
        /// <summary>
        /// 导入款号列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public List<PADetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total)
        {
            // Reads the file without a header row, so a header line counts as data. The
            // first-column values are passed to LoadDetails together with the fixed "0000" string.
            var details = new List<PADetailDTO>();
            total = 0;
            if (!System.IO.File.Exists(filePath))
                return details;
            DataTable dt = null;
            if(fileExtension==".xls"||fileExtension==".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false, null, false);
            }else if(fileExtension==".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }
            
            if (null == dt || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }
            var columnCount = dt.Columns.Count;
            if (columnCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }
            // total is the number of file rows, set before the lookup, so it counts blank and
            // unmatched rows too.
            total = dt.Rows.Count;
            
            var itemSubnos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).ToList();
            var sp = "0000";

            // The result of LoadDetails is returned as is; no per-number matching or
            // invalid-number list is produced in this overload.
            var items = this.LoadDetails(itemSubnos.ToArray(), sp);

							var resultDists = items.ToList();
							details.AddRange(resultDists);
							return details;
        }

        #endregion
        #region 导入货号列表
        /// <summary>
        /// 导入款号列表
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileExtension"></param>
        /// <param name="stockNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public List<PADetailDTO> GetImportNo(string filePath, string fileExtension, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, out int total, out string txtFilePath, string serverMapPath, out bool hasHeadCol)
        {
            // Like the shorter overload, but it also matches each distinct number against the
            // lookup result and writes unmatched numbers to an Excel file. txtFilePath and
            // hasHeadCol report that file and whether a header cell was seen.
            var details = new List<PADetailDTO>();
            total = 0;
            txtFilePath = string.Empty;
            hasHeadCol = false;

            var invalidItems = new List<string>();
						var invalidData = new List<int>();

            if (!System.IO.File.Exists(filePath))
                return details;
            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, false, null, false);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, false);
            }

            if (null == dt || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }
            var columnCount = dt.Columns.Count;

            if (columnCount < 1)
            {
                throw new ArgumentException("导入文件至少包含一列，以'\t'或','或' '为分隔符，首列为款号[必须输入]，次列为数量！");
            }

            var itemSubnos = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[0])).ToList();

            string branchNo = string.Empty;
            // branchNo comes from dicQueryParams["branchNo"] and falls back to "0000" when the key
            // is missing or the value is blank.
            if (dicQueryParams != null && dicQueryParams.Keys.Contains("branchNo"))
            {
                branchNo = SIConverter.TryStr(dicQueryParams["branchNo"]);
            }

            if (string.IsNullOrWhiteSpace(branchNo))
            {
                branchNo = "0000";
            }

            var items = this.LoadDetailsForImportItem(itemSubnos.ToArray(), branchNo);

            var distinctItems = items;
						// When the lookup finds nothing, the method returns an empty list with
						// total still 0 and writes no invalid-number file, even though the file
						// had rows.
						if(null == distinctItems.ToList() || distinctItems.ToList().Count == 0)
							return details;
            // total counts distinct numbers. Example: rows "A","A","B" give total 2 and at most
            // two details.
            itemSubnos = itemSubnos.Distinct().ToList();
            total = itemSubnos.Count;
            foreach (var subitemNo in itemSubnos)
            {
                // Numbers are matched on oper_code after trimming, and the matched lookup objects
                // themselves are added to details.
                var queryRst = GetFirstItem1(subitemNo, distinctItems.ToList());
                if (null == queryRst)
                {
                    // An unmatched cell equal to 货号 is treated as a header line. It sets
                    // hasHeadCol and is not reported as invalid.
                    if (subitemNo != "货号")
                    {
                         invalidItems.Add(subitemNo); 
                    }

                    else
                    {
                        hasHeadCol = true;
                    }

                }
                else
                    details.Add(queryRst);
            }

            // The disk path is serverMapPath joined with a backslash and a name stamped to the
            // second. txtFilePath carries the same name under ExportFiles/ and stays empty when
            // every number resolved.
            if (invalidItems.Count() > 0)
            {
                string invalidTxtFileName = "InvalidItemNo_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                var txtFileDir = serverMapPath;
                string txtFilePathStr = txtFileDir + @"\" + invalidTxtFileName;
                txtFilePath = "ExportFiles/" + invalidTxtFileName;
                // invalidData is passed empty, so the generated sheet holds only the invalid
                // numbers.
                ExcelHelper.GenerateExcel(invalidItems, invalidData, txtFilePathStr);
            }
            return details;
        }

        #endregion

        /// <summary>
        /// The returned list holds exactly one PADetailDTO, with item_no set to 合计 and every other
        /// member at its default.
        /// </summary>
        public override List<PADetailDTO> GetFooterDTO(List<PADetailDTO> details)
        {
            var lstFooter = new List<PADetailDTO>();
            if (lstFooter.Count == 0)
            {
                var footer = new PADetailDTO();
                footer.item_no = "合计";
                lstFooter.Add(footer);
            }
            return lstFooter;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise it issues a new sheet number for "PA" and the
        /// branch and marks the sheet NotApproved. oper_man and oper_id are both set to operId, and
        /// end_date gets the same 23:59:59 extension as in CreateUpdateMaster.
        /// </summary>
        protected override t_pc_price_auto_master CreateNewMaster(PAMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            var sheetNo = _sheetNoSrv.GetSheetNo("PA", branchNo);
            var master = new t_pc_price_auto_master
            {
                sheet_no = sheetNo,
                trans_no = "PA",
                branch_no = branchNo,
                branch_clsno = dto.branch_area, 
                oper_date = System.DateTime.Now,
                branch_flag = branchNo.Substring(0, 4),
                approve_flag = ApproveFlag.NotApproved,
                oper_man=operId,
                oper_id=operId,
                start_date=dto.start_date,
                end_date=(Convert.ToDateTime(dto.end_date)).AddHours(23).AddMinutes(59).AddSeconds(59),
                time_stamp=dto.time_stamp,
                memo=dto.memo
            };
            return master;
        }
        /// <summary>
        /// Copies the issued sheet number and the stored values back to the caller. The time_stamp
        /// returned here is what a later update or approval carries in dto.time_stamp.
        /// </summary>
        protected override void DealNewReturnMasterDTO(PAMasterDTO mstDTO, t_pc_price_auto_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, only modify_name and the new time_stamp are returned.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(PAMasterDTO mstDTO, t_pc_price_auto_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        /// <summary>
        /// Returns null for a null DTO. The approval master carries only the keys, time_stamp and
        /// confirmation fields, and branch_no and branch_flag come from the DTO rather than the
        /// branchNo argument.
        /// </summary>
        protected override t_pc_price_auto_master CreateApproveMaster(PAMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto)
                return null;
            var master = new t_pc_price_auto_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                confirm_date = System.DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
            return master;
        }
        /// <summary>
        /// work_date takes confirm_date, the moment CreateApproveMaster built the approval, and
        /// isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(PAMasterDTO mstDTO, t_pc_price_auto_master master, string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.work_date = master.confirm_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Keeps the base ordering for every key except "oper_code", which sorts details by their
        /// oper_code.
        /// </summary>
        protected override Func<PADetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            Func<PADetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "oper_code":
                    orderBy = e => e.oper_code;
                    break;
            }
            return orderBy;
        }
        /// <summary>
        /// Returns 0 when no valid item is found, and 1 with itemDTO filled when the choice is
        /// unique. Otherwise it returns the number of candidates and leaves itemDTO empty.
        /// popPageSizeSet caps the inner TOP and defaults to 200.
        /// </summary>
        public int GetItems(string stockNo, string areaNo, bool isAreaLogin, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out InnerItemInfo itemDTO, ref string msg)
        {
            itemDTO = new InnerItemInfo();
            var sql = new StringBuilder();
            string itemNo = queryParams.ContainsKey("itemNo") ? SIConverter.TryStr(queryParams["itemNo"]) : "";
            bool isItemExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSize = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            var parameters = new List<SqlParameter>();

            sql.Append("select * from (SELECT distinct item.item_no,item.item_name,item.item_subno,item.item_size,item.price as item_price,");
            sql.Append("item.item_clsno,item.item_brand,item.unit_no,item.combine_sta,item.status,item.branch_price,item.purchase_tax,");
            sql.Append("item.sale_tax,item.purchase_spec,item.shipment_spec,item.item_sup_flag,item.item_supcust,item.main_supcust,item.item_stock,");
            sql.Append("item.item_rem,item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,");
            sql.Append("item.valid_days,item.product_area,item.stock_type,pc.branch_no,");
            sql.Append("item.sale_min_price,");
            if (tradeVersion.Equals("B"))
            {
                sql.Append(" item.counter_price, ");
            }
            // With no t_pc_branch_price row, sale_flag is ''. With a row, its sale_flag wins, and
            // item.sale_flag fills in when it is null.
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN '' WHEN (pc.sale_flag IS NULL) THEN item.sale_flag ELSE pc.sale_flag END AS sale_flag,");
            // price is the branch price when present and item.price otherwise, but when the branch
            // trade_type is '8' the item fallback becomes 0. For example, a trade_type '8' branch
            // with no branch row and item.price 12 gets 0.
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END WHEN (pc.price IS NULL) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END ELSE pc.price END AS price,");
            // For base_price and sale_price the '8' rule applies only when no branch row exists. A
            // branch row with a null value falls back to the item value even for trade_type '8'.
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.base_price END WHEN (pc.base_price IS NULL) THEN item.base_price ELSE pc.base_price END AS base_price, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.sale_price END WHEN (pc.sale_price IS NULL) THEN item.sale_price ELSE pc.sale_price END AS sale_price, ");
            // The member and scheme prices and base_price1 to base_price8 are 0 without a branch
            // row, and take the item value when the branch column is null.
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price IS NULL) THEN item.vip_price ELSE pc.vip_price END AS vip_price, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.scheme_price IS NULL) THEN item.scheme_price ELSE pc.scheme_price END AS scheme_price, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price2 IS NULL) THEN item.vip_price2 ELSE pc.vip_price2 END AS vip_price2, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price3 IS NULL) THEN item.vip_price3 ELSE pc.vip_price3 END AS vip_price3, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price4 IS NULL) THEN item.vip_price4 ELSE pc.vip_price4 END AS vip_price4, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price5 IS NULL) THEN item.vip_price5 ELSE pc.vip_price5 END AS vip_price5, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price1 IS NULL) THEN item.base_price1 ELSE pc.base_price1 END AS base_price1, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price2 IS NULL) THEN item.base_price2 ELSE pc.base_price2 END AS base_price2,");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price3 IS NULL) THEN item.base_price3 ELSE pc.base_price3 END AS base_price3, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price4 IS NULL) THEN item.base_price4 ELSE pc.base_price4 END AS base_price4, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price5 IS NULL) THEN item.base_price5 ELSE pc.base_price5 END AS base_price5, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price6 IS NULL) THEN item.base_price6 ELSE pc.base_price6 END AS base_price6, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price7 IS NULL) THEN item.base_price7 ELSE pc.base_price7 END AS base_price7, ");
            sql.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price8 IS NULL) THEN item.base_price8 ELSE pc.base_price8 END AS base_price8, ");
            // Stock quantity and average cost come from the full stockNo and are 0 when that
            // branch has no stock row.
            sql.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.stock_qty END AS stock_qty, ");
            sql.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.avg_cost END AS avg_cost ");
            sql.Append(" FROM t_bd_item_info AS item with(nolock) ");
            // Both variants drop items whose branch sale_flag is '2'. The exact variant compares
            // barcodes with = and passes itemNo unwrapped, while the other wraps it in % and uses
            // LIKE everywhere.
            if (isItemExactMatch)
            {
                sql.AppendFormat(" INNER JOIN\r\n\t(select top {0} i.item_no from t_bd_item_info i with(nolock) left JOIN t_pc_branch_price AS pcb with(nolock) ON pcb.branch_no=@branch_no1 AND pcb.item_no=i.item_no\r\n where (pcb.sale_flag IS NULL OR pcb.sale_flag<>'2') and (i.item_no LIKE @item_no  OR i.item_subno LIKE @item_no  OR\r\n i.item_supcust LIKE @item_no OR i.item_rem LIKE @item_no OR i.item_name LIKE @item_no or\r\n i.item_no in (select item_no from t_bd_item_barcode where item_barcode = @item_no )) and 1=1  ", popPageSize);
            }
            else
            {
                sql.AppendFormat(" INNER JOIN\r\n\t(select top {0} i.item_no from t_bd_item_info i with(nolock) left JOIN t_pc_branch_price AS pcb with(nolock) ON pcb.branch_no=@branch_no1 AND pcb.item_no=i.item_no\r\n where (pcb.sale_flag IS NULL OR pcb.sale_flag<>'2') and (i.item_no LIKE @item_no  OR i.item_subno LIKE @item_no  OR\r\n i.item_supcust LIKE @item_no OR i.item_rem LIKE @item_no OR i.item_name LIKE @item_no or\r\n i.item_no in (select item_no from t_bd_item_barcode where item_barcode like @item_no )) and 1=1  ", popPageSize);
            }
            // A stockNo outside "0000" sees only items with branch_price '1'. A "0000" stock under
            // area login also sees other items when branch 0000 belongs to areaNo's class.
            if (stockNo.Substring(0, 4) != "0000" || isAreaLogin)
            {
                if (stockNo.Substring(0, 4) != "0000")
                {
                    sql.Append(" and i.branch_price='1'");
                }
                else if (isAreaLogin)
                {
                    sql.Append(" and (i.branch_price='1' or exists (select branch_no from t_bd_branch_info where branch_no='0000' and branch_clsno=@branch_clsno ))");
                    parameters.Add(new SqlParameter("@branch_clsno", areaNo ?? string.Empty));
                }
            }
            sql.Append(" ) a on item.item_no = a.item_no ");
            sql.Append(" LEFT JOIN t_pc_branch_price AS pc with(nolock) ON pc.branch_no=@branch_no1 AND pc.item_no=item.item_no ");
            sql.Append(" LEFT JOIN t_im_branch_stock AS s with(nolock) ON s.branch_no=@branch_no AND item.item_no = s.item_no ");
            // ON 1=1 attaches the trade_type of the full stockNo to every row. If that branch is
            // missing, trade_type is null and no price is zeroed.
            sql.Append(" LEFT JOIN (SELECT trade_type FROM t_bd_branch_info AS info with(nolock) where info.branch_no=@branch_no) AS info ON 1=1  ");
            // @branch_no is the full stockNo, used for stock and trade type, and @branch_no1 is
            // its first four characters, used for prices. Example: "000101" reads prices of "0001"
            // and stock of "000101".
            parameters.Add(new SqlParameter("@branch_no", stockNo));
            parameters.Add(new SqlParameter("@branch_no1", stockNo.Substring(0, 4)));
            if (isItemExactMatch)
            {
                parameters.Add(new SqlParameter("@item_no", itemNo));
            }
            else
            {
                parameters.Add(new SqlParameter("@item_no", "%" + itemNo + "%"));
            }
            sql.Append(" ) as t ");
            // Rows with combine_sta '1' are excluded after all joins.
            sql.Append(" where t.combine_sta <> '1' ");

            var items = this.Repository.Database.SqlQuery<DistinctInnerItemInfo>(sql.ToString(), parameters.ToArray()).ToList();
            List<DistinctInnerItemInfo> validItems;
            // The first four characters of stockNo act as the branch for the branch_price checks.
            var itemCount = ValidateItems(items, itemNo, out validItems, areaNo, stockNo.Substring(0, 4), isAreaLogin, ref msg);
            if (itemCount == 0 || validItems.Count == 0)
                return 0;
            if (validItems.Count == 1)
            {
                this.Mapper(validItems.First(), itemDTO);
                return 1;
            }
            // Several candidates are narrowed to exact equality on item_no, item_subno or
            // item_rem. Example: a search for "100" that hits "100", "1001" and "2100" resolves to
            // the item numbered "100".
            var matchedItems = validItems.FindAll(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
            if (matchedItems.Count == 1)
            {
                this.Mapper(matchedItems[0], itemDTO);
                return 1;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Returns the count of items the caller may use, and sets msg when it rejects a single
        /// item or when nothing is found. validItems is the same list object as items, so RemoveAll
        /// also shrinks the list passed by GetItems.
        /// </summary>
        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemSubno, out List<DistinctInnerItemInfo> validItems, string areaNo, string branchNo, bool isAreaLogin, ref string msg)
        {
            validItems = new List<DistinctInnerItemInfo>();
            items = items ?? new List<DistinctInnerItemInfo>();

            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemSubno);
                return 0;
            }
            // A single item with branch_price "0" is rejected for any branch other than "0000".
            // Under area login it is also rejected unless areaNo equals the area of branch 0000.
            // In both cases the method returns 0 while validItems still holds the item.
            if (items.Count == 1)
            {
                validItems = items;
                var firstItem = validItems.First();
                if (branchNo != "0000" && firstItem.branch_price == "0")
                {
                    msg = string.Format("商品【{0}】不允许分店变价！", itemSubno);
                    return 0;
                }
                if (isAreaLogin && firstItem.branch_price == "0")
                {
                    var headStockArea = (new CommonAppService()).QueryBranchAreasByBranchId("0000");
                    if (areaNo != headStockArea.id)
                    {
                        msg = string.Format("商品【{0}】不允许分店变价！", itemSubno);
                        return 0;
                    }
                }
            }
            else
            {
                // With several items, those with branch_price "0" are removed without setting msg,
                // so when every item is removed the caller gets 0 and an unchanged msg.
                validItems = items;
                if (branchNo != "0000")
                {
                    var invalidItems = validItems.FindAll(c => (c.branch_price == "0"));
                    validItems.RemoveAll(c => invalidItems.Contains(c));//剔除总部变价商品
                }
                else if (isAreaLogin)
                {
                    var headStockArea = (new CommonAppService()).QueryBranchAreasByBranchId("0000");
                    if (areaNo != headStockArea.id)
                    {
                        var invalidItems = validItems.FindAll(c => (c.branch_price == "0"));
                        validItems.RemoveAll(c =>invalidItems.Contains(c));//剔除总部变价商品
                    }
                }
            }
            return validItems.Count;
        }


        /// <summary>
        /// Builds a deferred query from the itemNo like-search, the validity filter and each
        /// expression from CreateSelectItemWhereExpr chained with Where, so every condition must
        /// hold. A missing itemNo becomes an empty string.
        /// </summary>
        protected IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            var items = this.GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            items = this.GetValidQueryableItems(items);
             List<Expression<Func<InnerItemInfo, bool>>> exprLambdas = CreateSelectItemWhereExpr(dicQueryParams);
            if (null != exprLambdas && exprLambdas.Count > 0)
            {
                foreach (var expr in exprLambdas)
                {
                    items = items.Where(expr);
                }
            }
            return items;
        }


        public List<PXPriceDTO> GetPriceList(List<string> itemNos, string branchNo)
        {
            return new List<PXPriceDTO>();
        }
        /// <summary>
        /// Each read asks _poSetSrv again; the value is not cached.
        /// </summary>
        public bool BranchInOutByCenter
        {
            get
            {
                return _poSetSrv.BranchInOutByCenter();
            }
        }

        #region 分店
        #endregion

        #region 终止

        

        /// <summary>
        /// Empty virtual hook; a subclass can override it to act on the master and detail entities
        /// before a stop.
        /// </summary>
        protected virtual void BeforeStop(t_pc_price_auto_master master, List<t_pc_price_auto_detail> details, string operId, string branchNo)
        {
        }


        /// <summary>
        /// Empty virtual hook; a subclass can override it to act after a stop.
        /// </summary>
        protected virtual void AfterStop(t_pc_price_auto_master master, List<t_pc_price_auto_detail> details, string operId, string branchNo)
        {
        }

        /// <summary>
        /// After a stop, only the new time_stamp is copied back to the DTO.
        /// </summary>
        protected virtual void DealStopReturnMasterDTO(PAMasterDTO mstDTO, t_pc_price_auto_master master, string operId, string operName, string branchNo, string branchName)
        {

            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion
    }
}
