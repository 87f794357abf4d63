using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
	public abstract class BasePurchaseReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
	{
		private IOperGrantService _grantSrv;

		public BasePurchaseReportAppService() : base()
		{
			this._grantSrv = new OperGrantService();
		}

		/// <summary>
		/// Always false here, so a subclass must override it for any branch to count as a franchise
		/// branch.
		/// </summary>
		protected virtual bool IsJiaMengBranch(string branch_no)
		{
			return false;
		}

		private static string QuoteText(string e)
		{
			return string.Format("'{0}'", e);
		}

		private static string QuoteValue(string e)
		{
			return string.Format("'{0}'", e);
		}
	}
}
