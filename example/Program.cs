/*
 * Sets a project's convert folder, queues each DOCUMENT_ID and FILE pair from the command line,
 * prints where each will be converted, then lists the project's wait queue. The folder is written
 * first as a PROPERTIES row of TYPE CONVERTPATH, because GetConvertItem throws for a project with
 * no such row, as the tests expect.
 */
namespace Ixlano.Service.DataBase.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using EntityModel;
    using Extensions;

    /// <summary>
    /// Queues documents of one project on a SQLite file and prints their convert items and the wait queue.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Five is the least: database file, project number, folder, then one DOCUMENT_ID and
            // FILE pair.
            if (args.Length < 5)
            {
                Console.WriteLine("usage: DATABASE_FILE PROJECT_NO CONVERT_FOLDER DOCUMENT_ID FILE [DOCUMENT_ID FILE ...]");
                return 1;
            }

            string connectionString = "Data Source=" + args[0];
            string projectNo = args[1];

            // The project's convert folder is a PROPERTIES row, set here as an operator does.
            using (var model = new IxlanoModel(connectionString))
            {
                var property = model.PROPERTIES.FirstOrDefault(n => n.PROPERTY == projectNo && n.TYPE == "CONVERTPATH");
                if (property == null)
                {
                    property = new PROPERTIES { PROPERTY = projectNo, TYPE = "CONVERTPATH" };
                    model.PROPERTIES.Add(property);
                }
                // VALUE is set on a found row too, so a rerun with another folder replaces the old
                // one.
                property.VALUE = args[2];
                model.SaveChanges();
            }

            using (var db = new ConvertDatabase(connectionString))
            {
                for (int i = 3; i < args.Length; i += 2)
                {
                    string documentId = args[i];
                    // A trailing DOCUMENT_ID without a FILE gets null, and the catch below prints
                    // whatever SetConvertDoc raises so later pairs still run.
                    string file = i + 1 < args.Length ? args[i + 1] : null;
                    // default(Guid) is only the receiver; CreateUniqueGuid ignores it and returns
                    // a new Guid for each document.
                    string convertId = default(Guid).CreateUniqueGuid().ToString();
                    try
                    {
                        db.SetConvertDoc(projectNo, convertId, file, documentId);
                        var item = db.GetConvertItem(projectNo, convertId);
                        Console.WriteLine("{0}  document {1}  -> {2}", item.ConvertID, item.UniqueKey, item.ConvertPath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("document {0}: {1}", documentId, ex.Message);
                    }
                }

                Console.WriteLine("wait queue:");
                // The limit is the number of pairs, a trailing DOCUMENT_ID included: 7 arguments
                // give (7 - 2) / 2 = 2, and 6 also give 2.
                foreach (var doc in db.GetWaitConvertItems(new List<string> { projectNo }, (args.Length - 2) / 2))
                {
                    Console.WriteLine("{0}  document {1}  {2}", doc.ID, doc.DOCUMENT_ID, doc.DOCUMENT_URL);
                }
            }

            return 0;
        }
    }
}
