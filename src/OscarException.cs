using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;

namespace System.Data.OscarClient
{
    /// <summary>
    /// The exception thrown when the server reports an error or the client fails.
    /// </summary>
    public class OscarException : DbException
    {
        private static readonly IList<OscarError> NoErrors = new ReadOnlyCollection<OscarError>(new OscarError[0]);

        public OscarException(string message)
            : base(message)
        {
            Errors = NoErrors;
        }

        public OscarException(string message, Exception innerException)
            : base(message, innerException)
        {
            Errors = NoErrors;
        }

        /// <summary>
        /// The errors the server sent for one request. The message and code are the first error's.
        /// </summary>
        public OscarException(IList<OscarError> errors)
            : base(errors != null && errors.Count > 0 ? errors[0].ErrorMessage : SqlStrings.BackendReportedErrors)
        {
            Errors = errors != null
                ? new ReadOnlyCollection<OscarError>(new List<OscarError>(errors))
                : NoErrors;
            if (Errors.Count > 0)
            {
                Code = Errors[0].Code;
            }
        }

        /// <summary>
        /// The errors the server sent; empty when the error is the client's own.
        /// </summary>
        public IList<OscarError> Errors { get; }

        /// <summary>
        /// The code of the first error the server sent, or null.
        /// </summary>
        public string Code { get; }
    }
}
