/*
 * Post-processes imported detail rows and builds an extra SQL WHERE fragment for scanning detail
 * items, as two overrides in a partial application-service class. GetImportAfter runs the base
 * step, then computes per-row totals, treating null numbers as zero. GetScanDetailWhereSql reads
 * filters from the query dictionary with fallbacks, adds supplier conditions chosen by the
 * purchase settings service, looks up the stock branch's record, and appends an item direct
 * filter. The returned fragment starts with " and", so it is appended to an existing condition.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        protected override void GetImportAfter(Dictionary<string, Object> dicQueryParams, List<RODetailDTO> ret)
        {
            // The base step runs first, so the rows it fills in are recalculated afterwards.
            base.GetImportAfter(dicQueryParams, ret);
            // A null or empty list is left untouched.
            if (ret != null && ret.Count > 0)
            {
                foreach (var item in ret)
                {
                    //官退rt不允许配送,不管任何单，rt不应该有配送，后面的过账又没去掉，导致不一样，那库存不会减rt，但合并检查带出配送。要不，改不应该过账还是说不应该引到合并检查
                    item.item_barcode = item.stock_type == TableValue.POBoxOP.Rt.ToString() ? "" : item.item_barcode;
                    RODetailDTO detailDto = item;
                    // Example: sale_price 10, real_qty 3, send_qty 2 gives sale_total 10 * (3 + 2)
                    // = 50.
                    detailDto.sale_total = (detailDto.sale_price == null ? 0 : detailDto.sale_price) * ((detailDto.real_qty == null ? 0 : detailDto.real_qty) + (detailDto.send_qty == null ? 0 : detailDto.send_qty));//卖价合计
                    // Takes the tax share out of a tax-inclusive sub_amt: sub_amt 113 with tax
                    // 0.13 gives 113 * 0.13 / 1.13 = 13; a null tax gives 0.
                    detailDto.tax_amt = (detailDto.sub_amt == null ? 0 : detailDto.sub_amt) * (detailDto.tax == null ? 0 : detailDto.tax) / ((detailDto.tax == null ? 0 : detailDto.tax) + 1); //税额
                    decimal? saleTotal = (detailDto.sale_total == null ? 0 : detailDto.sale_total);
                    // Example: sale_total 50 and sub_amt 40 give (50 - 40) / 50 = 0.2; a zero
                    // sale_total is divided by 1 instead, which avoids a division by zero.
                    detailDto.avg_rate = (saleTotal - (detailDto.sub_amt == null ? 0 : detailDto.sub_amt)) / (saleTotal == 0 ? 1 : saleTotal); //补助率
                }
            }
        }


        protected override string GetScanDetailWhereSql(Dictionary<string, dynamic> dicQueryParams, string curOperId, string curBranchNo)
        {
            bool isBranchLeague;
            string resultBranchNo, parentBranchNo;
            bool isArea;
            string branch_stock, supply_no;
            StringBuilder sbWhere = new StringBuilder();

            // Defaults to "0"; it is later compared with the integer value of TradeType.TheSystem
            // as a string.
            string tradeType = (dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0");

            // bool.Parse throws a FormatException unless the text is "true" or "false", in any
            // case.
            isBranchLeague = (dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false);


            resultBranchNo = (dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000");
            parentBranchNo = (dicQueryParams.ContainsKey("CurrentBranchNo") ? SIConverter.TryStr(dicQueryParams["CurrentBranchNo"]) : "");
            isArea = (dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false);


            branch_stock = (dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "000001");

            // This sale_flag condition is added in every case.
            sbWhere.Append(" and( not rs.sale_flag in( '2', '3' ) ) ");
            // The supplier settings are checked in order, and only the first one that is enabled
            // adds a condition.
            if (_poSetSrv.UseMainSupply())
            {
                if (dicQueryParams.ContainsKey("supplyNo"))
                {

                    supply_no = SIConverter.TryStr(dicQueryParams["supplyNo"]);
                    if (!string.IsNullOrEmpty(supply_no))
                    {
                        // Single quotes are doubled because the values are formatted straight into
                        // SQL text.
                        string safeSupplyNo = supply_no.Replace("'", "''");
                        if (isBranchLeague)
                        {
                            // The system trade type uses CurrentBranchNo; every other trade type
                            // uses BranchHeader.
                            var branchNo = tradeType == Convert.ToString((int)TableValue.TradeType.TheSystem) ? parentBranchNo : resultBranchNo;
                            string safeBranchNo = branchNo == null ? branchNo : branchNo.Replace("'", "''");
                            // For league branches, the item must have a status '1' row in the
                            // branch's self-item table and a branch price row for the supplier.
                            sbWhere.AppendFormat(" and exists(select top 1 1 from t_bd_item_self as s where s.branch_no = '{0}' and s.item_no = rs.item_no and s.status = '1') ", safeBranchNo);
                            sbWhere.AppendFormat(" and exists(select top 1 1 from t_pc_branch_price as pc where pc.branch_no = '{0}' and pc.item_no = rs.item_no and pc.supcust_no = '{1}') ", safeBranchNo, safeSupplyNo);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" and rs.supcust_no = '{0}'", safeSupplyNo);
                        }
                    }
                }
                
            }
            else if (_poSetSrv.UseMainSupplyHead() || _poSetSrv.UseMainSupplyBranch())
            {


                // The supplier condition comes from ValidateSupByOneMulti and is appended as
                // returned.
                var condition = ValidateSupByOneMulti(dicQueryParams, curOperId, curBranchNo);

                sbWhere.AppendFormat(condition);
            }
            //指配/直配
            var direct = string.Empty;

            // Substring needs branch_stock to have at least four characters. If no branch matches,
            // branch_type is null, every trade_type check below is false, and no direct filter is
            // added.
            var branch_type = Repository.t_bd_branch_info.Where(t => t.branch_no == branch_stock.Substring(0, 4)).FirstOrDefault();


            // Applies to the default "0000" header or to an area login.
            if (resultBranchNo == "0000" || isArea)
            {
                if (_poSetSrv.BranchInOutByCenter())
                {
                    // A trade type other than "0" or "3" leaves direct empty here.
                    if(branch_type?.trade_type=="0")
                    {
                        direct= "0,2,3";
                    }
                    if (branch_type?.trade_type == "3")
                    {
                        direct = "1,2,3";
                    }
                }
                else
                {
                    //hq
                    direct = "0,2,3";
                }
            }else if(!isBranchLeague&& (branch_type?.trade_type == "3" || branch_type?.trade_type == "2"))
            {
                // Reached only by non-league logins whose branch trade type is "2" or "3".
                direct = "1,2,3";
            }

            if (!string.IsNullOrEmpty(direct))
            {
                // The comma list becomes the SQL IN list, checked through a subquery for each
                // scanned item.
                sbWhere.Append($@" and (select direct from t_bd_item_info where item_no = rs.item_no) in ({direct}) ");
            }

            return sbWhere.ToString();
        }




    }
}
