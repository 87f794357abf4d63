/*
 * Carries one row of the suppliers-without-items report, and its property names match columns of
 * RptItemNoSupcustAppService's query.
 */
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Domain.Bas;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoSupcustDTO : BaseReportDTO
    {
        private string _supcust_no;
        private string _sup_name;
        private string _sub_no;
        private int? _po_cycle;
        /// <summary>
        /// sale_way and check_out_flag hold the CASE labels the query returns under those names.
        /// The raw codes come back as sale_way1 and check_out_flag1, which have no property here.
        /// </summary>
        private string _sale_way;
        private string _oper_name;
        private string _check_out_flag;
        /// <summary>
        /// po_cycle and the two settlement numbers are nullable ints, so an absent value can stay
        /// null rather than 0.
        /// </summary>
        private int? _check_out_day;
        private int? _check_out_date;

        public string supcust_no { get { return _supcust_no; } set { _supcust_no = value; } }
        public string sup_name { get { return _sup_name; } set { _sup_name = value; } }
        public string sub_no { get { return _sub_no; } set { _sub_no = value; } }
        public int? po_cycle { get { return _po_cycle; } set { _po_cycle = value; } }
        public string sale_way { get { return _sale_way; } set { _sale_way = value; } }
        public string oper_name { get { return _oper_name; } set { _oper_name = value; } }
        public string check_out_flag { get { return _check_out_flag; } set { _check_out_flag = value; } }
        public int? check_out_day { get { return _check_out_day; } set { _check_out_day = value; } }
        public int? check_out_date { get { return _check_out_date; } set { _check_out_date = value; } }
    }
}
