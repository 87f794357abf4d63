/*
 * Builds the SQL parameter list for looking up a scanned item on a purchase document, overriding a
 * base-class hook. Values come from the query dictionary, with fallbacks when a key is absent,
 * plus the caller's item, operator and branch; the date is always today's.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur {
	public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>




 {
		/// <summary>
		/// Returns a new list on each call. Parameter names and VarChar sizes must match what the
		/// consuming SQL expects.
		/// </summary>
		protected override List<SqlParameter> GetScanDetailParams(Dictionary<string, object> dicQueryParams, string itemNo, string curOperId, string curBranchNo) {
			// Missing keys fall back to defaults: an empty branch, trade type "0" and header
			// "0000".
			var branchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
			var tradeType = dicQueryParams.ContainsKey("TradeType") ? SIConverter.TryStr(dicQueryParams["TradeType"]) : "0";
			var isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
			var branchHeader = dicQueryParams.ContainsKey("BranchHeader") ? SIConverter.TryStr(dicQueryParams["BranchHeader"]) : "0000";
			var isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? bool.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
			var currentAreaNo = dicQueryParams.ContainsKey("CurrentAreaNo") ? SIConverter.TryStr(dicQueryParams["CurrentAreaNo"]) : "";
			var supplyNo = SIConverter.TryStr(dicQueryParams["supplyNo"]);
			var currentBranchNo = curBranchNo;
			var item_no = itemNo;

			// @p_date is today's local date as yyyy-MM-dd text, which is ten characters and fits
			// the VarChar 10 size.
			return new List<SqlParameter>() {
				new SqlParameter("@p_tradeType", System.Data.SqlDbType.VarChar, 1) { Value = tradeType },
				new SqlParameter("@p_currentBranchNo", System.Data.SqlDbType.VarChar, 4) { Value = currentBranchNo },
				new SqlParameter("@p_branchHeader", System.Data.SqlDbType.VarChar, 4) { Value = branchHeader },
				new SqlParameter("@p_branch_no", System.Data.SqlDbType.VarChar, 8) { Value = branchNo },
				new SqlParameter("@p_date", System.Data.SqlDbType.VarChar, 10) { Value = DateTime.Today.ToString("yyyy-MM-dd") },
				new SqlParameter("@p_oper_id", System.Data.SqlDbType.VarChar, 4) { Value = curOperId },
				new SqlParameter("@p_item_no", System.Data.SqlDbType.VarChar, 50) { Value = item_no }
			};
		}
	}
}
