/*
 * Defines a serializable exception derived from ApplicationException whose constructors forward
 * message and cause unchanged to the base.
 */
using System;

namespace Com.Dalvedex.Common
{
    [Serializable]
    public class DalvedexException : ApplicationException
    {
        public DalvedexException()
        {
        }

        public DalvedexException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public DalvedexException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
