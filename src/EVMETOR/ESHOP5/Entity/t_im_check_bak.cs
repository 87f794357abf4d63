using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// The stock of an item at a branch when its stock-take (sheet_no, t_im_check_init) began: the
    /// count sheets of that stock-take compare their counts with it.
    /// </summary>
    public class t_im_check_bak
    {
        [Key, Column(Order = 0)]
        public string sheet_no { get; set; }

        [Key, Column(Order = 1)]
        public string branch_no { get; set; }

        [Key, Column(Order = 2)]
        public string item_no { get; set; }

        public decimal? stock_qty { get; set; }
    }
}
