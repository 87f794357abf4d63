/*
 * Holds a string id and a sale id/name pair on top of BaseEntityDTO, using plain get/set
 * properties that store nulls without any checks.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class BakPeiFangMasterDTO: BaseEntityDTO
    {
        private string _pid;
        public string pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
        private string _sale_id;
        public string sale_id
        {
            get { return _sale_id; }
            set { _sale_id = value; }
        }
        private string _sale_name;
        public string sale_name
        {
            get { return _sale_name; }
            set { _sale_name = value; }
        }
    }
}
