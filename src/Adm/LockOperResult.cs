namespace EVMETOR.ESHOP5.Application.Adm
{
    public enum LockOperResultCode
    {
        Success = 0,
        Failure = 1
    }

    /// <summary>
    /// 锁状态 (注册/未注册).
    /// </summary>
    public enum LockState
    {
        UnRegistered = 0,
        Registered = 1
    }

    /// <summary>
    /// 锁类型: the number the licence server sends.
    /// </summary>
    public enum LockType
    {
    }

    /// <summary>
    /// The result of one licence operation.
    /// </summary>
    public class LockOperResult<T>
    {
        public LockOperResultCode Code { get; set; }
        public string Message { get; set; }
        public string Version { get; set; }
        public T Data { get; set; }
    }

    /// <summary>
    /// Login and online data of the lock; Content/Sign are the server's ciphertext and signature
    /// when they are handed on to the client (flag 1).
    /// </summary>
    public class LockLoginResultData
    {
        public string Content { get; set; }
        public string Sign { get; set; }
        public string DynamicKey { get; set; }
        public bool IsOnline { get; set; }
        public LockState State { get; set; }
        public LockType Type { get; set; }
        public string LockNo { get; set; }
        public string SerialNo { get; set; }
        public string SysNewDate { get; set; }
        public string ControlIdentification { get; set; }
        public string RegNum { get; set; }
        public string BranchRegNum { get; set; }
        public string Customer { get; set; }
    }

    /// <summary>
    /// 租金授权信息.
    /// </summary>
    public class LockGrantResultData
    {
        public string LockNo { get; set; }
        public string SerialNo { get; set; }
        public LockState State { get; set; }
        public int ClientNumber { get; set; }
        public string Customer { get; set; }
        public string Area { get; set; }
        public string RegisterDate { get; set; }
        public string PurchaseDate { get; set; }
        public string Agent { get; set; }
        public int BranchNumber { get; set; }
        public bool IsDemo { get; set; }
    }

    /// <summary>
    /// One row of the licence server's online list.
    /// </summary>
    public class OnlineUser
    {
        public string row_number { get; set; }
        public string branch_no { get; set; }
        public string oper_id { get; set; }
        public string web_online { get; set; }
        public string pos_online { get; set; }
        public string web_time { get; set; }
        public string pos_time { get; set; }
        public string guid { get; set; }
        public string kz_online { get; set; }
    }
}
