/*
 * Holds a logo record's image path, title and theme name as three string properties, each a plain
 * get and set over its own private field.
 */
using System.Linq;
namespace EVMETOR.ESHOP5.Application.TS
{
    #region Application DTO class for tbl_LogoSet
    /// <summary>
    /// DTO class for application layer to access data from tabel tbl_LogoSet
    /// </summary> 
    public class TSLogoDTO
    {
        private string _LImagePath;
        /// <summary>
        /// Nothing is checked here, so a null, empty or malformed path is stored and returned
        /// exactly as assigned.
        /// </summary>
        public string LImagePath
        {
            get { return _LImagePath; }
            set { _LImagePath = value; }
        }
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _ThemeName;
        public string ThemeName
        {
            get { return _ThemeName; }
            set { _ThemeName = value; }
        }
    }
    #endregion
}
