using System.Data;
using System.Data.Common;

using LormeVexServer.Common.Cache;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Represents a recipient of a message.
    /// </summary>
    public class MessageRecipient
    {
        private int m_id;
        private string m_msisdn;
        private string m_operator;
        
        /// <summary>
        /// Creates a new instance of MessageRecipient.
        /// </summary>
        /// <param name="msisdn">The MSISDN (phone number) of the recipient.</param>
        /// <param name="op">The name of the operator of the recipient.</param>
        public MessageRecipient(string msisdn, string op)
        {
            // The ID stays 0 for recipients built here, which have not been read from the
            // database.
            m_msisdn = msisdn;
            m_operator = op;
        }

        /// <summary>
        /// Creates a new instance of MessageRecipient.
        /// Internal protected method meant for factory usage only.
        /// </summary>
        /// <param name="id">The ID of the recipient.</param>
        /// <param name="msisdn">The MSISDN (phone number) of the recipient.</param>
        /// <param name="op">The name of the operator of the recipient.</param>
        protected internal MessageRecipient(int id, string msisdn, string op)
        {
            m_id = id;
            m_msisdn = msisdn;
            m_operator = op;
        }

        /// <summary>
        /// Creates a new instance of MessageRecipient from the current position in
        /// the specified DbDataReader instance.
        /// </summary>
        /// <param name="reader">The DbDataReader set at the position where the stored procedure set a value that the method
        /// can read from.</param>
        protected internal MessageRecipient(DbDataReader reader)
        {
            // Columns are read by position: 0 is the ID, 1 the MSISDN and 2 the operator.
            // GetString throws on a NULL, so both text columns must be non-null.
            m_id = reader.GetInt32(0);
            m_msisdn = reader.GetString(1);
            m_operator = reader.GetString(2);
        }

        /// <summary>
        /// Gets the ID of the MessageRecipient.
        /// </summary>
        public virtual int ID
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets the MSISDN (phone number) of the MessageRecipient.
        /// </summary>
        public virtual string MsIsdn
        {
            get { return m_msisdn; }
        }

        /// <summary>
        /// Gets the operator of the MessageRecipient.
        /// </summary>
        public virtual string Operator
        {
            get { return m_operator; }
        }
    }
}
