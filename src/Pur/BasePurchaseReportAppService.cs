/*
 * Gives purchase report services a price-rights service, created in the constructor, and two
 * helpers that wrap a string in single quotes, so "abc" becomes 'abc'.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
	public abstract partial class BasePurchaseReportAppService<TReportDTO> : BaseReportAppService<TReportDTO> where TReportDTO : BaseReportDTO, new()
	{
		private IOperGrantService _grantSrv;

		public BasePurchaseReportAppService() : base()
		{
			this._grantSrv = new OperGrantService();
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
