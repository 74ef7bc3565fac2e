/*
 * Keeps a database-backed queue of documents waiting for conversion, along with their progress and
 * page records. A caller adds a row with SetConvertDoc, which starts it at the queued status.
 * Workers then take waiting rows from GetWaitConvertItems and report progress through
 * SetConvertState, which records the service, status, pages and error text. SetCleanUpItem puts a
 * row back in the queue, and SetDocumentInfo saves the page list once a conversion is done. Every
 * method goes through one shared model instance, and every output folder is built from a
 * per-project base path stored in the PROPERTIES table.
 */
namespace Ixlano.Service.DataBase
{
    using System;
    using System.Collections.Generic;

    using Extensions;
    using EntityModel;
    using Interface;
    using System.Linq;
    using System.IO;
    using System.Diagnostics;
    using Message;

    public class ConvertDatabase : IDisposable
    {
        /// <summary>
        /// Every query and save in this class goes through this one model, so tracked rows and
        /// unsaved changes are shared by all calls on the same instance until Dispose.
        /// </summary>
        private IxlanoModel m;
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvertDatabase"/> class.
        /// </summary>
        /// <param name="ConnectionString">The connection string.</param>
        public ConvertDatabase(string ConnectionString)
        {
            // A failure to open the model is written to debug output and then thrown again, so the
            // caller still sees it.
            try
            {
                this.m = new IxlanoModel(ConnectionString);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
                throw ex;
            }
        }

        #endregion

        public void Dispose()
        {
            // Disposes the model, after which no other method of this instance can query or save.
            this.m.Dispose();
        }

        #region "Setting DataBase"

        /// <summary>
        /// Adds a document to the convert queue.
        /// </summary>
        /// <param name="ProjectNo">The project no.</param>
        /// <param name="UniqueID">The unique ID.</param>
        /// <param name="originfilePath">The origin path.</param>
        /// <param name="DocumentID">The document ID.</param>
        /// <returns>true if the document was added.</returns>
        /// <exception cref="System.Exception">A required argument is not specified.</exception>
        public bool SetConvertDoc(string ProjectNo, string UniqueID,
            string originfilePath, string DocumentID)
        {
            // All four arguments are required, and each null or empty one is rejected with its own
            // message before anything is written.
            bool Result = false;

            if (ProjectNo.IsNullOrEmpty())
            {
                throw new Exception("ProjectID of Converting Doc that want to insert not specified.");
            }

            if (UniqueID.IsNullOrEmpty())
            {
                throw new Exception("Unique ID of Converting Doc that want to insert not specified.");
            }

            if (originfilePath.IsNullOrEmpty())
            {
                throw new Exception("Original File Path that want to insert not specified.");
            }

            if (DocumentID.IsNullOrEmpty())
            {
                throw new Exception("Document ID that want to insert not specified.");
            }

            if (DocumentID.IsNullOrEmpty())
            {
                long lastNo = 0;
                if (m.CONVERTER_DOC.Count() > 0)
                {
                    try
                    {
                        string query = Properties.Resources.SelectLastCONVERTER_DOC;
                        var lastDoc = m.CONVERTER_DOC.SqlQuery(query).FirstOrDefault();
                        if (lastDoc != null)
                        {
                            lastNo = Convert.ToInt64(lastDoc.DOCUMENT_ID) + 1;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                DocumentID = lastNo.ToString();
            }

            // A new row starts at the queued status with zero pages and a reconvert count of zero,
            // which is what GetWaitConvertItems looks for.
            var adddoc = new CONVERTER_DOC
            {
                ID = UniqueID,
                PROJECT_NO = ProjectNo,
                DOCUMENT_URL = originfilePath,
                DOCUMENT_ID = DocumentID,
                CREATE_DATETIME = DateTime.Now,
                STATUS = (int)StatusCodeType.ConvertQStatus,
                TOTAL_PAGE = 0,
                CURRENT_PAGE = 0,
                RECONVERTER = 0
            };

            this.m.CONVERTER_DOC.Add(adddoc);


            // One row was added, so one written entry means success; any other count returns
            // false.
            if (m.SaveChanges() == 1)
            {
                Result = true;
            }

            return Result;
        }

        /// <summary>
        /// Finds the queue row by its ID, then creates or replaces the DOCINFO record that shares
        /// its project number and document number. Returns false when no queue row matches.
        /// </summary>
        public bool SetDocumentInfo(string ConvertID, int totalPage, List<DOCPAGE> pageinfo)
        {
            bool Result = false;

            var iSearchDoc = from n in m.CONVERTER_DOC
                             where n.ID == ConvertID
                             select n;

            if (iSearchDoc.Count() > 0)
            {
                var doc = iSearchDoc.First();
                // A new ID is generated up front, but it is only used when no DOCINFO record
                // exists yet.
                string docID = default(Guid).CreateUniqueGuid().ToString();
                var odoc = m.DOCINFO.Where(n => n.PROJECT_NO == doc.PROJECT_NO).Where(n => n.DOCUMENT_ID == doc.DOCUMENT_ID).FirstOrDefault();

                if (odoc != null)
                {
                    // The old page rows are removed before the new list is attached, so a document
                    // that is converted again keeps only its latest pages.
                    m.DOCPAGE.RemoveRange(odoc.DOCPAGE);
                    odoc.PROJECT_NO = doc.PROJECT_NO;
                    odoc.ORIGINAL_FILE = doc.DOCUMENT_URL;
                    odoc.PAGE_COUNT = totalPage;
                    odoc.DOCPAGE = pageinfo;
                    m.SaveChanges();
                    // On the update path the result is true as soon as the save returns, whatever
                    // number of entries it wrote.
                    Result = true;
                }
                else
                {
                    var adddoc = new DOCINFO()
                    {
                        ID = docID,
                        PROJECT_NO = doc.PROJECT_NO,
                        ORIGINAL_FILE = doc.DOCUMENT_URL,
                        DOCUMENT_ID = doc.DOCUMENT_ID,
                        PAGE_COUNT = totalPage,
                        DOCPAGE = pageinfo
                    };

                    this.m.DOCINFO.Add(adddoc);


                    // The new DOCINFO and each of its pages count as one written entry each. For
                    // example, 3 pages must give 4 saved entries for the result to be true.
                    if (m.SaveChanges() == pageinfo.Count() + 1)
                    {
                        Result = true;
                    }
                }
            }

            return Result;
        }

        #endregion

        #region "Query Convert Items"

        /// <summary>
        /// Returns null when no row matches both the project and the unique ID.
        /// </summary>
        public ConvertItem GetConvertItem(string ProjectNo, string UniqueID)
        {
            ConvertItem rItem = null;
            var iSearchDoc = from n in m.CONVERTER_DOC
                             where n.PROJECT_NO == ProjectNo
                             where n.ID == UniqueID
                             select n;

            if (iSearchDoc.Count() > 0)
            {
                var doc = iSearchDoc.First();
                // The output folder is base path, then project number plus "000", then the
                // document number divided by 100 with the remainder dropped, then the document
                // number. For example, project "P1" and document "1234" give base/P1000/12/1234. A
                // document number that is not numeric makes Convert.ToInt64 throw.
                var convertPath = Path.Combine(
                    GetBaseConvertPath(doc.PROJECT_NO),
                    doc.PROJECT_NO + "000",
                    (Convert.ToInt64(doc.DOCUMENT_ID) / 100).ToString(),
                    doc.DOCUMENT_ID);

                rItem = new ConvertItem(doc.DOCUMENT_ID, doc.PROJECT_NO,
                        doc.ID, doc.DOCUMENT_URL,
                         convertPath);
            }

            return rItem;
        }

        /// <summary>
        /// Gets the convert item by document ID.
        /// </summary>
        public ConvertItem GetConvertItembyDocumentID(string ProjectNo, string DocumentID)
        {
            ConvertItem rItem = null;
            var iSearchDoc = from n in m.CONVERTER_DOC
                             where n.PROJECT_NO == ProjectNo
                             where n.DOCUMENT_ID == DocumentID
                             select n;

            if (iSearchDoc.Count() > 0)
            {
                var doc = iSearchDoc.First();
                var convertPath = Path.Combine(
                    GetBaseConvertPath(doc.PROJECT_NO),
                    doc.PROJECT_NO + "000",
                    (Convert.ToInt64(doc.DOCUMENT_ID) / 100).ToString(),
                    doc.DOCUMENT_ID);

                // Status, page counts and error text are filled in only for finished rows. Any
                // other row gets the same short form that GetConvertItem returns.
                if (doc.STATUS == (int)StatusCodeType.ConvertEnd)
                {
                    rItem = new ConvertItem(doc.DOCUMENT_ID, doc.PROJECT_NO,
                           doc.ID, doc.DOCUMENT_URL,
                           convertPath, doc.STATUS.ToString(), doc.CURRENT_PAGE, doc.TOTAL_PAGE, doc.EXCEPTION);
                }
                else
                {
                    rItem = new ConvertItem(doc.DOCUMENT_ID, doc.PROJECT_NO,
                            doc.ID, doc.DOCUMENT_URL,
                             convertPath);
                }

            }

            return rItem;
        }

        #endregion

        #region "GetWaitQueue"

        /// <summary>
        /// The query is deferred and only runs when enumerated, so it must be read before this
        /// instance is disposed.
        /// </summary>
        public IEnumerable<CONVERTER_DOC> GetWaitConvertItems(List<string> projectList, int TakeCount)
        {
            // Waiting items are queued, document-error or status-error rows of the listed projects
            // that have been requeued fewer than 2 times. One row is kept per document number, the
            // oldest, so duplicates of a document are handed out only once per call, oldest first.
            return m.CONVERTER_DOC
                .Where(n=>projectList.Contains(n.PROJECT_NO))
                .Where(n=>n.RECONVERTER <2 && (n.STATUS == (int)StatusCodeType.ConvertQStatus 
                || n.STATUS == (int)StatusCodeType.ConvertDocError 
                || n.STATUS == (int)StatusCodeType.ConvertStatusError)).GroupBy(g => g.DOCUMENT_ID).OrderBy(g => g.Min(o => o.CREATE_DATETIME))
                .Select(n => n.OrderBy(o => o.CREATE_DATETIME).FirstOrDefault()).Take(TakeCount);
        }

        /// <summary>
        /// The rows are loaded at once with ToList, unlike the deferred result of
        /// GetWaitConvertItems.
        /// </summary>
        public List<CONVERTER_DOC> GetConvertingItems(List<string> projectList)
        {
            // "Converting" means any status above ConvertQStatus and below ConvertEnd, only for listed
            // projects and rows requeued fewer than 2 times, oldest first.
            return m.CONVERTER_DOC.OrderBy(n => n.CREATE_DATETIME).Where(n=>projectList.Contains(n.PROJECT_NO))
                .Where(n => n.STATUS > (int)StatusCodeType.ConvertQStatus && n.STATUS < (int)StatusCodeType.ConvertEnd && n.RECONVERTER < 2).ToList();
        }

        #endregion

        #region SetCleanupQueue
        /// <summary>
        /// Builds the same folder layout as GetConvertItem. Any failure, such as a non-numeric
        /// document number or a missing base path, is replaced by a single generic exception.
        /// </summary>
        private string GetConvertPath(string ProjectNo, string DocumentID)
        {
            try
            {
                string basePath = GetBaseConvertPath(ProjectNo);
                string stampingfoler = ProjectNo + "000";
                long pathint = Convert.ToInt64(DocumentID) / 100;
                return Path.Combine(basePath, stampingfoler, pathint.ToString(), DocumentID);
            }
            catch (Exception)
            {
                throw new Exception("Error occure while making convert path.");
            }
        }

        /// <summary>
        /// Puts the specified convert item back into the queue.
        /// </summary>
        /// <param name="convertID">The convert ID.</param>
        /// <param name="ReConvert">The value added to the reconvert count.</param>
        /// <returns>The number of saved changes, or the number of found items when none was found.</returns>
        public int SetCleanUpItem(string convertID, int ReConvert)
        {
            int Result = 0;
            var iSearchDoc = from n in m.CONVERTER_DOC
                             where n.ID == convertID
                             select n;

            // When no row matches, 0 is returned and nothing is saved.
            Result = iSearchDoc.Count();

            if (iSearchDoc.Count() > 0)
            {
                var doc = iSearchDoc.First();
                // ReConvert is added to the count, so a caller that passes 0 requeues the row
                // without using up one of the retries counted by the wait and converting queries.
                doc.RECONVERTER = doc.RECONVERTER + ReConvert;

                // The creation time is reset to now, which moves the row to the back of the
                // oldest-first order used by GetWaitConvertItems.
                doc.CREATE_DATETIME = DateTime.Now;
                doc.END_DATETIME = null;
                doc.STATUS = (int)StatusCodeType.ConvertQStatus;
                Result = m.SaveChanges();
            }
            return Result;
        }



        #endregion 


        #region CheckStatus

        public List<ConvertItem> GetConvertItems(StatusCodeType statusCodeType)
        {
            List<ConvertItem> converterItems = new List<ConvertItem>();
            var items = (from n in m.CONVERTER_DOC
                         where n.STATUS == (int)statusCodeType
                         select n).ToList();

            if (items.Count() > 0)
            {
                foreach (var item in items)
                {
                    // ConvertState holds the enum name of the stored status, and the folder path
                    // is worked out again for each row by GetConvertPath.
                    ConvertItem rItem = new ConvertItem(item.DOCUMENT_ID, item.PROJECT_NO,
                        item.ID, item.DOCUMENT_URL)
                    {
                        ReConverter = item.RECONVERTER,
                        ServiceID = item.SERVICE_ID,
                        ConvertState = ((StatusCodeType)item.STATUS).ToString(),
                        CreateTime = item.CREATE_DATETIME,
                        TotalPage = item.TOTAL_PAGE,
                        CurrentPageNo = item.CURRENT_PAGE,
                        ConvertPath = GetConvertPath(item.PROJECT_NO, item.DOCUMENT_ID)
                    };
                    converterItems.Add(rItem);
                }
            }

            return converterItems;
        }

        /// <summary>
        /// The rows of the status that pass the where argument, at most takeCount of them.
        /// </summary>
        public List<ConvertItem> GetConvertItems(StatusCodeType statusCodeType, Func<CONVERTER_DOC, bool> where, int takeCount = 100)
        {
            List<ConvertItem> converterItems = new List<ConvertItem>();
            // Because the filter is a Func rather than an expression, every row with the status is
            // loaded first. The filter and Take then run in memory.
            var items = m.CONVERTER_DOC.Where(n => n.STATUS == (int)statusCodeType).Where(where).Take(takeCount).ToList();

            if (items.Count() > 0)
            {
                foreach (var item in items)
                {
                    ConvertItem rItem = new ConvertItem(item.DOCUMENT_ID, item.PROJECT_NO,
                        item.ID, item.DOCUMENT_URL)
                    {
                        ReConverter = item.RECONVERTER,
                        ServiceID = item.SERVICE_ID,
                        ConvertState = ((StatusCodeType)item.STATUS).ToString(),
                        CreateTime = item.CREATE_DATETIME,
                        TotalPage = item.TOTAL_PAGE,
                        CurrentPageNo = item.CURRENT_PAGE,
                        ConvertPath = GetConvertPath(item.PROJECT_NO, item.DOCUMENT_ID)
                    };
                    converterItems.Add(rItem);
                }
            }

            return converterItems;
        }



        public List<ConvertItem> GetServiceAliveItems(string ServiceID)
        {
            List<ConvertItem> converterItems = new List<ConvertItem>();
            // Returns the rows that this service has claimed and that are still in progress,
            // meaning a status between queued and finished with both ends excluded. Only the IDs,
            // project, number and URL are copied into each item.
            var items = (from n in m.CONVERTER_DOC
                         where n.SERVICE_ID == ServiceID
                         where n.STATUS > (int)StatusCodeType.ConvertQStatus
                         where n.STATUS < (int)StatusCodeType.ConvertEnd
                         select n).ToList();

            if (items.Count() > 0)
            {
                foreach (var item in items)
                {
                    ConvertItem rItem = new ConvertItem(item.DOCUMENT_ID, item.PROJECT_NO,
                        item.ID, item.DOCUMENT_URL);

                    converterItems.Add(rItem);
                }
            }

            return converterItems;
        }

        public SERVICE_PROPERTIES GetServiceProperties(string ServiceID)
        {
            SERVICE_PROPERTIES rItem = null;

            var items = from n in m.SERVICE_PROPERTIES
                        where n.ID == ServiceID
                        select n;

            // Returns the first matching settings row, or null when the service ID has none.
            if (items.Count() > 0)
            {
                rItem = items.First();
            }

            return rItem;
        }


        public bool SetConvertState(string ServiceID, string UniqueID, int State, int CurrentPage, int TotalPage, string Error)
        {
            bool Result = false;
            try
            {
                // SingleOrDefault throws when more than one row shares the ID, and that exception
                // is wrapped by the catch below. A missing row makes the method return false
                // without saving.
                var document = m.CONVERTER_DOC.SingleOrDefault(n => n.ID == UniqueID);

                if (document != null)
                {
                    document.SERVICE_ID = ServiceID;
                    document.STATUS = State;
                    document.CURRENT_PAGE = CurrentPage;
                    document.TOTAL_PAGE = TotalPage;

                    // The start time is set only on the first report, except that a page-start
                    // report below always sets it again.
                    if (document.START_DATETIME == null)
                    {
                        document.START_DATETIME = DateTime.Now;
                    }

                    switch ((StatusCodeType)State)
                    {
                        case StatusCodeType.ConvertQStatus:
                            break;
                        case StatusCodeType.ConvertPageStart:
                            document.START_DATETIME = DateTime.Now;
                            break;
                        case StatusCodeType.ConvertPDFStart:
                            break;
                        case StatusCodeType.ConvertXLSStart:
                            break;
                        case StatusCodeType.ConvertEnd:
                            // A finished report sets the current page equal to the total page
                            // count, whatever CurrentPage was passed.
                            document.CURRENT_PAGE = document.TOTAL_PAGE;
                            document.END_DATETIME = DateTime.Now;
                            break;
                        case StatusCodeType.ConvertDocError:
                            // A document, page or status error puts a fixed description in front
                            // of the caller's text. The document and status errors also stamp the
                            // end time, and the page error names the page number passed in.
                            Error = "Error(Installed Application not supported posible file:HWP for Document) \r\n" + Error;
                            document.END_DATETIME = DateTime.Now;
                            break;
                        case StatusCodeType.ConvertPageError:
                            Error = string.Format("Error(Page Convert Error occured when convert from pdf to page on {0} page) \r\n", CurrentPage) + Error;
                            break;
                        case StatusCodeType.ConvertXLSError:
                            break;
                        case StatusCodeType.ConvertStatusError:
                            Error = "Error(Connection Error to database plase contact System Administractor) \r\n" + Error;
                            document.END_DATETIME = DateTime.Now;
                            break;
                        default:
                            break;
                    }

                    // A null stored message is treated as empty so that the text below can be
                    // appended to it.
                    if (document.EXCEPTION == null)
                    {
                        document.EXCEPTION = string.Empty;
                    }

                    // New text is appended only while the stored message is under 255 characters.
                    // One append can push it past that length, after which later errors are not
                    // added.
                    if (document.EXCEPTION.Length < 255)
                    {
                        document.EXCEPTION = document.EXCEPTION + Error;
                    }

                    // Service, status, pages and times are saved on every call, even when the
                    // error text was not appended.
                    m.SaveChanges();
                    Result = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error occured while changing status.", ex);
            }

            return Result;
        }

        #endregion

        #region Private Methods

        private string GetBaseConvertPath(string ProjectNo)
        {
            string filePath = string.Empty;

            // The base path is the VALUE of the first PROPERTIES row whose PROPERTY is the project
            // number and whose TYPE is "CONVERTPATH".
            var iQueryPath = from n in m.PROPERTIES
                                where n.PROPERTY == ProjectNo
                                where n.TYPE == "CONVERTPATH"
                                select n.VALUE;

            if (iQueryPath.Count()>0)
            {
                filePath = iQueryPath.First();
            }
            else
            {
                // With no such row, every path-building caller fails with this message naming the
                // project.
                throw new Exception("BasePath not found project no: " + ProjectNo + ". please set Project base path.");
            }

            return filePath;
        }


        #endregion
    }

}
