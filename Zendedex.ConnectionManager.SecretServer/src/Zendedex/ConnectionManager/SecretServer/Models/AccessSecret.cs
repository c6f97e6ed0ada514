/*
 * Carries one request for access to a secret: its id, a start and expiration date, a free-text
 * comment and a pair of ticket fields, all as settable properties with no checks between them.
 */
using System;

namespace Zendedex.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// Secret access
    /// </summary>
    public class AccessSecret
    {       
        /// <summary>
        /// Any string may be stored here, including null or empty, and no format is enforced.
        /// </summary>
        private string secretId;

        /// <summary>
        /// Unset dates stay DateTime.MinValue, and nothing checks the Kind or that this precedes
        /// ExpirationDate.
        /// </summary>
        private DateTime startDate;

        private DateTime expirationDate;

        private string comment;

        /// <summary>
        /// Both ticket fields stay null until set, and nothing requires one when the other is
        /// given.
        /// </summary>
        private string ticketSystemId;

        private string ticketNumber;

        /// <summary>
        /// Id
        /// </summary>
        public string SecretId
        {
            get => secretId;
            set => secretId = value;
        }

        /// <summary>
        /// Start date
        /// </summary>
        public DateTime StartDate
        {
            get => startDate;
            set => startDate = value;
        }

        /// <summary>
        /// Expiration date
        /// </summary>
        public DateTime ExpirationDate
        {
            get => expirationDate;
            set => expirationDate = value;
        }

        /// <summary>
        /// Comment
        /// </summary>
        public string Comment
        {
            get => comment;
            set => comment = value;
        }

        /// <summary>
        /// Ticket system id
        /// </summary>
        public string TicketSystemId
        {
            get => ticketSystemId;
            set => ticketSystemId = value;
        }

        /// <summary>
        /// Ticket number
        /// </summary>
        public string TicketNumber
        {
            get => ticketNumber;
            set => ticketNumber = value;
        }
    }
}
