/*
 * Holds one row of the profit-analysis report, grouped by branch and by two-character item class;
 * each property takes the SQL column of the same name, and amounts are nullable so a NULL column
 * stays null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	public class RptProfitAnalysisTotalClassDTO : BaseReportDTO
	{
		private string afsr;
		private string afss;
		private string afst;
		private string afsu;
		private string afsv;
		private string afsw;
		private string afsx;
		private decimal? afsy;
		private decimal? afsz;
		private decimal? afta;
		private decimal? aftb;
		private decimal? aftc;
		private decimal? aftd;
		private decimal? afte;
		private decimal? aftf;
		private decimal? aftg;
		private decimal? afth;
		private decimal? afti;
		private decimal? aftj;

		public string branch_clsno
		{
			get
			{
				return afsr;
			}
			set
			{
				afsr = value;
			}
		}

		public string branch_clsname
		{
			get
			{
				return afss;
			}
			set
			{
				afss = value;
			}
		}

		public string branch_no
		{
			get
			{
				return afst;
			}
			set
			{
				afst = value;
			}
		}

		public string branch_name
		{
			get
			{
				return afsu;
			}
			set
			{
				afsu = value;
			}
		}

		public string item_clsno
		{
			get
			{
				return afsv;
			}
			set
			{
				afsv = value;
			}
		}

		public string item_clsname
		{
			get
			{
				return afsw;
			}
			set
			{
				afsw = value;
			}
		}

		/// <summary>
		/// The query fills this with a text label derived from the item's supply flag, and a
		/// missing flag gets the same label as 'A'.
		/// </summary>
		public string sale_way
		{
			get
			{
				return afsx;
			}
			set
			{
				afsx = value;
			}
		}

		public decimal? so_qty
		{
			get
			{
				return afsy;
			}
			set
			{
				afsy = value;
			}
		}

		public decimal? so_amt
		{
			get
			{
				return afsz;
			}
			set
			{
				afsz = value;
			}
		}

		public decimal? avg_cost_amt
		{
			get
			{
				return afta;
			}
			set
			{
				afta = value;
			}
		}

		public decimal? avg_profit_amt
		{
			get
			{
				return aftb;
			}
			set
			{
				aftb = value;
			}
		}

		/// <summary>
		/// Profit divided by sales for the row, or 0 when sales are 0; for example 30 / 250 gives
		/// 0.12.
		/// </summary>
		public decimal? profit_rate
		{
			get
			{
				return aftc;
			}
			set
			{
				aftc = value;
			}
		}

		public decimal? rate_soamt
		{
			get
			{
				return aftd;
			}
			set
			{
				aftd = value;
			}
		}

		public decimal? rate_profit
		{
			get
			{
				return afte;
			}
			set
			{
				afte = value;
			}
		}

		/// <summary>
		/// Only the query variant used when gross_profit_sale is on selects this column, along with
		/// sale_tax and sale_tax_amt.
		/// </summary>
		public decimal? not_tax_inPrice
		{
			get
			{
				return aftf;
			}
			set
			{
				aftf = value;
			}
		}

		public decimal? sale_tax
		{
			get
			{
				return aftg;
			}
			set
			{
				aftg = value;
			}
		}

		public decimal? sale_tax_amt
		{
			get
			{
				return afth;
			}
			set
			{
				afth = value;
			}
		}

		public decimal? not_tax_amt
		{
			get
			{
				return afti;
			}
			set
			{
				afti = value;
			}
		}

		/// <summary>
		/// Stock cost summed per class and branch prefix; it is null where the left join finds no
		/// stock.
		/// </summary>
		public decimal? stock_amt
		{
			get
			{
				return aftj;
			}
			set
			{
				aftj = value;
			}
		}
	}
}
