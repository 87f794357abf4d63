/*
 * Provides the application-service hooks for a sheet type whose header and detail rows are the
 * t_im_sheet_master and t_im_sheet_detail entities. The base class drives the save, approve,
 * lookup and import flows and calls the overrides here to build entities from DTOs, recompute
 * amounts, fill prices and stock, and compute footers. New details are saved in one of two ways:
 * through the repository, or in one batch through the stored procedure pr_insert_im_sheet_detail
 * when that procedure exists. GetImportData reads an Excel or text file and matches its item
 * values against one SQL query built at run time. It merges file rows into detail DTOs and writes
 * the values it could not match to an Excel file.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EntityBase = EVMETOR.ESHOP5.Entity.t_im_sheet_detail;
using HeaderBase = EVMETOR.ESHOP5.Entity.t_im_sheet_master;

namespace EVMETOR.ESHOP5.Application.Stm
{
    [BaseAdditional("JOGrid", "JOSheet")]
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, HeaderBase, EntityBase>
    {
        public override Boolean IsItemAdditionalProps { get { return true; } }

        #region 服务声明
        /// <summary>
        /// Created in the constructor together with the other two services.
        /// </summary>
        private IJOSetting _joSetSrv;
        /// <summary>
        /// Supplies the sheet number that CreateNewMaster stamps on a new header.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private IBranchService _branchSrv;

        #endregion 服务声明

        #region 构造
        /// <summary>
        /// Passes a JOValidator to the base class, which keeps it as SheetValidator; the Validator
        /// property below casts it back.
        /// </summary>
        public JOAppService()
            : base(new JOValidator())
        {
            // Each service is created directly with new, so this instance holds its own service
            // objects.
            _joSetSrv = new JOSetting();
            _sheetNoSrv = new SheetNoService();
            _branchSrv = new BranchService();
        }

        #endregion 构造

        /// <summary>
        /// The cast succeeds only because the constructor supplied a JOValidator; any other
        /// validator given to the base would make this property throw InvalidCastException.
        /// </summary>
        protected virtual IJOValidator Validator { get { return (IJOValidator)this.SheetValidator; } }

        #region 完成BaseBusinessAppService多个抽象方法

        /// <summary>
        /// Saves the details first and the header second inside one try block. Any exception is
        /// turned into a false result with its message in err, so callers must check the return
        /// value and not wait for an exception.
        /// </summary>
        protected override bool SaveNew(HeaderBase master, List<EntityBase> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //保存明经界
                if (details != null && details.Count > 0)
                {
                    // Whether the procedure exists is checked on every save; when it is missing,
                    // the details go through the repository instead.
                    bool isExistProcInsert = GetExistProc("pr_insert_im_sheet_detail");
                    if (!isExistProcInsert)
                    {
                        // The details are committed by their own Save call before the header is
                        // added below.
                        this.Repository.Add<EntityBase>(details);
                        this.Repository.Save();
                    }
                    else
                    {
                        // Copies each detail into a DataTable, which is sent to the procedure as a
                        // table-valued parameter. SQL Server maps table-valued parameter columns
                        // by position, so the column order in GetNewDetailTable must match the
                        // im_sheet_detail table type.
                        DataTable additionalDetail = GetNewDetailTable();
                        foreach (EntityBase e in details)
                        {
                            DataRow dr = additionalDetail.NewRow();
                            dr["sheet_no"] = e.sheet_no;
                            dr["item_no"] = e.item_no;
                            dr["order_qty"] = e.order_qty;
                            dr["real_qty"] = e.real_qty;
                            dr["large_qty"] = e.large_qty;
                            dr["orgi_price"] = e.orgi_price;
                            dr["valid_price"] = e.valid_price;
                            dr["sub_amt"] = e.sub_amt;
                            dr["sale_price"] = e.sale_price;
                            dr["tax"] = e.tax;
                            dr["valid_date"] = e.valid_date;
                            dr["other1"] = e.other1;
                            dr["other2"] = e.other2;
                            dr["other3"] = e.other3;
                            dr["num1"] = e.num1;
                            dr["num2"] = e.num2;
                            dr["num3"] = e.num3;
                            dr["memo"] = e.memo;
                            dr["produce_date"] = e.produce_date;
                            dr["row_id"] = e.row_id;
                            dr["item_barcode"] = e.item_barcode;
                            additionalDetail.Rows.Add(dr);
                        }

                        // A Structured parameter needs TypeName to name the server-side table type
                        // that receives the rows.
                        SqlParameter[] pars = new SqlParameter[] { 
								    new SqlParameter("@detail", SqlDbType.Structured){Value=additionalDetail, TypeName="im_sheet_detail"},
						};
                        // All detail rows reach the server in this single call, not as one insert
                        // per row.
                        this.Repository.Database.ExecuteSqlCommand("pr_insert_im_sheet_detail @detail", pars);
                    }
                }
                //保存sheet
                this.Repository.Add<HeaderBase>(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception e)
            {
                // Only the message is kept and the exception is swallowed; the false return is the
                // only failure signal to the caller.
                err = e.Message;
                return false;
            }
        }
        /// <summary>
        /// Builds an empty table whose columns are in the order SaveNew fills them and the table
        /// type expects.
        /// </summary>
        private DataTable GetNewDetailTable()
        {
            // Each column is added by name only, so every column has DataType string and the
            // numeric and date values set in SaveNew are stored as text until the server converts
            // them to the table type's column types.
            DataTable additionalDetail = new DataTable()
            {
                Columns = { "sheet_no","item_no","order_qty","real_qty","large_qty","orgi_price","valid_price","sub_amt","sale_price","tax","valid_date","other1",
                                      "other2","other3","num1","num2","num3","memo","produce_date","row_id","item_barcode"}
            };
            return additionalDetail;
        }
        /// <summary>
        /// Recomputes sub_amt for every new detail as valid_price times real_qty, with null treated
        /// as 0. For example, valid_price 12.5 and real_qty 4 give 50, and a null real_qty gives 0.
        /// This replaces whatever sub_amt CreateDetail copied from the DTO.
        /// </summary>
        protected override void BeforeNewSave(HeaderBase master, List<EntityBase> details, string operId, string branchNo)
        {
            foreach (EntityBase i in details)
            {
                i.sub_amt = i.valid_price.GetValueOrDefault() * i.real_qty.GetValueOrDefault();
            }
            // The base hook runs after the recomputation, so it sees the new amounts.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Applies the same sub_amt = valid_price × real_qty rule to the full detail list and to
        /// the added and updated lists before an update is saved. Deleted details are left as they
        /// are.
        /// </summary>
        protected override void BeforeUpdateSave(HeaderBase master, List<EntityBase> details, List<EntityBase> addedDetails, List<EntityBase> deletedDetails, List<EntityBase> updatedDetails, string operId, string branchNo)
        {
            // A null added or updated list is replaced by an empty one so its loop does not throw;
            // the replacement lists are what get passed to the base hook.
            if (addedDetails == null)
                addedDetails = new List<EntityBase>();
            if (updatedDetails == null)
                updatedDetails = new List<EntityBase>();
            EntityBase ebase;
            // A detail that appears both in details and in one of the change lists is recomputed
            // twice with the same result, so the order of the three loops does not matter.
            foreach (EntityBase i in details)
            {
                ebase = i;
                ebase.sub_amt = ebase.valid_price.GetValueOrDefault() * ebase.real_qty.GetValueOrDefault();
            }
            foreach (EntityBase i in addedDetails)
            {
                ebase = i;
                ebase.sub_amt = ebase.valid_price.GetValueOrDefault() * ebase.real_qty.GetValueOrDefault();
            }
            foreach (EntityBase i in updatedDetails)
            {
                ebase = i;
                ebase.sub_amt = ebase.valid_price.GetValueOrDefault() * ebase.real_qty.GetValueOrDefault();
            }

            // The base hook receives the lists that may have been replaced, never null for added
            // or updated.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Builds the header for a new sheet, or returns null for a null DTO. The sheet number
        /// comes from the sheet-number service with the "JO" prefix and the login branch, not
        /// dto.branch_no. The sheet starts as not approved with order status Not.
        /// </summary>
        protected override HeaderBase CreateNewMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            HeaderBase master = new HeaderBase();

            // The login branch number goes into both the sheet-number request and branch_flag
            // below, while branch_no keeps the branch chosen in the DTO.
            string sheetNo = _sheetNoSrv.GetSheetNo("JO", branchNo);

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = sheetNo;
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = dto.db_no;
            master.reason_no = dto.reason_no;
            // trans_no holds the same "JO" code that was passed to GetSheetNo.
            master.trans_no = "JO";
            return master;
        }

        /// <summary>
        /// Builds the header for an update straight from the DTO, with no null check. Unlike a new
        /// sheet, branch_flag here comes from dto.branch_no, and oper_id and oper_date are not set.
        /// Every update puts the sheet back to not approved with order status Not.
        /// </summary>
        protected override HeaderBase CreateUpdateMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            HeaderBase master = new HeaderBase();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.branch_flag = dto.branch_no;
            master.reason_no = dto.reason_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            master.db_no = dto.db_no;
            return master;
        }

        /// <summary>
        /// After a new save, copies the values produced during saving (sheet number, time stamp,
        /// sheet amount, print count) back into the returned DTO, together with the operator id and
        /// name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(JOMasterDTO mstDTO, HeaderBase master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, only the modifier name and the new time stamp are returned to the
        /// caller.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(JOMasterDTO mstDTO, HeaderBase master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Maps a detail DTO to an entity under the given sheet number. The DTO's price becomes
        /// valid_price, which the Before*Save hooks use for sub_amt. Fields such as orgi_price,
        /// order_qty, other1-3 and num1-3 are not set here, so they keep their defaults.
        /// </summary>
        protected override EntityBase CreateDetail(string sheetNo, JODetailDTO dto)
        {
            EntityBase detail = new EntityBase();

            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            detail.item_barcode = dto.item_barcode;
            detail.produce_date = dto.produce_date;
            // This copied sub_amt is overwritten by BeforeNewSave or BeforeUpdateSave before
            // anything is saved.
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.valid_date = dto.valid_date;
            detail.valid_price = dto.price;

            return detail;
        }

        /// <summary>
        /// Builds the header used for approval, or returns null for a null DTO. The operator
        /// becomes confirm_man, the approval time is the server's local time from DateTime.Now, and
        /// approve_flag is set to Approved.
        /// </summary>
        protected override HeaderBase CreateApproveMaster(JOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            HeaderBase master = new HeaderBase();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.db_no = dto.db_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }


        #endregion 完成BaseBusinessAppService多个抽象方法

        #region 完成抽象方法



        /// <summary>
        /// Takes the name from the base GenerateItemDetailsExportFileName and puts a fixed Chinese
        /// label in front of it.
        /// </summary>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            var defaultFileName = base.GenerateItemDetailsExportFileName(sheetNo);
            defaultFileName = "报损单" + defaultFileName;
            return defaultFileName;
        }

        /// <summary>
        /// Fills a reference row's prices with two lookups. Price type "2" at the login branch
        /// gives sale_price, and price type "3" at the query's "branchNo" gives price. Each lookup
        /// uses its first row, and when a lookup returns no rows that field is left unchanged.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            // When the query has no "branchNo" key, an empty branch number is passed to the type
            // "3" lookup.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";


            List<PriceDTO> itemPriceLstBase = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            List<PriceDTO> priceLstBase = getItemPriceBase(new List<string> { obj.item_no }, branchNo, "3");

            if (priceLstBase.Any())
            {
                obj.price = priceLstBase.First().price;
            }
            if (itemPriceLstBase.Any())
            {
                obj.sale_price = itemPriceLstBase.First().price;
            }
        }


        /// <summary>
        /// The stock quantity comes from the branch in the query's "branchNo", or from an empty
        /// branch number when that key is absent.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, Object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);

        }

        /// <summary>
        /// Reads the login branch from queryParams["loginBranchNo"], which must be present because
        /// the indexer throws KeyNotFoundException otherwise. It then forwards to the base
        /// overload, whose parameters put the item list first.
        /// </summary>
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams,
            List<string> itemNos)
        {
            // The dynamic round-trip means the value's runtime type must convert to string, or the
            // cast throws at run time.
            string userBranchNo = (string)(dynamic)queryParams["loginBranchNo"];
            List<PriceDTO> schemePriceLst = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, userBranchNo);
            return schemePriceLst;
        }

        /// <summary>
        /// Always returns exactly one footer row, whose item_no is a fixed Chinese label. With
        /// details present, the row holds the sums of large_qty, real_qty, sub_amt, sale_total,
        /// tax_amt and sale_price, with nulls counted as 0; for example, real_qty values 3, null
        /// and 2 give 5. A null or empty list gives a label-only row with null totals.
        /// </summary>
        public override List<JODetailDTO> GetFooterDTO(List<JODetailDTO> details)
        {
            List<JODetailDTO> lstFooter = new List<JODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realqty = 0;
                decimal validPrice = 0;
                decimal subAmt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                decimal sale_price = 0;
                foreach (JODetailDTO e in details)
                {
                    largeQty += e.large_qty.GetValueOrDefault(0);
                    realqty += e.real_qty.GetValueOrDefault(0);
                    subAmt += e.sub_amt.GetValueOrDefault(0);
                    sale_total += e.sale_total.GetValueOrDefault(0);
                    tax_amt += e.tax_amt.GetValueOrDefault(0);
                    // sale_price is added up like the other columns, so the footer shows the sum
                    // of the rows' unit sale prices.
                    sale_price += e.sale_price.GetValueOrDefault(0);
                }
                JODetailDTO foot = new JODetailDTO();
                foot.item_no = "合计";
                foot.large_qty = largeQty;
                foot.real_qty = realqty;
                foot.sub_amt = subAmt;
                foot.sale_total = sale_total;
                foot.tax_amt = tax_amt;
                foot.sale_price = sale_price;
                lstFooter.Add(foot);
            }
            // This branch is reached only when details was null or empty, because otherwise the
            // block above has already added a row.
            if (lstFooter.Count == 0)
            {
                JODetailDTO foot = new JODetailDTO();
                foot.item_no = "合计";
                lstFooter.Add(foot);
            }
            return lstFooter;
        }
        #region 两次浏览

        /// <summary>
        /// Item entry, scanning and item selection all use CreateBaseWhereExpr, so the three paths
        /// filter items the same way.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Fills one item's prices at stockNo: price type "3" gives price and type "2" gives
        /// sale_price. sale_price is only set inside the block that runs when a type "3" price
        /// exists.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
                item.sale_price = salePriceLst.First().price;
            }

        }

        #endregion

        #region 扫描商品


        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion

        #region 选取商品列表

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        #endregion



        /// <summary>
        /// Fills prices for a whole list with one lookup per price type, not one per item. Every
        /// item must have a type "3" row in priceLst, because First throws when none matches.
        /// sale_price is set only when a type "2" row exists and otherwise keeps its current value.
        /// </summary>
        public override void CompletePriceInfo(List<JODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var lst = (from p in items
                       select p.item_no).ToList();
            List<PriceDTO> priceLst = getItemPriceBase(lst, stockNo, "3");
            List<PriceDTO> salePriceLst = getItemPriceBase(lst, stockNo, "2");


            items.ForEach(p =>
            {
                string itemNo = p.item_no;
                p.price = priceLst.First(s => s.item_no == p.item_no).price;
                var salePrice = salePriceLst.FirstOrDefault(c => c.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }

        /// <summary>
        /// 保存导入的数据，返回导入数据
        /// </summary>
        public override List<JODetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo,
            out List<string> lstInvalidItemNo, out string invailditems, string serverMapPath, out string txtFilePath)
        {
            // ret stays empty when the file is missing or no column is mapped to item_no; in both
            // cases the method returns early without an error.
            List<JODetailDTO> ret = new List<JODetailDTO>();

            lstInvalidItemNo = new List<String>();
            List<int> lstInvalidRowIndex = new List<int>();
            invailditems = string.Empty;
            txtFilePath = string.Empty;

            // A missing file returns an empty list, while a file with no rows throws the
            // ArgumentException below.
            if (!System.IO.File.Exists(filePath))
                return ret;


            DataTable dt = null;
            // The extension is lowercased, so ".XLSX" and ".xlsx" are read the same way; any other
            // extension leaves dt null and ends in the no-data exception.
            string fileExt = System.IO.Path.GetExtension(filePath);
            fileExt = fileExt.ToLower();
            if (fileExt == ".xls" || fileExt == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExt == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }
            //先在内存中匹配商品信息，提升导入效率
            ImportColumnMap mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");
            ImportColumnMap mapItemBarCode = columnMaps.FirstOrDefault(m => m.dest == "item_barcode");
            if (mapItemNo == null)
                return ret;

            var sourceItemNoCol = mapItemNo.source;
            // The distinct values of the mapped source column become both the SQL IN list and the
            // loop keys further down, in order of first appearance.
            var distinctItemNoList = dt.AsEnumerable().Select(e => SIConverter.TryStr(e[sourceItemNoCol])).Distinct().ToList();
            // filterItemNoType is tested with string Contains against each matched item's
            // combine_sta. For example, a filter of "14" rejects items whose combine_sta is "1" or
            // "4".
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            // When the file has no column for the real_qty source, an empty one is added so that
            // code reading that column by name still finds it.
            ImportColumnMap mapRealQty = columnMaps.FirstOrDefault(m => m.dest == "real_qty");
            if (mapRealQty != null)
            {
                if (!dt.Columns.Contains(mapRealQty.source))
                {
                    dt.Columns.Add(mapRealQty.source);
                }
            }

            //是否导入商品时加载库位
            var ifImportLoadPlace = !string.IsNullOrEmpty(requirePlace);
            // The query text and its WHERE clause are built apart and joined at execution; the
            // "1=1" seed lets every later filter start with "and".
            StringBuilder sbSql = new StringBuilder();
            StringBuilder sqlWhereStr = new StringBuilder(" where 1=1 ");

            // The leading semicolon ends any earlier statement, which T-SQL requires before WITH.
            // stockQty adds up stock over every branch that shares the first four characters of
            // @stockNo; for example, stock point "0101001" sums all branches starting with "0101".
            sbSql.AppendLine(";with stockQty as (");
            sbSql.AppendLine("select branch_no=LEFT(s.branch_no,4),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)),avg_cost=avg(avg_cost) from t_im_branch_stock s ");
            sbSql.AppendLine("where LEFT(s.branch_no,4) = LEFT(@stockNo,4)");
            sbSql.AppendLine("group by LEFT(s.branch_no,4),s.item_no");
            sbSql.AppendLine(")");
            // imStock keeps one place per item at @stockNo, chosen by place status and then
            // place_no. combItemDis keeps one row per item from the comb-split table whose comb
            // item has combine_sta '4' and stock at @stockNo.
            if (ifImportLoadPlace)
            {
                sbSql.AppendLine(",imStock as(");
                sbSql.AppendLine("select * from (");
                sbSql.AppendLine("\tSELECT ");
                sbSql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                sbSql.AppendLine("\t\tAS RowNo,");
                sbSql.AppendLine("\titem_no = a.item_no,");
                sbSql.AppendLine("\tplace_no = p.place_no,");
                sbSql.AppendLine("\tplace_name = p.place_name,");
                sbSql.AppendLine("\tbranch_no = a.branch_no,");
                sbSql.AppendLine("\tstatus = p.status");
                sbSql.AppendLine("\tfrom t_im_stock_target a");
                sbSql.AppendLine("\tinner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @stockNo ");
                sbSql.AppendLine("\t)t");
                sbSql.AppendLine("where t.RowNo=1");
                sbSql.AppendLine(")");
                sbSql.AppendLine(",combItemDis as(select * from (");
                sbSql.AppendLine("\tSELECT ");
                sbSql.AppendLine("\t  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no) ");
                sbSql.AppendLine("\t\tAS RowNo,");
                sbSql.AppendLine("\titem_no = a.item_no,");
                sbSql.AppendLine("\tcomb_item_no = a.comb_item_no,");
                sbSql.AppendLine("\tstock_qty = ISNULL(c.stock_qty,0) ");
                sbSql.AppendLine("\tfrom t_bd_item_combsplit a");
                sbSql.AppendLine("\tinner join t_bd_item_info b on a.comb_item_no = b.item_no and b.combine_sta = '4'");
                sbSql.AppendLine("\tinner join t_im_branch_stock c on b.item_no = c.item_no and c.branch_no = @stockNo");
                sbSql.AppendLine("\t)t");
                sbSql.AppendLine("where t.RowNo=1");
                sbSql.AppendLine(")");
            }
            sbSql.AppendLine("select ");
            sbSql.AppendLine("item_no = i.item_no,");
            sbSql.AppendLine("item_name = i.item_name,");
            sbSql.AppendLine("item_subno = i.item_subno,");
            sbSql.AppendLine("item_size = i.item_size,");
            sbSql.AppendLine("item_price = i.price,");
            sbSql.AppendLine("item_rem = i.item_rem,");
            sbSql.AppendLine("item_supcust = i.item_supcust,");
            sbSql.AppendLine("item_clsno = i.item_clsno,");
            sbSql.AppendLine("item_brand = i.item_brand,");
            sbSql.AppendLine("unit_no = i.unit_no,");
            sbSql.AppendLine("valid_days = i.valid_days,");
            sbSql.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sbSql.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sbSql.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sbSql.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sbSql.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sbSql.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sbSql.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sbSql.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sbSql.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sbSql.AppendLine("main_supcust = i.main_supcust,");
            sbSql.AppendLine("purchase_spec = isnull(i.purchase_spec,0.00),");
            sbSql.AppendLine("shipment_spec = isnull(i.shipment_spec,0.00),");
            sbSql.AppendLine("spec = isnull(i.purchase_spec,0.00),");
            // When tax display is on, each tax is computed per row by fn_get_item_tax for today's
            // date, with '1' for purchase and '0' for sale. Otherwise the raw item columns are
            // used, with 0 for null. In both cases tax equals purchase_tax.
            if (_sysSetSrv.TaxShow())
            {
                sbSql.AppendLine("tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sbSql.AppendLine("purchase_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '1', i.purchase_tax, i.sale_tax),");
                sbSql.AppendLine("sale_tax = dbo.fn_get_item_tax(i.item_no, @stockNo, CAST(GETDATE() AS DATE), '0', i.purchase_tax, i.sale_tax),");
            }
            else
            {
                sbSql.AppendLine("tax = ISNULL(i.purchase_tax,0.00),");
                sbSql.AppendLine("purchase_tax = ISNULL(i.purchase_tax,0.00),");
                sbSql.AppendLine("sale_tax = ISNULL(i.sale_tax,0.00),");
            }
            sbSql.AppendLine("combine_sta = i.combine_sta,");
            sbSql.AppendLine("item_stock = i.item_stock,");
            sbSql.AppendLine("status = i.status,");
            sbSql.AppendLine("try_flag = i.try_flag,");
            sbSql.AppendLine("stock_type = i.stock_type,");
            sbSql.AppendLine("product_area = i.product_area,");
            sbSql.AppendLine("package_ratio = i.package_ratio,");
            sbSql.AppendLine("branch_no = ISNULL(p.branch_no,''),");

            sbSql.AppendLine("sale_flag = ISNULL(p.sale_flag,i.sale_flag),");
            // The branch price row wins when present. Without one, price, base_price and
            // sale_price become 0 if the stock point's trade_type is '8' and fall back to the
            // item's own price otherwise; for example, no branch row plus trade_type '8' gives
            // price 0.
            sbSql.AppendLine("price = ISNULL(p.price,case when br.trade_type = '8' then 0 else i.price end),");
            sbSql.AppendLine("base_price = ISNULL(p.base_price,case when br.trade_type = '8' then 0 else i.base_price end),");
            sbSql.AppendLine("sale_price = ISNULL(p.sale_price,case when br.trade_type = '8' then 0 else i.sale_price end),");
            sbSql.AppendLine("scheme_price = ISNULL(p.scheme_price,i.scheme_price),");
            sbSql.AppendLine("vip_price = ISNULL(p.vip_price,i.vip_price),");
            sbSql.AppendLine("vip_price2 = ISNULL(p.vip_price2,i.vip_price2),");
            sbSql.AppendLine("vip_price3 = ISNULL(p.vip_price3,i.vip_price3),");
            sbSql.AppendLine("vip_price4 = ISNULL(p.vip_price4,i.vip_price4),");
            sbSql.AppendLine("vip_price5 = ISNULL(p.vip_price5,i.vip_price5),");
            sbSql.AppendLine("base_price1 = ISNULL(p.base_price1,i.base_price1),");
            sbSql.AppendLine("base_price2 = ISNULL(p.base_price2,i.base_price2),");
            sbSql.AppendLine("base_price3 = ISNULL(p.base_price3,i.base_price3),");
            sbSql.AppendLine("base_price4 = ISNULL(p.base_price4,i.base_price4),");
            sbSql.AppendLine("base_price5 = ISNULL(p.base_price5,i.base_price5),");
            sbSql.AppendLine("base_price6 = ISNULL(p.base_price6,i.base_price6),");
            sbSql.AppendLine("base_price7 = ISNULL(p.base_price7,i.base_price7),");
            sbSql.AppendLine("base_price8 = ISNULL(p.base_price8,i.base_price8),");
            // stock_qty and my_stock both take the four-character-prefix total from stockQty, and
            // other_stock is fixed at 0.
            sbSql.AppendLine("stock_qty=ISNULL(ss.stock_qty,0.00),");
            sbSql.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");
            sbSql.AppendLine("other_stock=0.00,");
            sbSql.AppendLine("cost_price = ISNULL(ss.avg_cost,0),");
            sbSql.AppendLine("not_sale_days = i.not_sale_days,");
            if (ifImportLoadPlace)
            {
                sbSql.AppendLine("place_no = ISNULL(iss.place_no,''), ");
                sbSql.AppendLine("place_name = ISNULL(iss.place_name,''),");
            }
            else
            {
                sbSql.AppendLine("place_no = '', ");
                sbSql.AppendLine("place_name = '',");
            }
            sbSql.AppendLine("box_conn_qty = i.box_conn_qty,");
            sbSql.AppendLine("sup_no = i.main_supcust,");
            sbSql.AppendLine("sup_name = sup.sup_name,");

            // The quantity and amount columns start at zero in the query; the file's own values
            // are applied per row later.
            sbSql.AppendLine("large_qty = 0.00,");
            sbSql.AppendLine("real_qty = 0.00,");
            sbSql.AppendLine("send_qty = 0.00,");
            sbSql.AppendLine("sub_amt = 0.00,");
            sbSql.AppendLine("sale_total = 0.00,");
            sbSql.AppendLine("tax_amt = 0.00,");
            sbSql.AppendLine("memo = ''");
            sbSql.AppendLine("from t_bd_item_info i");
            // The inner join on @stockNo means that a stock point missing from t_bd_branch_info
            // returns no rows at all, so every file value is then reported as invalid.
            sbSql.AppendLine("inner join t_bd_branch_info br on br.branch_no=@stockNo");
            sbSql.AppendLine("left join stockQty ss on ss.item_no = i.item_no and ss.branch_no = LEFT(@branchNo,4)");
            // Branch prices are matched by the first four characters of the stock point, the same
            // prefix stockQty uses.
            sbSql.AppendLine("left join t_pc_branch_price p on p.branch_no=LEFT(@stockNo,4) and i.item_no=p.item_no");
            if (ifImportLoadPlace)
            {
                sbSql.AppendLine("left join imStock iss on iss.item_no=i.item_no");
                sbSql.AppendLine("left join combItemDis tt on tt.item_no=i.item_no");
            }
            sbSql.AppendLine("left join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            sbSql.AppendLine("left join t_bd_supcust_info sup on i.main_supcust = sup.supcust_no and sup.supcust_flag = 'S'");
            sbSql.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sbSql.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sbSql.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sbSql.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sbSql.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sbSql.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sbSql.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sbSql.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sbSql.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");

            // Builds a comma-separated list of quoted literals from the file's item values, with
            // quotes doubled by EscapeSqlValue. For example, A1 and O'B become 'A1', 'O''B'.
            StringBuilder sbItemNo = new StringBuilder();
            for (int i = 0; i < distinctItemNoList.Count; i++)
            {
                string p = EscapeSqlValue(distinctItemNoList[i]);
                if (i == 0)
                    sbItemNo.Append(string.Format("'{0}'", p));
                else
                {
                    sbItemNo.Append(string.Format(", '{0}' ", p));
                }
            }
            // With ImportChoose set, the file value can match on item_no, item_subno or barcode,
            // depending on the flag mapped from primaryKey. The "1 = 2" seed makes each case a
            // simple OR branch inside the group.
            if (ImportChoose)
            {
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var ImportChooseFlag = GetImportChooseFlag(primaryKey);
                sqlWhereStr.Append("and ( 1 = 2 ");
                switch (ImportChooseFlag)
                {
                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemNo:
                        sqlWhereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemSubNo:
                        sqlWhereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemItemRem:
                        sqlWhereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNo.ToString());
                        sqlWhereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemBarcode:
                        // A barcode match returns the item row itself, so details then holds
                        // item_no values that may not equal the file value; the barcode rows
                        // loaded further down are given to GetFirstItem for these modes.
                        sqlWhereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemNoItemBarcode:
                        sqlWhereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNo.ToString());
                        sqlWhereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemSubNoItemBarcode:
                        sqlWhereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNo.ToString());
                        sqlWhereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;

                    case EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemItemRemItemBarcode:
                        sqlWhereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNo.ToString());
                        sqlWhereStr.AppendFormat(" or i.item_subno in ({0}) ", sbItemNo.ToString());
                        sqlWhereStr.AppendFormat(" or exists(select top 1 1 from t_bd_item_barcode as barcode where i.item_no = barcode.item_no and barcode.item_barcode in ({0}) ) ", sbItemNo.ToString());
                        break;

                    // Unrecognised flags fall back to matching item_no only, the same as the
                    // ItemNo case.
                    default:
                        sqlWhereStr.AppendFormat(" or i.item_no in ({0}) ", sbItemNo.ToString());
                        break;
                }
                sqlWhereStr.Append(" ) ");
            }
            else
            {
                // Without ImportChoose, only item_no is matched.
                sqlWhereStr.AppendFormat("and (i.item_no in ({0}))", sbItemNo.ToString());
            }

            //数据权限(暂只有零售需要控制) note:价格数据权限基本是扩展的，上面导入功能改动频繁需要同步不太容易，暂只做控制总部
            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> cacheItemPriceDataRights = _grantSrv.GetDataRights(currentOperId);
                if (cacheItemPriceDataRights.Count > 0)
                {
                    if (!cacheItemPriceDataRights.Any(e => e.dataRightType == DataRightType.item))//有商品价格权限对任何商品都有权限
                    {
                        foreach (DataRight dr in cacheItemPriceDataRights)
                        {
                            if (dr.dataRightType == DataRightType.brand)
                            {
                                //有设置品牌权限
                                if (dr.typeList.Count > 0)
                                {
                                    // When the system value is "1", brands must match exactly;
                                    // otherwise the one- and two-character prefixes of each
                                    // allowed code are collected.
                                    string value = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    if (value == "1")
                                    {
                                        sqlWhereStr.AppendFormat(" and i.item_brand in('{0}') ", string.Join("','", dr.typeList.Select(v => EscapeSqlValue(v))));
                                    }
                                    else
                                    {
                                        List<string> itemBrand = new List<string>();
                                        foreach (string rt in dr.typeList)
                                        {
                                            if (!string.IsNullOrEmpty(rt))
                                            {
                                                if (rt.Length >= 1)
                                                {
                                                    if (!itemBrand.Contains(rt.Substring(0, 1)))
                                                    {
                                                        itemBrand.Add(rt.Substring(0, 1));
                                                    }
                                                }
                                                if (rt.Length >= 2)
                                                {
                                                    if (!itemBrand.Contains(rt.Substring(0, 2)))
                                                    {
                                                        itemBrand.Add(rt.Substring(0, 2));
                                                    }
                                                }
                                            }
                                        }
                                        // The prefix list holds both lengths and is tested against
                                        // the item's first character and first two characters. For
                                        // example, rights "A12" and "B3" give 'A','A1','B','B3',
                                        // so brand "A9" passes through its first character.
                                        sqlWhereStr.AppendFormat(" and (left(i.item_brand,1) in('{0}') OR left(i.item_brand,2) in('{0}'))", string.Join("','", itemBrand.Select(v => EscapeSqlValue(v))));
                                    }
                                }
                            }
                            //有设置商品分类权限
                            if (dr.dataRightType == DataRightType.cls)
                            {
                                if (dr.typeList.Count > 0)
                                {
                                    // Classes use the same one- and two-character prefix rule as
                                    // brands, with no exact-match option.
                                    List<string> itemClsNo = new List<string>();
                                    foreach (string rt in dr.typeList)
                                    {
                                        if (!string.IsNullOrEmpty(rt))
                                        {
                                            if (rt.Length >= 1)
                                            {
                                                if (!itemClsNo.Contains(rt.Substring(0, 1)))
                                                {
                                                    itemClsNo.Add(rt.Substring(0, 1));
                                                }
                                            }
                                            if (rt.Length >= 2)
                                            {
                                                if (!itemClsNo.Contains(rt.Substring(0, 2)))
                                                {
                                                    itemClsNo.Add(rt.Substring(0, 2));
                                                }
                                            }
                                        }
                                    }
                                    sqlWhereStr.AppendFormat(" and (left(i.item_clsno,1) in('{0}') OR left(i.item_clsno,2) in('{0}'))", string.Join("','", itemClsNo.Select(v => EscapeSqlValue(v))));
                                }
                            }
                        }
                    }
                }
                else
                {
                    sbSql.Clear();
                }
            }

            //判断库存状态不为空
            string invailItem = string.Empty;

            // A separate query lists the file's item numbers that break the import rules: stock
            // not managed and not combine_sta '1', or sale_flag '2'. It matches on item_no only,
            // whatever the ImportChoose mode.
            StringBuilder sbSqlAuto = new StringBuilder();
            sbSqlAuto.AppendLine("select");
            sbSqlAuto.AppendLine("i.item_no,i.sale_flag,i.item_stock,i.combine_sta");
            sbSqlAuto.AppendLine("from t_bd_item_info i");
            sbSqlAuto.AppendLine("where ((i.item_stock != '1' and i.combine_sta != '1') or i.sale_flag = '2')");
            sbSqlAuto.AppendLine(string.Format(" and i.item_no in ('{0}') ", string.Join("','", distinctItemNoList.Select(v => EscapeSqlValue(v)))));
            var autoConvertItems = Repository.QueryReadUncommitted<InnerItemInfo>(sbSqlAuto.ToString());
            if (autoConvertItems == null || autoConvertItems.Count() <= 0)
            {
                invailItem = string.Empty;
            }
            else
            {
                string itemNotSGC = string.Empty;
                string itemNotManage = string.Empty;
                string itemInvalid = string.Empty;
                string itemNotExist = string.Empty;
                invailItem = string.Empty;
                foreach (InnerItemInfo ai in autoConvertItems)
                {
                    // The stock-management test runs first, so an item that breaks both rules is
                    // listed only under that heading.
                    if (ai.item_stock != "1" && ai.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(itemNotManage))
                        {
                            // Each group starts with an HTML <br> and a heading, and its item
                            // numbers are joined with commas.
                            itemNotManage = "<br>不管理库存并且非捆绑商品：";
                        }
                        itemNotManage += string.Format("{0},", ai.item_no);
                    }
                    else if (ai.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(itemInvalid))
                        {
                            itemInvalid = "<br>已淘汰：";
                        }
                        itemInvalid += string.Format("{0},", ai.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(itemNotSGC))
                {
                    itemNotSGC = itemNotSGC.Substring(0, itemNotSGC.Length - 1);
                    invailItem = invailItem + itemNotSGC + "。";
                }
                if (!string.IsNullOrWhiteSpace(itemNotManage))
                {
                    // The trailing comma is removed and the group is closed with "。" before being
                    // added to the message.
                    itemNotManage = itemNotManage.Substring(0, itemNotManage.Length - 1);
                    invailItem = invailItem + itemNotManage + "。";
                }
                if (!string.IsNullOrWhiteSpace(itemNotExist))
                {
                    itemNotExist = itemNotExist.Substring(0, itemNotExist.Length - 1);
                    invailItem = invailItem + itemNotExist + "。";
                }
                if (!string.IsNullOrWhiteSpace(itemInvalid))
                {
                    itemInvalid = itemInvalid.Substring(0, itemInvalid.Length - 1);
                    invailItem = invailItem + itemInvalid + "。";
                }
            }
            // invailditems keeps its initial empty value when no item broke the rules.
            if (!string.IsNullOrWhiteSpace(invailItem))
            {
                invailditems = invailItem;
            }

            // The same rule is added to the main query, so rejected items never come back from it
            // and fall into the invalid list further down.
            sqlWhereStr.AppendLine(" AND (i.item_stock = '1' AND i.combine_sta != '1') ");
            sqlWhereStr.Append(" AND i.sale_flag != '2' ");

            string filterItemNoTypeDesc = string.Empty;
            if (!string.IsNullOrEmpty(filterItemNoType))
                filterItemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);

            List<JODetailDTO> details = new List<JODetailDTO>();

            //增加参数，提升安全性
            List<System.Data.SqlClient.SqlParameter> sqlParmeters = new List<SqlParameter>();
            //参数，仓点编号
            sqlParmeters.Add(new System.Data.SqlClient.SqlParameter("@stockNo", stockNo));
            // @branchNo gets the same stockNo value, so the stockQty join and the CTEs all key on
            // the stock point.
            sqlParmeters.Add(new System.Data.SqlClient.SqlParameter("@branchNo", stockNo));
            // The two builders are joined into one statement here. A null result returns null to
            // the caller, not an empty list.
            details = Repository.QueryReadUncommitted<JODetailDTO>(sbSql.ToString() + sqlWhereStr.ToString(), sqlParmeters.ToArray());
            if (details == null)
            {
                return null;
            }
            var distinctItemNoLst = distinctItemNoList.Distinct().ToList();

            List<t_bd_item_barcode> allitembarcodes = new List<t_bd_item_barcode>();
            // In the barcode modes, all barcode rows of the matched items are loaded once so
            // GetFirstItem can work with them for each file value; in other modes the list stays
            // empty.
            if (ImportChoose && details != null && details.Count > 0)
            {
                int primaryKey = Convert.ToInt32(dicQueryParams.ContainsKey("primaryKey") ? Convert.ToString(dicQueryParams["primaryKey"]) : "0");
                var ImportChooseFlag = GetImportChooseFlag(primaryKey);
                if (ImportChooseFlag == EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemBarcode ||
                    ImportChooseFlag == EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemNoItemBarcode ||
                    ImportChooseFlag == EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemSubNoItemBarcode ||
                    ImportChooseFlag == EVMETOR.ESHOP5.Application.Core.ImportChooseFlag.ItemItemRemItemBarcode
                    )
                {
                    sbItemNo = new StringBuilder();
                    for (int i = 0; i < details.Count; i++)
                    {
                        string p = EscapeSqlValue(details[i].item_no);
                        if (i == 0)
                            sbItemNo.Append(string.Format("'{0}'", p));
                        else
                        {
                            sbItemNo.Append(string.Format(", '{0}' ", p));
                        }
                    }

                    string sql = string.Format(" select * from t_bd_item_barcode as a where a.item_no in ({0}) ", sbItemNo.ToString());
                    List<System.Data.SqlClient.SqlParameter> allItemBarcodes = new List<SqlParameter>();
                    allitembarcodes = Repository.QueryReadUncommitted<t_bd_item_barcode>(sql, allItemBarcodes.ToArray());
                }
            }

            //读取商品的价格信息
            CompletePriceInfo(details, stockNo, dicQueryParams, currentOperId, currentBranchNo);

            List<JODetailDTO> detailsExt = new List<JODetailDTO>();
            // The index counts distinct file values in order of first appearance, starting at 1,
            // not file row numbers. For example, values A, B, A give A index 1 and B index 2.
            int rwoIndex = 0;
            foreach (var item in distinctItemNoLst)
            {
                var itemNo = item;
                rwoIndex = rwoIndex + 1;

                // The value is trimmed for lookup, while the file rows below are selected by the
                // untrimmed value.
                var itemInDbs = GetFirstItem(itemNo.Trim(), details, allitembarcodes);
                if (itemInDbs == null)
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowIndex.Add(rwoIndex);
                    continue;
                }

                // An item whose combine_sta appears in the filter is treated like an unknown item
                // and goes into the invalid list.
                if (!string.IsNullOrEmpty(filterItemNoType) && filterItemNoType.Contains(itemInDbs.combine_sta))
                {
                    lstInvalidItemNo.Add(itemNo);
                    lstInvalidRowIndex.Add(rwoIndex);
                    continue;
                }

                string item_barcode = string.Empty;
                JODetailDTO existedDetail = null;
                var itemRows = dt.AsEnumerable().Where(e => SIConverter.TryStr(e[sourceItemNoCol]) == itemNo);
                if (itemRows == null)
                    continue;

                // File rows of the same item are merged into one detail, except for stock_type "P"
                // items, which get one detail per barcode. For example, two rows of a non-"P" item
                // refresh a single detail twice.
                foreach (var r in itemRows)
                {
                    Predicate<JODetailDTO> match;
                    if (itemInDbs.stock_type == "P")
                    {
                        if (mapItemBarCode != null)
                        { item_barcode = SIConverter.TryStr(r[mapItemBarCode.source]).Trim(); }
                        else
                        { item_barcode = ""; }

                        match = e => e.item_no == itemInDbs.item_no && SIConverter.TryStr(e.item_barcode).Trim() == item_barcode;

                    }
                    else
                    {
                        match = e => e.item_no == itemInDbs.item_no;
                    }

                    // Find and Exists use the same predicate, so Mapper copies the database fields
                    // only for the first row of a key and each key is added to detailsExt only
                    // once.
                    existedDetail = detailsExt.Find(match);
                    if (existedDetail == null)
                    {
                        existedDetail = new JODetailDTO();
                        existedDetail = Mapper(itemInDbs, existedDetail);
                    }
                    // Each file row is applied to the shared detail object in file order, so later
                    // rows act on the result of earlier ones.
                    RefreshImportDetailDTO(existedDetail, columnMaps, r);
                    if (!detailsExt.Exists(match))
                    {
                        detailsExt.Add(existedDetail);
                    }
                }
            }
            detailsExt.ForEach(r =>
            {
                ret.Add(r);
            });
            // Invalid item numbers are deduplicated before the report; an Excel file is written
            // only when at least one remains.
            lstInvalidItemNo = lstInvalidItemNo.Distinct().ToList();
            if (lstInvalidItemNo.Count() > 0)
            {
                // The file name carries the time to the second and is written under serverMapPath.
                // txtFilePath gets the relative form under the export folder, with a forward
                // slash, for the caller.
                var fileName = "InvalidItemNo_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";
                string path = serverMapPath;
                string fullName = path + "\\" + fileName;

                txtFilePath = BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, HeaderBase, EntityBase>._exportDirName + "/" + fileName;

                ExcelHelper.GenerateExcel(lstInvalidItemNo, lstInvalidRowIndex, fullName);
            }
            // ret holds the merged details in the order their keys were first created.
            return ret;

        }

        #endregion


        #region 导入的扩展


        #endregion


        #region 辅助方法



        /// <summary>
        /// Keeps items whose sale_flag is not "2" and whose item_stock is "1" or whose combine_sta
        /// is "1".
        /// </summary>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            List<InnerItemInfo> validateItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validateItems;
        }


        /// <summary>
        /// Sets a detail DTO's sub_amt to price times real_qty, with null treated as 0 and the
        /// three flags ignored; for example, 2.5 × 4 gives 10. CreateDetail stores price as
        /// valid_price, so the save hooks compute the same amount.
        /// </summary>
        protected override void FreshDeatil(JODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0));
        }

        /// <summary>
        /// Applies the same price × real_qty rule to an item DTO.
        /// </summary>
        protected override void FreshItem(JOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0));
        }


        /// <summary>
        /// Doubles each single quote so a value placed inside '...' stays one SQL literal; null is
        /// returned as null and formats as an empty literal ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
