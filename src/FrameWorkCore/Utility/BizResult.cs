/*
 * Plain data carriers for operation outcomes. Result holds a success flag, an exception, a context
 * object, success and total counts, and a data type. CurrentResult holds progress counters.
 * ValidatorResult collects field-level messages and counts as valid only while it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allevik.FrameWorkCore.Utility
{
    [Serializable]
    public class Result
    {
        /// <summary>
        /// Both counts start at -1 until a caller assigns them, so an unset count can be told apart
        /// from an assigned 0.
        /// </summary>
        private int _successNum = -1;
        private int _totNum = -1;

        public bool IsSuccess { get; set; }
        public Exception Ex { get; set; }
        public object ObjCxt { get; set; }

        public int SuccessNum
        {
            get { return _successNum; }
            set { _successNum = value; }
        }

        public int TotNum
        {
            get { return _totNum; }
            set { _totNum = value; }
        }
        /// <summary>
        /// 查询结果对应的数据类型 可以是实体类 也可以是Dictionary
        /// </summary>
        public Type DataType { get; set; }
    }

    [Serializable]
    public class CurrentResult
    {
        public int Current { get; set; }

        public int Success { get; set; }

        public int Tot { get; set; }
    }


    public class ValidatorResult
    {
        public List<ValidatorFieldMessage> Validators;

        public ValidatorResult()
        {
            Validators = new List<ValidatorFieldMessage>();
        }

        /// <summary>
        /// True when no field message was added.
        /// </summary>
        public bool IsValid { get { return !Validators.Any(); } }
    }


    public class ValidatorFieldMessage
    {
        public ValidatorFieldMessage()
        {
        }

        public string Field { get; set; }

        public string ErrorMessage { get; set; }
    }
}
