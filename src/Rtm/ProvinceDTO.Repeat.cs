/*
 * Carries a province code and name pair. Unlike the other DTOs here, it has no BaseEntityDTO base
 * class.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class ProvinceDTO 
    {
        public string province_no
        {
            get;
            set;
        }

        public string province_name
        {
            get;
            set;
        }
    }

}
