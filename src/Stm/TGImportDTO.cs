/*
 * Holds one imported row as seven positional text cells, C0 through C6, with no typing, trimming
 * or validation; any conversion to numbers or dates is left to the code that reads the cells.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    public class TGImportDTO
    {
        /// <summary>
        /// Each cell stays null until it is set, which is distinct from an empty string.
        /// </summary>
        private string _c0;

        private string _c1;

        private string _c2;

        private string _c3;

        private string _c4;

        private string _c5;

        private string _c6;

        public string C0
        {
            get { return _c0;} 
            set { _c0 = value; }
        }

        public string C1
        {
            get { return _c1;} 
            set { _c1 = value; }
        }

        public string C2
        {
            get { return _c2;} 
            set { _c2 = value; }
        }

        public string C3
        {
            get { return _c3;} 
            set { _c3 = value; }
        }

        public string C4
        {
            get { return _c4;} 
            set { _c4 = value; }
        }

        public string C5
        {
            get { return _c5;} 
            set { _c5 = value; }
        }

        public string C6
        {
            get { return _c6;} 
            set { _c6 = value; }
        }
    }
}
