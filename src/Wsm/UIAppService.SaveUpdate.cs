/*
 * Overrides steps of the document workflow for this sheet type. GetImportParams turns query values
 * into stored-procedure parameters, and GetScanDetailAfter recomputes a scanned line's amounts
 * before handing it to the base class. SaveUpdate writes a sheet's changes in a fixed order:
 * deleted detail rows, then added rows, then updated rows, then the master. Updated rows go either
 * through the repository or, when a stored procedure exists, as one table-valued parameter built
 * by GetUpdateDetailTable. GetSpecPriceForReferenceInfo fills a special sale price from a scalar
 * SQL function.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;

using System.Data.SqlClient;
using System.Data.Entity;
using System.Linq.Expressions;


using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UIAppService
    {

        protected override List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // A missing key falls back to a default: empty for branchNo, "0" for TradeType and
            // "0000" for BranchHeader.
            var branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
            var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
            // bool.Parse throws FormatException for any text other than true or false, ignoring
            // case, so a present but malformed flag fails the import.
            var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
            var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";

            // Declared lengths are 1, 8, 4, 8, 10 and 4 characters, and each value must fit its
            // length. The date is today's local date, for example "2024-03-05", which is exactly
            // 10 characters.
            var parameters = new List<SqlParameter>() 
            { 
                new SqlParameter("@p_tradeType", SqlDbType.VarChar, 1)
                    { Value = tradeType },
                 new SqlParameter("@p_currentBranchNo", SqlDbType.VarChar, 8)
                    { Value = currentBranchNo },
                new SqlParameter("@p_branchHeader", SqlDbType.VarChar, 4)
                    { Value = branchHeader },                
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8)
                    { Value = branchNo },
                new SqlParameter("@p_date", SqlDbType.VarChar, 10)
                    { Value = DateTime.Today.ToString("yyyy-MM-dd") },
                     new SqlParameter("@p_oper_id", SqlDbType.VarChar, 4)
                    { Value = currentOperId }

            };
            return parameters;
        }


        protected override bool GetScanDetailAfter(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, RIDetailDTO inDto, out RIDetailDTO outDto, out string msg)
        {
            List<string> colNames = new List<string>();
            colNames.Add(inDto.item_no);
            // Sale and original amounts price both the real and the sent quantity, and a null
            // value counts as 0.
            inDto.sale_amt = inDto.sale_price.GetValueOrDefault() * (inDto.real_qty.GetValueOrDefault() + inDto.send_qty.GetValueOrDefault());
            // sub_amt is treated as tax-inclusive and tax as a rate. For example, sub_amt 113 and
            // tax 0.13 give tax_amt 113 × 0.13 / 1.13 = 13, and the next line gives not_tax_amt
            // 100. A null tax gives 0 tax and the full amount as not_tax_amt.
            inDto.tax_amt = inDto.sub_amt.GetValueOrDefault() * inDto.tax.GetValueOrDefault() / (inDto.tax.GetValueOrDefault() + 1);
            inDto.not_tax_amt = inDto.sub_amt.GetValueOrDefault() / (inDto.tax.GetValueOrDefault() + 1);
            inDto.orgi_amt = inDto.orgi_price.GetValueOrDefault() * (inDto.real_qty.GetValueOrDefault() + inDto.send_qty.GetValueOrDefault());
            inDto.send_amt = inDto.valid_price.GetValueOrDefault() * inDto.send_qty.GetValueOrDefault();
            inDto.total_qty = inDto.real_qty.GetValueOrDefault() + inDto.send_qty.GetValueOrDefault();
            // A null spec counts as 1, so valid_price 2.5 with spec 12 gives com_price 30, and
            // with no spec it gives 2.5.
            inDto.com_price = inDto.valid_price.GetValueOrDefault() * inDto.spec.GetValueOrDefault(1);
            outDto = inDto;
            // outDto is assigned again by the base call, so the base class decides the final
            // detail and message.
            return base.GetScanDetailAfter(dicQueryParams, curOperId, curBranchNo, inDto, out outDto, out msg);
        }


        #region 保存更新

        protected override bool SaveUpdate(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The hook runs before any write, so changes it makes to the master or the lists are
            // included in this save.
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // Deletions are saved before additions, and each group is saved on its own.
            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                Repository.Remove(deletedDetails);
                Repository.Save();
            }
            if (addedDetails != null && addedDetails.Count > 0)
            {
                Repository.Add(addedDetails);
                Repository.Save();
            }
            //此处是单据更新及存储过程调用
            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                // When the procedure is not found, only the columns named by
                // GetDetailUpdateProperties are written, and only for updatedDetails.
                bool hasExistProc = GetExistProc("pr_update_wm_sheet_detail");
                if (!hasExistProc)
                {
                    var updatedDetailColnames = GetDetailUpdateProperties();
                    Repository.UpdateProperties(updatedDetails, updatedDetailColnames);
                    Repository.Save();
                }
                else
                {
                    DataTable dtUpdate = GetUpdateDetailTable();
                    // Rows are built from every entry in details, not from updatedDetails.
                    foreach (var item in details)
                    {
                        DataRow row = dtUpdate.NewRow();
                        row["flow_id"] = item.flow_id;
                        row["sheet_no"] = item.sheet_no;
                        row["item_no"] = item.item_no;
                        row["orgi_price"] = item.orgi_price;
                        row["valid_price"] = item.valid_price;
                        row["order_qty"] = item.order_qty;
                        row["real_qty"] = item.real_qty;
                        row["large_qty"] = item.large_qty;
                        row["sub_amt"] = item.sub_amt;
                        row["tax"] = item.tax;
                        row["cost_price"] = item.cost_price;
                        row["send_qty"] = item.send_qty;
                        row["sale_price"] = item.sale_price;
                        row["memo"] = item.memo;
                        row["num1"] = item.num1;
                        row["come_num"] = item.come_num;
                        row["memo1"] = item.memo1;
                        row["memo2"] = item.memo2;
                        row["row_id"] = item.row_id;
                        row["item_barcode"] = item.item_barcode;
                        row["produce_date"] = item.produce_date;
                        row["valid_date"] = item.valid_date;
                        dtUpdate.Rows.Add(row);
                    }
                    // A Structured parameter sends the whole DataTable as one table-valued
                    // argument of the database type wm_sheet_detail.
                    SqlParameter[] parameters ={
                                          new SqlParameter("@detail",SqlDbType.Structured){
                                              Value = dtUpdate,
                                              TypeName="wm_sheet_detail"
                                          }
                                      };
                    Repository.Database.ExecuteSqlCommand("pr_update_wm_sheet_detail @detail", parameters);
                }
            }
            // The master is always written last, after all detail changes, and only the columns
            // named by GetMasterUpdateProperties are written.
            var masterColnames = GetMasterUpdateProperties();
            Repository.UpdateProperties(master, masterColnames);
            Repository.Save();

            // When nothing throws, this path returns true and leaves err unchanged.
            return true;
        }
        /// <summary>
        /// Builds an empty table with one column for each detail field that SaveUpdate copies.
        /// ADO.NET matches table-valued parameter columns by position, so this order must follow
        /// the definition of wm_sheet_detail.
        /// </summary>
        private DataTable GetUpdateDetailTable()
        {

            // Each name in the collection initializer is passed to Columns.Add(string), which
            // creates a string-typed column.
            DataTable dtUpdate = new DataTable()
               {
                   Columns = {
                   		"flow_id",
						"sheet_no",
						"item_no",
						"orgi_price",
						"valid_price",
						"order_qty",
						"real_qty",
						"large_qty",
						"sub_amt",
						"tax",
                        "cost_price",
						"send_qty",
						"sale_price",
						"memo",
						"num1",
						"come_num",
						"memo1",
                        "memo2",
                        "row_id",
						"item_barcode",
						"produce_date",
						"valid_date"						   
                        }
               };

            return dtUpdate;
        }
        #endregion

        #region 特价抽单单价
        /// <summary>
        /// Sets obj.spec_saleprice from dbo.fn_get_spec_price for one item and the first four
        /// characters of the branch number.
        /// </summary>
        public override void GetSpecPriceForReferenceInfo(ReferenceInfoDTO obj, string branchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            try
            {
                SqlParameter[] parameters ={new SqlParameter("@item_no", SqlDbType.VarChar, 20),
                                           new SqlParameter("@branch_no", SqlDbType.VarChar, 8) };
                parameters[0].Value = itemNo;
                // branchNo must have at least four characters, or Substring throws. For example,
                // "00010203" is passed as "0001".
                parameters[1].Value = branchNo.Substring(0,4);
                List<decimal> prices = Repository.QueryReadUncommitted<decimal>("select dbo.fn_get_spec_price(@item_no,@branch_no)", parameters);             
                // When the query returns no row, the price falls back to 0.
                obj.spec_saleprice  = prices.Count > 0 ? prices[0] : 0;
            }
            catch (Exception e)
            {
                // Any failure is rethrown to the caller, so spec_saleprice keeps its earlier
                // value.
                throw e;
            }
        }
        #endregion
    }

}
