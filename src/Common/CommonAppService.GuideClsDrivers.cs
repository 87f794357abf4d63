namespace EVMETOR.ESHOP5.Application.Common
{
	using EVMETOR.ESHOP5.Application.Core;
	using EVMETOR.ESHOP5.Application.Rtm;
	using EVMETOR.ESHOP5.Domain;
	using EVMETOR.ESHOP5.Domain.Core;
	using EVMETOR.ESHOP5.Entity;

	
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Entity;
	using System.Linq;
	using System.Net.Http;
	using System.Net.Http.Headers;

	/// <summary>
	/// The common app service.
	/// </summary>
	public partial class CommonAppService
	{
		#region 导游类别
		/// <summary>
		/// The queryguide cls by id.
		/// </summary>
		/// <param name="id">
		/// The id.
		/// </param>
		/// <param name="branchNo">
		/// The branch no.
		/// </param>
		/// <param name="isArea">
		/// The is area.
		/// </param>
		/// <param name="areaNo">
		/// The area no.
		/// </param>
		/// <returns>
		/// The <see cref="List"/>.
		/// </returns>
		public List<GuideClsDTO> QueryGuideClsById(string id, string branchNo, bool isArea, string areaNo)
		{
			// Trim throws on a null id. A blank id returns null, not an empty list, so callers
			// must check for null.
			if (id.Trim() == string.Empty)
			{
				return null;
			}

			// Contains becomes a substring match in the generated SQL, so id "01" also matches
			// "A010" and the list can hold several rows.
			var query = from t in Repository.t_bd_travel_guide_cls.Where(b => b.guide_cls_no.Contains(id.Trim()))
						select new GuideClsDTO
						{
							guide_cls_no = t.guide_cls_no,
							guide_cls_name = t.guide_cls_name,
							return_rate = t.return_rate,
							memo = t.memo
						};
			var result = query.ToList();
			return result;
		}

		/// <summary>
		/// The queryguide cls.
		/// </summary>
		/// <param name="loginBranchNo">
		/// The login branch no.
		/// </param>
		/// <param name="query">
		/// The query.
		/// </param>
		/// <param name="pageIndex">
		/// The page index.
		/// </param>
		/// <param name="pageSize">
		/// The page size.
		/// </param>
		/// <param name="total">
		/// The total.
		/// </param>
		/// <returns>
		/// The <see cref="List"/>.
		/// </returns>
		public List<GuideClsDTO> QueryGuideCls(string loginBranchNo, string query, int? pageIndex, int? pageSize, out int total)
		{
			total = 1;
			var list = Repository.t_bd_travel_guide_cls.Where(b => true);
			// Query must not be null, because Trim throws on it. A blank query applies no filter
			// and returns every category.
			if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
			{
				list = list.Where(e => e.guide_cls_no.Contains(query.Trim()) || e.guide_cls_name.Contains(query.Trim()));
			}

			var result = from t in list
						 select new GuideClsDTO
						 {
							 guide_cls_no = t.guide_cls_no,
							 guide_cls_name = t.guide_cls_name,
							 return_rate = t.return_rate,
							 memo = t.memo
						 };
			total = list.Count();
			// Paging applies only when both values are given. pageIndex is 1-based: page 3 of size
			// 20 skips 40 rows and takes 20.
			if (pageIndex != null && (pageSize != null && (pageIndex != null && pageSize != null)))
			{
				// Entity Framework only accepts Skip on an ordered query, so the OrderBy must stay
				// before Skip.
				result = result.OrderBy(i => i.guide_cls_no).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
			}

			// Without paging the rows come back unsorted and unlimited.
			return result.ToList();
		}
		#endregion

		#region 司机
		/// <summary>
		/// The querydriver by id.
		/// </summary>
		/// <param name="id">
		/// The id.
		/// </param>
		/// <param name="loginBranchNo">
		/// The login branch no.
		/// </param>
		/// <param name="currentBranchTradeType">
		/// The current branch trade type.
		/// </param>
		/// <param name="isAreaLogin">
		/// The is area login.
		/// </param>
		/// <param name="currentAreaNo">
		/// The current area no.
		/// </param>
		/// <param name="currentOperId">
		/// The current oper id.
		/// </param>
		/// <returns>
		/// The <see cref="List"/>.
		/// </returns>
		public List<DriverDTO> QueryDriverById(string id, string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId)
		{
			// Trim throws on a null id. A blank id returns null rather than an empty list.
			if (id.Trim() == string.Empty)
			{
				return null;
			}

			// This is a substring match on driver_no, so one id can return several drivers.
			var query = from t in Repository.t_bd_travel_driver.Where(b => b.driver_no.Contains(id.Trim()))
						select new DriverDTO
						{
							driver_no = t.driver_no,
							driver_name = t.driver_name,
							sex = t.sex == "0" ? "男" : "女",
							phone = t.phone
						};
			var result = query.ToList();
			return result;
		}

		/// <summary>
		/// The querydriver.
		/// </summary>
		/// <param name="loginBranchNo">
		/// The login branch no.
		/// </param>
		/// <param name="currentBranchTradeType">
		/// The current branch trade type.
		/// </param>
		/// <param name="isAreaLogin">
		/// The is area login.
		/// </param>
		/// <param name="currentAreaNo">
		/// The current area no.
		/// </param>
		/// <param name="currentOperId">
		/// The current oper id.
		/// </param>
		/// <param name="query">
		/// The query.
		/// </param>
		/// <param name="pageIndex">
		/// The page index.
		/// </param>
		/// <param name="pageSize">
		/// The page size.
		/// </param>
		/// <param name="total">
		/// The total.
		/// </param>
		/// <returns>
		/// The <see cref="List"/>.
		/// </returns>
		public List<DriverDTO> QueryDriver(string loginBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, string currentOperId, string query, int? pageIndex, int? pageSize, out int total)
		{
			total = 1;
			var list = Repository.t_bd_travel_driver.Where(b => true);
			// Query must not be null. A blank query lists every driver.
			if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
			{
				list = list.Where(e => e.driver_no.Contains(query.Trim()) || e.driver_name.Contains(query.Trim()));
			}

			var result = from t in list
						 select new DriverDTO
						 {
							 driver_no = t.driver_no,
							 driver_name = t.driver_name,
							 sex = t.sex == "0" ? "男" : "女",
							 phone = t.phone
						 };
			total = list.Count();
			// Paging needs both values, and pageIndex starts at 1. The OrderBy is required before
			// Skip in Entity Framework.
			if (pageIndex != null && (pageSize != null && (pageIndex != null && pageSize != null)))
			{
				result = result.OrderBy(i => i.driver_no).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
			}

			return result.ToList();
		}
		#endregion

		#region 旅行社

		/// <summary>
		/// The queryagency by id.
		/// </summary>
		/// <param name="id">
		/// The id.
		/// </param>
		/// <param name="branchNo">
		/// The branch no.
		/// </param>
		/// <param name="isArea">
		/// The is area.
		/// </param>
		/// <param name="areaNo">
		/// The area no.
		/// </param>
		/// <returns>
		/// The <see cref="List"/>.
		/// </returns>
		public List<AgencyDTO> QueryAgencyById(string id, string branchNo, bool isArea, string areaNo)
		{
			// Trim throws on a null id. A blank id returns null, not an empty list.
			if (id.Trim() == string.Empty)
			{
				return null;
			}

			// This is a substring match on agency_no, so several agencies can match one id.
			var query = from t in Repository.t_bd_travel_agency.Where(b => b.agency_no.Contains(id.Trim()))
						select new AgencyDTO
						{
							agency_no = t.agency_no,
							agency_name = t.agency_name,
							address = t.address,
							phone = t.phone,
							contact_person = t.contact_person
						};
			var result = query.ToList();
			return result;
		}
		#endregion
	}
}
