/*
 * Copies records from an Access database file that the user picks into SQL Server tables, in one
 * of three modes set by the radio buttons. Each section reads a source table through OLE DB into
 * the shared DataSet `data` and gives every row a new reference made of a letter, a year, a slash
 * and a four-digit number. It inserts the row with one reused parameterised SqlCommand and records
 * the pair of source code and new reference in a tmptbl* mapping table. Later sections translate
 * codes through those mappings, so contractors must be imported first, then owners, properties,
 * ownerships, holiday makers and diary histories. Each section adds its counts and failed rows to
 * LogText, which btnImport_Click shows at the end.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Security;
using Microsoft.Win32;
using ImportData.DSProcTableAdapters;

namespace ImportData
{
    public partial class FormMain : Form
    {
        /// <summary>
        /// OLE DB connection string for the chosen Access file. Only btnBrowse_Click builds it, so
        /// it stays null until a file has been picked. Every source read and every table check
        /// opens a new connection with it.
        /// </summary>
        private string ConnectionForAccess;
        /// <summary>
        /// Source tables as filled from the Access file. Each one refers to a table inside the
        /// shared DataSet `data`, so a later step reads the same rows in the same order. For
        /// example, savecontract walks tblCONTRACT in the order that loadtblCONTRACT used to assign
        /// numbers.
        /// </summary>
        private DataTable tblCONTRACT = new DataTable();
        private DataTable tblTENANTS = new DataTable();
        private DataTable tblLAND_INF = new DataTable();
        private DataTable tblPROP_INF = new DataTable();
        private DataTable tblDAIRY = new DataTable();
        /// <summary>
        /// Property type lookup read from SQL Server. LoadAndSaveProperty uses it to decide whether
        /// a source PropKind is kept or replaced with Other.
        /// </summary>
        private DataTable tblEnumPropertyTypes = new DataTable();
        /// <summary>
        /// Holds only the most recently built mapping table, because each Make*Table method
        /// replaces it with a new DataSet. A DataTable can belong to only one DataSet at a time, so
        /// each mapping table is added once, right after it is created.
        /// </summary>
        private DataSet dataSet ;
        /// <summary>
        /// Mapping tables from a source code (oldid) to the new reference number (newid). The
        /// Make*Table methods rebuild them empty, and the import sections fill them one row at a
        /// time. They are the only link between sections: owners, properties and histories look up
        /// contractor, owner, property and holiday maker codes here instead of querying SQL Server.
        /// </summary>
        private DataTable tmptblCONTRACT = new DataTable("temporarytblCONTRACT");
        private DataTable tmptblTENANTS = new DataTable("temporarytblTENANTS");
        private DataTable tmptblLAND_INF = new DataTable("temporarytblLAND_INF");
        private DataTable tmptblPROP_INF = new DataTable("temporarytblPROP_INF");
        /// <summary>
        /// Scratch row shared by every section when it adds mapping rows. After a failed property
        /// insert, LoadAndSaveProperty removes the row this field still points to, which is that
        /// property's own mapping row.
        /// </summary>
        DataRow row1;
        /// <summary>
        /// Shared DataSet that every source read fills by table name. The tbl* fields above hold
        /// references to tables inside it.
        /// </summary>
        private DataSet data = new DataSet();
        /// <summary>
        /// Report built up across sections: a heading per section, a "records out of" count, and
        /// the rows that failed. btnImport_Click passes it to FormErrorMessage when a run finishes.
        /// </summary>
        private string LogText = "";
        /// <summary>
        /// Price band reference that GetPriceBandID reads or creates before any section runs. Every
        /// imported property is given this same value.
        /// </summary>
        string tempPriceBandsID;
        /// <summary>
        /// Set by any failed main row insert and cleared at the start of btnImport_Click. Failures
        /// of link and ownership inserts do not set it. Only the owner and property mode reads it,
        /// to choose between its two closing messages.
        /// </summary>
        bool ErrorOccured = false;

        /// <summary>
        /// The first binding source is given the contract mapping as its data source, and the
        /// second the owner source table.
        /// </summary>
        BindingSource tblCONTRACTbindingsource = new BindingSource();
        BindingSource tblLAND_INFbindingsource = new BindingSource();
        /// <summary>
        /// SQL Server connection string from the application settings. It is used for every insert,
        /// for both lookups and for the connection test.
        /// </summary>
        string connectionforsql = Properties.Settings.Default.HPLDBConnectionString;
        public FormMain()
        {
            // Only builds the controls. The Access connection string is set later, when a file is
            // chosen with Browse.
            InitializeComponent();
        }
        //Make table
        private void MakecontractTable()
        {
            // Replaces any earlier contract mapping with a fresh, empty table, so rows from an
            // earlier call are dropped and lookups only see contractors from this pass.
            tmptblCONTRACT = new DataTable(); // Creates table.
            DataColumn dtColumn;
            // Create first column and add to the DataTable.
            dtColumn = new DataColumn();
            // oldid holds the CONTRACT row's CCODE as text and becomes the primary key below.
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "oldid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblCONTRACT.Columns.Add(dtColumn);

            // Create seconds column.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "newid";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "newid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblCONTRACT.Columns.Add(dtColumn);

            // Create Trade column
            dtColumn = new DataColumn();
            // Trade and CompanyName exist only in this mapping. They are copied from CSTATUS and
            // CCO_NAME so that savecontract and the maintenance link inserts can read them without
            // going back to the source file.
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "Trade";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "Trade";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblCONTRACT.Columns.Add(dtColumn);

            // Create CompanyName column
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "CompanyName";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "CompanyName";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblCONTRACT.Columns.Add(dtColumn);


            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            PrimaryKeyColumns[0] = tmptblCONTRACT.Columns["oldid"];
            tmptblCONTRACT.PrimaryKey = PrimaryKeyColumns;
            // dataSet is replaced here as well, so after an import it holds only whichever mapping
            // table was built last.
            dataSet = new DataSet();
            dataSet.Tables.Add(tmptblCONTRACT);
        }
        private void MaketenantsTable()
        {
            // Same layout as the contract mapping but without Trade and CompanyName. Keys are
            // TENANTS.TCODE and values are holiday maker reference numbers.
            tmptblTENANTS = new DataTable(); // Creates table.
            DataColumn dtColumn;
            // Create first column and add to the DataTable.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "oldid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblTENANTS.Columns.Add(dtColumn);

            // Create seconds column.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "newid";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "newid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblTENANTS.Columns.Add(dtColumn);
            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            // A repeated TCODE makes Rows.Add throw inside loadtblTENANTS. That call is outside
            // the try block there, so the exception ends the method.
            PrimaryKeyColumns[0] = tmptblTENANTS.Columns["oldid"];
            tmptblTENANTS.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(tmptblTENANTS);
        }
        private void MakelandinfTable()
        {
            // Unlike the other mapping tables, this one is created with a name. Keys are
            // LAND_INF.LCODE and values are owner reference numbers.
            tmptblLAND_INF = new DataTable("temporarytblLAND_INF"); // Creates table.
            DataColumn dtColumn;
            // Create first column and add to the DataTable.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "oldid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblLAND_INF.Columns.Add(dtColumn);

            // Create seconds column.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "newid";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "newid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblLAND_INF.Columns.Add(dtColumn);


            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            // Properties, ownerships and histories look up PLCODE or LCODE values in this key to
            // find the new owner reference.
            PrimaryKeyColumns[0] = tmptblLAND_INF.Columns["oldid"];
            tmptblLAND_INF.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(tmptblLAND_INF);
        }
        private void MakePropertyTable()
        {
            // Keys are PROP_INF.PCODE and values are property reference numbers.
            // LoadAndSaveProperty removes a row again when its property insert fails, so
            // SavePropertyOwnerships and SavetblHistories only find properties that were saved.
            tmptblPROP_INF = new DataTable(); // Creates table.
            DataColumn dtColumn;
            // Create first column and add to the DataTable.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "oldid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblPROP_INF.Columns.Add(dtColumn);

            // Create seconds column.
            dtColumn = new DataColumn();
            dtColumn.DataType = System.Type.GetType("System.String");
            dtColumn.ColumnName = "newid";
            dtColumn.AutoIncrement = false;
            dtColumn.Caption = "newid";
            dtColumn.ReadOnly = false;
            dtColumn.Unique = false;
            tmptblPROP_INF.Columns.Add(dtColumn);

            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            PrimaryKeyColumns[0] = tmptblPROP_INF.Columns["oldid"];
            tmptblPROP_INF.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(tmptblPROP_INF);
        }
        //Functions
        private void loadtblTENANTS()
        {
            // Reads TENANTS and inserts each row into tblHolidayMakers under a new H reference. It
            // records each TCODE and its reference in tmptblTENANTS, which both history methods
            // read later.
            string TADDED;
            string hyear="";
            
            // The mapping is rebuilt before reading, so lookups later in the import only see
            // holiday makers from this pass.
            MaketenantsTable();
            string selectTenantsTable = "SELECT * from TENANTS";
            OleDbConnection tenantsConnection = new OleDbConnection(ConnectionForAccess);
            tenantsConnection.Open();
            OleDbDataAdapter tenantsDataAdapter = new OleDbDataAdapter(selectTenantsTable,tenantsConnection);
            // Fill adds the rows to a table named TENANTS inside `data`, creating it on first use.
            // tblTENANTS then refers to that table, and the Access connection is closed because
            // the rows are now in memory.
            tenantsDataAdapter.Fill(data, "TENANTS");
            tblTENANTS = new DataTable();
            tblTENANTS = data.Tables["TENANTS"];
            tenantsConnection.Close();

            LogText += "\r\nHoliday Makers:\r\n";
            // The command is built once and its parameters are reassigned for each row. Every
            // parameter is set on every pass, so no value carries over from the previous holiday
            // maker.
            string insertIntotblTenant = "INSERT INTO tblHolidayMakers(RefNo,Title,FName,Surname,Salutation,AddressL1,AddressL2,Postcode,DayTel,EveTel,MobTel ,Email1,DefaultEmail,Status,Notes,CreatedBy,CreatedDate) VALUEs(@RefNo,@Title,@FName,@Surname,@Salutation,@AddressL1,@AddressL2,@Postcode,@DayTel,@EveTel,@MobTel,@Email1,@DefaultEmail,@Status,@Notes,@CreatedBy,@CreatedDate)";

            // One SqlConnection serves every insert in this method. It is closed and reopened
            // around each execute below.
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandTentants = new SqlCommand(insertIntotblTenant, sqlConnection);

            sqlCommandTentants.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            sqlCommandTentants.Parameters.Add("@Title", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@FName", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@Surname", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@Salutation", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            sqlCommandTentants.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            // The sizes are the declared maximum lengths. SqlClient sends no more than that many
            // characters of a longer string, so for example only the first 8 characters of a
            // postcode are sent.
            sqlCommandTentants.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            sqlCommandTentants.Parameters.Add("@DayTel", SqlDbType.VarChar, 200);
            sqlCommandTentants.Parameters.Add("@EveTel", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@MobTel", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@Notes", SqlDbType.VarChar, 200);
            sqlCommandTentants.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            sqlCommandTentants.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            // recCount and errorCount produce the section's summary line in LogText. errList
            // collects one line per failed row.
            int recCount = 0;
            int errorCount = 0;
            string errList = "";

            foreach (DataRow dr in tblTENANTS.Rows)
            {

                // DBNull.ToString() returns an empty string, so a missing TADDED takes the first
                // branch.
                TADDED = dr["TADDED"].ToString();
                if (TADDED == null || TADDED=="")
                {
                    // With no added date, the reference uses the current year.
                    hyear = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    // Convert.ToDateTime parses with the current culture. Text it cannot read
                    // throws here, before the try block below, and that ends the method.
                    DateTime nyear = Convert.ToDateTime(TADDED);
                    hyear = nyear.ToString("yyyy");
                }
                // Example: a TADDED in year Y gives the prefix H, then Y, then a slash. If
                // GetNextHolidayMakerID returns 7, the reference is that prefix followed by 0007.
                // PadLeft only adds digits, so 12345 stays five digits long.
                var quaryRefNo = "H"+hyear+"/";
                // The number is requested for every row with that row's own prefix, after the
                // previous row's insert has run.
                var nextHolidayMakerID = new QueriesTableAdapter().GetNextHolidayMakerID(quaryRefNo).ToString();
                var nextHolidayMakerRefNo = quaryRefNo+nextHolidayMakerID.PadLeft(4, '0');
           
                // The mapping row is added before the insert is tried, so it stays even when the
                // insert below fails.
                row1 = tmptblTENANTS.NewRow();
                row1["oldid"] = dr["TCODE"].ToString();
                    row1["newid"] = nextHolidayMakerRefNo;
                    tmptblTENANTS.Rows.Add(row1);
                    sqlCommandTentants.Parameters["@RefNo"].Value = nextHolidayMakerRefNo;
                    // Title is always "Mr." and Salutation is always a fixed placeholder. The
                    // source TNAME goes into FName and TSALU into Surname.
                    sqlCommandTentants.Parameters["@Title"].Value = "Mr.";

                    sqlCommandTentants.Parameters["@FName"].Value = dr["TNAME"].ToString();
                    sqlCommandTentants.Parameters["@Surname"].Value = dr["TSALU"].ToString();

                    sqlCommandTentants.Parameters["@Salutation"].Value = "<FIRST NAME>";
                    // Four source address lines are joined into two, with a space in between. An
                    // empty part still leaves the space, so "A" with an empty TADD2 gives "A ".
                    sqlCommandTentants.Parameters["@AddressL1"].Value = dr["TADD1"].ToString() + " " + dr["TADD2"].ToString();
                    sqlCommandTentants.Parameters["@AddressL2"].Value = dr["TADD3"].ToString() + " " + dr["TADD4"].ToString();
                    sqlCommandTentants.Parameters["@Postcode"].Value = dr["TPSTCD"].ToString();
                    sqlCommandTentants.Parameters["@DayTel"].Value = dr["TTELWK1"].ToString();
                    sqlCommandTentants.Parameters["@EveTel"].Value = dr["TTELHOME"].ToString();
                    sqlCommandTentants.Parameters["@MobTel"].Value = dr["TTELMOBL"].ToString();
                    // The source column name contains a hyphen. Indexing a DataRow by name accepts
                    // it as written.
                    sqlCommandTentants.Parameters["@Email1"].Value = dr["TE-MAIL"].ToString();
                    // DefaultEmail "1", Status "Active" and CreatedBy are the same for every
                    // imported holiday maker.
                    sqlCommandTentants.Parameters["@DefaultEmail"].Value = "1";
                    sqlCommandTentants.Parameters["@Status"].Value = "Active";
                    sqlCommandTentants.Parameters["@Notes"].Value = dr["TNOTES"].ToString();
                    sqlCommandTentants.Parameters["@CreatedBy"].Value = "HLS Importer";
                    // CreatedDate reads the clock for each row, so rows in one run carry slightly
                    // different times.
                    sqlCommandTentants.Parameters["@CreatedDate"].Value = DateTime.Now;



                    // Calling Close before Open lets Open succeed even if an earlier failed
                    // execute left the connection open. Close on a connection that is already
                    // closed does nothing.
                    try
                    {
                        sqlConnection.Close();
                        sqlConnection.Open();
                        sqlCommandTentants.ExecuteNonQuery();
                        sqlConnection.Close();
                        recCount += 1;
                    }
                    catch
                    {
                        // Any exception is caught, including a value that fails to convert when
                        // the command runs. The row is listed by name and salutation and counted
                        // as not added.
                        var errorData = "Name: " + dr["TNAME"].ToString() + "\tSalutation:" + dr["TSALU"].ToString();
                        errList = errList + errorData + "\r\n";
                        ErrorOccured = true;
                        errorCount += 1;
                    }
            }
            // Example: 120 source rows with 3 failures log "117 records out of 120 added.",
            // followed by the three listed rows.
            LogText += recCount + " records out of " + tblTENANTS.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }
        private void loadtblCONTRACT()
        {
            // Builds only the contractor mapping; nothing is inserted here. savecontract inserts
            // the rows afterwards and has to produce the same reference numbers.
            MakecontractTable();
            int yearnumber;

            string selectCONTRACTTable = "SELECT * from CONTRACT";
            OleDbConnection contractConnection = new OleDbConnection(ConnectionForAccess);
            contractConnection.Open();
            OleDbDataAdapter cDataAdapter = new OleDbDataAdapter(selectCONTRACTTable, contractConnection);
            // The CONTRACT rows go into `data` under that name, and tblCONTRACT refers to them for
            // savecontract.
            cDataAdapter.Fill(data, "CONTRACT");
            tblCONTRACT = new DataTable();
            tblCONTRACT = data.Tables["CONTRACT"];
            contractConnection.Close();

            // Unlike the other sections, the prefix always uses the current year. The next number
            // is requested only once, and later rows count up from it locally.
            var quaryRefno = "M" + DateTime.Now.ToString("yyyy") + "/";
            // Example: if the query returns 12 for the current year, three CONTRACT rows map to M,
            // the year, a slash and 0012, 0013 and 0014, in row order.
            var maintenanceproviderID = new QueriesTableAdapter().GetNextMaintenanceProviderID(quaryRefno).ToString();
            var maintenanceproviderRefno = quaryRefno + maintenanceproviderID.PadLeft(4, '0');

            foreach (DataRow cdr in tblCONTRACT.Rows)
            {
               
                row1 = tmptblCONTRACT.NewRow();
                row1["oldid"] = cdr["CCODE"].ToString();
                // newid is the reference that savecontract will insert for this same CONTRACT row.
                row1["newid"] = maintenanceproviderRefno;
                row1["Trade"] = cdr["CSTATUS"].ToString();
                row1["CompanyName"] = cdr["CCO_NAME"].ToString();
                tmptblCONTRACT.Rows.Add(row1);

                // The prefix is rebuilt from the clock on each row. It stays the same unless the
                // year changes while the loop runs.
                quaryRefno = "M" + DateTime.Now.ToString("yyyy") + "/";
                // Convert.ToInt32 parses the text of the current number. The count goes up by one
                // for every row, whatever later happens to that row's insert.
                yearnumber = Convert.ToInt32(maintenanceproviderID) + 1;
                maintenanceproviderID = yearnumber.ToString();
                maintenanceproviderRefno = quaryRefno + maintenanceproviderID.PadLeft(4, '0');
            }


            // The binding source is given the finished mapping as its data source.
            tblCONTRACTbindingsource.DataSource = tmptblCONTRACT;
        }
        private void savecontract()
        {
            // Inserts every CONTRACT row into tblMaintenanceProviders. It repeats
            // loadtblCONTRACT's numbering instead of reading newid from the mapping. The two agree
            // only when this runs straight after loadtblCONTRACT, starts from the same query
            // result and walks the rows in the same order.
            var refno = "M";
            var tableyear = DateTime.Now.ToString("yyyy") + "/";
            var quaryRefno = refno + tableyear;
            // Same query and same prefix as in loadtblCONTRACT. Both methods start their sequence
            // from this result.
            var maintenanceproviderID = new QueriesTableAdapter().GetNextMaintenanceProviderID(quaryRefno).ToString();
            var maintenanceproviderRefno = quaryRefno + maintenanceproviderID.PadLeft(4, '0');


            int yearnumber;
            string ctrade;
            LogText += "\r\nMaintenance Providers:\r\n";
            
            string insertIntoTblCompanies = "INSERT INTO tblMaintenanceProviders(RefNo,CompanyName,ContactName,CompanyAddressL1,CompanyAddressL2,Postcode,ContactNumber1,ContactNumber2,MobileNumber1 ,Email1,DefaultEmail,Status,TradeSpecialty,Notes,BankName,BankBranch,BankAddressL1,BankAddressL2,BankPostCode,SortCode,AccountNumber,AccountName,CommissionRate,CreatedBy,CreatedDate) VALUEs(@RefNo,@CompanyName,@ContactName,@CompanyAddressL1,@CompanyAddressL2,@Postcode,@ContactNumber1,@ContactNumber2,@MobileNumber1 ,@Email1, @DefaultEmail,@Status,@TradeSpecialty,@Notes,@BankName,@BankBranch,@BankAddressL1,@BankAddressL2,@BankPostCode,@SortCode,@AccountNumber,@AccountName,@CommissionRate,@CreatedBy,@CreatedDate)";
            // One connection and one command serve all the inserts. The connection is closed and
            // reopened for each row, as in the holiday maker section.
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandCompanies = new SqlCommand(insertIntoTblCompanies, sqlConnection);

            // Each parameter is added once with its type and maximum size. Only the values change
            // inside the loop.
            sqlCommandCompanies.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            sqlCommandCompanies.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@ContactName", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@CompanyAddressL1", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@CompanyAddressL2", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            sqlCommandCompanies.Parameters.Add("@ContactNumber1", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@ContactNumber2", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@MobileNumber1", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@TradeSpecialty", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@Notes", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@BankName", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@BankBranch", SqlDbType.VarChar, 64);
            sqlCommandCompanies.Parameters.Add("@BankAddressL1", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@BankAddressL2", SqlDbType.VarChar, 200);
            sqlCommandCompanies.Parameters.Add("@BankPostCode", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@SortCode", SqlDbType.VarChar, 6);
            sqlCommandCompanies.Parameters.Add("@AccountNumber", SqlDbType.VarChar, 50);
            sqlCommandCompanies.Parameters.Add("@AccountName", SqlDbType.VarChar, 50);
            // CommissionRate is an Int parameter, so its source value is converted when the
            // command runs.
            sqlCommandCompanies.Parameters.Add("@CommissionRate", SqlDbType.Int, 9);
            sqlCommandCompanies.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 64);
            sqlCommandCompanies.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow cdr in tblCONTRACT.Rows)
            {
                // ctrade is reset for each row so a trade never carries over from the previous
                // company.
                ctrade =null;

            
                    sqlCommandCompanies.Parameters["@RefNo"].Value = maintenanceproviderRefno;
                    sqlCommandCompanies.Parameters["@CompanyName"].Value = cdr["CCO_NAME"].ToString();
                    // The contact name comes from CNAME and the company name from CCO_NAME. Both
                    // appear in the error line if the insert fails.
                    sqlCommandCompanies.Parameters["@ContactName"].Value = cdr["CNAME"].ToString();
                    // Address lines are joined in pairs, with a space between them, as for holiday
                    // makers.
                    sqlCommandCompanies.Parameters["@CompanyAddressL1"].Value = cdr["CADD1"].ToString() + " " + cdr["CADD2"].ToString();
                    sqlCommandCompanies.Parameters["@CompanyAddressL2"].Value = cdr["CADD3"].ToString() + " " + cdr["CADD4"].ToString();
                    sqlCommandCompanies.Parameters["@Postcode"].Value = cdr["CPSTCD"].ToString();
                    sqlCommandCompanies.Parameters["@ContactNumber1"].Value = cdr["CTEL"].ToString();
                    sqlCommandCompanies.Parameters["@ContactNumber2"].Value = cdr["CTELHOME"].ToString();
                    sqlCommandCompanies.Parameters["@MobileNumber1"].Value = cdr["CTELMOBL"].ToString();
                    sqlCommandCompanies.Parameters["@Email1"].Value = cdr["CE-MAIL"].ToString();
                    sqlCommandCompanies.Parameters["@DefaultEmail"].Value = "1";
                    sqlCommandCompanies.Parameters["@Status"].Value = "Active";

                    
                    DataRow[] foundcrows;
                    // The trade comes from the mapping row built from this same row's CSTATUS.
                    // ctrade stays null only when no mapping row has this CCODE, and
                    // TradeSpecialty is then sent as NULL.
                    foundcrows = tmptblCONTRACT.Select("oldid='" + cdr["CCODE"].ToString() + "'");
                    if (foundcrows.Length > 0)
                    {
                        ctrade = foundcrows[0]["Trade"].ToString();
                    }
                    if (ctrade == null)
                    {
                        sqlCommandCompanies.Parameters["@TradeSpecialty"].Value = DBNull.Value;
                    }
                    else
                    {
                        sqlCommandCompanies.Parameters["@TradeSpecialty"].Value = ctrade;
                    }


                    sqlCommandCompanies.Parameters["@Notes"].Value = cdr["CNotes"].ToString();
                    sqlCommandCompanies.Parameters["@BankName"].Value = cdr["CBKNAME"].ToString();
                    sqlCommandCompanies.Parameters["@BankBranch"].Value = cdr["CBRANCH"].ToString();
                    sqlCommandCompanies.Parameters["@BankAddressL1"].Value = cdr["CBKADD1"].ToString();
                    sqlCommandCompanies.Parameters["@BankAddressL2"].Value = cdr["CBKADD2"].ToString();
                    sqlCommandCompanies.Parameters["@BankPostCode"].Value = cdr["CBKPSTCD"].ToString();
                    sqlCommandCompanies.Parameters["@SortCode"].Value = cdr["CSRTCD"].ToString();
                    sqlCommandCompanies.Parameters["@AccountNumber"].Value = cdr["CACTNO"].ToString();
                    sqlCommandCompanies.Parameters["@AccountName"].Value = cdr["CACTNAME"].ToString();
                    // CDETNCOM is passed as the raw object. A DBNull becomes NULL, and a number is
                    // converted to int when the command runs.
                    sqlCommandCompanies.Parameters["@CommissionRate"].Value = cdr["CDETNCOM"];
                    sqlCommandCompanies.Parameters["@CreatedBy"].Value = "HLS Importer";
                    sqlCommandCompanies.Parameters["@CreatedDate"].Value = DateTime.Now;

                    // The next reference is worked out before the insert, so a failed row still
                    // uses up its number. This matches loadtblCONTRACT, where every row moves the
                    // count on by one.
                    tableyear = DateTime.Now.ToString("yyyy") + "/";
                    quaryRefno = refno + tableyear;
                    yearnumber = Convert.ToInt32(maintenanceproviderID) + 1;
                    maintenanceproviderID = yearnumber.ToString();
                    maintenanceproviderRefno = quaryRefno + maintenanceproviderID.PadLeft(4, '0');


                    try
                    {
                        sqlConnection.Close();
                        sqlConnection.Open();
                        sqlCommandCompanies.ExecuteNonQuery();
                        sqlConnection.Close();
                        recCount += 1;
                    }
                    catch
                    {
                        // A failed company is listed by company name and contact name.
                        var errorData = "Company Name: " + cdr["CCO_NAME"].ToString() + "\tFull Name:" + cdr["CNAME"].ToString();
                        errList = errList + errorData + "\r\n";
                        ErrorOccured = true;
                        errorCount += 1;
                    }
              }
            
            // The total is the number of CONTRACT rows, so it includes the rows that failed.
            LogText += recCount + " records out of " + tblCONTRACT.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
      }
        private void LoadAndSavetblLAND_INF()
        {
            // Imports owners from LAND_INF into tblOwners and links each owner to up to four
            // contractors through tblPropertyMaintenance. It records each LCODE and its owner
            // reference in tmptblLAND_INF for the property, ownership and history steps.
            string vLADDED;
            string oyear="";
            // The owner mapping is rebuilt before reading. LoadAndSaveProperty,
            // SavePropertyOwnerships and SavetblHistories depend on it being filled by this method
            // first.
            MakelandinfTable();

            string selectLAND_INFTable = "SELECT * from LAND_INF";
            OleDbConnection landinfConnection = new OleDbConnection(ConnectionForAccess);
            landinfConnection.Open();
            OleDbDataAdapter landinfDataAdapter = new OleDbDataAdapter(selectLAND_INFTable, landinfConnection);
            // The LAND_INF rows go into `data`, and tblLAND_INF refers to them. The binding source
            // is pointed at the same table.
            landinfDataAdapter.Fill(data, "LAND_INF");
            tblLAND_INF = new DataTable();
            tblLAND_INF = data.Tables["LAND_INF"];
            tblLAND_INFbindingsource.DataSource = tblLAND_INF;
            landinfConnection.Close();



            LogText += "\r\nOwners:\r\n";

            // Owner insert command. As with holiday makers, every parameter is reassigned for each
            // row.
            string insertIntoTable = "INSERT INTO tblOwners(RefNo,Title,FName,Surname,Salutation,AddressL1,AddressL2,Postcode,MobTel,ContactNumber,HomePhone,WorkPhone,Email1,DefaultEmail,Status,BankName,BankAddressL1,BankAddressL2,BankPostCode,SortCode,AccountNo,AccountName,FicoRef,CreatedBy,CreatedDate) VALUEs(@RefNo,@Title,@FName,@Surname,@Salutation,@AddressL1,@AddressL2,@Postcode,@MobTel,@ContactNumber,@HomePhone,@WorkPhone,@Email1,@DefaultEmail,@Status,@BankName,@BankAddressL1,@BankAddressL2,@BankPostCode,@SortCode,@AccountNo,@AccountName,@FicoRef,@CreatedBy,@CreatedDate)";
         
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandTable = new SqlCommand(insertIntoTable, sqlConnection);

            sqlCommandTable.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            sqlCommandTable.Parameters.Add("@Title", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@FName", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@Surname", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@Salutation", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            sqlCommandTable.Parameters.Add("@MobTel", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@ContactNumber", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@HomePhone", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@WorkPhone", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@BankName", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@BankAddressL1", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@BankAddressL2", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@BankPostCode", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@SortCode", SqlDbType.VarChar, 6);
            sqlCommandTable.Parameters.Add("@AccountNo", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@AccountName", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@FicoRef", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            sqlCommandTable.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);


            // A second command on its own connection writes the owner-level maintenance links.
            // Unlike the property links, these carry no property reference.
            string cql = "INSERT INTO tblPropertyMaintenance(ID,MainProvRefNo,OwnerRefNo,CompanyName,Trade,CreatedBy,CreatedDate) VALUES (@ID,@MainProvRefNo,@OwnerRefNo,@CompanyName,@Trade,@CreatedBy,@CreatedDate)";
            SqlConnection oSqlConnection = new SqlConnection(connectionforsql);
            SqlCommand oSQLComand = new SqlCommand(cql, oSqlConnection);
            oSQLComand.Parameters.Add("@ID", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@MainProvRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            oSQLComand.Parameters.Add("@Trade", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);


            int recCount = 0; 
            int errorCount = 0;
            string errList = "";


            foreach (DataRow dr in tblLAND_INF.Rows)
            { 

                // Reset for each owner, so a contractor found for one owner never carries into the
                // next. Each slot stays null unless its code is found in the contractor mapping.
                string LCODE1 =null;
                string LCODE2 = null;
                string LCODE3 = null;
                string LCODE4 = null;

                string legalName = null;
                string trade = null;



                // Same year rule as for holiday makers. An empty LADDED uses the current year;
                // otherwise the parsed date's year is used, and text that cannot be parsed throws
                // here.
                vLADDED = dr["LADDED"].ToString();

                if (vLADDED == null || vLADDED == "")
                {
                    oyear = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    DateTime nyear = Convert.ToDateTime(vLADDED);
                    oyear = nyear.ToString("yyyy");
                }



                // Example: an owner added in year Y, for which GetNextOwnerID returns 45, gets O,
                // then Y, then /0045. The number is requested again for every row.
                var oquaryRefno = "O" + oyear + "/";
                var oownerID = new QueriesTableAdapter().GetNextOwnerID(oquaryRefno).ToString();
                var oownerRefno = oquaryRefno + oownerID.PadLeft(4, '0');

                    // The mapping row exists before the owner insert and is kept whatever the
                    // result.
                    row1 = tmptblLAND_INF.NewRow();
                    row1["oldid"] = dr["LCODE"].ToString();
                    row1["newid"] = oownerRefno;
                    tmptblLAND_INF.Rows.Add(row1);




                    DataRow[] foundTen;
                    // Each of LCCODE1 to LCCODE4 is translated into a maintenance provider
                    // reference through tmptblCONTRACT. An empty or unknown code leaves its slot
                    // null, and no link is written for it.
                    foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE1"].ToString() + "'");
                    if (foundTen.Length > 0)
                    {
                        LCODE1 = foundTen[0]["newid"].ToString();
                    }
                    foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE2"].ToString() + "'");
                    if (foundTen.Length > 0)
                    {
                        LCODE2 = foundTen[0]["newid"].ToString();
                    }
                    foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE3"].ToString() + "'");
                    if (foundTen.Length > 0)
                    {
                        LCODE3 = foundTen[0]["newid"].ToString();
                    }
                     foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE4"].ToString() + "'");
                    if (foundTen.Length > 0)
                    {
                        LCODE4 = foundTen[0]["newid"].ToString();
                    }
                     
                    sqlCommandTable.Parameters["@RefNo"].Value = oownerRefno;
                    sqlCommandTable.Parameters["@Title"].Value = "Mr.";
                    // As for holiday makers, the name goes into FName, the salutation field into
                    // Surname, and Title and Salutation are fixed.
                    sqlCommandTable.Parameters["@FName"].Value = dr["LNAME"].ToString();
                    sqlCommandTable.Parameters["@Surname"].Value = dr["LSALU"].ToString();
                    sqlCommandTable.Parameters["@Salutation"].Value = "<FIRST NAME>";
                    sqlCommandTable.Parameters["@AddressL1"].Value = dr["LADD1"].ToString() + " " + dr["LADD2"].ToString();
                    sqlCommandTable.Parameters["@AddressL2"].Value = dr["LADD3"].ToString() + " " + dr["LADD4"].ToString();
                    sqlCommandTable.Parameters["@Postcode"].Value = dr["LPSTCD"].ToString();
                    sqlCommandTable.Parameters["@MobTel"].Value = dr["LTELMOBL"].ToString();
                    // ContactNumber, DefaultEmail and Status are constants. The three phone
                    // numbers come from their own source columns.
                    sqlCommandTable.Parameters["@ContactNumber"].Value = "1";
                    sqlCommandTable.Parameters["@HomePhone"].Value = dr["LTELHOME"].ToString();
                    sqlCommandTable.Parameters["@WorkPhone"].Value = dr["LTELWK1"].ToString();
                    sqlCommandTable.Parameters["@Email1"].Value = dr["LE-MAIL"].ToString();
                    sqlCommandTable.Parameters["@DefaultEmail"].Value = "1";
                    sqlCommandTable.Parameters["@Status"].Value = "Active";
                    // Bank details are copied field by field without joining. SortCode is limited
                    // to 6 characters by its parameter size.
                    sqlCommandTable.Parameters["@BankName"].Value = dr["LBKNAME"].ToString();
                    sqlCommandTable.Parameters["@BankAddressL1"].Value = dr["LBKADD1"].ToString();
                    sqlCommandTable.Parameters["@BankAddressL2"].Value = dr["LBKADD2"].ToString();
                    sqlCommandTable.Parameters["@BankPostCode"].Value = dr["LBKPSTCD"].ToString();
                    sqlCommandTable.Parameters["@SortCode"].Value = dr["LSRTCD"].ToString();
                    sqlCommandTable.Parameters["@AccountNo"].Value = dr["LACTNO"].ToString();
                    sqlCommandTable.Parameters["@AccountName"].Value = dr["LACTNAME"].ToString();
                    sqlCommandTable.Parameters["@FicoRef"].Value = dr["LFICO"].ToString();

                    // A link is written for each contractor slot that was found, and these links
                    // are written before the owner row itself is inserted. The same contractor in
                    // two slots gives two links with different IDs.
                    if (LCODE1 != null)
                    {
                        // A new GUID string is the key of each link row.
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = LCODE1;
                        oSQLComand.Parameters["@OwnerRefNo"].Value = oownerRefno;

                        // The lookup is repeated to read CompanyName and Trade from the contractor
                        // mapping. The same filter already matched above, so both values are set
                        // here.
                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE1"].ToString() + "'");


                        if (foundTen.Length > 0)
                        {
                            legalName = foundTen[0]["CompanyName"].ToString();
                        }
                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE1"].ToString() + "'");
                        if (foundTen.Length > 0)
                        {
                            trade = foundTen[0]["Trade"].ToString();
                        }
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        // Only SqlException is caught here. The error appears in a message box and
                        // the import goes on, without changing the counts, errList or
                        // ErrorOccured.
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // Slots 2 to 4 repeat slot 1 with their own code. legalName and trade are
                    // overwritten each time a slot is written.
                    if (LCODE2 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = LCODE2;
                        oSQLComand.Parameters["@OwnerRefNo"].Value = oownerRefno;

                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE2"].ToString() + "'");


                        if (foundTen.Length > 0)
                        {
                            legalName = foundTen[0]["CompanyName"].ToString();
                        }
                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE2"].ToString() + "'");
                        if (foundTen.Length > 0)
                        {
                            trade = foundTen[0]["Trade"].ToString();
                        }
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (LCODE3 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = LCODE3;
                        oSQLComand.Parameters["@OwnerRefNo"].Value = oownerRefno;
                        
                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE3"].ToString() + "'");


                        if (foundTen.Length > 0)
                        {
                            legalName = foundTen[0]["CompanyName"].ToString();
                        }
                        foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE3"].ToString() + "'");
                        if (foundTen.Length > 0)
                        {
                            trade = foundTen[0]["Trade"].ToString();
                        }
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                     if (LCODE4 != null)
                     {
                         oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                         oSQLComand.Parameters["@MainProvRefNo"].Value = LCODE4;
                         oSQLComand.Parameters["@OwnerRefNo"].Value = oownerRefno;
                         
                         foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE4"].ToString() + "'");


                         if (foundTen.Length > 0)
                         {
                             legalName = foundTen[0]["CompanyName"].ToString();
                         }
                         foundTen = tmptblCONTRACT.Select("oldid='" + dr["LCCODE4"].ToString() + "'");
                         if (foundTen.Length > 0)
                         {
                             trade = foundTen[0]["Trade"].ToString();
                         }
                         oSQLComand.Parameters["@CompanyName"].Value = legalName;
                         oSQLComand.Parameters["@Trade"].Value = trade;
                         oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                         oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                         try
                         {
                             oSqlConnection.Close();
                             oSqlConnection.Open();
                             oSQLComand.ExecuteNonQuery();
                             oSqlConnection.Close();
                         }

                         catch (SqlException e)
                         {
                             MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                         }
                     }


                    // CreatedBy and CreatedDate are set last, just before the owner insert runs.
                    sqlCommandTable.Parameters["@CreatedBy"].Value = "HLS Importer";
                    sqlCommandTable.Parameters["@CreatedDate"].Value = DateTime.Now;

                    try
                    {
                        sqlConnection.Close();
                        sqlConnection.Open();
                        sqlCommandTable.ExecuteNonQuery();
                        sqlConnection.Close();
                        recCount += 1;
                    }
                    catch
                    {
                        // A failed owner is listed by name and salutation, with no separator
                        // between the two parts.
                        var errorData = "Name:" + dr["LNAME"].ToString() + "Salutation:" + dr["LSALU"].ToString();
                        errList = errList + errorData +  "\r\n";
                        ErrorOccured = true;
                        errorCount += 1;
                    }
            }
            // The total is the number of LAND_INF rows, counted whether or not their links were
            // written.
            LogText += recCount + " records out of " + tblLAND_INF.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
            
        }
        private void LoadtblEnumPropertyTypes()
        {
            // Reads the property type lookup from SQL Server into `data`, so LoadAndSaveProperty
            // can match each PropKind against Description in memory.
            string selectQuery = "SELECT * from tblEnumPropertyTypes";

            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            sqlConnection.Open();

            SqlDataAdapter dataAdapter = new SqlDataAdapter(selectQuery, sqlConnection);
            dataAdapter.Fill(data, "tblEnumPropertyTypes");
            tblEnumPropertyTypes = new DataTable();
            // tblEnumPropertyTypes refers to the filled table in `data`. Its Description column is
            // what the later Select filters on.
            tblEnumPropertyTypes = data.Tables["tblEnumPropertyTypes"];
            sqlConnection.Close();
        }
        private void LoadAndSaveProperty()
        {

            // Imports properties from the left join of PROP_INF and Prop_INF2 into tblProperties
            // and maps each PCODE to a new P reference in tmptblPROP_INF. For each saved property
            // it writes maintenance links for the four utility contractors, with the owner found
            // through PLCODE.
            string vPADDED;
            string pyear;

            // The mapping is rebuilt and the type lookup loaded before the source is read. The
            // contractor and owner mappings must already be filled.
            MakePropertyTable();
            LoadtblEnumPropertyTypes();

            // The left join keeps every PROP_INF row. A property with no Prop_INF2 row gets DBNull
            // in the Prop_INF2 columns, which become empty text, NULL or an unmatched code below.
            string selectQuery = "SELECT PROP_INF.PCODE,PROP_INF.PLCODE,PROP_INF.PropKind,PROP_INF.PCONELECT,PROP_INF.PCONGAS,PROP_INF.PCONWATER,PROP_INF.PCONSEW,PROP_INF.PropertyName,PROP_INF.PADD1,PROP_INF.PADD2,PROP_INF.PADD3,PROP_INF.PADD4,PROP_INF.Town,PROP_INF.District,PROP_INF.PPSTCD,PROP_INF.PSHORT,PROP_INF.PAVAIL,PROP_INF.PSTATUS,PROP_INF.PADDED,PROP_INF.mDIRECTIONS,PROP_INF.PCONELECT,PROP_INF.PCONGAS,PROP_INF.PCONWATER,PROP_INF.PCONSEW,Prop_INF2.AllowShortBreaksLow,Prop_INF2.MaxBedsLow,Prop_INF2.PriceBand,Prop_INF2.ETBRating,Prop_INF2.CleanerCode,Prop_INF2.CaretakerCode FROM PROP_INF LEFT JOIN Prop_INF2 ON PROP_INF.PCODE=Prop_INF2.PCODE";
            OleDbConnection cn = new OleDbConnection(ConnectionForAccess);
            cn.Open();
            OleDbDataAdapter myDataAdapter = new OleDbDataAdapter(selectQuery, cn);
            // Both named tables receive the result of the same joined query, and tblPROP_INF ends
            // up as the second one. SavePropertyOwnerships later walks that same table.
            myDataAdapter.Fill(data, "PROP_INF");
            myDataAdapter.Fill(data, "Prop_INF2");
            tblPROP_INF = new DataTable();
            tblPROP_INF = data.Tables["PROP_INF"];
            tblPROP_INF = data.Tables["Prop_INF2"]; 
            cn.Close();
            
            
            LogText += "\r\nProperties:\r\n";
            // Property insert command, built once. Every parameter is set again for each row
            // before it runs.
            string insertIntoTblProperties = "INSERT INTO tblProperties(RefNo,PropName,Locality,AddressL1,AddressL2,Town,County,Postcode,PropertyType,Sleeps,ShortBreaks,ChangeOverDay,Status, Directions,UtilityProvider1,UtilityProvider2,UtilityProvider3,UtilityProvider4,PriceBand,Rating,PropClean,PropCareTaker,CreatedBy, CreatedDate) VALUEs(@RefNo,@PropName,@Locality,@AddressL1,@AddressL2,@Town,@County,@Postcode,@PropertyType,@Sleeps,@ShortBreaks,@ChangeOverDay,@Status,@Directions,@UtilityProvider1,@UtilityProvider2,@UtilityProvider3,@UtilityProvider4,@PriceBand,@Rating,@PropClean,@PropCareTaker,@CreatedBy, @CreatedDate)";
            
            SqlConnection sqlconnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandProperties = new SqlCommand(insertIntoTblProperties, sqlconnection);
            sqlCommandProperties.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            sqlCommandProperties.Parameters.Add("@PropName", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Locality", SqlDbType.VarChar, 64);
            sqlCommandProperties.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            sqlCommandProperties.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            sqlCommandProperties.Parameters.Add("@Town", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@County", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            sqlCommandProperties.Parameters.Add("@PropertyType", SqlDbType.VarChar, 50);
            // Sleeps and Rating are Int parameters. Their values are converted when the command
            // runs, so bad data fails that property's insert rather than this line.
            sqlCommandProperties.Parameters.Add("@Sleeps", SqlDbType.Int, 8);
            sqlCommandProperties.Parameters.Add("@ShortBreaks", SqlDbType.VarChar,50);
            sqlCommandProperties.Parameters.Add("@ChangeOverDay", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Directions", SqlDbType.VarChar, 200);
            sqlCommandProperties.Parameters.Add("@UtilityProvider1", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@UtilityProvider2", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@UtilityProvider3", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@UtilityProvider4", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@PriceBand", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Rating", SqlDbType.Int, 9);
            sqlCommandProperties.Parameters.Add("@PropClean", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@PropCareTaker", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            sqlCommandProperties.Parameters.Add("@Createddate", SqlDbType.DateTime, 20);


            // Property-level maintenance link command. Unlike the owner version, it also carries
            // PropertyRefNo.
            string cql = "INSERT INTO tblPropertyMaintenance(ID,MainProvRefNo,PropertyRefNo,OwnerRefNo,CompanyName,Trade,CreatedBy,CreatedDate) VALUES (@ID,@MainProvRefNo,@PropertyRefNo,@OwnerRefNo,@CompanyName,@Trade,@CreatedBy,@CreatedDate)";
            SqlConnection oSqlConnection = new SqlConnection(connectionforsql);
            SqlCommand oSQLComand = new SqlCommand(cql, oSqlConnection);
            oSQLComand.Parameters.Add("@ID", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@MainProvRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            oSQLComand.Parameters.Add("@Trade", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@CreatedBy", SqlDbType.VarChar,64);
            oSQLComand.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow pdr in tblPROP_INF.Rows)
            {
                // Per-row variables, reset on every pass. The first four hold the provider
                // references that decide the utility labels. The copies ending in 1 come from the
                // same lookups and decide which links are written, and legalName, trade and leasor
                // feed those links.
                string PCONELECT = null;
                string PCONGAS = null;
                string PCONWATER = null;
                string PCONSEW = null;
                string vPCLEANER = null;
                string vPCARETAKER = null;
                string PCONELECT1 = null;
                string PCONGAS1 = null;
                string PCONWATER1 = null;
                string PCONSEW1 = null;
                
                string legalName = null;
                string trade = null;
                string leasor = null;

               
                // Same year rule as for owners, based on PADDED. Text that cannot be parsed throws
                // before the try block below.
                vPADDED = pdr["PADDED"].ToString();

                if (vPADDED == null || vPADDED == "")
                {
                    pyear = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    DateTime nyear = Convert.ToDateTime(vPADDED);
                    pyear = nyear.ToString("yyyy");
                }

                // Example: a property whose PADDED falls in year Y, for which GetNextPropertyID
                // returns 3, gets P, then Y, then /0003.
                var quaryRefno = "P" + pyear + "/";
                var propertyID = new QueriesTableAdapter().GetNextPropertyID(quaryRefno).ToString();
                var propertyRefNo = quaryRefno + propertyID.PadLeft(4, '0');

                    // The mapping row is added before the insert and removed again in the catch
                    // block below if the insert fails.
                    row1 = tmptblPROP_INF.NewRow();
                    row1["oldid"] = pdr["PCODE"].ToString();
                    row1["newid"] = propertyRefNo;
                    tmptblPROP_INF.Rows.Add(row1);


                 

                    DataRow[] foundprow;
                    // The four utility codes and the cleaner and caretaker codes are translated
                    // into maintenance provider references. Any code that is not in
                    // tmptblCONTRACT, including an empty one, leaves its variable null.
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONELECT"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONELECT = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONGAS"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONGAS = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONWATER"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONWATER = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONSEW"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONSEW = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["CleanerCode"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        vPCLEANER = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["CaretakerCode"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        vPCARETAKER = foundprow[0]["newid"].ToString();
                    }
                     // The same four lookups again. Their results decide which link inserts run
                     // after the property is saved.
                     foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONELECT"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONELECT1 = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONGAS"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONGAS1 = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONWATER"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONWATER1 = foundprow[0]["newid"].ToString();
                    }
                    foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONSEW"].ToString() + "'");
                    if (foundprow.Length > 0)
                    {
                        PCONSEW1 = foundprow[0]["newid"].ToString();
                    }
                    
                    sqlCommandProperties.Parameters["@RefNo"].Value = propertyRefNo;

                    // An empty PropertyName, including DBNull, is stored as "Imported Property".
                    if (pdr["PropertyName"].ToString() == "")
                    {
                        sqlCommandProperties.Parameters["@PropName"].Value = "Imported Property";
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@PropName"].Value = pdr["PropertyName"].ToString();
                    }
                    // Locality is always sent as an empty string, not NULL.
                    sqlCommandProperties.Parameters["@Locality"].Value = "";
                    sqlCommandProperties.Parameters["@AddressL1"].Value = pdr["PADD1"].ToString() + " " + pdr["PADD2"].ToString();
                    sqlCommandProperties.Parameters["@AddressL2"].Value = pdr["PADD3"].ToString() + " " + pdr["PADD4"].ToString();
                    // District is stored as County, and Town is copied as it is.
                    sqlCommandProperties.Parameters["@Town"].Value = pdr["Town"].ToString();
                    sqlCommandProperties.Parameters["@County"].Value = pdr["District"].ToString();
                    sqlCommandProperties.Parameters["@Postcode"].Value = pdr["PPSTCD"].ToString();
                        
                    DataRow[] foundTypes;
                     // PropKind is kept only when tblEnumPropertyTypes has a row whose Description
                     // equals it. Doubling single quotes keeps the filter expression valid for
                     // kinds containing an apostrophe. Empty and unknown kinds both become Other.
                     foundTypes = tblEnumPropertyTypes.Select("Description='" + pdr["PropKind"].ToString().Replace("'", "''") + "'");
                     if (foundTypes.Length > 0)
                     {
                         sqlCommandProperties.Parameters["@PropertyType"].Value = pdr["PropKind"].ToString();
                     }
                     else if (pdr["PropKind"].ToString() == "")
                     {
                         sqlCommandProperties.Parameters["@PropertyType"].Value = "Other";
                     }
                     else
                     {
                         sqlCommandProperties.Parameters["@PropertyType"].Value = "Other";
                     }
                    // Passed as text to an Int parameter, NULL when there is none. A non-numeric
                    // value makes the property insert fail and land in the error list.
                    sqlCommandProperties.Parameters["@Sleeps"].Value = pdr["MaxBedsLow"].ToString() == "" ? (object)DBNull.Value : pdr["MaxBedsLow"].ToString();
                    // Only a value whose text is exactly "True", as a Boolean true from the source
                    // gives, is stored as True. False, empty and DBNull are all stored as NULL.
                    if (pdr["AllowShortBreaksLow"].ToString() == "True")
                    { sqlCommandProperties.Parameters["@ShortBreaks"].Value = "True"; }
                    else
                    {
                        sqlCommandProperties.Parameters["@ShortBreaks"].Value = DBNull.Value;
                    }
                    // PAVAIL is copied as text into ChangeOverDay.
                    sqlCommandProperties.Parameters["@ChangeOverDay"].Value = pdr["PAVAIL"].ToString();

                    // Only the exact uppercase text AVAILABLE becomes Active. Every other status,
                    // including an empty one, is stored as NULL.
                    if (pdr["PSTATUS"].ToString() == "AVAILABLE")
                    {
                        sqlCommandProperties.Parameters["@Status"].Value = "Active";
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@Status"].Value = DBNull.Value;
                    }
                    sqlCommandProperties.Parameters["@Directions"].Value = pdr["mDIRECTIONS"].ToString();

                    // The property row stores only a fixed label for each utility that has a known
                    // contractor; for example, a mapped PCONGAS gives UtilityProvider2 = Gas. The
                    // contractor reference itself goes into the link rows written later.
                    if (PCONELECT != null)
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider1"].Value = "Electricity";
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider1"].Value = DBNull.Value;
                    }

                    if (PCONGAS != null)
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider2"].Value = "Gas";

                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider2"].Value = DBNull.Value;
                    }

                    if (PCONWATER != null)
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider3"].Value = "Water";
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider3"].Value = DBNull.Value;

                    }
                    if (PCONSEW != null)
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider4"].Value = "Sewage";
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@UtilityProvider4"].Value = DBNull.Value;
                    }
                    // Every property gets the same band reference, set in btnImport_Click before
                    // any section runs.
                    sqlCommandProperties.Parameters["@PriceBand"].Value = tempPriceBandsID;
                    // ETBRating is passed as the raw object, so a DBNull becomes NULL.
                    sqlCommandProperties.Parameters["@Rating"].Value = pdr["ETBRating"];
                    // Cleaner and caretaker are stored as maintenance provider references, or as
                    // NULL when the code is not mapped.
                    if (vPCLEANER == null)
                    {
                        sqlCommandProperties.Parameters["@PropClean"].Value =  DBNull.Value;
                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@PropClean"].Value = vPCLEANER;
                    }
                    if (vPCARETAKER == null)
                    {
                        sqlCommandProperties.Parameters["@PropCareTaker"].Value = DBNull.Value;

                    }
                    else
                    {
                        sqlCommandProperties.Parameters["@PropCareTaker"].Value = vPCARETAKER;
                    }
                    sqlCommandProperties.Parameters["@CreatedBy"].Value = "HLS Importer";
                    sqlCommandProperties.Parameters["@CreatedDate"].Value = DateTime.Now;

                    // A success is counted here, and only then do the link inserts below run for
                    // this property.
                    try
                    {
                        sqlconnection.Close();
                        sqlconnection.Open();
                        sqlCommandProperties.ExecuteNonQuery();
                        sqlconnection.Close();
                        recCount += 1;
                    }
                    catch
                    {
                        // A failed property is listed by its source PCODE.
                        var errorData =  "Ref No:" + pdr["PCODE"].ToString();
                        errList = errList + errorData + "\r\n";
                        ErrorOccured = true;
                        errorCount += 1;
                        // The next property of this year gets the same number, so nothing of this
                        // one is recorded under it.
                        tmptblPROP_INF.Rows.Remove(row1);
                        continue;
                    }




                    // Maintenance links are written for a property that was saved. The owner
                    // reference comes from the PLCODE mapping; if no owner matches, it is written
                    // as NULL.
                    if (PCONELECT1 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        // MainProvRefNo takes PCONELECT, which holds the same reference as
                        // PCONELECT1 because both come from the same lookup.
                        oSQLComand.Parameters["@MainProvRefNo"].Value = PCONELECT;
                        oSQLComand.Parameters["@PropertyRefNo"].Value = propertyRefNo;




                        // CompanyName and Trade are read from the contractor mapping row that
                        // matched this code.
                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONELECT"].ToString() + "'");


                        if (foundprow.Length > 0)
                        {
                            legalName = foundprow[0]["CompanyName"].ToString();
                        }
                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONELECT"].ToString() + "'");
                        if (foundprow.Length > 0)
                        {
                            trade = foundprow[0]["Trade"].ToString();
                        }
                        // The owner is found by translating PLCODE through the owner mapping.
                        // leasor is not reset between slots, but every slot looks up the same
                        // PLCODE and so gets the same value.
                        foundprow = tmptblLAND_INF.Select("oldid='" + pdr["PLCODE"].ToString() + "'");
                        
                        if (foundprow.Length > 0)
                        {
                            leasor = foundprow[0]["newid"].ToString();
                        }
                        oSQLComand.Parameters["@OwnerRefNo"].Value = (object)leasor ?? DBNull.Value;
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        // As with owner links, only SqlException is caught and shown. A failed
                        // link does not change the counts or ErrorOccured.
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                    }
                    // The gas, water and sewage slots repeat the electricity slot with their own
                    // code and label.
                    if (PCONGAS1 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = PCONGAS;
                        oSQLComand.Parameters["@PropertyRefNo"].Value = propertyRefNo;
                        


                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONGAS"].ToString() + "'");
                         if (foundprow.Length > 0)
                        {
                            legalName = foundprow[0]["CompanyName"].ToString();
                        }
                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONGAS"].ToString() + "'");
                        if (foundprow.Length > 0)
                        {
                            trade = foundprow[0]["Trade"].ToString();
                        }
                        foundprow = tmptblLAND_INF.Select("oldid='" + pdr["PLCODE"].ToString() + "'");

                        if (foundprow.Length > 0)
                        {
                            leasor = foundprow[0]["newid"].ToString();
                        }
                        oSQLComand.Parameters["@OwnerRefNo"].Value = (object)leasor ?? DBNull.Value;
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (PCONWATER1 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = PCONWATER;
                        oSQLComand.Parameters["@PropertyRefNo"].Value = propertyRefNo;
                        


                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONWATER"].ToString() + "'");
                         if (foundprow.Length > 0)
                        {
                            legalName = foundprow[0]["CompanyName"].ToString();
                        }
                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONWATER"].ToString() + "'");
                        if (foundprow.Length > 0)
                        {
                            trade = foundprow[0]["Trade"].ToString();
                        }
                        foundprow = tmptblLAND_INF.Select("oldid='" + pdr["PLCODE"].ToString() + "'");

                        if (foundprow.Length > 0)
                        {
                            leasor = foundprow[0]["newid"].ToString();
                        }
                        oSQLComand.Parameters["@OwnerRefNo"].Value = (object)leasor ?? DBNull.Value;
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    if (PCONSEW1 != null)
                    {
                        oSQLComand.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                        oSQLComand.Parameters["@MainProvRefNo"].Value = PCONSEW;
                        oSQLComand.Parameters["@PropertyRefNo"].Value = propertyRefNo;

                       


                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONSEW"].ToString() + "'");
                        if (foundprow.Length > 0)
                        {
                            legalName = foundprow[0]["CompanyName"].ToString();
                        }
                        foundprow = tmptblCONTRACT.Select("oldid='" + pdr["PCONSEW"].ToString() + "'");
                        if (foundprow.Length > 0)
                        {
                            trade = foundprow[0]["Trade"].ToString();
                        }
                        foundprow = tmptblLAND_INF.Select("oldid='" + pdr["PLCODE"].ToString() + "'");

                        if (foundprow.Length > 0)
                        {
                            leasor = foundprow[0]["newid"].ToString();
                        }
                        oSQLComand.Parameters["@OwnerRefNo"].Value = (object)leasor ?? DBNull.Value;
                        oSQLComand.Parameters["@CompanyName"].Value = legalName;
                        oSQLComand.Parameters["@Trade"].Value = trade;
                        oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                        oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;
                        try
                        {
                            oSqlConnection.Close();
                            oSqlConnection.Open();
                            oSQLComand.ExecuteNonQuery();
                            oSqlConnection.Close();
                        }

                        catch (SqlException e)
                        {
                            MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
            }
            // The total counts every joined row, including failed ones. The failed rows are listed
            // by PCODE below the summary line.
            LogText += recCount + " records out of " + tblPROP_INF.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
            
        }
        private void SavePropertyOwnerships()
        {
            // Insert data into PropertyOwnerships table.
            string loadquery = "INSERT INTO tblPropertyOwnerships (PropertyRefNo,OwnerRefNo,PercentOwn,CreatedBy,CreatedDate) VALUES (@PropertyRefNo,@OwnerRefNo,@PercentOwn,@CreatedBy,@CreatedDate)";

            // Writes one tblPropertyOwnerships row for each row of tblPROP_INF, giving its owner
            // 100 percent. It must run after LoadAndSavetblLAND_INF and LoadAndSaveProperty, whose
            // mappings it reads.
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);

            SqlCommand oSQLComand = new SqlCommand(loadquery, sqlConnection);

            oSQLComand.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);
            oSQLComand.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar,50);
            // PercentOwn is a float parameter. The fixed value 100 is set inside the loop for
            // every row.
            oSQLComand.Parameters.Add("@PercentOwn", SqlDbType.Float, 2);
            oSQLComand.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 200);
            oSQLComand.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            foreach (DataRow pdr in tblPROP_INF.Rows)
            {
                string ppropertyRefNo=null;
                string pownerRefNo = null;

                oSQLComand.Parameters["@PercentOwn"].Value = 100d;
                
                 DataRow[] foundrow;
                 // A property whose insert failed was removed from tmptblPROP_INF, so its
                 // PropertyRefNo is sent as NULL. An unmapped PLCODE likewise sends a NULL owner.
                 foundrow = tmptblPROP_INF.Select("oldid='" + pdr["PCODE"].ToString() + "'");
                
                if (foundrow.Length > 0)
                {
                    ppropertyRefNo = foundrow[0]["newid"].ToString();
                }
                
               
                foundrow = tmptblLAND_INF.Select("oldid='" + pdr["PLCODE"].ToString() + "'");
                if (foundrow.Length > 0)
                {
                    pownerRefNo = foundrow[0]["newid"].ToString();
                }

                if (ppropertyRefNo == null)
                {
                    oSQLComand.Parameters["@PropertyRefNo"].Value = DBNull.Value;
                }
                else
                {
                    oSQLComand.Parameters["@PropertyRefNo"].Value = ppropertyRefNo;
                }
                if (pownerRefNo == null)
                {
                    oSQLComand.Parameters["@OwnerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    oSQLComand.Parameters["@OwnerRefNo"].Value = pownerRefNo;
                }
                oSQLComand.Parameters["@CreatedBy"].Value = "HLS Importer";
                oSQLComand.Parameters["@CreatedDate"].Value = DateTime.Now;

                
                // Each failure shows a message box. Nothing is added to LogText, and ErrorOccured
                // is unchanged.
                try
                {
                    sqlConnection.Close();
                    sqlConnection.Open();
                    oSQLComand.ExecuteNonQuery();
                    sqlConnection.Close();
                }

                catch (SqlException e)
                {
                    MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        //history
        private void loadDiary()
        {
            // Reads DIARY into `data`. Its rows are written out by SavetblHistories or
            // SavetblHistoriesOnlyForHolidayMaker, depending on the mode.
            string selectdiaryTable = "SELECT * from DIARY";
            OleDbConnection diaryConnection = new OleDbConnection(ConnectionForAccess);
            diaryConnection.Open();
            OleDbDataAdapter diaryDataAdapter = new OleDbDataAdapter(selectdiaryTable, diaryConnection);
            diaryDataAdapter.Fill(data, "DIARY");
            tblDAIRY = new DataTable();
            tblDAIRY = data.Tables["DIARY"];
            diaryConnection.Close();
        }
        private void SavetblHistories()
        {
            // Writes each DIARY row into tblHistories, translating its PCODE, LCODE, TCODE and
            // CCODE through the four mapping tables. Any code that is empty or not mapped is sent
            // as NULL. All four mappings must be filled first, which is why btnImport_Click calls
            // this step last.
            LogText += "\r\nHistories:\r\n";
            string insertIntoTable = "INSERT INTO tblHistories(PropertyRefNo,OwnerRefNo,HolidayMakerRefNo,MaintenanceRefNo,Description,EventTime,EventType,EventBy) VALUEs(@PropertyRefNo,@OwnerRefNo,@HolidayMakerRefNo,@MaintenanceRefNo,@Description,@EventTime,@EventType,@EventBy)";
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandTable = new SqlCommand(insertIntoTable, sqlConnection);
            sqlCommandTable.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);
            sqlCommandTable.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            sqlCommandTable.Parameters.Add("@HolidayMakerRefNo", SqlDbType.VarChar, 64);
            sqlCommandTable.Parameters.Add("@MaintenanceRefNo", SqlDbType.VarChar, 64);
       
            sqlCommandTable.Parameters.Add("@Description", SqlDbType.VarChar, 400);
            // EventTime is a Date parameter given the DATE column as text. It is converted when
            // the command runs, so an empty or unreadable date fails that row and goes into the
            // error list. Any time of day is dropped.
            sqlCommandTable.Parameters.Add("@EventTime", SqlDbType.Date, 50);
            sqlCommandTable.Parameters.Add("@EventType", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@EventBy", SqlDbType.VarChar, 50);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow dr in tblDAIRY.Rows)
            {
                string PROPERTYNo = null;
                string OWNERNo = null;
                string holidayMakerRefno = null;
                string maintenanceProvrefno = null;

                DataRow[] foundRows;
                // Each lookup finds at most one row, because oldid is the primary key of every
                // mapping table.
                foundRows = tmptblPROP_INF.Select("oldid='" + dr["PCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    PROPERTYNo = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblLAND_INF.Select("oldid='" + dr["LCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    OWNERNo = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblTENANTS.Select("oldid='" + dr["TCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    holidayMakerRefno = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblCONTRACT.Select("oldid='" + dr["CCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    maintenanceProvrefno = foundRows[0]["newid"].ToString();
                }


                if (PROPERTYNo == null)
                {
                    sqlCommandTable.Parameters["@PropertyRefNo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommandTable.Parameters["@PropertyRefNo"].Value = PROPERTYNo;
                }
                if (OWNERNo == null)
                {
                    sqlCommandTable.Parameters["@OwnerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommandTable.Parameters["@OwnerRefNo"].Value = OWNERNo;
                }
                if (holidayMakerRefno == null)
                {
                    sqlCommandTable.Parameters["@HolidayMakerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommandTable.Parameters["@HolidayMakerRefNo"].Value = holidayMakerRefno;
                }
                if (maintenanceProvrefno == null)
                {
                    sqlCommandTable.Parameters["@MaintenanceRefNo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommandTable.Parameters["@MaintenanceRefNo"].Value = maintenanceProvrefno;
                }

                sqlCommandTable.Parameters["@Description"].Value = dr["NOTES"].ToString();
                sqlCommandTable.Parameters["@EventTime"].Value = dr["DATE"].ToString();
                sqlCommandTable.Parameters["@EventType"].Value = dr["EVENT"].ToString();
                // EventBy is the same constant that other sections use for CreatedBy.
                sqlCommandTable.Parameters["@EventBy"].Value = "HLS Importer";
                try
                {
                    sqlConnection.Close();
                    sqlConnection.Open();
                    sqlCommandTable.ExecuteNonQuery();
                    sqlConnection.Close();
                    recCount += 1;
                }
                catch
                {
                    // errorData already ends with a line break and another is added after it, so
                    // failed rows are separated by a blank line in the log.
                    var errorData = "Event Time:" +dr["DATE"].ToString()+ "\tEvent Type:"+dr["EVENT"].ToString()+"\r\n";
                    errList = errList + errorData + "\r\n";
                    ErrorOccured = true;
                    errorCount += 1;
                }
            }

            LogText += recCount + " records out of " + tblDAIRY.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }
        private void SavetblHistoriesOnlyForHolidayMaker()
        {
            // Variant used by the holiday maker and history mode. Only TCODE is translated,
            // through tmptblTENANTS, and the property, owner and provider columns are left out of
            // the insert. loadtblTENANTS and loadDiary must run first.
            LogText += "\r\nHistories:\r\n";
            string insertIntoTable = "INSERT INTO tblHistories(HolidayMakerRefNo,Description,EventTime,EventType,EventBy) VALUEs(@HolidayMakerRefNo,@Description,@EventTime,@EventType,@EventBy)";
            SqlConnection sqlConnection = new SqlConnection(connectionforsql);
            SqlCommand sqlCommandTable = new SqlCommand(insertIntoTable, sqlConnection);
            sqlCommandTable.Parameters.Add("@HolidayMakerRefNo", SqlDbType.VarChar, 64);
            sqlCommandTable.Parameters.Add("@Description", SqlDbType.VarChar, 400);
            // Same Date conversion as in SavetblHistories: an empty or unreadable DATE fails only
            // that row.
            sqlCommandTable.Parameters.Add("@EventTime", SqlDbType.Date, 50);
            sqlCommandTable.Parameters.Add("@EventType", SqlDbType.VarChar, 200);
            sqlCommandTable.Parameters.Add("@EventBy", SqlDbType.VarChar, 50);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow dr in tblDAIRY.Rows)
            {
                string holidayMakerRefno = null;

                DataRow[] foundRows;
                // A diary row with no matching holiday maker is still written, with a NULL
                // HolidayMakerRefNo.
                foundRows = tmptblTENANTS.Select("oldid='" + dr["TCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    holidayMakerRefno = foundRows[0]["newid"].ToString();
                }

                if (holidayMakerRefno == null)
                {
                    sqlCommandTable.Parameters["@HolidayMakerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    sqlCommandTable.Parameters["@HolidayMakerRefNo"].Value = holidayMakerRefno;
                }
                sqlCommandTable.Parameters["@Description"].Value = dr["NOTES"].ToString();
                sqlCommandTable.Parameters["@EventTime"].Value = dr["DATE"].ToString();
                sqlCommandTable.Parameters["@EventType"].Value = dr["EVENT"].ToString();
                sqlCommandTable.Parameters["@EventBy"].Value = "HLS Importer";
                try
                {
                    sqlConnection.Close();
                    sqlConnection.Open();
                    sqlCommandTable.ExecuteNonQuery();
                    sqlConnection.Close();
                    recCount += 1;
                }
                catch
                {
                    var errorData = "Event Time:" + dr["DATE"].ToString() + "\tEvent Type:" + dr["EVENT"].ToString()+"\r\n";
                    errList = errList + errorData + "\r\n";
                    ErrorOccured = true;
                    errorCount += 1;
                }
            }

            LogText += recCount + " records out of " + tblDAIRY.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }
        # region Exit
        private void btnExit_Click(object sender, EventArgs e)
        {
            // Close also raises FormClosed, whose handler repeats the close, dispose and exit
            // steps. Application.Exit then ends the message loop.
            Close();
            Dispose();
            Application.Exit();
        }
        # endregion


        #region Validation Functions for Tables
        
        private bool tblCONTRACTValidation()
        {
            // Checks that CONTRACT can be queried. Only whether ExecuteReader throws matters; the
            // reader is never read. On failure it sets FormProgress.IsWorkDone before showing its
            // message, and btnImport_Click stops on the false result.
            string CONTRACT = "SELECT * from CONTRACT";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(CONTRACT, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                FormProgress.IsWorkDone = true;
                MessageBox.Show("Could no Find Table for Maintenance Provider", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private bool tblLAND_INFValidation()
        {
            // Same check for LAND_INF. This check and the later ones also give the form focus
            // before the message box.
            string LAND_INF = "SELECT * from LAND_INF";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(LAND_INF, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                this.Focus();
                FormProgress.IsWorkDone = true;
                MessageBox.Show("Could no Find Table for Owner", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }
        private bool tblPROP_INFValidation()
        {
            // Same check for PROP_INF. Here the message box is given this form as its owner.
            string PROP_INF = "SELECT * FROM PROP_INF";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(PROP_INF, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show(this, "Could not Find Table for Property", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private bool tblPROP_INF2VALIDATION()
        {
            // Same check for Prop_INF2, which the property query joins. Its message is the same as
            // for PROP_INF.
            string PROP_INF2 = "SELECT * FROM Prop_INF2";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(PROP_INF2, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for Property", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private bool tblTENANTSValidation()
        {
            // Same check for TENANTS, used by all three import modes.
            string TENANTS = "SELECT * FROM TENANTS";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(TENANTS, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for Holiday Maker", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private bool tblDAIRYValidation()
        {
            // Same check for DIARY, used by the two modes that import histories.
            string DIARY = "SELECT * FROM DIARY";
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand myCommand = new OleDbCommand(DIARY, myConnection);
            try
            {
                myConnection.Open();
                OleDbDataReader myReader = myCommand.ExecuteReader();
                myConnection.Close();
                return true;
            }
            catch
            {
                myConnection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for History", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion

        #region Database Functions
        private string GetPriceBandID()
        {
            // Returns the BandID of an existing price band, or creates a band named "Temporary
            // Price Band" when the table is empty. It returns null, after showing the error, if
            // the read or the insert throws a SqlException.
            string priceBandID = null;
            // There is no ORDER BY, so with several bands the one used is whichever the server
            // returns first.
            string selectQuery = "SELECT BandID from tblPriceBands";

            SqlConnection sqlConnection = new SqlConnection(connectionforsql);

            SqlCommand sqlCommand = new SqlCommand(selectQuery, sqlConnection);
            try
            {
                sqlConnection.Open();
                SqlDataReader myReader = sqlCommand.ExecuteReader();
                // HasRows tells an empty table apart from one with bands. The reader is not closed
                // on its own; it closes with the connection.
                if (myReader.HasRows)
                {
                    if (myReader.Read())
                    {
                        priceBandID = myReader[0].ToString();
                    }

                    sqlConnection.Close();
                }
                else
                {
                    sqlConnection.Close();
                    // The new band gets a GUID string as its BandID and is inserted on a second
                    // connection.
                    string insertQuery = "INSERT INTO tblPriceBands (BandID, BandName, CreatedBy, CreatedDate) VALUES (@BandID, @BandName, @CreatedBy, @CreatedDate)";

                    SqlConnection sqlConnection1 = new SqlConnection(connectionforsql);

                    SqlCommand sqlCommand1 = new SqlCommand(insertQuery, sqlConnection1);

                    sqlCommand1.Parameters.Add("@BandID", SqlDbType.VarChar, 64);
                    sqlCommand1.Parameters.Add("@BandName", SqlDbType.VarChar, 64);
                    sqlCommand1.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
                    // CreatedDate is a Date parameter here, so the time of day is dropped.
                    sqlCommand1.Parameters.Add("@CreatedDate", SqlDbType.Date, 20);

                    sqlCommand1.Parameters["@BandID"].Value = Guid.NewGuid().ToString();
                    sqlCommand1.Parameters["@BandName"].Value = "Temporary Price Band";
                    sqlCommand1.Parameters["@CreatedBy"].Value = "HLS Importer";
                    sqlCommand1.Parameters["@CreatedDate"].Value = DateTime.Now;

                    try
                    {
                        sqlConnection1.Open();
                        sqlCommand1.ExecuteNonQuery();
                        // The returned id is read back from the parameter value that was just
                        // inserted.
                        priceBandID = sqlCommand1.Parameters["@BandID"].Value.ToString();
                        sqlConnection1.Close();
                    }
                    catch (SqlException e)
                    {
                        MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            catch (SqlException e)
            {
                MessageBox.Show(e.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return priceBandID;

        }

        private bool TestSQLConnection()
        {
            // Returns true when a connection to the SQL Server database opens. Any exception gives
            // false without a message, and btnImport_Click shows its own.
            SqlConnection myConnection = new SqlConnection(connectionforsql);

            try
            {
                myConnection.Open();
                myConnection.Close();
                return true;

            }
            catch
            {
                return false;
            }
        }

        private bool TestAccessConnection()
        {
            // Same test for the Access file. A missing, unreadable or non-Access file fails here,
            // and btnImport_Click reports it as an invalid or corrupted source.
            OleDbConnection myConnection = new OleDbConnection(ConnectionForAccess);

            try
            {
                myConnection.Open();
                myConnection.Close();
                return true;

            }
            catch
            {
                return false;
            }

        }
        #endregion

        #region Importing
        private static void ShowProgress()
        {
            // Runs on the extra thread started by btnImport_Click. ShowDialog blocks that thread,
            // not the UI thread, while the import works. The import reaches the dialog only
            // through FormProgress.IsWorkDone.
            FormProgress frmProgress = new FormProgress();
            frmProgress.ShowDialog();
        }
        private void btnImport_Click(object sender, EventArgs e)
        {
            // Cleared for each run, so the final message reflects only this import.
            ErrorOccured = false;

           // The path box is read-only and only Browse fills it, so a non-empty path also means
           // ConnectionForAccess has been set.
           if (txtBrowseFilePath.Text == "")
           {
               MessageBox.Show("Please Select an Access File", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
           }
           else
           {
               bool retVal;

               // The progress dialog gets its own thread because the import below runs on the UI
               // thread and blocks it until it returns.
               ThreadStart thStartShowProgress = new ThreadStart(ShowProgress);

               Thread th = new Thread(thStartShowProgress);
               // The flag is cleared before the thread starts. The paths below that end normally
               // set it back to true.
               FormProgress.IsWorkDone = false;
               th.Start();

               retVal = TestAccessConnection();
               if (retVal)
               {
                   retVal = TestSQLConnection();
                   if (retVal)
                   {
                       // Read before any section, so every property in this run gets the same
                       // band. It is also read in the modes that import no properties.
                       tempPriceBandsID = GetPriceBandID();
                       if (rdbHolidayMaker.Checked)
                       {
                           #region import Holidaymaker
                           // Holiday makers only: check TENANTS, import it, then show the log
                           // whatever errors occurred.
                           retVal = tblTENANTSValidation();
                           if (retVal)
                           {
                               loadtblTENANTS();
                               btnImport.Enabled = false;
                               FormProgress.IsWorkDone = true;
                               this.Focus();
                               MessageBox.Show("Holiday Maker Table Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                               FormErrorMessage frmError = new FormErrorMessage(LogText);
                               frmError.ShowDialog();
                           }
                           else
                           {
                               FormProgress.IsWorkDone = true;
                               this.Focus();
                               return;
                           }
                           #endregion
                       }
                       else if (rdbHolidayMakerAndHistory.Checked)
                       {
                           #region import Holidaymaker and History
                           // Holiday makers and their history: both source tables are checked
                           // before anything is written. loadtblTENANTS must run before the
                           // history step, which reads its mapping.
                           retVal = tblTENANTSValidation();
                           if (retVal)
                           { 
                            retVal = tblDAIRYValidation();
                            if (retVal)
                            {
                                loadtblTENANTS();
                                loadDiary();
                                SavetblHistoriesOnlyForHolidayMaker();
                                btnImport.Enabled = false;
                                FormProgress.IsWorkDone = true;
                                this.Focus();
                                MessageBox.Show("Holiday Maker and History Table Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                FormErrorMessage frmError = new FormErrorMessage(LogText);
                                frmError.ShowDialog();
                            }
                            else
                            {
                                FormProgress.IsWorkDone = true;
                                this.Focus();
                                return;
                            }
                            }
                           else
                           {
                               FormProgress.IsWorkDone = true;
                               this.Focus();
                               return;
                           }
                           #endregion
                       }
                       else if (rdbOwnerAndProperty.Checked)
                       {
                           #region import Owner and Proprty
                           // Full import: all six source tables are checked first, so a missing
                           // table stops the run before any insert. Each failed check has already
                           // set IsWorkDone and shown its own message.
                           retVal = tblLAND_INFValidation();
                           if (retVal)
                           {
                               retVal = tblCONTRACTValidation();
                               if (retVal)
                               {
                                   retVal = tblPROP_INFValidation();
                                   if (retVal)
                                   {
                                       retVal = tblPROP_INF2VALIDATION();
                                       if (retVal)
                                       {
                                           retVal = tblTENANTSValidation();
                                           if (retVal)
                                           {
                                               retVal = tblDAIRYValidation();
                                               if (retVal)
                                               {
                                                   // Order matters. Contractors come first because
                                                   // owners, properties and histories map them, and
                                                   // savecontract runs straight after loadtblCONTRACT
                                                   // so both number alike. Owners precede properties
                                                   // for PLCODE, ownerships follow both, and tenants
                                                   // and diary come last so histories can map every
                                                   // code.
                                                   loadtblCONTRACT();
                                                   savecontract();
                                                   LoadAndSavetblLAND_INF();
                                                   LoadAndSaveProperty();
                                                   SavePropertyOwnerships();
                                                   loadtblTENANTS();
                                                   loadDiary();
                                                   SavetblHistories();
                                                   // The button stays disabled after a completed
                                                   // import, so a second run cannot start from this
                                                   // form.
                                                   btnImport.Enabled = false;
                                                   // Only failed main inserts set ErrorOccured. Both
                                                   // branches show the same log and differ only in
                                                   // their message.
                                                   if (ErrorOccured == false)
                                                   {
                                                       FormProgress.IsWorkDone = true;
                                                       this.Focus();
                                                       MessageBox.Show("All Data Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                       FormErrorMessage frmError = new FormErrorMessage(LogText);
                                                       frmError.ShowDialog();
                                                   }
                                                   else
                                                   {
                                                       FormProgress.IsWorkDone = true;
                                                       this.Focus();
                                                       MessageBox.Show(this, "Some data could not be saved.", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                       FormErrorMessage frmError = new FormErrorMessage(LogText);
                                                       frmError.ShowDialog();
                                                   }

                                               }
                                           }
                                       }
                                   }
                               }

                           }
                           else
                           {
                                // The owner table check failed and has already shown its message,
                                // so only the flag is set here.
                                FormProgress.IsWorkDone = true;
                           }
                           #endregion
                       }
                       else
                       {
                           // Reached only when none of the three options is checked.
                           FormProgress.IsWorkDone = true;
                           this.Focus();
                           MessageBox.Show("Please Select an Option", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                       
                       }
                   }
                   else
                   {
                       // The source file opened but SQL Server did not. Nothing has been read or
                       // written yet.
                       FormProgress.IsWorkDone = true;
                       this.Focus();
                       MessageBox.Show("Connection to Holiday Maker Database Failed", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                       return;
                   }
               }
               else
               {
                   FormProgress.IsWorkDone = true;
                   this.Focus();
                   MessageBox.Show("Invalid or Corrupted Source DataBase", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                   return;
               }
           }
           // Also reached after the empty-path message, where no progress thread was started.
           FormProgress.IsWorkDone = true; 

        }
        #endregion
        #region Start and stop

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            // The filter has a single entry that covers both Access file extensions.
            ofd.Filter = "Access Database files|*.mdb;*.accdb";

            ofd.FilterIndex = 2;

            ofd.RestoreDirectory = true;

            // Cancelling the dialog leaves both the path and the connection string as they were.
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                txtBrowseFilePath.Text = ofd.FileName;
                // The connection string is rebuilt from the chosen path each time. The ACE OLE DB
                // provider named here opens both .mdb and .accdb files.
                ConnectionForAccess = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtBrowseFilePath.Text + ";Persist Security Info=False;";

            }
        }
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs once the form has closed, whether through Exit, the window's close box or
            // Escape, since Exit is the form's CancelButton. It ends the application.
            Close();
            Dispose();
            Application.Exit();
        }



        #endregion
    }
}
