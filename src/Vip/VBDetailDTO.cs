/*
 * Plain data holder for one plan detail row: the plan number, its plan type, and the code and
 * display name kept in item_no and item_name. Each property just reads or writes its own backing
 * field, and item_name is filled by the lookup joins in GetDetailDTO.
 */
using EVMETOR.ESHOP5.Entity;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VBDetailDTO
    {
       
            string _planNo;       
        public string PlanNo {
            get { return _planNo; }
            set { _planNo = value; }
        }

        PlanType _planType;

        public PlanType PlanType
        {
            get { return _planType; }
            set { _planType = value; }
        }

        string _item_no;


        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }

        string _item_name;


        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
    }
}
