using System;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// Thrown by a transformer or row checker to skip a field or a row of a migration.
    /// </summary>
    public class TransformerException : Exception
    {
        private TransformerExceptionRollback _rollBackOnError;

        public TransformerException(string message, Exception innerException, TransformerExceptionRollback rollBackOnError)
            : base(message, innerException)
        {
            this._rollBackOnError = rollBackOnError;
        }

        /// <summary>
        /// Whether the field or the whole row is skipped.
        /// </summary>
        public TransformerExceptionRollback RollBackOnError
        {
            get { return this._rollBackOnError; }
        }
    }
}
