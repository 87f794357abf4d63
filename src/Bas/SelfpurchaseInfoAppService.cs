/*
 * Backs the self-purchase screen for a branch. LoadData pages and sorts that branch's price rows.
 * QuerySupplyById narrows a typed supplier code to one usable supplier for the operator and
 * branch. Update points the chosen items at a supplier, and Recover points them back at each
 * item's main supplier. Once data is non-null, both writers parse a details list from JSON,
 * validate inside one database transaction, run one parameterised SQL batch per item and commit
 * only after every item succeeds; any exception is caught and its message returned through error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
	/// <summary>
	/// 自采品服务层
	/// </summary>
	public partial class SelfpurchaseInfoAppService : BaseAppService
	{
		private EVMETOR.ESHOP5.Domain.Pur.Contract.ISupplyService _supSrv;
		private EVMETOR.ESHOP5.Domain.Common.Contract.ISheetNoService _sheetNoSrv;
		private ISysSettingService _sysSetSrv;
		private EVMETOR.ESHOP5.Domain.Admin.Contract.IOperGrantService _operGrant;
		/// <summary>
		/// Read once, when the service is constructed; a later change to the setting is not seen by
		/// an existing instance.
		/// </summary>
		private int _queryDayRange;
		private IOperService _operSrv;
		private IBaseCodeService _bcSrv;

		#region init
		/// <summary>
		/// Each instance creates its own domain services, and the settings service is called right
		/// away for the day range.
		/// </summary>
		public SelfpurchaseInfoAppService()
		{
			_sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
			_operGrant = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperGrantService();
			_sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
			_queryDayRange = _sysSetSrv.ReportQueryDayRange();
			_supSrv = new EVMETOR.ESHOP5.Domain.Pur.Implement.SupplyService();
			_operSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.OperService();
			_bcSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.BaseCodeService();
		}
		#endregion
		public int QueryDayRange
		{
			get
			{
				return _queryDayRange;
			}
		}

		#region IBaseService Members

		/// <summary>
		/// Takes the t_pc_branch_price rows of the requested branch, maps them with
		/// CreateBaseEntityDTO and applies each caller filter. It then sorts by the caller's key,
		/// or by supplier then item. Paging is 1-based and applies only when both pageIndex and
		/// pageSize are given: pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
		/// </summary>
		public List<SelfpurchaseInfoDTO> LoadData(Dictionary<string, Newtonsoft.Json.Linq.JToken> data, List<Expression<Func<SelfpurchaseInfoDTO, bool>>> whereExpressions, int? pageIndex, int? pageSize, Expression<Func<SelfpurchaseInfoDTO, object>> orderBy, bool? asc, out int total)
		{
			// A null token gives an empty branch number, which is still used as the filter value.
			var branchNo = data["branchNo"] != null ? data["branchNo"].ToObject<string>() : "";
            string operId = data["OperId"] != null ? data["OperId"].ToObject<string>() : "";
            var entityset = Repository.Set<t_pc_branch_price>().AsQueryable().Where(e => e.branch_no == branchNo);
			var dtoSet = CreateBaseEntityDTO(entityset);
			var dto = CreateEntityDTO(dtoSet, whereExpressions);
			// Counted after filtering but before ordering and paging, so total is the size of the
			// full filtered set, not of one page.
			total = dto.Count();
			Expression<Func<SelfpurchaseInfoDTO, object>> order = CreateDefaultOrderByExpression();
			var ascSort = IsAscOrderBy();
			if (orderBy != null) order = orderBy;
			if (asc != null) ascSort = asc.Value;
			if (pageIndex != null && pageSize != null)
			{
				var lst = (ascSort ? dto.OrderBy(order).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value) : dto.OrderByDescending(order).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value)).ToList();
				return lst;
			}
			else
			{
				var lst = (ascSort ? dto.OrderBy(order) : dto.OrderByDescending(order)).ToList();
				return lst;
			}
		}
		/// <summary>
		/// Used only when the caller passes no asc; subclasses may override it.
		/// </summary>
		protected virtual bool IsAscOrderBy()
		{
			return true;
		}

		/// <summary>
		/// Builds t =&gt; new { supcust_no = t.supcust_no, item_no = t.item_no } by hand, so the
		/// default order is supplier then item.
		/// </summary>
		protected Expression<Func<SelfpurchaseInfoDTO, object>> CreateDefaultOrderByExpression()
		{
			Expression<Func<SelfpurchaseInfoDTO, object>> resultExpression;
			ParameterExpression paramExpression = Expression.Parameter(typeof(SelfpurchaseInfoDTO), "t");

			// A throwaway anonymous instance supplies the type, so its two-string constructor and
			// its getters can be fetched by reflection.
			var keyType = new { supcust_no = default(string), item_no = default(string) }.GetType();
			var constructor = keyType.GetConstructor(new Type[] { typeof(string), typeof(string) });
			var expInfos = new Expression[]{
                                  Expression.Property( paramExpression, typeof(SelfpurchaseInfoDTO).GetMethod("get_supcust_no") ),
                                  Expression.Property( paramExpression, typeof(SelfpurchaseInfoDTO).GetMethod("get_item_no") ),
            };
			var reInfos = new MethodInfo[] { 
                                  keyType.GetMethod("get_supcust_no"),
                                  keyType.GetMethod("get_item_no"), 
            };

			// Passing the getters as members ties each constructor argument to a named property,
			// which lets a LINQ provider translate the key.
			NewExpression newExp = Expression.New(constructor, expInfos, reInfos);

			resultExpression = Expression.Lambda<Func<SelfpurchaseInfoDTO, object>>(newExp, paramExpression);
			return resultExpression;
		}

		/// <summary>
		/// Chains each expression with Where, so the filters combine with AND, and an empty list
		/// leaves the set as it is. Nothing is executed here.
		/// </summary>
		protected IQueryable<SelfpurchaseInfoDTO> CreateEntityDTO(IQueryable<SelfpurchaseInfoDTO> baseDto, List<Expression<Func<SelfpurchaseInfoDTO, bool>>> exps)
		{
			var queryable = baseDto;
			foreach (var exp in exps)
			{
				queryable = queryable.Where(exp);
			}
			return queryable;
		}
		#endregion

		/// <summary>
		/// 根据供应商编号查找供应商记录
		/// </summary>
		/// <param name="id"></param>
		/// <param name="currentBranchNo"></param>
		/// <returns>返回值为0，说明供应商不存在，1说明已存在单个供应商（已到supDTO中查，不到消息中查）,大于1说消息中有多个供应商</returns>
		public int QuerySupplyById(string id, string currentBranchNo, out EVMETOR.ESHOP5.Application.Common.SupplyDTO supDTO, ref string msg, Dictionary<string, string> conditions)
		{
			supDTO = null;
			// An id of only spaces also returns 0, and msg is left unchanged.
			if (string.IsNullOrEmpty(id.Trim()))
			{
				return 0;
			}
			List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> lstSups = _supSrv.GetSuppliesLike(id);
			if (lstSups == null || lstSups.Count == 0)
			{
				msg = string.Format("供应商【{0}】不存在！", id);
				supDTO = null;
				return 0;
			}
			else
			{
				bool isSupVisible = branchIsSupVisible(currentBranchNo);
                string operId = conditions.ContainsKey("OperId") ? conditions["OperId"].TryStr() : "";
                // For a restricted operator, candidates are narrowed by branch_grant. A league
                // branch with TradeType "1" keeps suppliers granted to the current branch. Another
                // league branch keeps those granted to BranchHeader if branchIsSupVisible allows
                // it, or else none. A non-league branch keeps only those granted to "0000". A
                // missing or empty OperId skips this step.
                if (operId != "" && operId != "1001")  //非总经理用户，需进行数据权限限制
                {
                    string tradeType = conditions.ContainsKey("TradeType") ? conditions["TradeType"].TryStr() : "0";
                    // bool.Parse throws FormatException for any text other than true or false; the
                    // catch is case-insensitive, so the exception leaves this method.
                    bool isBranchLeague = conditions.ContainsKey("IsBranchLeague") ? bool.Parse(conditions["IsBranchLeague"].TryStr("false"))  : false;
                    string BranchHeader = conditions.ContainsKey("BranchHeader") ? conditions["BranchHeader"].TryStr() : "0000";
                    if (isBranchLeague)
                    {
                        if (tradeType == "1")
                        {
                            lstSups = lstSups.Where(e => e.branch_grant == currentBranchNo).ToList();
                        }
                        else
                        {
                            if (isSupVisible)
                            {
                                lstSups = lstSups.Where(e => e.branch_grant == BranchHeader).ToList();
                            }
                            else
                            {
                                lstSups = new List<t_bd_supcust_info>();
                            }
                        }

                    }
                    else
                    {
                        lstSups = lstSups.Where(e => e.branch_grant == "0000").ToList();
                    }
                }

                // Joint-venture and frozen suppliers are dropped before the count decides which
                // result is returned.
                List<EVMETOR.ESHOP5.Entity.t_bd_supcust_info> supList = lstSups.Where(e => !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e)).ToList();
				if (supList.Count == 0)
				{
					msg = "没有符合条件的供应商！";
					supDTO = null;
					return 0;
				}
				else
				{
					supDTO = new EVMETOR.ESHOP5.Application.Common.SupplyDTO();
					// From here supDTO is a non-null object even on the paths that return 0 or a
					// count above 1, where its fields stay unset.
					if (supList.Count == 1)
					{
						EVMETOR.ESHOP5.Entity.t_bd_supcust_info sup = supList.First();
						if (_supSrv.CheckIsFrozenBussiness(sup))
						{
							msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", sup.supcust_no);
							return 0;
						}
						else if (_supSrv.CheckIsJointVenture(sup))
						{
							msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", sup.supcust_no);
							return 0;
						}
						else
						{
							supDTO.id = sup.supcust_no;
							supDTO.name = sup.sup_name;
							supDTO.pay_flag = sup.pay_flag;
							supDTO.check_out_flag = sup.check_out_flag;
							supDTO.check_out_date = sup.check_out_date;
							supDTO.check_out_day = sup.check_out_day;
							DealRelativeSupplyInfo(sup, supDTO);
							return 1;
						}
					}
					else
					{
						// With several candidates, an exact supplier number wins. For example, if
						// 01 and 010 remain and id is 01, the method returns 1 with 01; if id
						// equals neither, it returns 2 and msg is left unchanged.
						var supDTO1 = supList.FirstOrDefault(p => p.supcust_no == id);
						if (supDTO1 != null)
						{
							supDTO.id = supDTO1.supcust_no;
							supDTO.name = supDTO1.sup_name;
							supDTO.pay_flag = supDTO1.pay_flag;
							supDTO.check_out_flag = supDTO1.check_out_flag;
							supDTO.check_out_date = supDTO1.check_out_date;
							supDTO.check_out_day = supDTO1.check_out_day;
							DealRelativeSupplyInfo(supDTO1, supDTO);
							return 1;
						}
						else
							return supList.Count;
					}
				}
			}
		}

		/// <summary>
		/// The supplier's operator is copied only when oper_id is non-blank and CheckIsBlockUp
		/// reports false for that operator. sale_way is copied whenever it is non-empty. Its name
		/// is found by comparing trimmed code_id values with the untrimmed sale_way, so a sale_way
		/// with surrounding spaces gets no name.
		/// </summary>
		private void DealRelativeSupplyInfo(EVMETOR.ESHOP5.Entity.t_bd_supcust_info sup, EVMETOR.ESHOP5.Application.Common.SupplyDTO supDTO)
		{
			if (sup.oper_id != null && !string.IsNullOrEmpty(sup.oper_id.Trim()))
			{
				var oper = _operSrv.GetOperator(sup.oper_id);
				if (!_operSrv.CheckIsBlockUp(oper))
				{
					supDTO.oper_id = oper.oper_id;
					supDTO.oper_name = oper.oper_name;
				}
			}
			if (!string.IsNullOrEmpty(sup.sale_way))
			{
				supDTO.sale_way = sup.sale_way;
				var dists = _bcSrv.GetSupplyDistModes();
				var distItem = dists.FirstOrDefault(e => e.code_id.Trim() == sup.sale_way);
				if (distItem != null)
				{
					supDTO.sale_way_name = distItem.code_name;
				}
			}
		}

		/// <summary>
		/// Returns true for an empty branch number or "0000" without a lookup. Any other branch
		/// number is true only if a t_bd_branch_info row for it has isSupVisible "1". A null branch
		/// number is not equal to "", so it goes through the lookup.
		/// </summary>
		public bool branchIsSupVisible(string currentBranchNo)
		{
            bool s = true;
            if (currentBranchNo != "" && currentBranchNo != "0000")
            {
                int bb = Repository.t_bd_branch_info.Where(e => e.isSupVisible == "1" && e.branch_no == currentBranchNo).ToList().Count();
                if (!(bb > 0))
                {
                    s = false;
                }
            }
            return s;
		}

		/// <summary>
		/// 自采
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool Update(Dictionary<string, Newtonsoft.Json.Linq.JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			// Every detail is stamped with supcust_no before the transaction opens. The batch gets
			// @p0 branch, @p1 supplier and @p2 item. A failed validation rolls back and returns
			// false with error set. If a statement throws, the using block disposes the
			// uncommitted transaction, so none of the item updates are kept.
			if (data == null) throw new ArgumentNullException("data");
			try
			{
				string supcust_no = data["supcust_no"].ToObject<string>();
				var details = data["details"].ToObject<List<SelfpurchaseInfoDTO>>();
				List<SelfpurchaseInfoDTO> details2 = CreateEntityForUpdate(details, supcust_no);
				using (var tran = Repository.Database.BeginTransaction())
				{
					if (!ValidateBeforeUpdate(details2, supcust_no, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return false;
					}
					string strSql;
					foreach (var detail in details2)
					{
						strSql = GetUpdateSelfpurSql(detail, branchNo);
						Repository.Database.ExecuteSqlCommand(strSql, branchNo, detail.supcust_no, detail.item_no);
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

		/// <summary>
		/// The list holds the caller's own DTO instances, so setting supcust_no here also changes
		/// the items in dtos.
		/// </summary>
		protected List<SelfpurchaseInfoDTO> CreateEntityForUpdate(List<SelfpurchaseInfoDTO> dtos, string supcust_no)
		{
			List<SelfpurchaseInfoDTO> lst = new List<SelfpurchaseInfoDTO>();
			dtos.ForEach(v =>
			{
				SelfpurchaseInfoDTO dto2 = new SelfpurchaseInfoDTO();
				dto2 = v;
				dto2.supcust_no = supcust_no;
				lst.Add(dto2);
			});
			return lst;
		}

		/// <summary>
		/// Passes exactly when IsExistsSupcust accepts the supplier; otherwise message holds that
		/// method's reason.
		/// </summary>
		protected bool ValidateBeforeUpdate(List<SelfpurchaseInfoDTO> masters, string supcust_no, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			if (!IsExistsSupcust(supcust_no, operId, branchNo, ref message))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 判断供应商是否存在
		/// </summary>
		/// <param name="supplyNo"></param>
		/// <param name="msg"></param>
		/// <returns></returns>
		private bool IsExistsSupcust(string supplyNo, string operId, string branchNo, ref string msg)
		{
            // The number is trimmed before the lookup. Operator 1001 may use any existing
            // supplier, while any other operator needs the supplier's branch_grant to equal
            // branchNo exactly.
            if (string.IsNullOrEmpty(supplyNo.Trim()))
			{
				msg = "供应商编号为空!";
				return false;
			}
            var sup = _supSrv.GetSupply(supplyNo.Trim());
			

            if (sup == null)
			{
				msg = string.Format("供应商[{0}]不存在!", supplyNo.Trim());
				return false;
			}
            else
            {
                if (operId != "1001")
                {
                    if (sup.branch_grant != branchNo)
                    {
                        msg = string.Format("供应商[{0}]不属于当前机构，不能进行自采操作!", supplyNo.Trim());
                        return false;
                    }
                }
            }
			return true;
		}

		protected virtual string GetUpdateSelfpurSql(SelfpurchaseInfoDTO dto, string branchNo)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(@"
				declare @sup_rate numeric(16,4);
				select @sup_rate = 0.00;
				select @sup_rate = s.discount from t_bd_supcust_info as s where s.supcust_flag = 'S' and s.supcust_no = @p1;

				update b set
					b.supcust_no = @p1, b.sup_rate = @sup_rate
				from (select branch_no from t_bd_branch_info where (branch_header = @p0 or branch_no = @p0)) as a
				inner join t_pc_branch_price as b on b.branch_no = a.branch_no
				where b.item_no = @p2;

                update t_im_branch_stock set supcust_no=@p1,sup_rate=@sup_rate where item_no=@p2 and branch_no like @p0 + '%'
			");

			return sb.ToString();
		}
		#region 恢复商品默认供应商
		public bool Recover(Dictionary<string, Newtonsoft.Json.Linq.JToken> data, string operId, string operName, string branchNo, string branchName, ref string error)
		{
			if (data == null) throw new ArgumentNullException("data");
			try
			{
				var details = data["details"].ToObject<List<SelfpurchaseInfoDTO>>();
				List<SelfpurchaseInfoDTO> details2 = CreateEntityForRecover(details);
				using (var tran = Repository.Database.BeginTransaction())
				{
					if (!ValidateBeforeRecover(details2, operId, operName, branchNo, branchName, ref error))
					{
						tran.Rollback();
						return false;
					}
					string strSql;
					foreach (var detail in details2)
					{
						strSql = GetRecoverSelfpurSql(detail, branchNo, operId);
						Repository.Database.ExecuteSqlCommand(strSql, operId, branchNo, detail.item_no);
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

		/// <summary>
		/// Copies the references into a new list; the DTOs are still the caller's objects.
		/// </summary>
		protected List<SelfpurchaseInfoDTO> CreateEntityForRecover(List<SelfpurchaseInfoDTO> dtos)
		{
			List<SelfpurchaseInfoDTO> lst = new List<SelfpurchaseInfoDTO>();
			dtos.ForEach(v =>
			{
				SelfpurchaseInfoDTO dto2 = new SelfpurchaseInfoDTO();
				dto2 = v;
				lst.Add(dto2);
			});
			return lst;
		}

		protected bool ValidateBeforeRecover(List<SelfpurchaseInfoDTO> masters, string operId, string operName, string branchNo, string branchName, ref string message)
		{
			return true;
		}

		/// <summary>
		/// Reads the item's main_supcust and that supplier's discount through a join on flag 'S'.
		/// If no row joins, both variables keep their initial values, and those values are written.
		/// Prices for the branch and for the branches it heads are reset. The matching
		/// t_bd_item_self row then gets status 0, stamped with the operator and the server's
		/// current time. t_im_branch_stock is not changed by this batch.
		/// </summary>
		protected virtual string GetRecoverSelfpurSql(SelfpurchaseInfoDTO dto, string branchNo, string operId)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(@"
				declare @supcust_no varchar(8), @sup_rate numeric(16,4);
				declare @oper_id varchar(6), @oper_date datetime;
				select @supcust_no = '', @sup_rate = 0.00;
				select @oper_id = @p0, @oper_date = getdate();
				select @supcust_no = main_supcust, @sup_rate = s.discount
				from t_bd_item_info as a
				inner join t_bd_supcust_info as s on s.supcust_flag = 'S' and s.supcust_no = a.main_supcust where item_no = @p2;

				update b set
					b.supcust_no = @supcust_no, b.sup_rate = @sup_rate
				from (select branch_no from t_bd_branch_info where (branch_header = @p1 or branch_no = @p1)) as a
				inner join t_pc_branch_price as b on b.branch_no = a.branch_no
				where b.item_no = @p2 ;

				update s
				set s.status = 0, s.oper_date = @oper_date, s.oper_id = @oper_id
				from t_bd_item_self as s
				where s.branch_no = @p1 and s.item_no = @p2 ;
			");

			return sb.ToString();
		}
		#endregion
	}
}
