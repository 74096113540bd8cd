/*
 * An NUnit fixture that drives the import program's own windows, local (FormMain) or network
 * (FormMainNetwork) as picked by each case's flag, and then reads the SQL tables back through
 * Harness queries. A typical test opens a Window, browses to a sample Access file and runs an
 * import by the name of its radio button. It then checks the message boxes shown, the single log
 * produced and the rows written: reference numbers, links between tables and how failed rows are
 * reported. The program's entry point and the numbering queries are also tested directly.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ImportData.DSProcTableAdapters;
using NUnit.Framework;

namespace ImportData.Tests
{
    /// <summary>
    /// Each job through the real forms and their own buttons, against the SQL Server stand-in,
    /// with tests/data/import.mdb (../shared/sample-access.json plus a property whose owner code
    /// maps to no owner, and an undated diary row; a property kind with an apostrophe, a property
    /// with no bed count, and a failing property ahead of another of its year).
    /// </summary>
    [TestFixture]
    public class ImportTests
    {
        /// <summary>
        /// Computed once from the local clock as four digits; the tests expect rows the import
        /// numbers by the year of the run, such as new providers and an undated tenant, under this
        /// year.
        /// </summary>
        static readonly string Year = DateTime.Now.ToString("yyyy");

        /// <summary>
        /// NUnit runs this before every case, each TestCase row included, so each test seeds its
        /// own rows after the tables are emptied.
        /// </summary>
        [SetUp]
        public void EmptyDatabase()
        {
            Harness.EmptyTables();
        }

        /// <summary>
        /// Gives the first column of the first row, or null when no row matches; a matching row
        /// with a NULL column gives DBNull.Value, which the asserts below rely on to tell an
        /// unlinked row from a missing one.
        /// </summary>
        static object Value(string sql)
        {
            DataTable table = Harness.Query(sql);
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        [TestCase(false, false)]
        [TestCase(false, true)]
        [TestCase(true, false)]
        [TestCase(true, true)]
        public void Start_OpensTheFormForItsArguments_AndExitOrClosingTheWindowEndsTheProgram(bool network, bool exitButton)
        {
            // With the flag set, the connection string is the program's only argument and the
            // network form is expected; with no arguments the local form is expected.
            string[] args = network ? new[] { Harness.NetworkConnection } : new string[0];
            Exception failure = null;
            // Main runs on its own thread so its message loop does not block the test; any
            // exception (wrapped by reflection's Invoke) is kept and shown in the assert message
            // if no form appears.
            var program = new Thread(() => { try { typeof(FormMain).Assembly.EntryPoint.Invoke(null, new object[] { args }); } catch (Exception e) { failure = e; } });
            program.Start();
            Form form = null;
            // Polls 200 times at 50 ms, about ten seconds in all, for a form of exactly the
            // expected type among the process's open forms.
            for (int i = 0; i < 200 && form == null; i++)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == (network ? typeof(FormMainNetwork) : typeof(FormMain)));
            }
            Assert.IsNotNull(form, "The form did not open. " + failure);
            if (network)
            {
                // The network form is expected to keep the argument it was started with in this
                // member.
                Assert.AreEqual(Harness.NetworkConnection, Harness.Member<string>(form, "connectionforsql"));
            }
            // The click or close is marshalled onto the program's thread, since the form's
            // controls belong to that thread.
            form.Invoke(new Action(() =>
            {
                if (exitButton) Harness.Member<Button>(form, "btnExit").PerformClick();
                else form.Close();
            }));
            // Join returns true only if Main returned within ten seconds, which means closing the
            // form ended the message loop.
            Assert.IsTrue(program.Join(10000), "The program did not end.");
        }

        [TestCase(false)]
        [TestCase(true)]
        public void Browse_PutsTheChosenFileInTheBoxAndBuildsTheAccessConnection(bool network)
        {
            using (var window = new Window(network))
            {
                window.Browse("import.mdb");
                Assert.AreEqual(Window.DataPath("import.mdb"), Harness.Member<TextBox>(window.Form, "txtBrowseFilePath").Text);
                // The trailing semicolon makes the check fail if the Data Source held a longer
                // path that merely starts with this one.
                StringAssert.Contains("Data Source=" + Window.DataPath("import.mdb") + ";", Harness.Member<string>(window.Form, "ConnectionForAccess"));
            }
        }

        [TestCase(false)]
        [TestCase(true)]
        public void HolidayMakerOnly_NumbersEachTenantByTheYearItWasAdded(bool network)
        {
            // Seeds 2015 up to 0007 so the two 2015 tenants must continue at 0008 and 0009, while
            // the 2014 tenant starts at 0001 because no 2014 reference exists.
            Harness.Execute("INSERT INTO tblHolidayMakers (RefNo) VALUES ('H2015/0007')");
            using (var window = new Window(network))
            {
                window.Browse("import.mdb");
                window.Import("rdbHolidayMaker");
                CollectionAssert.AreEqual(new[] { "Holiday Maker Table Saved" }, window.Messages);
                // Exactly one log is expected for the job, and all four tenants are added.
                StringAssert.Contains("4 records out of 4 added.", window.Logs.Single());
            }
            Assert.AreEqual("H2014/0001", Value("SELECT RefNo FROM tblHolidayMakers WHERE FName = 'Mr P Fairclough'"));
            // The apostrophe is doubled to fit inside the SQL string literal.
            Assert.AreEqual("H2015/0008", Value("SELECT RefNo FROM tblHolidayMakers WHERE FName = 'Mrs A O''Neill'"));
            Assert.AreEqual("H" + Year + "/0001", Value("SELECT RefNo FROM tblHolidayMakers WHERE FName = 'Herr K Müller'"));
            Assert.AreEqual("H2015/0009", Value("SELECT RefNo FROM tblHolidayMakers WHERE FName = 'Dr & Mrs S Patel'"));
            Assert.AreEqual(new object[] { "27 Beech Avenue Didsbury", "0161 496 0110", "p.fairclough@example.co.uk" }, Harness.Query("SELECT AddressL1, EveTel, Email1 FROM tblHolidayMakers WHERE RefNo = 'H2014/0001'").Rows[0].ItemArray);
        }

        [TestCase(false)]
        [TestCase(true)]
        public void HolidayMakerAndHistory_LinksEachDiaryRowToItsHolidayMaker_AndListsFailedRowsOnce(bool network)
        {
            string log;
            using (var window = new Window(network))
            {
                window.Browse("import.mdb");
                window.Import("rdbHolidayMakerAndHistory");
                CollectionAssert.AreEqual(new[] { "Holiday Maker and History Table Saved" }, window.Messages);
                log = window.Logs.Single();
            }
            // Of the six rows, the undated diary row is the only failure, and it is logged with an
            // empty event time.
            StringAssert.Contains("5 records out of 6 added.\r\nThe following 1 records could not be added.\r\nEvent Time:\tEvent Type:Undated", log);
            // Splitting on the header gives one more piece than it has occurrences, so a result of
            // 1 means the holiday maker section was written once and not again for the failed
            // history row.
            Assert.AreEqual(1, log.Split(new[] { "Holiday Makers:" }, StringSplitOptions.None).Length - 1, "A failed history entry repeats the log.");
            Assert.AreEqual(4, Harness.Query("SELECT * FROM tblHolidayMakers").Rows.Count);
            Assert.AreEqual("H2014/0001", Value("SELECT HolidayMakerRefNo FROM tblHistories WHERE EventType = 'Booking'"));
            Assert.AreEqual(new DateTime(2014, 5, 3), Value("SELECT EventTime FROM tblHistories WHERE EventType = 'Booking'"));
            // With no providers or properties imported by this job, those links on the histories
            // stay NULL.
            Assert.AreEqual(DBNull.Value, Value("SELECT HolidayMakerRefNo FROM tblHistories WHERE EventType = 'Maintenance'"));
            Assert.AreEqual(DBNull.Value, Value("SELECT PropertyRefNo FROM tblHistories WHERE EventType = 'Booking'"));
        }

        [TestCase(false)]
        [TestCase(true)]
        public void OwnerProviderPropertyAndHolidayMaker_ImportsEveryTableWithItsLinks(bool network)
        {
            // Provider references carry the year of the run, so the expected numbers are built
            // from it.
            string m = "M" + Year + "/";
            // A stored 0004 makes the imported providers continue at 0005, 0006 and 0007.
            Harness.Execute("INSERT INTO tblMaintenanceProviders (RefNo) VALUES ('" + m + "0004')");
            string log;
            using (var window = new Window(network))
            {
                window.Browse("import.mdb");
                window.Import("rdbOwnerAndProperty");
                // The failing property gives one summary message instead of the success message.
                CollectionAssert.AreEqual(new[] { "Some data could not be saved." }, window.Messages);
                log = window.Logs.Single();
            }
            // The failed property is named in the log by its old code.
            StringAssert.Contains("Ref No:P002", log);
            Assert.AreEqual(1, log.Split(new[] { "Owners:" }, StringSplitOptions.None).Length - 1, "A failed history entry repeats the log.");
            // Providers go on from the stored number, each under the reference recorded for its code.
            Assert.AreEqual("Trewin Plumbing & Heating", Value("SELECT CompanyName FROM tblMaintenanceProviders WHERE RefNo = '" + m + "0005'"));
            Assert.AreEqual("Brightwater Cleaning", Value("SELECT CompanyName FROM tblMaintenanceProviders WHERE RefNo = '" + m + "0007'"));
            // Owners, with spaced addresses and one link per known provider code.
            Assert.AreEqual("Penlee House Raginnis Hill", Value("SELECT AddressL1 FROM tblOwners WHERE RefNo = 'O2009/0001'"));
            Assert.AreEqual(3, Harness.Query("SELECT * FROM tblOwners").Rows.Count);
            // Rows with no property are owner-to-provider links; each of the three owners is
            // expected to get one per provider code that maps.
            CollectionAssert.AreEquivalent(new[] { "O2009/0001:" + m + "0005:Trewin Plumbing & Heating", "O2009/0001:" + m + "0006:Kernow Sparks Ltd", "O2012/0001:" + m + "0006:Kernow Sparks Ltd", "O2015/0001:" + m + "0005:Trewin Plumbing & Heating" },
                Harness.Query("SELECT OwnerRefNo, MainProvRefNo, CompanyName FROM tblPropertyMaintenance WHERE PropertyRefNo IS NULL").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2]).ToArray());
            // Properties: P001 and P005 (2009), P003 (2010, no bed count), P004 (2015, no Prop_INF2 row); P002 (2009)
            // fails on its bed count, and its number goes to P005.
            DataRow gull = Harness.Query("SELECT * FROM tblProperties WHERE RefNo = 'P2009/0001'").Rows[0];
            // ShortBreaks is expected as the text True, the fourth utility as NULL, and the
            // cleaner and caretaker as provider references.
            Assert.AreEqual(new object[] { "Gull Cottage", "Cottage", 4, "True", "Active", "Electricity", "Gas", "Water", DBNull.Value, m + "0007", m + "0005", 4 },
                new[] { "PropName", "PropertyType", "Sleeps", "ShortBreaks", "Status", "UtilityProvider1", "UtilityProvider2", "UtilityProvider3", "UtilityProvider4", "PropClean", "PropCareTaker", "Rating" }.Select(c => gull[c]).ToArray());
            // A property without name, kind, status or bed count is expected to get a placeholder
            // name, the kind Other, and NULL for the rest.
            DataRow chy = Harness.Query("SELECT * FROM tblProperties WHERE RefNo = 'P2010/0001'").Rows[0];
            Assert.AreEqual(new object[] { "Imported Property", "Other", DBNull.Value, DBNull.Value }, new[] { "PropName", "PropertyType", "Status", "Sleeps" }.Select(c => chy[c]).ToArray());
            // This property's kind is expected to be stored as Other.
            Assert.AreEqual(new object[] { "Harbour Loft", "Other" }, Harness.Query("SELECT PropName, PropertyType FROM tblProperties WHERE RefNo = 'P2009/0002'").Rows[0].ItemArray);
            // The property with no Prop_INF2 row keeps NULL for both bed count and short breaks.
            Assert.AreEqual(new object[] { "Trelowarren Keep", DBNull.Value, DBNull.Value }, Harness.Query("SELECT PropName, Sleeps, ShortBreaks FROM tblProperties WHERE RefNo = 'P2015/0001'").Rows[0].ItemArray);
            // Four of the five source properties are saved.
            Assert.AreEqual(4, Harness.Query("SELECT * FROM tblProperties").Rows.Count);
            // One price band, created because there was none, on every property.
            DataTable bands = Harness.Query("SELECT BandID, BandName FROM tblPriceBands");
            // Single also asserts that exactly one band exists.
            Assert.AreEqual("Temporary Price Band", bands.Rows.Cast<DataRow>().Single()["BandName"]);
            Assert.AreEqual(0, Harness.Query("SELECT * FROM tblProperties WHERE PriceBand <> '" + bands.Rows[0]["BandID"] + "'").Rows.Count);
            // Property links; an owner code that maps to no owner gives NULL links, not a stop. The failed
            // P002 maps to no property, so nothing of it goes to P005's number.
            CollectionAssert.AreEquivalent(new[] { "P2009/0001:O2009/0001:" + m + "0006", "P2009/0001:O2009/0001:" + m + "0005", "P2009/0001:O2009/0001:" + m + "0005", "P2015/0001:O2015/0001:" + m + "0005", "P2009/0002::" + m + "0005", "P2009/0002::" + m + "0006" },
                Harness.Query("SELECT PropertyRefNo, OwnerRefNo, MainProvRefNo FROM tblPropertyMaintenance WHERE PropertyRefNo IS NOT NULL").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2]).ToArray());
            // Every ownership is at 100 percent; a NULL column concatenates as an empty string, so
            // the owner with no property shows as ":O2012/0001:100" and the unmapped owner code as
            // "P2009/0002::100".
            CollectionAssert.AreEquivalent(new[] { "P2009/0001:O2009/0001:100", ":O2012/0001:100", "P2010/0001:O2009/0001:100", "P2015/0001:O2015/0001:100", "P2009/0002::100" },
                Harness.Query("SELECT PropertyRefNo, OwnerRefNo, PercentOwn FROM tblPropertyOwnerships").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2]).ToArray());
            // This job imports the holiday makers as well.
            Assert.AreEqual(4, Harness.Query("SELECT * FROM tblHolidayMakers").Rows.Count);
            // Histories link every entity whose old code maps.
            Assert.AreEqual(new object[] { "P2009/0001", "O2009/0001", "H2014/0001", DBNull.Value }, Harness.Query("SELECT PropertyRefNo, OwnerRefNo, HolidayMakerRefNo, MaintenanceRefNo FROM tblHistories WHERE EventType = 'Booking'").Rows[0].ItemArray);
            // A maintenance entry links to the provider reference recorded for its old code.
            Assert.AreEqual(m + "0005", Value("SELECT MaintenanceRefNo FROM tblHistories WHERE EventType = 'Maintenance'"));
            // The complaint is expected to keep a NULL property link.
            Assert.AreEqual(DBNull.Value, Value("SELECT PropertyRefNo FROM tblHistories WHERE EventType = 'Complaint'"));
            Assert.AreEqual("P2015/0001", Value("SELECT PropertyRefNo FROM tblHistories WHERE EventType = 'Note'"));
            // All five histories are saved.
            Assert.AreEqual(5, Harness.Query("SELECT * FROM tblHistories").Rows.Count);
        }

        [TestCase(false)]
        [TestCase(true)]
        public void Checks_StopTheImportWithTheirMessage(bool network)
        {
            using (var window = new Window(network))
            {
                // Run before any file is chosen; the check must stop the job before anything is
                // written, price bands included.
                window.Import("rdbHolidayMaker");
                Assert.AreEqual(0, Harness.Query("SELECT * FROM tblPriceBands").Rows.Count, "A price band was written with no file chosen.");
                // A file that is not a valid Access database, then one with no table for the
                // history, each give their own message in the order they ran.
                window.Browse("notaccess.mdb");
                window.Import("rdbHolidayMaker");
                window.Browse("nodiary.mdb");
                window.Import("rdbHolidayMakerAndHistory");
                CollectionAssert.AreEqual(new[] { "Please Select an Access File", "Invalid or Corrupted Source DataBase", "Could not Find Table for History" }, window.Messages);
            }
            // None of the three stopped jobs has written a tenant.
            Assert.AreEqual(0, Harness.Query("SELECT * FROM tblHolidayMakers").Rows.Count);
        }

        [TestCase(false)]
        [TestCase(true)]
        public void Import_SaysSoAndStopsWhenSqlServerCannotBeReached(bool network)
        {
            // The server is restarted in the finally block, so later tests can reach it even when
            // an assert here fails.
            Harness.StopServer();
            try
            {
                using (var window = new Window(network))
                {
                    window.Browse("import.mdb");
                    window.Import("rdbHolidayMaker");
                    // The two forms report an unreachable server differently: the network form
                    // shows the client library's error text, the local form its own message.
                    if (network)
                    {
                        // FormMainNetwork shows SqlClient's own error 40: no connection could be opened.
                        StringAssert.Contains("error: 40", window.Messages.Single());
                    }
                    else
                    {
                        CollectionAssert.AreEqual(new[] { "Connection to Holiday Maker Database Failed" }, window.Messages);
                    }
                }
            }
            finally
            {
                Harness.StartServer();
            }
            // Checked after the restart, as the table cannot be read while the server is stopped.
            Assert.AreEqual(0, Harness.Query("SELECT * FROM tblHolidayMakers").Rows.Count);
        }

        [Test]
        public void NextNumbers_CountOnlyTheirOwnTableAndPrefix()
        {
            // O2016/0042 has a different year and O2015X0050 lacks the slash, so only 0009 and
            // 0010 match the O2015/ prefix.
            Harness.Execute("INSERT INTO tblOwners (RefNo) VALUES ('O2015/0009'), ('O2015/0010'), ('O2016/0042'), ('O2015X0050')");
            Harness.Execute("INSERT INTO tblProperties (RefNo) VALUES ('P2015/0077')");
            var queries = new QueriesTableAdapter();
            // The highest matching number is 10, so the next is 11; a prefix with no rows starts
            // at 1.
            Assert.AreEqual("11", queries.GetNextOwnerID("O2015/").ToString());
            Assert.AreEqual("1", queries.GetNextOwnerID("O2017/").ToString());
            Assert.AreEqual("78", queries.GetNextPropertyID("P2015/").ToString());
            // The owner prefix gives 1 here because each query counts only its own table.
            Assert.AreEqual("1", queries.GetNextHolidayMakerID("O2015/").ToString());
            Assert.AreEqual("1", queries.GetNextMaintenanceProviderID("M2015/").ToString());
        }
    }
}
