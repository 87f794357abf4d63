namespace EVMETOR.ESHOP5.Entity
{
    /// <summary>A line of a member communication sheet; flow_id is the key the server assigns on insert.</summary>
    public abstract class CommunicationDetail
    {
        public abstract decimal flow_id { get; set; }
    }
}
