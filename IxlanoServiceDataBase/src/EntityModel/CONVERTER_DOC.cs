/*
 * Defines one row of the convert queue: which project's document to convert and from what URL, its
 * status and page progress, its retry count and error text, and when it was queued, started and
 * ended.
 */
namespace Ixlano.Service.DataBase.EntityModel
{
    using System;

    /// <summary>
    /// A document in the convert queue.
    /// </summary>
    public class CONVERTER_DOC
    {
        public string ID { get; set; }
        public string PROJECT_NO { get; set; }
        public string DOCUMENT_ID { get; set; }
        public string DOCUMENT_URL { get; set; }
        public string SERVICE_ID { get; set; }
        /// <summary>
        /// Holds a StatusCodeType value as its int.
        /// </summary>
        public int STATUS { get; set; }
        public int TOTAL_PAGE { get; set; }
        public int CURRENT_PAGE { get; set; }
        public int RECONVERTER { get; set; }
        public string EXCEPTION { get; set; }
        public DateTime CREATE_DATETIME { get; set; }
        public DateTime? START_DATETIME { get; set; }
        public DateTime? END_DATETIME { get; set; }
    }
}
