/*
 * Helpers for guide numbering, plus a carrier for branch and default settings. GetNo turns a
 * numeric code into the next number left-padded with zeros to six digits. IsHavingAlp reports
 * whether a code holds any ASCII letter. ReloadDTO only stores six strings through plain get/set
 * pairs.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity.Phone.Guideinfo;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Phone.GuideInfo
{
    public class MGuideAppService : BaseAppService
    {

       

        /// <summary>
        /// int.Parse throws on null, non-numeric or out-of-range input; for example "000041" parses
        /// to 41, becomes 42 and is returned as "000042".
        /// </summary>
        public string GetNo(string oldno)
        {
            string newno;
            int a = int.Parse(oldno);
            a = a + 1;
            if (a.ToString().Length == 1)
            {
                newno = "00000" + a.ToString();
            }
            else if (a.ToString().Length == 2)
            {
                newno = "0000" + a.ToString();
            }
            else if (a.ToString().Length == 3)
            {
                newno = "000" + a.ToString();
            }
            else if (a.ToString().Length == 4)
            {
                newno = "00" + a.ToString();
            }
            else if (a.ToString().Length == 5)
            {
                newno = "0" + a.ToString();
            }
            else
            {
                // Six or more digits get no padding, so "999999" becomes "1000000".
                newno = a.ToString();
            }
            return newno;

        }


        /// <summary>
        /// Only A–Z and a–z count, so codes with digits or other scripts alone return false;
        /// Regex.Match throws on a null code.
        /// </summary>
        public bool IsHavingAlp(string guide_no)
        {

            //匹配单个字母的时候：
            string pattern1 = "[A-Za-z]";
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(guide_no, pattern1);
            return m.Success;

        }


    }


    /// <summary>
    /// Plain carrier with no logic; every property maps straight to its field.
    /// </summary>
    public class ReloadDTO
    {
        private string _branch_no;
        private string _branch_name;
        private string _guide_cls_no;
        private string _guide_cls_name;
        private string _pay_way;
        private string _pay_name;

        public string branch_no
        {
          get{return _branch_no;}
          set{_branch_no=value;}
        }

        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        public string guide_cls_no
        {
            get { return _guide_cls_no; }
            set { _guide_cls_no = value; }
        }
        public string guide_cls_name
        {
            get { return _guide_cls_name; }
            set { _guide_cls_name = value; }
        }
        public string pay_way
        {
            get { return _pay_way; }
            set { _pay_way = value; }
        }
        public string pay_name
        {
            get { return _pay_name; }
            set { _pay_name = value; }
        }
    }
}
