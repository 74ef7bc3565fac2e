/*
 * Checks ConvertDatabase against a real SQLite file per test: the constructor seeds project 7's
 * CONVERTPATH row and Dispose deletes the file. Queue adds rows through SetConvertDoc and, when a
 * state is given, sets it through SetConvertState as svc1 at page 1 of 3. Row reads a row back
 * through a fresh IxlanoModel, so each check sees what was saved and not what a context still
 * holds. The expected values fix which rows wait, how convert paths are laid out, how states and
 * error text are stored, and how ConvertItem equality works.
 */
namespace Ixlano.Service.DataBase.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using EntityModel;
    using Interface;
    using Message;
    using Xunit;

    /// <summary>
    /// Each test runs ConvertDatabase on its own temporary SQLite file.
    /// </summary>
    public class ConvertDatabaseTests : IDisposable
    {
        /// <summary>
        /// A new Guid name per instance keeps tests apart, since xUnit creates a new instance for
        /// each test.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        private readonly string connectionString;
        private readonly ConvertDatabase m;
        /// <summary>
        /// Every expected convert path begins with this base folder.
        /// </summary>
        private readonly string basePath = Path.Combine(Path.GetTempPath(), "convert");

        public ConvertDatabaseTests()
        {
            this.connectionString = "Data Source=" + this.file;
            this.m = new ConvertDatabase(this.connectionString);
            using (var model = new IxlanoModel(this.connectionString))
            {
                // Only project 7 gets a CONVERTPATH row, so project 8 serves as the project
                // without a base folder.
                model.PROPERTIES.Add(new PROPERTIES { PROPERTY = "7", TYPE = "CONVERTPATH", VALUE = this.basePath });
                model.SaveChanges();
            }
        }

        public void Dispose()
        {
            this.m.Dispose();
            File.Delete(this.file);
        }

        private CONVERTER_DOC Row(string id)
        {
            using (var model = new IxlanoModel(this.connectionString))
            {
                // Single throws when the ID is missing or repeated, so a lost or duplicated row
                // fails the test.
                return model.CONVERTER_DOC.Single(n => n.ID == id);
            }
        }

        /// <summary>
        /// A state is set with page 1 of 3, and later tests rely on TOTAL_PAGE being 3.
        /// </summary>
        private void Queue(string id, string documentId, StatusCodeType? state = null, string project = "7", string service = "svc1")
        {
            Assert.True(this.m.SetConvertDoc(project, id, "/in/" + id + ".doc", documentId));
            if (state != null)
            {
                Assert.True(this.m.SetConvertState(service, id, (int)state, 1, 3, null));
            }
        }

        [Fact]
        public void SetConvertDoc_QueuesTheDocument()
        {
            Queue("a", "12345");

            var row = Row("a");
            Assert.Equal(("7", "12345", "/in/a.doc"), (row.PROJECT_NO, row.DOCUMENT_ID, row.DOCUMENT_URL));
            Assert.Equal((int)StatusCodeType.ConvertQStatus, row.STATUS);
            // A newly queued row has no pages and no retries.
            Assert.Equal((0, 0, 0), (row.TOTAL_PAGE, row.CURRENT_PAGE, row.RECONVERTER));
        }

        [Theory]
        [InlineData("", "a", "f", "1", "ProjectID of Converting Doc that want to insert not specified.")]
        [InlineData("7", null, "f", "1", "Unique ID of Converting Doc that want to insert not specified.")]
        [InlineData("7", "a", "", "1", "Original File Path that want to insert not specified.")]
        [InlineData("7", "a", "f", "", "Document ID that want to insert not specified.")]
        public void SetConvertDoc_EmptyArgumentThrowsItsMessage(string project, string id, string file, string documentId, string message)
        {
            // Each empty or null argument is expected to raise a plain Exception whose message
            // names that argument.
            var ex = Assert.Throws<Exception>(() => this.m.SetConvertDoc(project, id, file, documentId));
            Assert.Equal(message, ex.Message);
        }

        [Fact]
        public void SetDocumentInfo_AddsThenReplacesPages()
        {
            Queue("a", "12345");

            Assert.True(this.m.SetDocumentInfo("a", 3, new List<DOCPAGE> { new DOCPAGE(), new DOCPAGE(), new DOCPAGE() }));
            // The second call for the same convert ID replaces the first, so three pages become
            // two.
            Assert.True(this.m.SetDocumentInfo("a", 2, new List<DOCPAGE> { new DOCPAGE(), new DOCPAGE() }));
            // An unknown convert ID returns false and adds nothing.
            Assert.False(this.m.SetDocumentInfo("unknown", 1, new List<DOCPAGE>()));

            using (var model = new IxlanoModel(this.connectionString))
            {
                var info = model.DOCINFO.Single();
                // DOCINFO takes PROJECT_NO, DOCUMENT_ID and DOCUMENT_URL from the queued row, and
                // PAGE_COUNT from the last call.
                Assert.Equal(("7", "12345", "/in/a.doc", 2), (info.PROJECT_NO, info.DOCUMENT_ID, info.ORIGINAL_FILE, info.PAGE_COUNT));
                Assert.Equal(2, model.DOCPAGE.Count(n => n.DOCINFO_ID == info.ID));
                // Only two DOCPAGE rows remain in the whole table, so the three from the first
                // call were removed.
                Assert.Equal(2, model.DOCPAGE.Count());
            }
        }

        [Fact]
        public void GetConvertItem_BuildsTheConvertPath()
        {
            Queue("a", "12345");
            Queue("b", "1", project: "8");

            var item = this.m.GetConvertItem("7", "a");
            Assert.Equal(("12345", "7", "a", "/in/a.doc"), (item.UniqueKey, item.ProjectNumber, item.ConvertID, item.OriginfilePath));
            // Project 7 with document 12345 maps to base/7000/123/12345; the tests with documents
            // 100 and 200 expect folders 1 and 2 at that level.
            Assert.Equal(Path.Combine(this.basePath, "7000", "123", "12345"), item.ConvertPath);
            // An unknown convert ID gives null, but a known one in a project without CONVERTPATH
            // throws.
            Assert.Null(this.m.GetConvertItem("7", "unknown"));
            var ex = Assert.Throws<Exception>(() => this.m.GetConvertItem("8", "b"));
            Assert.StartsWith("BasePath not found project no: 8.", ex.Message);
        }

        [Fact]
        public void GetConvertItembyDocumentID_OnlyAFinishedItemCarriesItsState()
        {
            Queue("a", "100");
            Queue("b", "200", StatusCodeType.ConvertPageStart);
            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertEnd, 1, 3, "warn"));

            var done = this.m.GetConvertItembyDocumentID("7", "100");
            Assert.Equal(("a", Path.Combine(this.basePath, "7000", "1", "100")), (done.ConvertID, done.ConvertPath));
            // A finished item reports its state as the number's text, and CurrentPageNo is 3
            // though 1 was passed, since ending sets the current page to the total.
            Assert.Equal((((int)StatusCodeType.ConvertEnd).ToString(), 3, 3, "warn"), (done.ConvertState, done.CurrentPageNo, done.TotalPage, done.Exception));

            var running = this.m.GetConvertItembyDocumentID("7", "200");
            Assert.Equal(("b", Path.Combine(this.basePath, "7000", "2", "200")), (running.ConvertID, running.ConvertPath));
            // An unfinished item leaves state, pages and exception at their defaults.
            Assert.Equal(((string)null, 0, 0, (string)null), (running.ConvertState, running.CurrentPageNo, running.TotalPage, running.Exception));
        }

        [Fact]
        public void GetWaitConvertItems_TakesQueuedAndRetryableErrorsOncePerDocument()
        {
            Queue("a", "100");
            Queue("a2", "100");
            Queue("b", "101", StatusCodeType.ConvertDocError);
            Queue("c", "102", StatusCodeType.ConvertStatusError);
            Queue("d", "103", StatusCodeType.ConvertPageError);
            Queue("e", "104", StatusCodeType.ConvertPDFStart);
            Queue("f", "105", StatusCodeType.ConvertEnd);
            Queue("g", "106", project: "8");

            var items = this.m.GetWaitConvertItems(new List<string> { "7" }, 10).ToList();
            // Queued rows and the ConvertDocError and ConvertStatusError rows wait; the
            // ConvertPageError, started and ended rows do not, and neither does project 8's row.
            // Document 100, queued as both a and a2, appears only once.
            Assert.Equal(new[] { "100", "101", "102" }, items.Select(n => n.DOCUMENT_ID).OrderBy(n => n));
            // The second argument caps the count: 2 of the 3 waiting documents.
            Assert.Equal(2, this.m.GetWaitConvertItems(new List<string> { "7" }, 2).Count());
        }

        [Fact]
        public void GetConvertingItems_ListsConvertingRowsOfTheProjectsOldestFirst()
        {
            Queue("a", "100");
            Queue("b", "101");
            Queue("c", "102");
            Queue("q", "103");
            Queue("end", "104", StatusCodeType.ConvertEnd);
            Queue("other", "105", StatusCodeType.ConvertPageStart, project: "8");
            // States are set in c, b, a order, so the expected a, b, c order follows queue order
            // and not update order. Rows q and end are not converting, and project 8 is not asked
            // for.
            Assert.True(this.m.SetConvertState("svc1", "c", (int)StatusCodeType.ConvertXLSStart, 1, 3, null));
            Assert.True(this.m.SetConvertState("svc1", "b", (int)StatusCodeType.ConvertPDFStart, 1, 3, null));
            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertPageStart, 1, 3, null));

            var items = this.m.GetConvertingItems(new List<string> { "7" });
            Assert.Equal(new[] { "a", "b", "c" }, items.Select(n => n.ID));
        }

        [Fact]
        public void SetCleanUpItem_RequeuesUntilTheItemLeavesTheWaitQueue()
        {
            Queue("a", "100", StatusCodeType.ConvertEnd);

            // A found row gives 1; it goes back to ConvertQStatus with RECONVERTER counted up and
            // END_DATETIME cleared.
            Assert.Equal(1, this.m.SetCleanUpItem("a", 1));
            var row = Row("a");
            Assert.Equal(((int)StatusCodeType.ConvertQStatus, 1, (DateTime?)null), (row.STATUS, row.RECONVERTER, row.END_DATETIME));
            Assert.Single(this.m.GetWaitConvertItems(new List<string> { "7" }, 10));

            Assert.Equal(1, this.m.SetCleanUpItem("a", 1));
            Assert.Equal(2, Row("a").RECONVERTER);
            // With 1 passed, the row still waits at RECONVERTER 1 but no longer at 2.
            Assert.Empty(this.m.GetWaitConvertItems(new List<string> { "7" }, 10));
            // An unknown ID gives 0.
            Assert.Equal(0, this.m.SetCleanUpItem("unknown", 1));
        }

        [Fact]
        public void GetConvertItems_FillsStateServiceAndPath()
        {
            Queue("a", "100", StatusCodeType.ConvertEnd);
            Queue("b", "200", StatusCodeType.ConvertEnd);
            Queue("c", "300", StatusCodeType.ConvertPageStart);

            var items = this.m.GetConvertItems(StatusCodeType.ConvertEnd);
            Assert.Equal(new[] { "a", "b" }, items.Select(n => n.ConvertID).OrderBy(n => n));
            var item = items.Single(n => n.ConvertID == "a");
            // ConvertState here is the enum name, unlike the number text from
            // GetConvertItembyDocumentID, and ServiceID and pages come from the row.
            Assert.Equal(("ConvertEnd", "svc1", 3, 3), (item.ConvertState, item.ServiceID, item.CurrentPageNo, item.TotalPage));
            Assert.Equal(Path.Combine(this.basePath, "7000", "1", "100"), item.ConvertPath);

            // The overload with a filter and a limit is expected to fill state, service and path
            // the same way.
            var limited = this.m.GetConvertItems(StatusCodeType.ConvertEnd, n => true, 1);
            Assert.Equal(("ConvertEnd", "svc1"), (limited.Single().ConvertState, limited.Single().ServiceID));
            Assert.NotNull(limited.Single().ConvertPath);
            Assert.Equal("b", this.m.GetConvertItems(StatusCodeType.ConvertEnd, n => n.ID == "b").Single().ConvertID);
        }

        [Fact]
        public void GetServiceAliveItemsAndProperties_BelongToTheService()
        {
            Queue("a", "100", StatusCodeType.ConvertPageStart);
            Queue("b", "101", StatusCodeType.ConvertXLSStart);
            Queue("c", "102", StatusCodeType.ConvertEnd);
            Queue("d", "103", StatusCodeType.ConvertPageStart, service: "svc2");
            using (var model = new IxlanoModel(this.connectionString))
            {
                model.SERVICE_PROPERTIES.Add(new SERVICE_PROPERTIES { ID = "svc1" });
                model.SaveChanges();
            }

            // Only svc1's rows in a started state are alive; the ended row and svc2's row are left
            // out.
            Assert.Equal(new[] { "a", "b" }, this.m.GetServiceAliveItems("svc1").Select(n => n.ConvertID).OrderBy(n => n));
            Assert.Equal("svc1", this.m.GetServiceProperties("svc1").ID);
            // A service without a SERVICE_PROPERTIES row gives null.
            Assert.Null(this.m.GetServiceProperties("svc2"));
        }

        [Fact]
        public void SetConvertState_SetsStateOnceStartedAndEndsWithAllPages()
        {
            Queue("a", "100");

            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertPDFStart, 2, 5, null));
            var started = Row("a");
            Assert.Equal(("svc1", (int)StatusCodeType.ConvertPDFStart, 2, 5), (started.SERVICE_ID, started.STATUS, started.CURRENT_PAGE, started.TOTAL_PAGE));
            Assert.NotNull(started.START_DATETIME);
            Assert.Null(started.END_DATETIME);

            // Another service ends the row: SERVICE_ID follows the latest caller, and CURRENT_PAGE
            // becomes TOTAL_PAGE, so 4 of 5 is stored as 5 of 5.
            Assert.True(this.m.SetConvertState("svc2", "a", (int)StatusCodeType.ConvertEnd, 4, 5, null));
            var ended = Row("a");
            Assert.Equal(("svc2", (int)StatusCodeType.ConvertEnd, 5, 5), (ended.SERVICE_ID, ended.STATUS, ended.CURRENT_PAGE, ended.TOTAL_PAGE));
            // START_DATETIME is set on the first start and kept after that.
            Assert.Equal(started.START_DATETIME, ended.START_DATETIME);
            Assert.NotNull(ended.END_DATETIME);

            // An unknown ID returns false.
            Assert.False(this.m.SetConvertState("svc1", "unknown", (int)StatusCodeType.ConvertEnd, 1, 1, null));
        }

        /// <summary>
        /// Three error states put their own text and a CR LF before the given error;
        /// ConvertXLSError stores the error alone. The page error text carries the current page, 2.
        /// </summary>
        [Theory]
        [InlineData(StatusCodeType.ConvertDocError, "Error(Installed Application not supported posible file:HWP for Document) \r\nboom")]
        [InlineData(StatusCodeType.ConvertPageError, "Error(Page Convert Error occured when convert from pdf to page on 2 page) \r\nboom")]
        [InlineData(StatusCodeType.ConvertStatusError, "Error(Connection Error to database plase contact System Administractor) \r\nboom")]
        [InlineData(StatusCodeType.ConvertXLSError, "boom")]
        public void SetConvertState_ErrorPutsItsTextBeforeTheError(StatusCodeType state, string exception)
        {
            Queue("a", "100");

            Assert.True(this.m.SetConvertState("svc1", "a", (int)state, 2, 3, "boom"));
            Assert.Equal(exception, Row("a").EXCEPTION);
        }

        [Fact]
        public void SetConvertState_ErrorTextStopsGrowingAt255Characters()
        {
            Queue("a", "100");
            string error = new string('x', 250);

            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertXLSError, 1, 3, error));
            // The first call stores 250 characters; the second appends because 250 is under 255,
            // giving 500; the third adds nothing because 500 is past 255.
            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertXLSError, 1, 3, error));
            Assert.True(this.m.SetConvertState("svc1", "a", (int)StatusCodeType.ConvertXLSError, 1, 3, error));
            Assert.Equal(500, Row("a").EXCEPTION.Length);
        }

        [Fact]
        public void Constructor_ThrowsWhenTheDatabaseCannotBeOpened()
        {
            // The path goes through the database file, which is a file and not a folder, so it
            // can't be opened and the constructor is expected to throw.
            Assert.ThrowsAny<Exception>(() => new ConvertDatabase("Data Source=" + Path.Combine(this.file, "missing", "x.db")));
        }

        [Fact]
        public void ConvertItem_IsIdentifiedByProjectAndID()
        {
            var item = new ConvertItem("1", "7", "a", "/in/a.doc", "/out/a");
            // This uses another constructor with only project and ID, and sets a different state
            // and page count.
            var same = new ConvertItem("7", "a") { ConvertState = "ConvertEnd", TotalPage = 3 };

            Assert.True(item.Equals(same));
            Assert.True(item.Equals((object)same));
            // Equal items give equal hash codes, so ConvertItem works as a dictionary or set key.
            Assert.Equal(item.GetHashCode(), same.GetHashCode());
            Assert.False(item.Equals(new ConvertItem("8", "a")));
            Assert.False(item.Equals(new ConvertItem("7", "b")));
            // Only project number and convert ID decide equality: state and pages don't matter, a
            // different project or ID is unequal, and so is null.
            Assert.False(item.Equals(null));
        }
    }
}
