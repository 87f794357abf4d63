/*
 * Holds one row of the temporary customer list, with branch_name filled from the branch join.
 * These rows are what the list query returns, what exports write, and what Delete receives.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class GZCustomerListDTO : BaseEntityDTO
    {
    

        public string branch_no
        {
            get;
            set;
        }

        public string branch_name
        {
            get;
            set;
        }

        public string cust_name
        {
            get;
            set;
        }

        public string cust_man
        {
            get;
            set;
        }

        public string cust_tel
        {
            get;
            set;
        }

        public string temp_cust_no
        {
            get;
            set;
        }
    }
}
