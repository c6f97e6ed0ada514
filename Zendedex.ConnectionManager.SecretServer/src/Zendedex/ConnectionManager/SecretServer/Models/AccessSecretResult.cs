using System;

namespace Zendedex.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// Access secret result
    /// </summary>
    public class AccessSecretResult
    {       
        /// <summary>
        /// Result record whose flags are set independently; nothing keeps only one of success,
        /// pending, canceled and completed true.
        /// </summary>
        private bool isSuccess;

        private bool isPending;

        private bool isCanceled;

        /// <summary>
        /// Left null unless a caller sets it, including when IsSuccess is false.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Id and RequestDate stay null and DateTime.MinValue on a result that was never filled in.
        /// </summary>
        private string id;

        private DateTime requestDate;

        private bool isCompleted;

        /// <summary>
        /// Is success
        /// </summary>
        public bool IsSuccess
        {
            get => isSuccess;
            set => isSuccess = value;
        }

        /// <summary>
        /// Is pending
        /// </summary>
        public bool IsPending
        {
            get => isPending;
            set => isPending = value;
        }

        /// <summary>
        /// Is canceled
        /// </summary>
        public bool IsCanceled
        {
            get => isCanceled;
            set => isCanceled = value;
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            set => errorMessage = value;
        }

        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get => id;
            set => id = value;
        }

        /// <summary>
        /// Request date
        /// </summary>
        public DateTime RequestDate
        {
            get => requestDate;
            set => requestDate = value;
        }

        /// <summary>
        /// Is completed
        /// </summary>
        public bool IsCompleted
        {
            get => isCompleted;
            set => isCompleted = value;
        }
    }
}
