/*
 * Holds the detail fields of one temporary customer, as projected from t_rm_gzcustomer_temp for
 * viewing and editing. It has a branch_name field, but the detail query in the service never sets
 * it.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class GZCustomerDTO : BaseEntityDTO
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
