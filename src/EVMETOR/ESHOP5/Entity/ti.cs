namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>
    /// A joined pair of an item row and its combine/split row.
    /// </summary>
    public class ti<TI, TC>
    {
        public ti(TI i, TC c)
        {
            this.i = i;
            this.c = c;
        }

        public TI i { get; private set; }

        public TC c { get; private set; }
    }
}
