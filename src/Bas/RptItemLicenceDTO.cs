/*
 * Holds one row of an item-licence report as plain string properties: the branch, the sheet, the
 * item's number, name, sub number, barcode, class and brand, and a licence value, on top of
 * whatever BaseReportDTO adds.
 */
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Domain.Bas;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemLicenceDTO : BaseReportDTO
    {
        /// <summary>
        /// Each backing field is read and written only through the property of the same name
        /// without the leading underscore. No value is checked or converted, so a null or empty
        /// string passes through unchanged.
        /// </summary>
        private string _branch_no;
        private string _branch_name;
        private string _sheet_no;
        private string _item_no;
        private string _item_name;
        private string _item_subno;
        private string _item_barcode;
        private string _item_clsno;
        /// <summary>
        /// Class and brand each come as a code field and a separate name field, and setting one
        /// does not update the other.
        /// </summary>
        private string _item_clsname;
        private string _item_brand;
        private string _item_brandname;
        private string _licence;

        public string branch_no { get { return _branch_no; } set { _branch_no = value; } }
        public string branch_name { get { return _branch_name; } set { _branch_name = value; } }
        public string sheet_no { get { return _sheet_no; } set { _sheet_no = value; } }

        public string item_no
        {
            get { return _item_no; }
            set { _item_no = value; }
        }       
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }    
        public string item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }
        public string item_barcode
        {
            get { return _item_barcode; }
            set { _item_barcode = value; }
        }
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }
        /// <summary>
        /// Licence is a free string like the rest, and no format is enforced here.
        /// </summary>
        public string licence
        {
            get { return _licence; }
            set { _licence = value; }
        }
    }
}
