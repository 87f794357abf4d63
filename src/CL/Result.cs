using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// Outcome of a CL service call: a state code and a message. A result made without a code is a
    /// success with no message.
    /// </summary>
    public class Result
    {
        public Result()
        {
            State = StateCode.Success;
        }

        public Result(StateCode state, string message)
        {
            State = state;
            Message = message;
        }

        public StateCode State { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Outcome of a CL service call that carries data (one row or a page of rows).
    /// </summary>
    public class Result<T> : Result
    {
        public Result()
        {
        }

        public Result(StateCode state, string message)
            : base(state, message)
        {
        }

        public T Data { get; set; }
    }
}
