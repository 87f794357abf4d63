namespace EVMETOR.ESHOP5.Common
{
    /// <summary>
    /// Shared message texts. Each one is a composite format with one slot: ArgNull takes the name
    /// of the missing argument, ArgOutOfRange the condition the argument must meet (">=0").
    /// </summary>
    public static class Message
    {
        public const string ArgNull = "参数{0}不能为空！";

        public const string ArgOutOfRange = "参数超出范围，取值必须{0}！";
    }
}
