/*
 * Carries the outcome of an operation as a success flag, a numeric code, a message and an untyped
 * payload, each a plain read-write property over a private field.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public class IResult
    {
        private Boolean state;
        private int code;
        private String msg;
        private Object data;
        /// <summary>
        /// Every new result starts as a success with code 200 and a success message, so callers
        /// only overwrite these on failure; Data stays null until it is set.
        /// </summary>
        public IResult()
        {
            State = true;
            Code = 200;
            Msg = "操作成功";
        }

        public bool State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public int Code
        {
            get
            {
                return code;
            }
            set
            {
                code = value;
            }
        }

        public string Msg
        {
            get
            {
                return msg;
            }
            set
            {
                msg = value;
            }
        }

        public object Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
