/*
 * Handles self-purchase application sheets. It offers paged LINQ queries over master rows and a
 * raw-SQL item picker that filters items by class, brand or supplier, along with data-permission,
 * stock and sale rules. It also looks up suppliers under branch-visibility rules and inserts and
 * deletes master/detail sheets inside a transaction. The constructor reads settings once, and
 * later calls reuse them. Each per-type item builder starts from GetItemsByBaseWhereBySQL and
 * appends one condition, and LoadSelectItemsBySQL then wraps the text in row_number paging. Insert
 * runs BeforeInsert, then ValidateBeforeInsert, then saves; Delete validates and then removes
 * details before the master of each sheet.
 */
using ItemDTO = EVMETOR.ESHOP5.Application.Lantelin.ItemDTO;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using Newtonsoft.Json.Linq;
using System.Text;
namespace EVMETOR.ESHOP5.Application.Bas
{
	public partial class SelfpurchaseAppAppService : BaseAppService
	{
		private ISheetNoService _sheetNoSrv;
		private ISysSettingService _sysSetSrv;
		private IOperGrantService _operGrant;
		private IOperService _operSrv;
		private IBaseCodeService _bcSrv;
		private IItemInfoService _item;
		/// <summary>
		/// Day limit for report queries, read once from system settings in the constructor and
		/// exposed through QueryDayRange.
		/// </summary>
		private int _queryDayRange;
		/// <summary>
		/// True only when the system value new_item_app is "1"; fixed for the lifetime of the
		/// instance because it is read once in the constructor.
		/// </summary>
		private bool _new_item_app = false;
		public bool New_item_app
		{
			get{ return _new_item_app;}
		} 
		private ISupplyService _supSrv = new Domain.Pur.Implement.SupplyService();
		private IBranchService _branch = new Domain.Bas.Implement.BranchService();
		public SelfpurchaseAppAppService()
		{
			_sysSetSrv = new Domain.Admin.Implement.SysSettingService();
			_operGrant = new Domain.Admin.Implement.OperGrantService();
			_sheetNoSrv = new Domain.Common.Implement.SheetNoService();
			_operSrv = new Domain.Admin.Implement.OperService();
			_bcSrv = new Domain.Admin.Implement.BaseCodeService();
			// These settings are read here once, so a change to them in the database takes effect
			// only in a newly created service.
			_queryDayRange = this._sysSetSrv.ReportQueryDayRange();
			_item = new Domain.Bas.Implement.ItemInfoService();
			this._new_item_app = _sysSetSrv.GetSystemValByVarId("new_item_app", "0", true) == "1" ? true : false;
		}

		public int QueryDayRange
		{
			get { return _queryDayRange; }
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; null passes through as null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// The page index is 1-based. For pageSize 20 and pageIndex 3 it skips 40 rows and takes
		/// 20. total is counted after filtering but before ordering and paging, so it is the full
		/// match count.
		/// </summary>
		public List<SelfpurchaseAppDTO> LoadData(List<Expression<Func<SelfpurchaseAppDTO, bool>>> whereExpressions, int? pageIndex, int? pageSize, Expression<Func<SelfpurchaseAppDTO, object>> orderBy, bool? asc, out int total)
		{
			var baseDto = this.CreateBaseEntityDTO(this.Repository.Set<t_bd_selfpurchase_master>().AsQueryable());
			var queryableDtos = this.CreateEntityDTO(baseDto, whereExpressions);
			total = queryableDtos.Count();
			var defaultOrderBy = this.CreateDefaultOrderByExpression();
			var actualAsc = this.IsAscOrderBy();
			// A caller's orderBy and asc override the defaults (sp_no, ascending); each is taken
			// only when not null.
			if (orderBy != null) defaultOrderBy = orderBy;
			if (asc != null) actualAsc = asc.Value;
			if (pageIndex != null && pageSize != null)
			{
				return (actualAsc ? queryableDtos.OrderBy(defaultOrderBy) : queryableDtos.OrderByDescending(defaultOrderBy)).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value).ToList();
			}
			else
			{
				return (actualAsc ? queryableDtos.OrderBy(defaultOrderBy) : queryableDtos.OrderByDescending(defaultOrderBy)).ToList();
			}
		}

		protected virtual bool IsAscOrderBy()
		{
			return true;
		}

		protected Expression<Func<SelfpurchaseAppDTO, object>> CreateDefaultOrderByExpression()
		{
			Expression<Func<SelfpurchaseAppDTO, object>> defaultOrderBy = (t) => t.sp_no;
			return defaultOrderBy;
		}

		/// <summary>
		/// Chains each expression with Where, so the filters are combined with AND; an empty list
		/// returns the base query unchanged.
		/// </summary>
		protected IQueryable<SelfpurchaseAppDTO> CreateEntityDTO(IQueryable<SelfpurchaseAppDTO> baseDto, List<Expression<Func<SelfpurchaseAppDTO, bool>>> exps)
		{
			var queryable = baseDto;

			foreach (var exp in exps)
			{
				queryable = queryable.Where(exp);
			}

			return queryable;
		}

		public List<SelfpurchaseAppDetailDTO> QueryEntity(List<System.Linq.Expressions.Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_selfpurchase_master, bool>>> lstWhere)
		{
			// Null expressions are dropped first, so callers may pass optional filters as null
			// entries.
			var lstnewWhere = lstWhere.Where(e => e != null).ToList();
			var baseDto = this.Repository.Set<t_bd_selfpurchase_master>().AsQueryable();
			foreach (var where in lstnewWhere)
			{
				baseDto = baseDto.Where(where);
			}
			var queryDto = this.CreateBaseDetailEntityDTO(baseDto);
			var lstDto = queryDto.ToList();
			return lstDto;
		}

		/// <summary>
		/// Base version returns the items unchanged; derived services can narrow the item set.
		/// </summary>
		protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
		{
			return items;
		}

		protected List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
		{
			return this.CreateBaseWhereExpr(dicQueryParams);
		}

		/// <summary>
		/// type picks the base filter ("cls", "brand" or "supply"). The resulting SQL is then paged
		/// by row_number over item_no. total is set to the number of rows actually returned, so
		/// with paging it is at most pageSize, not the overall match count.
		/// </summary>
		public virtual List<ItemDTO> LoadSelectItemsBySQL(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
		{
			var lstDto = new List<ItemDTO>();
			total = 0;
			var strSql = new System.Text.StringBuilder();

			try
			{
				switch (type)
				{
					case "cls":
						strSql = this.GetItemsByClsNoBySQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
						break;
					case "brand":
						strSql = this.GetItemsByBrandNoBySQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
						break;
					case "supply":
						strSql = this.GetItemsBySupplyNoBySQL(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
						break;
					default:
						break;
				}
				//分页处理
				if (pageIndex != null && pageSize != null)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					// row_id is 1-based and BETWEEN is inclusive: pageSize 20, pageIndex 3 yields
					// rows 41 through 60.
					sb.AppendFormat("select t.* from " + "(select row_number() over (order by t0.item_no) as row_id, t0.* from ({0}) as t0) as t where t.row_id between {1} and {2} ", strSql.ToString(), pageSize.Value * (pageIndex.Value - 1) + 1, pageSize.Value * (pageIndex.Value));
					strSql = sb;
				}
				else
				{
					// Without explicit paging the result is capped at the pop_pagesize_set setting
					// (default 200 rows); a value of 0 or less leaves the query uncapped.
					string itemNum = this._sysSetSrv.GetSystemValByVarId("pop_pagesize_set", "200");
					if (Convert.ToInt32(itemNum) > 0)
					{
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.AppendFormat("select t.* from " + "(select row_number() over (order by t0.item_no) as row_id, t0.* from ({0}) as t0) as t where t.row_id between 1 and {1} ", strSql.ToString(), itemNum);
						strSql = sb;
					}
				}

				var lstData = new List<ItemDTO>();
				var lstParams = new List<SqlParameter>();
				// The parameter array is empty because every value is already embedded in the SQL
				// text through EscapeSql.
				lstData = this.Repository.QueryReadUncommitted<ItemDTO>(strSql.ToString(), lstParams.ToArray());
				if (lstData != null && lstData.Count > 0)
				{
					total = lstData.Count;
					lstDto.AddRange(lstData);
				}
			}
			finally
			{
			}
			return lstDto;
		}

		protected virtual System.Text.StringBuilder GetItemsByClsNoBySQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
		{
			var strSql = this.GetItemsByBaseWhereBySQL(stockNo, dicQueryParams, curOperId, curBranchNo);
			// id.Trim() throws on a null id; a blank id adds no class filter. A non-blank id
			// matches as a prefix, so "01" selects classes 01, 0101, 0102 and so on.
			if (!string.IsNullOrEmpty(id.Trim()))
			{
				strSql.AppendFormat(" and i.item_clsno like '{0}%' ", EscapeSql(id.Trim()));
			}
			return strSql;
		}

		protected virtual System.Text.StringBuilder GetItemsByBrandNoBySQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
		{
			var strSql = this.GetItemsByBaseWhereBySQL(stockNo, dicQueryParams, curOperId, curBranchNo);
			if (!string.IsNullOrEmpty(id.Trim()))
			{
				string brand_one_level_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
				// When brand_one_level_6bit is "1" the brand must match the id exactly (no
				// wildcard). Otherwise the id is a prefix of the brand code.
				if ("1".Equals(brand_one_level_6bit))
				{
					strSql.AppendFormat(" and i.item_brand like '{0}' ", EscapeSql(id.Trim()));
				}
				else
				{
					strSql.AppendFormat(" and i.item_brand like '{0}%' ", EscapeSql(id.Trim()));
				}
			}
			return strSql;
		}

		protected virtual System.Text.StringBuilder GetItemsBySupplyNoBySQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
		{
			var strSql = this.GetItemsByBaseWhereBySQL(stockNo, dicQueryParams, curOperId, curBranchNo);
			if (!string.IsNullOrEmpty(id.Trim()))
			{
				// Matches the item's main supplier exactly, since no wildcard is appended.
				strSql.AppendFormat(" and i.main_supcust like '{0}' ", EscapeSql(id.Trim()));
			}
			return strSql;
		}

		/// <summary>
		/// Builds the shared item query. dicQueryParams may supply branchNo, supcust_no, itemNo and
		/// filterItemNoType, and a missing key becomes an empty string. The price join uses the
		/// first four characters of stockNo, e.g. "000101" gives "0001"; a shorter or blank stockNo
		/// is used as is.
		/// </summary>
		protected virtual System.Text.StringBuilder GetItemsByBaseWhereBySQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
		{
			var branchNo = dicQueryParams.ContainsKey("branchNo") ? Convert.ToString(dicQueryParams["branchNo"]) : "";
			var supcustNo = dicQueryParams.ContainsKey("supcust_no") ? Convert.ToString(dicQueryParams["supcust_no"])
				: "";
			var query = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"])
				: "";
			var clsNo = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"])
				: "";

			var breachNo = !string.IsNullOrWhiteSpace(stockNo) && stockNo.Length >= 4 ? stockNo.Substring(0, 4) : stockNo;

			var strSql = new System.Text.StringBuilder();
			strSql.AppendFormat(
				@"
select
    item_no = i.item_no,
    item_name = i.item_name,
    item_subno = i.item_subno,
    item_size = i.item_size,
    item_price = i.price,
    item_sup_flag = i.item_sup_flag,
    item_rem = i.item_rem,
    item_supcust = i.item_supcust,
    item_clsno = i.item_clsno,
    item_brand = i.item_brand,
    unit_no = i.unit_no
from t_bd_item_info as i
left join t_pc_branch_price as p on p.branch_no = '{0}' and p.item_no = i.item_no
where 1=1
", EscapeSql(breachNo));
			// Because AND binds tighter than OR, these three lines read as (combine_sta '0' with
			// item_stock '1') OR combine_sta '1': plain stocked items or items with combine_sta
			// '1'.
			strSql.AppendLine(" and (i.combine_sta = '0' ");
			strSql.AppendLine(" and i.item_stock = '1' ");
			strSql.AppendLine(" OR i.combine_sta='1') ");
            bool useDataGrant = _sysSetSrv.UsePriceDataAuthorization();
			DataRightType grandPrefix;
			string grantData;
			// The grant check runs even when price data authorization is off, but its result is
			// used only inside the useDataGrant branch.
			bool hasDataGrant = this.CheckDataGrant(curOperId, out grandPrefix, out grantData);
			if (useDataGrant)
			{
				if (hasDataGrant)
				{
					if (grandPrefix == DataRightType.按品牌权限)
					{
						var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
						if (brand_one_level_6bit == "1")
						{
							// grantData is already a comma-separated list of quoted, escaped codes
							// built by CheckDataGrant.
							strSql.AppendFormat(" AND (i.item_brand IN({0})) ", grantData);
						}
						else
						{
							// A grant code matches on the first one or two brand characters, e.g.
							// grant 'A1' admits brand "A123" and grant 'B' admits "B9".
							strSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", grantData);
						}
					}
					else if (grandPrefix == DataRightType.按小类权限)
					{
						// Same one- or two-character prefix match as the brand rule, applied to
						// the item class code.
						strSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", grantData);
					}
				}
				else
				{
					// With authorization on and no data rights at all, this always-false condition
					// makes the query return no rows.
					strSql.Append(" AND 1=2 ");
				}
			}
			var filterText = !string.IsNullOrEmpty(query) && !string.IsNullOrWhiteSpace(query.Trim()) ? query.Trim() : "";
			if (!string.IsNullOrWhiteSpace(filterText))
			{
				// The search text is matched anywhere in item number, sub-number, supplier item
				// code, remark, name or any of the item's barcodes.
				strSql.AppendFormat(@"
and ( i.item_no like '%{0}%' or i.item_subno like '%{0}%' or i.item_supcust like '%{0}%' or i.item_rem like '%{0}%' or exists(select top 1 1 from t_bd_item_barcode as ib where ib.item_no = i.item_no and ib.item_barcode like '%{0}%') or i.item_name like '%{0}%' )
            ", EscapeSql(filterText));
			}
			if (!string.IsNullOrEmpty(clsNo))
			{
				// filterItemNoType excludes items whose combine_sta equals the given value.
				strSql.AppendFormat(" and i.combine_sta != '{0}' ", EscapeSql(clsNo));
			}
			// The branch price's sale_flag overrides the item's own when present; items with sale
			// flag '2' or '3' are left out.
			strSql.AppendLine(" and ( '2' != isnull(p.sale_flag, i.sale_flag) and '3' != isnull(p.sale_flag, i.sale_flag) ) ");
            //排除供应商管理商品
            strSql.AppendFormat(@" and ( p.supcust_no is null or p.supcust_no != '{0}' ) ",EscapeSql(supcustNo));
            //排除自采商品并排除当前机构已经存在自采商品
            strSql.AppendFormat(@" and not exists( select top 1 1 from t_bd_item_self as it where it.item_no = i.item_no and it.status = '1' and it.branch_no = '{0}' ) ",EscapeSql(branchNo));
			return strSql;
		}

		/// <summary>
		/// Returns false only when the operator has no data rights. If any right is 不使用权限, it
		/// returns true with type 不使用权限 and empty grantData, so the caller adds no filter.
		/// Otherwise later brand or class entries overwrite earlier ones, and entries with an empty
		/// typeList leave type unchanged.
		/// </summary>
		protected virtual bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
		{
			type = DataRightType.不使用权限;
			grantData = string.Empty;
			var list1 = _grantSrv.GetDataRights(operId);
			if (!list1.Any()) return false;
			if (!list1.Any(e => e.dataRightType == DataRightType.不使用权限))
			{
				foreach (var item in list1)
				{
					if (item.dataRightType == DataRightType.按品牌权限)
					{
						if (item.typeList.Count > 0)
						{
							type = DataRightType.按品牌权限;
							// Each code is escaped and quoted, e.g. A1 and B2 become 'A1','B2',
							// ready for an IN list.
							var gd = item.typeList.Select(e => string.Format("'{0}'", EscapeSql(e))).ToList();
							grantData = string.Join(",", gd);
						}
					}
					if (item.dataRightType == DataRightType.按小类权限)
					{
						if (item.typeList.Count > 0)
						{
							type = DataRightType.按小类权限;
							var gd = item.typeList.Select(e => string.Format("'{0}'", EscapeSql(e))).ToList();
							grantData = string.Join(",", gd);
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns 0 on failure (msg explains) and 1 when one supplier is resolved into supDTO.
		/// When several remain and none matches id exactly, it returns their count with supDTO
		/// empty. A null id throws on Trim.
		/// </summary>
		public int QuerySupplyById(string id, string currentBranchNo, out SupplyDTO supDTO, ref string msg, Dictionary<string, string> conditions)
		{
			supDTO = null;
			if (string.IsNullOrEmpty(id.Trim())) return 0;
			var sups = this._supSrv.GetSuppliesLike(id);
			if (sups == null || sups.Count == 0)
			{
				msg = string.Format("供应商【{0}】不存在！", id);
				return 0;
			}
			var blShowSupName = branchIsSupVisible(currentBranchNo);
			var operId = conditions.ContainsKey("OperId") ? SIConverter.TryStr(conditions["OperId"]) : "";
			// Operator "1001" and an empty operator skip the branch filter. Other operators see,
			// for league branches with trade type "1", suppliers granted to the current branch.
			// Other league branches see the header's suppliers only when branchIsSupVisible allows
			// it, and otherwise none. Non-league branches see suppliers granted to "0000".
			if (operId != "" && operId != "1001")
			{
				var tradeType = conditions.ContainsKey("TradeType") ? SIConverter.TryStr(conditions["TradeType"]) : "0";
				var isBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(SIConverter.TryStr(conditions["IsBranchLeague"],"false")) : false;
				var BranchHeader = conditions.ContainsKey("BranchHeader") ? SIConverter.TryStr(conditions["BranchHeader"]) : "0000";
				if (isBranchLeague)
				{
					if (tradeType == "1")
						sups = sups.Where(e => e.branch_grant == currentBranchNo).ToList();
					else
					{
						if (blShowSupName)
							sups = sups.Where(e => e.branch_grant == BranchHeader).ToList();
						else
							sups = new List<t_bd_supcust_info>();
					}
				}
				else
					//原有逻辑
					sups = sups.Where(e => e.branch_grant == "0000").ToList();
			}
			// Joint-venture and frozen suppliers are removed before a single match is chosen.
			var available = sups.Where(e => _supSrv.CheckIsJointVenture(e) == false && _supSrv.CheckIsFrozenBussiness(e) == false).ToList();
			if (available.Count == 0)
			{
				msg = "没有符合条件的供应商！";
				return 0;
			}
			supDTO = new SupplyDTO();
			if (available.Count == 1)
			{
				var sup = available.First();
				if (_supSrv.CheckIsFrozenBussiness(sup))
				{
					msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
					return 0;
				}
				if (_supSrv.CheckIsJointVenture(sup))
				{
					msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", sup.supcust_no);
					return 0;
				}
				supDTO.id = sup.supcust_no;
				supDTO.name = sup.sup_name;
				supDTO.pay_flag = sup.pay_flag;
				supDTO.check_out_flag = sup.check_out_flag;
				supDTO.check_out_date = sup.check_out_date;
				supDTO.check_out_day = sup.check_out_day;
				this.DealRelativeSupplyInfo(sup, supDTO);
				return 1;
			}
			// With several candidates an exact supplier-number match wins over the fuzzy matches.
			var sInfo = available.FirstOrDefault(p => p.supcust_no == id);
			if (sInfo != null)
			{
				supDTO.id = sInfo.supcust_no;
				supDTO.name = sInfo.sup_name;
				supDTO.pay_flag = sInfo.pay_flag;
				supDTO.check_out_flag = sInfo.check_out_flag;
				supDTO.check_out_date = sInfo.check_out_date;
				supDTO.check_out_day = sInfo.check_out_day;
				this.DealRelativeSupplyInfo(sInfo, supDTO);
				return 1;
			}
			return available.Count;
		}

		/// <summary>
		/// Copies the supplier's operator only when that operator is not blocked. It also copies
		/// sale_way and fills sale_way_name from the distribution-mode codes, comparing trimmed
		/// code_id to sale_way.
		/// </summary>
		private void DealRelativeSupplyInfo(EVMETOR.ESHOP5.Entity.t_bd_supcust_info sup, SupplyDTO supDTO)
		{
			//经营人
			if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
			{
				//查找采购员，联营类型已排除
				var oper = this._operSrv.GetOperator(sup.oper_id);
				if (!this._operSrv.CheckIsBlockUp(oper))
				{
					supDTO.oper_id = oper.oper_id;
					supDTO.oper_name = oper.oper_name;
				}
			}
			//销售方式
			if (!string.IsNullOrEmpty(sup.sale_way))
			{
				supDTO.sale_way = sup.sale_way;
				//供应商配送方式
				var saleWayList = _bcSrv.GetSupplyDistModes();
				var saleWayInfo = saleWayList.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
				if (saleWayInfo != null)
				{
					supDTO.sale_way_name = saleWayInfo.code_name;
				}
			}
			return;
		}


		#region 自采申请
		/// <summary>
		/// Expects "master" and "detail" tokens in data. Any exception, including a failed supplier
		/// or item check that reports through error, ends in a null return with error set. On
		/// success the sheet is reloaded by its generated sp_no.
		/// </summary>
		public virtual SelfpurchaseAppDTO Insert(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName,
			ref string error)
		{
			if (data == null) throw new ArgumentNullException("data");

			try
			{
				var masterDto = data["master"].ToObject<SelfpurchaseAppDTO>();
				var detailDtos = data["detail"].ToObject<List<SelfpurchaseAppDetailDTO>>();
				var masterEntity = this.CreateEntity(masterDto, operId);
				var detailEntities = this.CreateDetails(masterDto, detailDtos, operId);
				using (var tran = this.Repository.Database.BeginTransaction())
				{
					//保存前准备工作主要包括设置默认值等
					this.BeforeInsert(masterEntity, detailEntities, operId, operName, branchNo, branchName);
					//验证
					if (!this.ValidateBeforeInsert(masterEntity, detailEntities, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return null;
					}
					//前置工作完成后，开始保存到数据库
					if (detailEntities != null && detailEntities.Count > 0)
					{
						// Details are added and saved before the master, both inside the same
						// transaction, so a failure at either Save leaves neither committed.
						this.Repository.Add(detailEntities);
						this.Repository.Save();
					}
					this.Repository.Add(masterEntity);
					this.Repository.Save();
					// An exception before Commit leaves the transaction uncommitted, and disposing
					// it at the end of the using block rolls it back.
					tran.Commit();
				}
				masterDto = GetMasterDTO(masterEntity.sp_no);
				return masterDto;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return null;
			}
		}
		/// <summary>
		/// sp_no copied here is replaced by BeforeInsert with a newly issued number.
		/// </summary>
		protected t_bd_selfpurchase_master CreateEntity(SelfpurchaseAppDTO dto, string operId)
		{
			var entity = new t_bd_selfpurchase_master
			{
				sp_no = dto.sp_no,
				sp_memo = dto.sp_memo,
				supcust_no = dto.supcust_no,
				approve_flag = dto.approve_flag,
				branch_no = dto.branch_no,
				confirm_id = dto.confirm_id,
				confirm_date = dto.confirm_date,
				oper_id = operId,
				oper_date = DateTime.Now
			};
			return entity;
		}
		protected List<t_bd_selfpurchase_detail> CreateDetails(SelfpurchaseAppDTO mstDto, List<SelfpurchaseAppDetailDTO> details, string operId)
		{
			var lstEntity = new List<t_bd_selfpurchase_detail>();
			// Details take sp_no from the master DTO. BeforeInsert and BeforeModify later
			// overwrite it with the master entity's number.
			foreach (var dtlDto in details)
			{
				lstEntity.Add(new t_bd_selfpurchase_detail
				{
					sp_no = mstDto.sp_no,
					item_no = dtlDto.item_no,
					sup_rate = dtlDto.sup_rate
				});
			}
			return lstEntity;
		}
		protected void BeforeInsert(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName)
		{
			// Draws a new sheet number with prefix "SP" for the branch, so any number sent by the
			// client is discarded.
			master.sp_no = this._sheetNoSrv.GetSheetNo("SP", branchNo);
			master.oper_id = operId;
			master.oper_date = DateTime.Now;
			//这里可以根据业务需要参数赋值
			foreach (var d in details)
			{
				d.sp_no = master.sp_no;
				// A missing supply rate defaults to 0.00.
				d.sup_rate = !d.sup_rate.HasValue ? 0.00M : d.sup_rate;
			}
		}
		protected bool ValidateBeforeInsert(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo,
			string branchName, ref string message)
		{
			//供应商编号验证
			if (!this.IsExistsSupcust(master.supcust_no, operId, branchNo, ref message)) return false;
			//验证明细内容
			if (!this.ValidateBeforeDetails(details, ref message))
				return false;
			return true;
		}
		/// <summary>
		/// Stops at the first failing detail. An item must exist, must have combine_sta "0" or "1",
		/// and must keep stock unless combine_sta is "1". For example, combine_sta "0" with
		/// item_stock "0" is rejected.
		/// </summary>
		private bool ValidateBeforeDetails(List<t_bd_selfpurchase_detail> details, ref string message)
		{
			//验证商品
			foreach (var detail in details)
			{
				//商品验证
				if (!_item.IsExisits(detail.item_no))
				{
					message = string.Format("商品[{0}]不存在或已停止使用!", detail.item_no);
					return false;
				}
				var item = _item.GetItemInfoById(detail.item_no);
				if (item.combine_sta != "0" && item.combine_sta != "1")
				{
					//没必要验证，控件已经过滤了
					message = string.Format("商品[{0}]为捆绑/组合商品，不能转换为自采商品!", detail.item_no);
					return false;
				}
				if (item.item_stock != "1" && item.combine_sta != "1")
				{
					message = string.Format("商品[{0}]为不管库存商品，不能转换为自采商品!", detail.item_no);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Rejects a blank or unknown supplier. Operator "1001" skips the branch check, and every
		/// other operator needs a supplier whose branch_grant equals branchNo. A null supplyNo
		/// throws on Trim.
		/// </summary>
		private bool IsExistsSupcust(string supplyNo, string operId, string branchNo, ref string msg)
		{
			if (string.IsNullOrEmpty(supplyNo.Trim()))
			{
				msg = "供应商编号为空!";
				return false;
			}
			var info = this._supSrv.GetSupply(supplyNo.Trim());
			if (info == null)
			{
				msg = string.Format("供应商[{0}]不存在!", supplyNo.Trim());
				return false;
			}
			if (operId != "1001")
			{
				if (info.branch_grant != branchNo)
				{
					msg = string.Format("供应商[{0}]不属于当前机构，不能进行自采操作!", supplyNo.Trim());
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Unlike BeforeInsert it keeps the existing sp_no and only restamps the operator and date.
		/// </summary>
		protected void BeforeModify(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName)
		{
			master.oper_date = DateTime.Now;
			master.oper_id = operId;
			//这里可以根据业务需要参数赋值
			foreach (var d in details)
			{
				d.sp_no = master.sp_no;
				d.sup_rate = !d.sup_rate.HasValue ? 0.00M : d.sup_rate;
			}
		}

		protected bool ValidateBeforeModify(t_bd_selfpurchase_master master, List<t_bd_selfpurchase_detail> details, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			//供应商编号验证
			if (!this.IsExistsSupcust(master.supcust_no, operId, branchNo, ref message)) return false;
			//验证明细内容
			if (!this.ValidateBeforeDetails(details, ref message))
				return false;
			return true;
		}

		/// <summary>
		/// Expects data["master"] as a list of sheets. A sheet with approve_flag "1" makes
		/// validation throw; the catch returns false with that message in error, and nothing is
		/// deleted.
		/// </summary>
		public virtual bool Delete(Dictionary<string, JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			if (data == null) throw new ArgumentNullException("data");

			try
			{
				var masters = data["master"].ToObject<List<SelfpurchaseAppDTO>>();
				var masterEntities = this.CreateEntityForDelete(masters);

				using (var tran = this.Repository.Database.BeginTransaction())
				{
					//验证
					if (!this.ValidateBeforeDelete(masters, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return false;
					}
					//前置工作完成后，开始保存到数据库
					foreach (var master in masterEntities)
					{
						// Detail rows go before the master row of each sheet, and all sheets share
						// one transaction.
						var sqlDel = this.GetDeleteDetailSql(master.sp_no);
						this.Repository.Database.ExecuteSqlCommand(sqlDel);
						var sqlMaster = this.GetDeleteMasterSql(master.sp_no);
						this.Repository.Database.ExecuteSqlCommand(sqlMaster);
					}
					tran.Commit();
				}
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}
		protected string GetDeleteDetailSql(string sheetNo)
		{
			var table = typeof(t_bd_selfpurchase_detail).Name;
			var sql = string.Format("DELETE FROM {0} WHERE sp_no='{1}'", table, EscapeSql(sheetNo));
			return sql;
		}
		protected virtual string GetDeleteMasterSql(string sheetNo)
		{
			var table = typeof(t_bd_selfpurchase_master).Name;
			var sql = string.Format("DELETE FROM {0} WHERE sp_no='{1}'", table, EscapeSql(sheetNo));
			return sql;
		}
		protected List<t_bd_selfpurchase_master> CreateEntityForDelete(List<SelfpurchaseAppDTO> dtos)
		{
			var lstEntity = new List<t_bd_selfpurchase_master>();
			foreach (var dto in dtos)
			{
				lstEntity.Add(new t_bd_selfpurchase_master
				{
					sp_no = dto.sp_no
				});
			}
			return lstEntity;
		}
		/// <summary>
		/// Prefers the stored approve_flag over the client's, falling back to the DTO only when no
		/// row exists. It throws instead of setting message, and Delete's catch reports the text.
		/// </summary>
		protected bool ValidateBeforeDelete(List<SelfpurchaseAppDTO> masters, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			//任何验证没有通过，直接抛出异常
			foreach (var m in masters)
			{
				var spNo = m.sp_no;
				var stored = this.Repository.Set<t_bd_selfpurchase_master>().FirstOrDefault(e => e.sp_no == spNo);
				var approveFlag = stored != null ? stored.approve_flag : m.approve_flag;
				if (approveFlag == "1")
				{
					throw new Exception("状态为[同意]的申请不能删除！");
				}
			}
			return true;
		}
		/// <summary>
		/// approve true sets approve_flag "1" and false sets "2", with the current operator and
		/// time as confirmer.
		/// </summary>
		protected List<t_bd_selfpurchase_master> CreateEntityForApprove(List<SelfpurchaseAppDTO> dtos, string operId, bool approve)
		{
			var lstEntity = new List<t_bd_selfpurchase_master>();
			foreach (var dto in dtos)
			{
				lstEntity.Add(new t_bd_selfpurchase_master
				{
					sp_no = dto.sp_no,
					confirm_id = operId,
					confirm_date = DateTime.Now,
					approve_flag = approve ? "1" : "2",
					branch_no = dto.branch_no,
					supcust_no=dto.supcust_no
				});
			}
			return lstEntity;
		}
		/// <summary>
		/// Same rules as ValidateBeforeDetails, but each message also names the sheet the detail
		/// belongs to.
		/// </summary>
		private bool ValidateBeforeDetailsForApprove(List<t_bd_selfpurchase_detail> details, ref string message)
		{
			//验证商品
			foreach (var detail in details)
			{
				//商品验证
				if (!_item.IsExisits(detail.item_no))
				{
					message = string.Format("申请{0}的明细商品[{1}]不存在或已停止使用!",detail.sp_no, detail.item_no);
					return false;
				}
				var item = _item.GetItemInfoById(detail.item_no);
				if (item.combine_sta != "0" && item.combine_sta != "1")
				{
					//没必要验证，控件已经过滤了
					message = string.Format("申请{0}的明细商品[{1}]为捆绑/组合商品，不能转换为自采商品!",detail.sp_no, detail.item_no);
					return false;
				}
				if (item.item_stock != "1" && item.combine_sta != "1")
				{
					message = string.Format("申请{0}的明细商品[{1}]为不管库存商品，不能转换为自采商品!",detail.sp_no, detail.item_no);
					return false;
				}
			}
			return true;
		}
		//审核
		protected virtual string GetApproveMasterSql(t_bd_selfpurchase_master master)
		{
			// confirm_id is passed as @oper_id, so the confirming operator set by
			// CreateEntityForApprove reaches the stored procedure.
			var sql = new System.Text.StringBuilder();
			sql.AppendFormat(@"
				Exec pr_Approve_SelfpurchaseItem @sp_no = '{0}',@oper_id = '{1}';
			", EscapeSql(master.sp_no), EscapeSql(master.confirm_id));
			return sql.ToString();
		}
		//修改机构库存的供应商及供货率
		protected virtual string GetApproveMasterSqlStock(t_bd_selfpurchase_master master)
		{
			var sql = new System.Text.StringBuilder();
			// Updates stock rows of every branch whose first four characters equal the sheet's
			// branch_no, e.g. "0001" also matches "000101". All listed items receive the sheet's
			// supplier and the sup_rate of a single detail row chosen by top 1.
			sql.AppendFormat(@"update t_im_branch_stock set supcust_no='{0}',sup_rate=(select top 1 sup_rate from t_bd_selfpurchase_detail where sp_no='{2}')
where substring(branch_no,1,4)='{1}' and item_no in (select item_no from t_bd_selfpurchase_detail where sp_no = '{2}')", EscapeSql(master.supcust_no),EscapeSql(master.branch_no), EscapeSql(master.sp_no));
			return sql.ToString();
		}
		#endregion
	}
}
