/*
 * Imports records from a database file opened through OLE DB into the SQL database named by the
 * constructor's connection string. btnImport_Click starts a progress dialog on a second thread,
 * tests the file, gets or creates one price band, checks the source tables the chosen option needs
 * and then calls the loaders in a fixed order. The loaders fill source tables into the shared
 * DataSet data, number new RefNos through stored procedures, record each old code's new RefNo in a
 * tmptbl mapping table and insert rows. Later steps resolve links only through mappings built
 * earlier. Failed main inserts are listed in LogText, which is shown when the import ends.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ImportData
{
    public partial class FormMainNetwork : Form
    {
        /// <summary>
        /// Target connection string, set once by the constructor; every SqlConnection and stored
        /// procedure call in this class opens a new connection from it rather than sharing one.
        /// </summary>
        string connectionforsql = "";
        /// <summary>
        /// Source connection string, built only in btnBrowse_Click at the same moment the path text
        /// box is filled, so a non-empty path means this is set. Every OleDbConnection in the class
        /// is created from it.
        /// </summary>
        private String ConnectionForAccess;
        /// <summary>
        /// After its loader runs, each of these fields points at the table of the same name inside
        /// data, so the empty tables created here are replaced and never read.
        /// </summary>
        private DataTable tblCONTRACT = new DataTable();
        private DataTable tblTENANTS = new DataTable();
        private DataTable tblLAND_INF = new DataTable();
        private DataTable tblPROP_INF = new DataTable();
        private DataTable tblDAIRY = new DataTable();
        /// <summary>
        /// Filled from the target's tblEnumPropertyTypes by LoadtblEnumPropertyTypes;
        /// LoadAndSaveProperty matches each source PropKind against its Description column to
        /// choose the PropertyType it writes.
        /// </summary>
        private DataTable tblEnumPropertyTypes = new DataTable();
        /// <summary>
        /// The four tmptbl tables map a source code (oldid) to the RefNo given to that record in
        /// the target (newid). The Make*Table methods replace each with a fresh instance, so these
        /// initial tables are discarded. Owners, properties, ownerships and histories find their
        /// links only through these maps, which is why the loaders must run in order.
        /// </summary>
        private DataTable tmptblCONTRACT = new DataTable("temporarytblCONTRACT");
        private DataTable tmptblTENANTS = new DataTable("temporarytblTENANTS");
        private DataTable tmptblLAND_INF = new DataTable("temporarytblLAND_INF");
        private DataTable tmptblPROP_INF = new DataTable("temporarytblPROP_INF");
        /// <summary>
        /// Each Make*Table method assigns a new DataSet here holding only the mapping table it just
        /// built. A DataTable can belong to one DataSet at a time; every table added is newly
        /// created, so the Add does not throw.
        /// </summary>
        private DataSet dataSet;
        /// <summary>
        /// Shared DataSet that every source table and the property type list are filled into, each
        /// under its own name; the tbl* fields are references to tables inside it.
        /// </summary>
        private DataSet data = new DataSet();
        /// <summary>
        /// Scratch field for the mapping row a loader added last. LoadAndSaveProperty relies on it
        /// still holding the current property's row when that property's insert fails, so it can
        /// remove exactly that row.
        /// </summary>
        private DataRow row1;
        /// <summary>
        /// Report built section by section: each saver appends a heading, a count line such as "8
        /// records out of 10 added." and the failed records, and btnImport_Click shows the whole
        /// text in FormErrorMessage at the end.
        /// </summary>
        private String LogText = "";
        /// <summary>
        /// Band id from GetPriceBandID, stored before any option runs. A null result stops the
        /// import, so the property saver never sees null here.
        /// </summary>
        private String tempPriceBandsID;
        /// <summary>
        /// Reset at the start of every Import click and set by the catch of each main insert. In
        /// the full import it picks between "All Data Saved" and "Some data could not be saved.";
        /// failed provider-link and ownership inserts only show a message box and leave it
        /// unchanged.
        /// </summary>
        private bool ErrorOccured;
        private BindingSource tblCONTRACTbindingsource = new BindingSource();
        private BindingSource tblLAND_INFbindingsource = new BindingSource();
        /// <summary>
        /// Takes the target connection string only; the source file is chosen later through Browse,
        /// and btnImport_Click refuses to run until a path is set.
        /// </summary>
        public FormMainNetwork(String tempConnString)
        {
            InitializeComponent();
            this.connectionforsql = tempConnString;
        }
        /// <summary>
        /// Builds the provider mapping: oldid (source CCODE, the primary key), newid (the RefNo
        /// numbered by loadtblCONTRACT), and the Trade and CompanyName that owner and property
        /// links copy into tblPropertyMaintenance. Every column holds strings.
        /// </summary>
        private void MakecontractTable()
        {
            // A new table on each call, so mappings from an earlier call are dropped rather than
            // mixed in.
            this.tmptblCONTRACT = new DataTable();
            DataColumn MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "oldid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblCONTRACT.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "newid";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "newid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblCONTRACT.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "Trade";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "Trade";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblCONTRACT.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "CompanyName";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "CompanyName";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblCONTRACT.Columns.Add(MyDataColumn);
            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            // Making oldid the primary key makes it unique whatever Unique says above, so each
            // lookup by oldid finds at most one row. A second row with the same CCODE throws
            // ConstraintException on Rows.Add, and loadtblCONTRACT does not catch it.
            PrimaryKeyColumns[0] = this.tmptblCONTRACT.Columns["oldid"];
            this.tmptblCONTRACT.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(this.tmptblCONTRACT);
        }
        /// <summary>
        /// Builds the holiday maker mapping from source TCODE (oldid, primary key) to the new
        /// RefNo; both history savers resolve holiday makers only through it.
        /// </summary>
        private void MaketenantsTable()
        {
            this.tmptblTENANTS = new DataTable();
            DataColumn MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "oldid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblTENANTS.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "newid";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "newid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblTENANTS.Columns.Add(MyDataColumn);
            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            // As with providers, a duplicate TCODE in TENANTS throws ConstraintException when its
            // mapping row is added.
            PrimaryKeyColumns[0] = this.tmptblTENANTS.Columns["oldid"];
            this.tmptblTENANTS.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(this.tmptblTENANTS);
        }
        /// <summary>
        /// Builds the owner mapping from source LCODE to owner RefNo; property links, ownerships
        /// and histories resolve owners through it. Unlike the other three, this table keeps a
        /// name.
        /// </summary>
        private void MakelandinfTable()
        {
            this.tmptblLAND_INF = new DataTable("temporarytblLAND_INF");
            DataColumn MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "oldid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblLAND_INF.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "newid";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "newid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblLAND_INF.Columns.Add(MyDataColumn);
            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            PrimaryKeyColumns[0] = this.tmptblLAND_INF.Columns["oldid"];
            this.tmptblLAND_INF.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(this.tmptblLAND_INF);
        }
        /// <summary>
        /// Builds the property mapping from source PCODE to property RefNo. LoadAndSaveProperty
        /// removes a mapping again when that property's insert fails, so only saved properties
        /// remain mapped for ownerships and histories.
        /// </summary>
        private void MakePropertyTable()
        {
            this.tmptblPROP_INF = new DataTable();
            DataColumn MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "oldid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblPROP_INF.Columns.Add(MyDataColumn);
            MyDataColumn = new DataColumn();
            MyDataColumn.DataType = System.Type.GetType("System.String");
            MyDataColumn.ColumnName = "newid";
            MyDataColumn.AutoIncrement = false;
            MyDataColumn.Caption = "newid";
            MyDataColumn.ReadOnly = false;
            MyDataColumn.Unique = false;
            this.tmptblPROP_INF.Columns.Add(MyDataColumn);
            // Make the ID column the primary key column.
            DataColumn[] PrimaryKeyColumns = new DataColumn[1];
            PrimaryKeyColumns[0] = this.tmptblPROP_INF.Columns["oldid"];
            this.tmptblPROP_INF.PrimaryKey = PrimaryKeyColumns;
            dataSet = new DataSet();
            dataSet.Tables.Add(this.tmptblPROP_INF);
        }
        /// <summary>
        /// Reads every TENANTS row, gives each a new holiday maker RefNo, maps TCODE to it and
        /// inserts a tblHolidayMakers row. It must run before either history saver, which only find
        /// holiday makers through tmptblTENANTS. Insert failures are caught per row and logged; a
        /// failure while reading, numbering or parsing a date is not caught and leaves the method.
        /// </summary>
        private void loadtblTENANTS() // to save in sqlDB while in connection
        {
            string queryDateTime;
            string year= "";

            // The mapping table is rebuilt first so this run's TCODE mappings start empty.
            this.MaketenantsTable();
            string queryString = "SELECT * from TENANTS";
            // The connection is opened before Fill and closed after; Fill leaves a connection it
            // did not open as it found it.
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            connection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connection);
            adapter.Fill(data, "TENANTS");
            this.tblTENANTS = new DataTable();
            this.tblTENANTS = data.Tables["TENANTS"];
            connection.Close();
            this.LogText += "\r\nHoliday Makers:\r\n";

            string sqlstrInsert = "INSERT INTO tblHolidayMakers(RefNo,Title,FName,Surname,Salutation,AddressL1,AddressL2,Postcode,DayTel,EveTel,MobTel " +
                                ",Email1,DefaultEmail,Status,Notes,CreatedBy,CreatedDate) " +
                                "VALUEs(@RefNo,@Title,@FName,@Surname,@Salutation,@AddressL1,@AddressL2,@Postcode,@DayTel,@EveTel,@MobTel" +
                                ",@Email1,@DefaultEmail,@Status,@Notes,@CreatedBy,@CreatedDate)";
            // One connection and one command serve all rows; each parameter is declared once with
            // its type and size and only its Value changes from row to row.
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@Title", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@FName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Surname", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Salutation", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            cmdsave.Parameters.Add("@DayTel", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@EveTel", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@MobTel", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Status",  SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Notes",  SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);
            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblTENANTS.Rows)
            {
                // TADDED chooses the year in the RefNo prefix. A null TADDED gives an empty string
                // and the current year is used; otherwise the text is parsed back into a date, and
                // text that does not parse throws out of the method.
                queryDateTime = row["TADDED"].ToString();
                if (queryDateTime == null || queryDateTime == "")
                {
                    year = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    DateTime queryDateValue = Convert.ToDateTime(queryDateTime);
                    year = queryDateValue.ToString("yyyy");
                }
                // Example: a TADDED in year YYYY gives the prefix "HYYYY/", which the stored
                // procedure receives to find the next number for that year.
                string prefix = "H" + year + "/";


                // on save function
                string HLtempcommand = "GetNextHolidayMakerID";
                SqlConnection sqlconnection1 = new SqlConnection(connectionforsql);
                SqlCommand sqlcommand =new SqlCommand(HLtempcommand, sqlconnection1);              
                sqlconnection1.Open();                
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.Parameters.AddWithValue("@Prefix",prefix);
                // A separate connection is opened for this call on each row. If the procedure
                // returns no value, ExecuteScalar gives null and the ToString call throws out of
                // the method.
                string temp = sqlcommand.ExecuteScalar().ToString();
                sqlconnection1.Close();
                // PadLeft only pads: a result of 7 gives "HYYYY/0007", while 12345 stays whole as
                // "HYYYY/12345".
                string holidaymakerRefNo = prefix + (temp).PadLeft(4, '0');

                // The mapping row is added before the insert is tried and kept even if the insert
                // fails, so histories can still carry this RefNo.
                this.row1 = tmptblTENANTS.NewRow();
                this.row1["oldid"] = row["TCODE"].ToString();
                this.row1["newid"] = holidaymakerRefNo;
                this.tmptblTENANTS.Rows.Add(row1);
                // Save tblHolidayMakers

                cmdsave.Parameters["@RefNo"].Value = holidaymakerRefNo;

                // Title "Mr.", Salutation "<FIRST NAME>", DefaultEmail "1", Status "Active" and
                // CreatedBy "HLS Importer" are the same for every imported holiday maker; TSALU
                // goes into Surname.
                cmdsave.Parameters["@Title"].Value = "Mr."; //no stuff for this
                cmdsave.Parameters["@FName"].Value =  row["TNAME"].ToString();
                cmdsave.Parameters["@Surname"].Value =  row["TSALU"].ToString();
                cmdsave.Parameters["@Salutation"].Value = "<FIRST NAME>";
                // The four source address lines are joined pairwise with a space, 1 and 2 into
                // AddressL1 and 3 and 4 into AddressL2; an empty second part still leaves the
                // space, so "A" and "" give "A ".
                cmdsave.Parameters["@AddressL1"].Value =  row["TADD1"].ToString() + " " + row["TADD2"].ToString();
                cmdsave.Parameters["@AddressL2"].Value =  row["TADD3"].ToString() + " " + row["TADD4"].ToString();
                cmdsave.Parameters["@Postcode"].Value = row["TPSTCD"].ToString();
                cmdsave.Parameters["@DayTel"].Value =  row["TTELWK1"].ToString();
                cmdsave.Parameters["@EveTel"].Value = row["TTELHOME"].ToString();
                cmdsave.Parameters["@MobTel"].Value =  row["TTELMOBL"].ToString();
                cmdsave.Parameters["@Email1"].Value =  row["TE-MAIL"].ToString();
                cmdsave.Parameters["@DefaultEmail"].Value = "1";
                cmdsave.Parameters["@Status"].Value = "Active"; //no stuff for this
                cmdsave.Parameters["@Notes"].Value =  row["TNOTES"].ToString();
                cmdsave.Parameters["@CreatedBy"].Value = "HLS Importer";
                cmdsave.Parameters["@CreatedDate"].Value = DateTime.Now;
                try
                {
                    // If ExecuteNonQuery threw on an earlier row, the catch left cnn1 open; Close
                    // on a closed connection does nothing, so closing first lets Open succeed on
                    // every row.
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {
                    // Any exception from the insert lands here; the record is listed by name and
                    // salutation, ErrorOccured is set and the loop moves on to the next row.
                    string temp2 = "Name: " + row["TNAME"].ToString() + "\tSalutation:" + row["TSALU"].ToString();
                    errList += temp2 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                }
            }
            // Example: 10 TENANTS rows with 2 failed inserts append "8 records out of 10 added."
            // and then the two listed names.
            this.LogText += recCount + " records out of " + this.tblTENANTS.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }
        /// <summary>
        /// Reads CONTRACT and maps every CCODE to a maintenance provider RefNo without inserting
        /// anything; savecontract does the inserts afterwards. The procedure is called once and
        /// later rows take consecutive numbers counted here, so the mapping holds RefNos before
        /// they exist in the target. Trade is copied from CSTATUS and CompanyName from CCO_NAME.
        /// </summary>
        private void loadtblCONTRACT()   // for selecting available data in table
        {
            MakecontractTable();
               
            string queryString = "SELECT * from CONTRACT";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            connection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connection);
            adapter.Fill(data, "CONTRACT");
            this.tblCONTRACT = new DataTable();
            this.tblCONTRACT = data.Tables["CONTRACT"];
            connection.Close();
            
            // Unlike the other loaders, this prefix always takes the current year, not a date from
            // the row.
            string prefixnew = "M" + DateTime.Now.ToString("yyyy") + "/";

            // on save function
            string tempCommand = "GetNextMaintenanceProviderID";
            SqlConnection sqlconnection = new SqlConnection(connectionforsql);
            SqlCommand sqlcommand = new  SqlCommand(tempCommand, sqlconnection);
            sqlconnection.Open();

            sqlcommand.CommandType = CommandType.StoredProcedure;
            sqlcommand.Parameters.AddWithValue("@Prefix", prefixnew);
            string nextId = sqlcommand.ExecuteScalar().ToString();
            sqlconnection.Close();
            // Example: a result of 3 gives "0003"; the CONTRACT rows then get M<year>/0003,
            // M<year>/0004, M<year>/0005 and so on in table order.
            string tempRefNo = prefixnew + (nextId).PadLeft(4, '0');

            // on save function ends here

            foreach (DataRow row in this.tblCONTRACT.Rows)
            {

                // One mapping row per CONTRACT row, in the order the table holds them;
                // savecontract walks the same table in the same order.
                this.row1 = tmptblCONTRACT.NewRow();
                this.row1["oldid"] = row["CCODE"].ToString();
                this.row1["newid"] = tempRefNo;
                this.row1["Trade"] = row["CSTATUS"].ToString();
                this.row1["CompanyName"] = row["CCO_NAME"].ToString();
                this.tmptblCONTRACT.Rows.Add(row1);
                prefixnew = "M" + DateTime.Now.ToString("yyyy") + "/";  
                // The counter is parsed from the current text each time, so a non-numeric
                // procedure result makes Convert.ToInt32 throw out of the method.
                int temp = Convert.ToInt32(nextId) + 1;
                nextId = temp.ToString();
                tempRefNo = prefixnew + (nextId).PadLeft(4, '0');
            }
            tblCONTRACTbindingsource.DataSource = tmptblCONTRACT;
        }
        /// <summary>
        /// Inserts one tblMaintenanceProviders row per CONTRACT row. It asks
        /// GetNextMaintenanceProviderID again and counts up the same way loadtblCONTRACT did, so
        /// each inserted RefNo equals the newid mapped for that row only when the procedure returns
        /// the same starting number and the rows keep their order. It reads tblCONTRACT, so
        /// loadtblCONTRACT must run first.
        /// </summary>
        private void savecontract() // to save in sqlDB while in connection
        {
            // on save function
            string tempprefixCommand = "M";
            String prefixnew = tempprefixCommand + DateTime.Now.ToString("yyyy") + "/";
            string tempCommand = "GetNextMaintenanceProviderID";
            SqlConnection sqlconnection = new SqlConnection(connectionforsql);
            SqlCommand sqlcommand = new SqlCommand(tempCommand, sqlconnection);
            sqlconnection.Open();

            sqlcommand.CommandType = CommandType.StoredProcedure;
            sqlcommand.Parameters.AddWithValue("@Prefix", prefixnew);
            string nextId = sqlcommand.ExecuteScalar().ToString();
            sqlconnection.Close();
            string tempRefNo = prefixnew + (nextId).PadLeft(4, '0');
            this.LogText += "\r\nMaintenance Providers:\r\n";

            // on save function ends here
            // now for saving below

            string sqlstrInsert = "INSERT INTO tblMaintenanceProviders(RefNo,CompanyName,ContactName,CompanyAddressL1,CompanyAddressL2,Postcode,ContactNumber1,ContactNumber2,MobileNumber1 " +
            ",Email1,DefaultEmail,Status,TradeSpecialty,Notes,BankName,BankBranch,BankAddressL1,BankAddressL2,BankPostCode,SortCode,AccountNumber,AccountName,CommissionRate" +
            ",CreatedBy,CreatedDate) " +
            "VALUEs(@RefNo,@CompanyName,@ContactName,@CompanyAddressL1,@CompanyAddressL2,@Postcode,@ContactNumber1,@ContactNumber2,@MobileNumber1 " +
            ",@Email1, @DefaultEmail,@Status,@TradeSpecialty,@Notes,@BankName,@BankBranch,@BankAddressL1,@BankAddressL2,@BankPostCode,@SortCode,@AccountNumber,@AccountName,@CommissionRate" +
            ",@CreatedBy,@CreatedDate)";
            // The insert command is built once; each row sets every parameter before executing, so
            // no value is carried over from the previous row.
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@ContactName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CompanyAddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@CompanyAddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            cmdsave.Parameters.Add("@ContactNumber1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@ContactNumber2", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@MobileNumber1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@TradeSpecialty", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@Notes", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@BankName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@BankBranch", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@BankAddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@BankAddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@BankPostCode", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@SortCode", SqlDbType.VarChar, 6);
            cmdsave.Parameters.Add("@AccountNumber", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@AccountName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CommissionRate", SqlDbType.Int, 9);
            cmdsave.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblCONTRACT.Rows)
            {
                // Reset per row; it stays null only when the CCODE lookup finds no mapping, and
                // then TradeSpecialty is written as NULL.
                string tempTradeSpecialty = null;

                cmdsave.Parameters["@RefNo"].Value = tempRefNo;
                cmdsave.Parameters["@CompanyName"].Value = row["CCO_NAME"].ToString();
                cmdsave.Parameters["@ContactName"].Value = row["CNAME"].ToString();
                cmdsave.Parameters["@CompanyAddressL1"].Value = row["CADD1"].ToString() + " " + row["CADD2"].ToString();
                cmdsave.Parameters["@CompanyAddressL2"].Value = row["CADD3"].ToString() + " " + row["CADD4"].ToString();
                cmdsave.Parameters["@Postcode"].Value = row["CPSTCD"].ToString();
                cmdsave.Parameters["@ContactNumber1"].Value = row["CTEL"].ToString();
                cmdsave.Parameters["@ContactNumber2"].Value = row["CTELHOME"].ToString();
                cmdsave.Parameters["@MobileNumber1"].Value = row["CTELMOBL"].ToString();
                cmdsave.Parameters["@Email1"].Value = row["CE-MAIL"].ToString();
                cmdsave.Parameters["@DefaultEmail"].Value = "1";
                cmdsave.Parameters["@Status"].Value = "Active";
                DataRow[] foundRows;
                // The Trade found here is the CSTATUS text loadtblCONTRACT copied into the mapping
                // for this CCODE; at most one row matches because oldid is the primary key.
                string tempsearch = "oldid='" + row["CCODE"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    tempTradeSpecialty = foundRows[0]["Trade"].ToString();
                }
                if (tempTradeSpecialty == null)
                {
                    cmdsave.Parameters["@TradeSpecialty"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave.Parameters["@TradeSpecialty"].Value = tempTradeSpecialty;
                }

                cmdsave.Parameters["@Notes"].Value = row["CNotes"].ToString();
                cmdsave.Parameters["@BankName"].Value = row["CBKNAME"].ToString();
                cmdsave.Parameters["@BankBranch"].Value = row["CBRANCH"].ToString();
                cmdsave.Parameters["@BankAddressL1"].Value = row["CBKADD1"].ToString();
                cmdsave.Parameters["@BankAddressL2"].Value = row["CBKADD2"].ToString();
                cmdsave.Parameters["@BankPostCode"].Value = row["CBKPSTCD"].ToString();
                cmdsave.Parameters["@SortCode"].Value = row["CSRTCD"].ToString();
                cmdsave.Parameters["@AccountNumber"].Value = row["CACTNO"].ToString();
                cmdsave.Parameters["@AccountName"].Value = row["CACTNAME"].ToString();
                // Passed unconverted: a null CDETNCOM goes as NULL, other values are converted to
                // int when the command runs, and one that cannot be converted fails this row's
                // insert.
                cmdsave.Parameters["@CommissionRate"].Value = row["CDETNCOM"];
                cmdsave.Parameters["@CreatedBy"].Value = "HLS Importer";
                cmdsave.Parameters["@CreatedDate"].Value = DateTime.Now;
                // The next RefNo is computed before the insert is tried, so a failed row still
                // uses up its number and the following rows stay aligned with the mapping.
                prefixnew = "M" + DateTime.Now.ToString("yyyy") + "/";
                int temp = Convert.ToInt32(nextId) + 1;
                nextId = temp.ToString();
                tempRefNo = prefixnew + (nextId).PadLeft(4, '0');

                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {
                    // A failed provider is listed by company and contact name. Its mapping row
                    // stays, so owners and properties can still link to its RefNo.
                    string temp2 = "Company Name: " + row["CCO_NAME"].ToString() + "\tFull Name:" + row["CNAME"].ToString();
                    errList += temp2 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                }
            }
            this.LogText += recCount + " records out of " + this.tblCONTRACT.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }        
        /// <summary>
        /// Reads LAND_INF and, for each owner, numbers a RefNo, maps LCODE to it, writes a
        /// tblPropertyMaintenance link for each of LCCODE1 to LCCODE4 that maps to a provider, then
        /// inserts the tblOwners row. It needs the provider mapping from loadtblCONTRACT and must
        /// run before LoadAndSaveProperty, which resolves owners through tmptblLAND_INF.
        /// </summary>
        private void LoadAndSavetblLAND_INF() // to save in sqlDB while in connection
        {
            string queryDateTime = "";
            string year = "";
            this.MakelandinfTable();
            string queryString = "SELECT * from LAND_INF";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            connection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connection);
            adapter.Fill(data, "LAND_INF");
            this.tblLAND_INF = new DataTable();
            this.tblLAND_INF = data.Tables["LAND_INF"];
            this.tblLAND_INFbindingsource.DataSource = tblLAND_INF;
            connection.Close();
           
            this.LogText += "\r\nOwners:\r\n";
            string sqlstrInsert = "INSERT INTO tblOwners(RefNo,Title,FName,Surname,Salutation,AddressL1,AddressL2,Postcode,MobTel,ContactNumber" +
                ",HomePhone,WorkPhone,Email1,DefaultEmail,Status,BankName,BankAddressL1,BankAddressL2,BankPostCode,SortCode,AccountNo" +
                ",AccountName,FicoRef,CreatedBy,CreatedDate) " +
            "VALUEs(@RefNo,@Title,@FName,@Surname,@Salutation,@AddressL1,@AddressL2,@Postcode,@MobTel,@ContactNumber" +
                ",@HomePhone,@WorkPhone,@Email1,@DefaultEmail,@Status,@BankName,@BankAddressL1,@BankAddressL2,@BankPostCode,@SortCode,@AccountNo" +
                ",@AccountName,@FicoRef,@CreatedBy,@CreatedDate)";
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@Title", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@FName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Surname", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Salutation", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            cmdsave.Parameters.Add("@MobTel", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@ContactNumber", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@HomePhone", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@WorkPhone", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Email1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@DefaultEmail", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@BankName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@BankAddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@BankAddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@BankPostCode", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@SortCode", SqlDbType.VarChar, 6);
            cmdsave.Parameters.Add("@AccountNo", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@AccountName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@FicoRef", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            // Second command on its own connection for the provider links; it is reused for up to
            // four links per owner.
            string sqlstrInsert2 = "INSERT INTO tblPropertyMaintenance(ID,MainProvRefNo,OwnerRefNo,CompanyName,Trade,CreatedBy,CreatedDate) " +
                "VALUES (@ID,@MainProvRefNo,@OwnerRefNo,@CompanyName,@Trade,@CreatedBy,@CreatedDate)";
            SqlConnection cnn2 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert2, cnn2);
            cmdsave2.Parameters.Add("@ID", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@MainProvRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            cmdsave2.Parameters.Add("@Trade", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);
            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblLAND_INF.Rows)
            {
                // Per row: the four resolved provider RefNos and the company name and trade copied
                // into each link. A code not found in the provider mapping stays null and gets no
                // link.
                string LCCODE1 = null;
                string LCCODE2 = null;
                string LCCODE3 = null;
                string LCCODE4 = null;
                string CCode1CompanyName = null;
                string CCode1Trade = null;

                queryDateTime = row["LADDED"].ToString();
                if (queryDateTime == null || queryDateTime == "")
                {
                    year = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    DateTime queryDateValue = Convert.ToDateTime(queryDateTime);
                    year = queryDateValue.ToString("yyyy");
                }
                // Same year rule as for holiday makers: the year of LADDED, or the current year
                // when it is empty, so a LADDED in year YYYY gives "OYYYY/" followed by the padded
                // number from GetNextOwnerID.
                string prefix = "O" + year + "/";

                // on save function
                string LAtempCommand = "GetNextOwnerID";
                SqlConnection sqlconnection = new SqlConnection(connectionforsql);
                SqlCommand sqlcommand = new SqlCommand(LAtempCommand, sqlconnection);
                sqlconnection.Open();
                
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.Parameters.AddWithValue("@Prefix", prefix);
                string latestNextId = sqlcommand.ExecuteScalar().ToString();
                sqlconnection.Close();
                string ownerRefNo = prefix + (latestNextId).PadLeft(4, '0');
                

                // As with holiday makers, the owner mapping is kept even if the owner insert later
                // fails.
                this.row1 = tmptblLAND_INF.NewRow();
                this.row1["oldid"] = row["LCODE"].ToString();
                this.row1["newid"] = ownerRefNo;
                this.tmptblLAND_INF.Rows.Add(row1);
                //for save search on tmptblContract
                DataRow[] foundRows;
                // Each of the four provider codes is resolved to that provider's new RefNo through
                // tmptblCONTRACT.
                string tempsearch = "oldid='" + row["LCCODE1"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    LCCODE1 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["LCCODE2"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    LCCODE2 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["LCCODE3"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    LCCODE3 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["LCCODE4"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    LCCODE4 = foundRows[0]["newid"].ToString();
                }
                // Save tblOwners
                cmdsave.Parameters["@RefNo"].Value = ownerRefNo;
                cmdsave.Parameters["@Title"].Value = "Mr.";
                cmdsave.Parameters["@FName"].Value =  row["LNAME"].ToString();
                cmdsave.Parameters["@Surname"].Value = row["LSALU"].ToString();
                cmdsave.Parameters["@Salutation"].Value = "<FIRST NAME>";
                cmdsave.Parameters["@AddressL1"].Value = row["LADD1"].ToString() + " " + row["LADD2"].ToString();
                cmdsave.Parameters["@AddressL2"].Value = row["LADD3"].ToString() + " " + row["LADD4"].ToString();
                cmdsave.Parameters["@Postcode"].Value = row["LPSTCD"].ToString();
                cmdsave.Parameters["@MobTel"].Value = row["LTELMOBL"].ToString();
                // ContactNumber is the constant "1", not a source column; Title, Salutation,
                // DefaultEmail and Status are fixed as for holiday makers.
                cmdsave.Parameters["@ContactNumber"].Value = "1";
                cmdsave.Parameters["@HomePhone"].Value = row["LTELHOME"].ToString();
                cmdsave.Parameters["@WorkPhone"].Value = row["LTELWK1"].ToString();
                cmdsave.Parameters["@Email1"].Value = row["LE-MAIL"].ToString();
                cmdsave.Parameters["@DefaultEmail"].Value = "1";
                cmdsave.Parameters["@Status"].Value = "Active"; //no stuff for this
                cmdsave.Parameters["@BankName"].Value = row["LBKNAME"].ToString();
                cmdsave.Parameters["@BankAddressL1"].Value = row["LBKADD1"].ToString();
                cmdsave.Parameters["@BankAddressL2"].Value = row["LBKADD2"].ToString();
                cmdsave.Parameters["@BankPostCode"].Value = row["LBKPSTCD"].ToString();
                cmdsave.Parameters["@SortCode"].Value = row["LSRTCD"].ToString();
                cmdsave.Parameters["@AccountNo"].Value = row["LACTNO"].ToString();
                cmdsave.Parameters["@AccountName"].Value = row["LACTNAME"].ToString();
                cmdsave.Parameters["@FicoRef"].Value = row["LFICO"].ToString();

                //Saving in tblPropertyMaintenance
                if (LCCODE1 != null)
                {
                    // Each link gets a new GUID string as its ID. Links are written before the
                    // owner row is inserted and stay even if that insert fails.
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = LCCODE1;
                    cmdsave2.Parameters["@OwnerRefNo"].Value = ownerRefNo;

                    // The lookup is repeated for the company name and then the trade; since
                    // LCCODE1 was found above, both hit the same provider row.
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE1"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE1"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    // CompanyName and Trade carry the provider's CCO_NAME and CSTATUS as stored in
                    // the mapping.
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        // Closed first, as cnn1 is, so that a link that failed before does not stop
                        // this Open. A save error here is only shown in a message box. It does not
                        // set ErrorOccured and is not counted in the log.
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // The blocks for LCCODE2 to LCCODE4 repeat the first with their own code; each
                // overwrites the company and trade variables before using them.
                if (LCCODE2 != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = LCCODE2;
                    cmdsave2.Parameters["@OwnerRefNo"].Value = ownerRefNo;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE2"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE2"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                if (LCCODE3 != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = LCCODE3;
                    cmdsave2.Parameters["@OwnerRefNo"].Value = ownerRefNo;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE3"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE3"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                if (LCCODE4 != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = LCCODE4;
                    cmdsave2.Parameters["@OwnerRefNo"].Value = ownerRefNo;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE4"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["LCCODE4"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // CreatedBy and CreatedDate are set last, just before the owner insert, so the
                // time recorded is after the links were written.
                cmdsave.Parameters["@CreatedBy"].Value = "HLS Importer";
                cmdsave.Parameters["@CreatedDate"].Value = DateTime.Now;
                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {

                    // The entry has no separator between the name and "Salutation:", so names A
                    // and B give "Name:ASalutation:B".
                    string temp4 = "Name:" + row["LNAME"].ToString() + "Salutation:" + row["LSALU"].ToString();
                    errList += temp4 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                }

            }
            this.LogText += recCount + " records out of " + this.tblLAND_INF.Rows.Count +" added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
        }
        /// <summary>
        /// Reads the target's property types into data so LoadAndSaveProperty can match source
        /// kinds by Description. A failure opening the connection is not caught and leaves the
        /// caller.
        /// </summary>
        private void LoadtblEnumPropertyTypes()
        {
            string queryString = "SELECT * from tblEnumPropertyTypes";
            SqlConnection connection = new SqlConnection(connectionforsql);            
            connection.Open();
            SqlDataAdapter adapter = new SqlDataAdapter(queryString, connection);           
            adapter.Fill(data, "tblEnumPropertyTypes");
            this.tblEnumPropertyTypes = new DataTable();
            this.tblEnumPropertyTypes = data.Tables["tblEnumPropertyTypes"];            
            connection.Close();
        }
        /// <summary>
        /// Reads each property joined with its Prop_INF2 row, numbers a property RefNo from
        /// PADDED's year, maps PCODE to it and inserts a tblProperties row with type, utilities,
        /// cleaner, caretaker and band resolved. For a saved property it then writes a
        /// tblPropertyMaintenance link per mapped utility provider. It needs the provider and owner
        /// mappings, so it runs after loadtblCONTRACT and LoadAndSavetblLAND_INF.
        /// </summary>
        private void LoadAndSaveProperty() // to save in sqlDB while in connection
        {
            string queryDateTime = "";
            string year = "";
            this.MakePropertyTable();
            // The type list is read before the loop, since every row is matched against it.
            LoadtblEnumPropertyTypes();
            // The LEFT JOIN keeps properties with no Prop_INF2 row; their Prop_INF2 columns come
            // back null, so short breaks, sleeps and rating end up NULL for them.
            string queryString = "SELECT PROP_INF.PCODE,PROP_INF.PLCODE,PROP_INF.PropKind,PROP_INF.PCONELECT,PROP_INF.PCONGAS,PROP_INF.PCONWATER,PROP_INF.PCONSEW,PROP_INF.PropertyName," +
                "PROP_INF.PADD1,PROP_INF.PADD2,PROP_INF.PADD3,PROP_INF.PADD4,PROP_INF.Town,PROP_INF.District,PROP_INF.PPSTCD,PROP_INF.PSHORT,PROP_INF.PAVAIL," +
            "PROP_INF.PSTATUS,PROP_INF.PADDED,PROP_INF.mDIRECTIONS,PROP_INF.PCONELECT,PROP_INF.PCONGAS,PROP_INF.PCONWATER,PROP_INF.PCONSEW,Prop_INF2.AllowShortBreaksLow,Prop_INF2.MaxBedsLow,Prop_INF2.PriceBand," +
            "Prop_INF2.ETBRating,Prop_INF2.CleanerCode,Prop_INF2.CaretakerCode FROM PROP_INF LEFT JOIN Prop_INF2 ON PROP_INF.PCODE=Prop_INF2.PCODE";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            connection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connection);
            adapter.Fill(data, "PROP_INF");
            adapter.Fill(data, "Prop_INF2");
            this.tblPROP_INF = new DataTable();
            this.tblPROP_INF = data.Tables["PROP_INF"];
            // The joined query was filled twice, under PROP_INF and Prop_INF2, and this leaves
            // tblPROP_INF on the second; both hold the same joined rows, so the loop and
            // SavePropertyOwnerships see every property with its Prop_INF2 columns.
            this.tblPROP_INF = data.Tables["Prop_INF2"];            
            connection.Close();
            this.LogText += "\r\nProperties:\r\n";
            string sqlstrInsert = "INSERT INTO tblProperties(RefNo,PropName,Locality,AddressL1,AddressL2,Town,County,Postcode,PropertyType,Sleeps,ShortBreaks" +
                ",ChangeOverDay,Status, Directions,UtilityProvider1,UtilityProvider2,UtilityProvider3,UtilityProvider4,PriceBand,Rating,PropClean,PropCareTaker" +
                ",CreatedBy, CreatedDate) " +
            "VALUEs(@RefNo,@PropName,@Locality,@AddressL1,@AddressL2,@Town,@County,@Postcode,@PropertyType,@Sleeps,@ShortBreaks,@ChangeOverDay,@Status," +
                "@Directions,@UtilityProvider1,@UtilityProvider2,@UtilityProvider3,@UtilityProvider4,@PriceBand,@Rating,@PropClean,@PropCareTaker" +
                ",@CreatedBy, @CreatedDate)";
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave.Parameters.Add("@RefNo", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@PropName", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Locality", SqlDbType.VarChar, 64);
            cmdsave.Parameters.Add("@AddressL1", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@AddressL2", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@Town", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@County", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Postcode", SqlDbType.VarChar, 8);
            cmdsave.Parameters.Add("@PropertyType", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Sleeps", SqlDbType.Int, 8);
            cmdsave.Parameters.Add("@ShortBreaks", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@ChangeOverDay", SqlDbType.VarChar, 50);                       
            cmdsave.Parameters.Add("@Status", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Directions", SqlDbType.VarChar, 200);
            cmdsave.Parameters.Add("@UtilityProvider1", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@UtilityProvider2",SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@UtilityProvider3", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@UtilityProvider4", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@PriceBand",  SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Rating", SqlDbType.Int, 9);
            cmdsave.Parameters.Add("@PropClean", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@PropCareTaker", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);
            cmdsave.Parameters.Add("@Createddate", SqlDbType.DateTime, 20);

            // This link insert also carries PropertyRefNo, unlike the owner version in
            // LoadAndSavetblLAND_INF.
            string sqlstrInsert2 = "INSERT INTO tblPropertyMaintenance(ID,MainProvRefNo,PropertyRefNo,OwnerRefNo,CompanyName,Trade,CreatedBy,CreatedDate) " +
                "VALUES (@ID,@MainProvRefNo,@PropertyRefNo,@OwnerRefNo,@CompanyName,@Trade,@CreatedBy,@CreatedDate)";
            SqlConnection cnn2 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert2, cnn2);
            cmdsave2.Parameters.Add("@ID", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@MainProvRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CompanyName", SqlDbType.VarChar, 50);
            cmdsave2.Parameters.Add("@Trade", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblPROP_INF.Rows)
            {
                // Per property: pcode1 to pcode4 and ElecRefNo, GasRefNo, WaterRefNo and SewRefNo
                // come from identical lookups, so each pair is null or set together. PropertyRefNo
                // and Locality receive the providers' RefNos for CleanerCode and CaretakerCode.
                string CCode1CompanyName = null;
                string CCode1Trade = null;
                string pcode1 = null;
                string pcode2 = null;
                string pcode3 = null;
                string pcode4 = null;
                string PropertyRefNo = null;
                string Locality = null;
                string ElecRefNo = null;
                string GasRefNo = null;
                string WaterRefNo = null;
                string SewRefNo = null;
                string OwnerRefNo = null;
                queryDateTime = row["PADDED"].ToString();
                if (queryDateTime == null || queryDateTime == "")
                {
                    year = DateTime.Now.ToString("yyyy");
                }
                else
                {
                    DateTime queryDateValue = Convert.ToDateTime(queryDateTime);
                    year = queryDateValue.ToString("yyyy");
                }
                // Example: a PADDED in year YYYY gives "PYYYY/", and a GetNextPropertyID result of
                // 42 gives "PYYYY/0042".
                string prefix = "P" + year + "/";
                DataRow[] foundRows;

                // on save function

                string tempcommand = "GetNextPropertyID";
                SqlConnection sqlconnection1 = new SqlConnection(connectionforsql);
                SqlCommand sqlcommand = new SqlCommand(tempcommand, sqlconnection1);
                sqlconnection1.Open();
                
                sqlcommand.CommandType = CommandType.StoredProcedure;
                sqlcommand.Parameters.AddWithValue("@Prefix", prefix);
                string latestNextId = sqlcommand.ExecuteScalar().ToString();
                sqlconnection1.Close();
                string propertyRefno = prefix + (latestNextId).PadLeft(4, '0');

                row1 = tmptblPROP_INF.NewRow();
                row1["oldid"] = row["PCODE"].ToString();
                row1["newid"] = propertyRefno;
                // PCODE is the mapping's primary key, so a property appearing in two joined rows
                // (two Prop_INF2 rows with its PCODE) throws ConstraintException here, outside any
                // catch.
                tmptblPROP_INF.Rows.Add(row1);

                //for save searh on tmptblContract
                string tempsearch = "oldid='" + row["PCONELECT"].ToString() + "'";
                // PCONELECT, PCONGAS, PCONWATER and PCONSEW hold provider codes; each is resolved
                // to the provider's new RefNo, and one with no mapping leaves its variable null.
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    pcode1 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONGAS"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    pcode2 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONWATER"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    pcode3 = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONSEW"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    pcode4 = foundRows[0]["newid"].ToString();
                }
                // Cleaner and caretaker are providers too and are looked up in the same provider
                // mapping.
                tempsearch = "oldid='" + row["CleanerCode"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    PropertyRefNo = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["CaretakerCode"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    Locality = foundRows[0]["newid"].ToString();
                }

                tempsearch = "oldid='" + row["PCONELECT"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    ElecRefNo = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONGAS"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    GasRefNo = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONWATER"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    WaterRefNo = foundRows[0]["newid"].ToString();
                }
                tempsearch = "oldid='" + row["PCONSEW"].ToString() + "'";
                foundRows = tmptblCONTRACT.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    SewRefNo = foundRows[0]["newid"].ToString();
                }
                // Save tblProperties

                cmdsave.Parameters["@RefNo"].Value = propertyRefno;
                // An empty PropertyName becomes "Imported Property".
                if (row["PropertyName"].ToString() == "")
                    cmdsave.Parameters["@PropName"].Value = "Imported Property";
                else
                    cmdsave.Parameters["@PropName"].Value = row["PropertyName"].ToString();
                // Locality is always written as an empty string; the Locality variable feeds
                // @PropCareTaker instead.
                cmdsave.Parameters["@Locality"].Value = "";
                cmdsave.Parameters["@AddressL1"].Value =  row["PADD1"].ToString() + " " + row["PADD2"].ToString() ;
                cmdsave.Parameters["@AddressL2"].Value = row["PADD3"].ToString() + " " + row["PADD4"].ToString();
                cmdsave.Parameters["@Town"].Value = row["Town"].ToString();
                cmdsave.Parameters["@County"].Value =row["District"].ToString();
                cmdsave.Parameters["@Postcode"].Value = row["PPSTCD"].ToString();
                // Single quotes are doubled so a kind containing an apostrophe stays a valid
                // filter literal. A kind found in the target's list is written as it stands; any
                // other, empty included, becomes "Other".
                tempsearch = "Description='" + row["PropKind"].ToString().Replace("'", "''") + "'";
                foundRows = tblEnumPropertyTypes.Select(tempsearch);
                if (foundRows.Length > 0)
                {
                    cmdsave.Parameters["@PropertyType"].Value = row["PropKind"].ToString();
                }
                else
                {
                    if (row["PropKind"].ToString() == "")
                        cmdsave.Parameters["@PropertyType"].Value = "Other";
                    else
                        cmdsave.Parameters["@PropertyType"].Value = "Other";
                }
                // The text is converted to Int when the command runs; an empty MaxBedsLow is NULL.
                // A non-numeric one fails the insert, and the property is logged under its PCODE.
                cmdsave.Parameters["@Sleeps"].Value =row["MaxBedsLow"].ToString() == "" ? (object)DBNull.Value : row["MaxBedsLow"].ToString();
                // Only the text "True" turns short breaks on; "False", an empty value or a missing
                // Prop_INF2 row all write NULL.
                if (row["AllowShortBreaksLow"].ToString() == "True")
                {
                    cmdsave.Parameters["@ShortBreaks"].Value =  "True";
                }
                else
                {
                    cmdsave.Parameters["@ShortBreaks"].Value = DBNull.Value;
                }
                cmdsave.Parameters["@ChangeOverDay"].Value = row["PAVAIL"].ToString();
                // Exactly "AVAILABLE" becomes "Active"; any other PSTATUS, a different case
                // included, writes NULL.
                if (row["PSTATUS"].ToString() == "AVAILABLE")
                {
                    cmdsave.Parameters["@Status"].Value = "Active";
                }
                else
                {
                    cmdsave.Parameters["@Status"].Value = DBNull.Value;
                }
                cmdsave.Parameters["@Directions"].Value = row["mDIRECTIONS"].ToString();
                // Each utility label is written only when that provider resolved; a property with
                // mapped PCONELECT and PCONWATER gets "Electricity" and "Water" with the other two
                // NULL. The label, not the provider RefNo, goes into tblProperties.
                if (pcode1 != null)
                {
                    cmdsave.Parameters["@UtilityProvider1"].Value = "Electricity";
                }
                else
                {
                    cmdsave.Parameters["@UtilityProvider1"].Value = DBNull.Value;
                }
                
                if (pcode2 != null)
                {
                    cmdsave.Parameters["@UtilityProvider2"].Value = "Gas";
                }
                else
                {
                    cmdsave.Parameters["@UtilityProvider2"].Value = DBNull.Value;
                }
                if (pcode3 != null)
                {
                    cmdsave.Parameters["@UtilityProvider3"].Value = "Water";
                }
                else
                {
                    cmdsave.Parameters["@UtilityProvider3"].Value = DBNull.Value;
                }
                if (pcode4 != null)
                {
                    cmdsave.Parameters["@UtilityProvider4"].Value = "Sewage";
                }
                else
                {
                    cmdsave.Parameters["@UtilityProvider4"].Value = DBNull.Value;
                }
                // Every imported property gets the same band: the one found or created by
                // GetPriceBandID before the import began. No import begins if that lookup failed.
                cmdsave.Parameters["@PriceBand"].Value =this.tempPriceBandsID;
                // ETBRating goes as it stands: null as NULL, otherwise converted to int when the
                // command runs, where a non-numeric value fails the insert.
                cmdsave.Parameters["@Rating"].Value =row["ETBRating"];
                // The cleaner's and caretaker's provider RefNos, or NULL when they did not
                // resolve.
                if (PropertyRefNo == null)
                {
                    cmdsave.Parameters["@PropClean"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave.Parameters["@PropClean"].Value = PropertyRefNo;
                }
                if (Locality == null)
                {
                    cmdsave.Parameters["@PropCareTaker"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave.Parameters["@PropCareTaker"].Value = Locality;
                }
                cmdsave.Parameters["@CreatedBy"].Value = "HLS Importer";
                cmdsave.Parameters["@CreatedDate"].Value = DateTime.Now;
                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {

                    // Failed properties are listed by their source PCODE.
                    string temp2 = "Ref No:" + row["PCODE"].ToString();
                    errList += temp2 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                    // The next property of this year gets the same number, so nothing of this one
                    // is recorded under it.
                    tmptblPROP_INF.Rows.Remove(row1);
                    continue;
                }
                // Provider links are written for a property that was saved.
                if (ElecRefNo != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    // The link stores pcode1, the same RefNo as ElecRefNo, with the new property
                    // RefNo; the gas, water and sewage blocks follow this shape with pcode2 to
                    // pcode4.
                    cmdsave2.Parameters["@MainProvRefNo"].Value = pcode1;
                    cmdsave2.Parameters["@PropertyRefNo"].Value = propertyRefno;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONELECT"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONELECT"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    // The owner is found by PLCODE in the owner mapping. An owner that does not
                    // resolve is written as NULL.
                    foundRows = tmptblLAND_INF.Select("oldid='" + row["PLCODE"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        OwnerRefNo = foundRows[0]["newid"].ToString();
                    }
                    cmdsave2.Parameters["@OwnerRefNo"].Value = (object)OwnerRefNo ?? DBNull.Value;

                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        // A failed link shows one message box per failure and is neither counted
                        // nor logged; the loop goes on.
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                if (GasRefNo != null)
                {

                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = pcode2;
                    cmdsave2.Parameters["@PropertyRefNo"].Value =propertyRefno;

                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONGAS"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONGAS"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    foundRows = tmptblLAND_INF.Select("oldid='" + row["PLCODE"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        OwnerRefNo = foundRows[0]["newid"].ToString();
                    }
                    cmdsave2.Parameters["@OwnerRefNo"].Value = (object)OwnerRefNo ?? DBNull.Value;

                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                if (WaterRefNo != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = pcode3;
                    cmdsave2.Parameters["@PropertyRefNo"].Value =propertyRefno;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONWATER"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONWATER"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    foundRows = tmptblLAND_INF.Select("oldid='" + row["PLCODE"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        OwnerRefNo = foundRows[0]["newid"].ToString();
                    }
                    cmdsave2.Parameters["@OwnerRefNo"].Value = (object)OwnerRefNo ?? DBNull.Value;
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                if (SewRefNo != null)
                {
                    cmdsave2.Parameters["@ID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@MainProvRefNo"].Value = pcode4;
                    cmdsave2.Parameters["@PropertyRefNo"].Value =propertyRefno;
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONSEW"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1CompanyName = foundRows[0]["CompanyName"].ToString();
                    }
                    foundRows = tmptblCONTRACT.Select("oldid='" + row["PCONSEW"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        CCode1Trade = foundRows[0]["Trade"].ToString();
                    }
                    foundRows = tmptblLAND_INF.Select("oldid='" + row["PLCODE"].ToString() + "'");
                    if (foundRows.Length > 0)
                    {
                        OwnerRefNo = foundRows[0]["newid"].ToString();
                    }
                    cmdsave2.Parameters["@OwnerRefNo"].Value = (object)OwnerRefNo ?? DBNull.Value;
                    cmdsave2.Parameters["@CompanyName"].Value = CCode1CompanyName;
                    cmdsave2.Parameters["@Trade"].Value = CCode1Trade;
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn2.Close();
                        cnn2.Open();
                        cmdsave2.ExecuteNonQuery();
                        cnn2.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
               
                               
            }
            // The total is the joined row count, which includes the properties removed from the
            // mapping after a failed insert.
            this.LogText += recCount + " records out of " + this.tblPROP_INF.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }
            
        }   
        /// <summary>
        /// Writes one tblPropertyOwnerships row per joined property row, linking the property's new
        /// RefNo to the owner mapped from PLCODE. Either RefNo that does not resolve is written as
        /// NULL, which includes a property whose insert failed, since its mapping was removed.
        /// Failures only show a message box and are not logged. It must run after
        /// LoadAndSaveProperty.
        /// </summary>
        private void SavePropertyOwnerships()
        {
            string sqlstrInsert = "INSERT INTO tblPropertyOwnerships (PropertyRefNo,OwnerRefNo,PercentOwn,CreatedBy,CreatedDate) " +
                            "VALUES (@PropertyRefNo,@OwnerRefNo,@PercentOwn,@CreatedBy,@CreatedDate)";
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave2.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 50);
            cmdsave2.Parameters.Add("@PercentOwn", SqlDbType.Float, 2);
            cmdsave2.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 200);
            cmdsave2.Parameters.Add("@CreatedDate", SqlDbType.DateTime, 20);

            // The loop reads the same joined table as LoadAndSaveProperty.
            foreach (DataRow row in this.tblPROP_INF.Rows)
            {

                string PCODE = null;
                string PLCODE = null;
                DataRow[] foundRows;
                // At most one mapping row matches, since oldid is the primary key of both mapping
                // tables used here.
                foundRows = tmptblPROP_INF.Select("oldid='" + row["PCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    PCODE = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblLAND_INF.Select("oldid='" + row["PLCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    PLCODE = foundRows[0]["newid"].ToString();
                }
                if (PCODE == null)
                {
                    cmdsave2.Parameters["@PropertyRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@PropertyRefNo"].Value = PCODE;
                }
                if (PLCODE == null)
                {
                    cmdsave2.Parameters["@OwnerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@OwnerRefNo"].Value = PLCODE;
                }
                 
                // Every ownership is a single owner holding 100 percent.
                cmdsave2.Parameters["@PercentOwn"].Value = 100d;
                cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave2.ExecuteNonQuery();
                    cnn1.Close();
                }
                catch (SqlException ex)
                {
                    MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Fills DIARY into data for the two history savers; it builds no mapping of its own.
        /// </summary>
        private void loadDiary()
        {
           
            string queryString = "SELECT * from DIARY";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            connection.Open();
            OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connection);
            adapter.Fill(data, "DIARY");
            this.tblDAIRY = new DataTable();
            this.tblDAIRY = data.Tables["DIARY"];
            connection.Close();
        }
        /// <summary>
        /// Writes one tblHistories row per DIARY row, resolving its PCODE, LCODE, TCODE and CCODE
        /// through the four mappings, so it has to run after every loader in the full import. A
        /// code with no mapping becomes NULL and the row is still written.
        /// </summary>
        private void SavetblHistories()
        {
            this.LogText += "\r\nHistories:\r\n";
            string sqlstrInsert = "INSERT INTO tblHistories(PropertyRefNo,OwnerRefNo,HolidayMakerRefNo,MaintenanceRefNo,Description,EventTime,EventType,EventBy) " +
            "VALUEs(@PropertyRefNo,@OwnerRefNo,@HolidayMakerRefNo,@MaintenanceRefNo,@Description,@EventTime,@EventType,@EventBy)";
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave2.Parameters.Add("@PropertyRefNo", SqlDbType.VarChar, 64);            
            cmdsave2.Parameters.Add("@OwnerRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@HolidayMakerRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@MaintenanceRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@Description", SqlDbType.VarChar, 400);
            cmdsave2.Parameters.Add("@EventTime", SqlDbType.Date, 50);
            cmdsave2.Parameters.Add("@EventType", SqlDbType.VarChar, 200);
            cmdsave2.Parameters.Add("@EventBy", SqlDbType.VarChar, 50); 

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblDAIRY.Rows)
            {
                string PROPREFNO = null;  
                string OWNERREFNO = null;
                string HLMAKERREFNO = null;
                string MAINPROVREFNO = null;
                DataRow[] foundRows;
                // Each of the four links is resolved independently; a diary row may carry any mix
                // of them.
                foundRows = tmptblPROP_INF.Select("oldid='" + row["PCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    PROPREFNO = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblLAND_INF.Select("oldid='" + row["LCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    OWNERREFNO = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblTENANTS.Select("oldid='" + row["TCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    HLMAKERREFNO = foundRows[0]["newid"].ToString();
                }
                foundRows = tmptblCONTRACT.Select("oldid='" + row["CCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    MAINPROVREFNO = foundRows[0]["newid"].ToString();
                }
                if (PROPREFNO == null)
                {
                    cmdsave2.Parameters["@PropertyRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@PropertyRefNo"].Value = PROPREFNO;
                }
                if (OWNERREFNO == null)
                {
                    cmdsave2.Parameters["@OwnerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@OwnerRefNo"].Value = OWNERREFNO;
                }
                if (HLMAKERREFNO == null)
                {
                    cmdsave2.Parameters["@HolidayMakerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@HolidayMakerRefNo"].Value = HLMAKERREFNO;
                }
                if (MAINPROVREFNO == null)
                {
                    cmdsave2.Parameters["@MaintenanceRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@MaintenanceRefNo"].Value = MAINPROVREFNO;
                }
                cmdsave2.Parameters["@Description"].Value = row["NOTES"].ToString();
                // The DATE text is converted when the command runs and, as a Date parameter, keeps
                // only the date part; text that does not convert, empty included, fails that row
                // and it is logged.
                cmdsave2.Parameters["@EventTime"].Value = row["DATE"].ToString();
                cmdsave2.Parameters["@EventType"].Value = row["EVENT"].ToString();
                cmdsave2.Parameters["@EventBy"].Value = "HLS Importer";
               
                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave2.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {
                    // The entry already ends in a line break and another is added, so each failed
                    // history is followed by a blank line in the log.
                    string temp4 = "Event Time:" + row["DATE"].ToString() + "\tEvent Type:" + row["EVENT"].ToString()+ "\r\n";
                    errList += temp4 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                }
            }
            this.LogText += recCount + " records out of " + this.tblDAIRY.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }            
            
        }
        /// <summary>
        /// Variant for the holiday-maker-with-history option: writes only the holiday maker link,
        /// resolved through tmptblTENANTS, so loadtblTENANTS must run first. Every DIARY row is
        /// written, including those whose TCODE has no mapping, which get a NULL holiday maker.
        /// </summary>
        private void SavetblHistoriesOnlyForHolidayMaker()
        {
            this.LogText += "\r\nHistories:\r\n";
            string sqlstrInsert = "INSERT INTO tblHistories(HolidayMakerRefNo,Description,EventTime,EventType,EventBy) " +
            "VALUEs(@HolidayMakerRefNo,@Description,@EventTime,@EventType,@EventBy)";
            SqlConnection cnn1 = new SqlConnection(connectionforsql);
            SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert, cnn1);
            cmdsave2.Parameters.Add("@HolidayMakerRefNo", SqlDbType.VarChar, 64);
            cmdsave2.Parameters.Add("@Description", SqlDbType.VarChar, 400);
            cmdsave2.Parameters.Add("@EventTime", SqlDbType.Date, 50);
            cmdsave2.Parameters.Add("@EventType", SqlDbType.VarChar, 200);
            cmdsave2.Parameters.Add("@EventBy", SqlDbType.VarChar, 50); 

            int recCount = 0;
            int errorCount = 0;
            string errList = "";
            foreach (DataRow row in this.tblDAIRY.Rows)
            {
                string HLMAKERREFNO = null;
                DataRow[] foundRows;
                foundRows = tmptblTENANTS.Select("oldid='" + row["TCODE"].ToString() + "'");
                if (foundRows.Length > 0)
                {
                    HLMAKERREFNO = foundRows[0]["newid"].ToString();
                }
                if (HLMAKERREFNO == null)
                {
                    cmdsave2.Parameters["@HolidayMakerRefNo"].Value = DBNull.Value;
                }
                else
                {
                    cmdsave2.Parameters["@HolidayMakerRefNo"].Value = HLMAKERREFNO;
                }
                cmdsave2.Parameters["@Description"].Value = row["NOTES"].ToString();
                cmdsave2.Parameters["@EventTime"].Value = row["DATE"].ToString();
                cmdsave2.Parameters["@EventType"].Value = row["EVENT"].ToString();
                cmdsave2.Parameters["@EventBy"].Value = "HLS Importer";

                try
                {
                    cnn1.Close();
                    cnn1.Open();
                    cmdsave2.ExecuteNonQuery();
                    cnn1.Close();
                    recCount++;
                }
                catch
                {
                    string temp4 = "Event Time:" + row["DATE"].ToString() + "\tEvent Type:" + row["EVENT"].ToString() + "\r\n";
                    errList += temp4 + "\r\n";
                    this.ErrorOccured = true;
                    errorCount++;
                }
            }
            this.LogText += recCount + " records out of " + this.tblDAIRY.Rows.Count + " added.\r\n";
            if (errorCount > 0)
            {
                this.LogText += "The following " + errorCount + " records could not be added.\r\n" + errList;
            }

        }
        /// <summary>
        /// Close raises FormClosed, whose handler also disposes the form and calls
        /// Application.Exit, so the Dispose and Exit here run after that.
        /// </summary>
        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close(); 
            this.Dispose();
            Application.Exit();
        }
        /// <summary>
        /// Checks that the source has a CONTRACT table by running a query on it; any exception
        /// counts as missing. On failure it sets FormProgress.IsWorkDone itself and shows the
        /// error, so btnImport_Click only has to return. The other *Validation methods work the
        /// same way for their own table.
        /// </summary>
        private bool tblCONTRACTValidation()
        {
            string queryString = "SELECT * from CONTRACT";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                return true;
            }
            catch
            {
                connection.Close();
                FormProgress.IsWorkDone = true;
                MessageBox.Show("Could no Find Table for Maintenance Provider", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }          

        }
        private bool tblLAND_INFValidation()
        {
            string queryString = "SELECT * from LAND_INF";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                return true;
            }
            catch
            {
                connection.Close();
                this.Focus();
                FormProgress.IsWorkDone = true;
                MessageBox.Show("Could no Find Table for Owner", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        private bool tblPROP_INFValidation()
        {
            string queryString = "SELECT * FROM PROP_INF";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);  
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                return true;
            }
            catch
            {
                connection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show(this,"Could not Find Table for Property", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }  

        }
        /// <summary>
        /// Prop_INF2 is joined by LoadAndSaveProperty, so the full import checks it separately from
        /// PROP_INF.
        /// </summary>
        private bool tblPROP_INF2VALIDATION()
        {
            string queryString = "SELECT * FROM Prop_INF2";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                
                return true;
            }
            catch
            {
                connection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for Property","Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }  
            

        }
        /// <summary>
        /// TENANTS is needed by all three options, so every option runs this check.
        /// </summary>
        private bool tblTENANTSValidation()
        {
            string queryString = "SELECT * FROM TENANTS";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                return true;
            }
            catch
            {
                connection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for Holiday Maker", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }  

        }
        /// <summary>
        /// DIARY is needed by both options that write histories.
        /// </summary>
        private bool tblDAIRYValidation()
        {
            string queryString = "SELECT * FROM DIARY";
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            OleDbCommand command = new OleDbCommand(queryString, connection);
            try
            {
                connection.Open();
                command.ExecuteReader();
                connection.Close();
                return true;
            }
            catch
            {
                connection.Close();
                FormProgress.IsWorkDone = true;
                this.Focus();
                MessageBox.Show("Could not Find Table for History", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }  

        }
        /// <summary>
        /// Returns the BandID of the first row the server returns from tblPriceBands. When the
        /// table is empty it inserts a "Temporary Price Band" with a new GUID string as BandID and
        /// returns that. Any SqlException is shown in a message box and the result is null, which
        /// btnImport_Click treats as a reason to stop.
        /// </summary>
        private string GetPriceBandID()
        {
            string tempPriceBandsID=null;
            string query = "SELECT BandID from tblPriceBands";
            SqlConnection connection = new SqlConnection(connectionforsql);
            SqlCommand cmd = new SqlCommand(query, connection);
            try
            {
                connection.Open();
                SqlDataReader dataReader = cmd.ExecuteReader();

                // With rows present only the first is read; the query has no ORDER BY, so which
                // band that is depends on the server.
                if (dataReader.HasRows)
                {
                    if (dataReader.Read())
                    {
                        tempPriceBandsID = dataReader[0].ToString();
                    }
                    connection.Close();
                }
                else
                {
                    connection.Close();
                    string sqlstrInsert = "INSERT INTO tblPriceBands (BandID, BandName, CreatedBy, CreatedDate) " +
                                            "VALUES (@BandID, @BandName, @CreatedBy, @CreatedDate)";
                    SqlConnection cnn1 = new SqlConnection(connectionforsql);
                    SqlCommand cmdsave2 = new SqlCommand(sqlstrInsert, cnn1);
                    cmdsave2.Parameters.Add("@BandID", SqlDbType.VarChar, 64);
                    cmdsave2.Parameters.Add("@BandName", SqlDbType.VarChar, 64);                    
                    cmdsave2.Parameters.Add("@CreatedBy", SqlDbType.VarChar, 50);                    
                    cmdsave2.Parameters.Add("@CreatedDate", SqlDbType.Date, 20);
                    // The GUID is generated here and read back from the parameter after the insert
                    // succeeds; if the insert fails the method returns null.
                    cmdsave2.Parameters["@BandID"].Value = Guid.NewGuid().ToString();
                    cmdsave2.Parameters["@BandName"].Value = "Temporary Price Band";                 
                    cmdsave2.Parameters["@CreatedBy"].Value = "HLS Importer";
                    cmdsave2.Parameters["@CreatedDate"].Value = DateTime.Now;
                    try
                    {
                        cnn1.Open();
                        cmdsave2.ExecuteNonQuery();
                        tempPriceBandsID =cmdsave2.Parameters["@BandID"].Value.ToString();
                        cnn1.Close();
                    }
                    catch (SqlException ex)
                    {
                        MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message, "Save Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return tempPriceBandsID;
        }
        /// <summary>
        /// True when a connection to the chosen file opens; any exception, such as an unreadable or
        /// non-database file, returns false and btnImport_Click reports an invalid source.
        /// </summary>
        private bool TestAccessConnection()
        {
            OleDbConnection connection = new OleDbConnection(ConnectionForAccess);
            try
            {
               
                connection.Open();
                connection.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// This runs on its own thread and blocks in ShowDialog. btnImport_Click resets IsWorkDone
        /// before it starts this thread, so that neither a flag left over from an earlier run nor a
        /// reset after a check that already failed applies.
        /// </summary>
        static void ShowProgress()
        {
            // The dialog is created on this thread, so ShowDialog runs its own message loop here,
            // apart from the main form's.
            FormProgress form = new FormProgress();
            form.ShowDialog();
        }
        /// <summary>
        /// Runs the whole import on the UI thread while the progress dialog runs on its own thread.
        /// After the file opens and a band is found, the chosen option checks its source tables and
        /// only then writes records, so a missing table stops the run before any source record is
        /// saved. Each path that returns normally sets FormProgress.IsWorkDone, directly or inside
        /// the failing check. A completed import disables the button; a failed check leaves it
        /// enabled.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            ErrorOccured = false;

            // With no path chosen, ConnectionForAccess is also unset, so nothing runs and no
            // progress dialog is started.
            if (txtBrowseFilePath.Text == "")
            {
                MessageBox.Show("Please Select an Access File", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                bool StepOne;
                ThreadStart start = new ThreadStart(ShowProgress);
                Thread thread = new Thread(start);
                FormProgress.IsWorkDone = false;
                thread.Start();
                StepOne = TestAccessConnection();
                if (StepOne == true)
                {
                    // One price band is fetched or created once the file checks have passed.
                    this.tempPriceBandsID = GetPriceBandID();
                    if (this.tempPriceBandsID == null)
                    {
                        FormProgress.IsWorkDone = true;
                        this.Focus();
                        return;
                    }
                    if (rdbHolidayMaker.Checked == true)
                    {
                        StepOne = tblTENANTSValidation();
                        if (StepOne == false)
                        {
                            FormProgress.IsWorkDone = true;
                            this.Focus();
                            return;
                        }
                        else //Holida Maker
                        {
                            // Holiday makers only: no diary is read and no histories are written.
                            loadtblTENANTS();
                            btnImport.Enabled = false;
                            FormProgress.IsWorkDone = true;
                            this.Focus();
                            MessageBox.Show("Holiday Maker Table Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            // The log holds only the holiday maker section here.
                            FormErrorMessage error = new FormErrorMessage(LogText);
                            error.ShowDialog();
                        }                 

                    }
                    else if (rdbHolidayMakerAndHistory.Checked == true)
                    {
                        StepOne = tblTENANTSValidation();
                        if (StepOne == false)
                        {
                            FormProgress.IsWorkDone = true;
                            this.Focus();
                            return;
                        }
                        else //Holida Maker
                        {
                            StepOne = tblDAIRYValidation();
                            if (StepOne == false)
                            {
                                FormProgress.IsWorkDone = true;
                                this.Focus();
                                return;
                            }
                            else //Diary
                            {
                                // loadtblTENANTS builds the TCODE mapping that
                                // SavetblHistoriesOnlyForHolidayMaker resolves against, so it must
                                // come first.
                                loadtblTENANTS();
                                loadDiary();
                                SavetblHistoriesOnlyForHolidayMaker();
                                btnImport.Enabled = false;
                                FormProgress.IsWorkDone = true;
                                this.Focus();
                                MessageBox.Show("Holiday Maker and History Table Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                FormErrorMessage error = new FormErrorMessage(LogText);
                                error.ShowDialog();
                            }
                        }                        

                    }
                    else if (rdbOwnerAndProperty.Checked == true)
                    {
                        // These checks only return on failure because each *Validation method has
                        // already set IsWorkDone and shown its message.
                        StepOne = tblLAND_INFValidation();
                        if (StepOne == false)
                        {
                            return;
                        }
                        else //Land_INF
                        {
                            StepOne = tblCONTRACTValidation();
                            if (StepOne == false)
                            {
                                return;
                            }
                            else //contract
                            {
                                StepOne = tblPROP_INFValidation();
                                if (StepOne == false)
                                {
                                    return;
                                }
                                else // PROPERTY
                                {
                                    StepOne = tblPROP_INF2VALIDATION();
                                    if (StepOne == false)
                                    {
                                        return;
                                    }
                                    else // Prop_INF2
                                    {
                                        StepOne = tblTENANTSValidation();
                                        if (StepOne == false)
                                        {
                                            return;
                                        }
                                        else // Tenants
                                        {
                                            StepOne = tblDAIRYValidation();
                                            if (StepOne == false)
                                            {
                                                return;
                                            }
                                            else // Diary
                                            {


                                                // Order: providers are mapped then saved, owners
                                                // link to providers, properties link to providers
                                                // and owners, ownerships need the property and owner
                                                // maps, and histories need all four maps, holiday
                                                // makers from loadtblTENANTS included.
                                                loadtblCONTRACT();

                                                savecontract();
                                                
                                                LoadAndSavetblLAND_INF();                                               
                                                
                                                LoadAndSaveProperty();

                                                SavePropertyOwnerships();
                                                loadtblTENANTS();
                                                loadDiary();
                                                SavetblHistories();
                                                btnImport.Enabled = false;
                                                // ErrorOccured reflects only the main inserts of
                                                // each loader; link and ownership failures already
                                                // showed their own boxes.
                                                if (this.ErrorOccured == false)
                                                {
                                                    FormProgress.IsWorkDone = true;
                                                    this.Focus();
                                                    MessageBox.Show("All Data Saved", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                    FormErrorMessage error = new FormErrorMessage(LogText);
                                                    error.ShowDialog();
                                                }
                                                else
                                                {
                                                    FormProgress.IsWorkDone = true;
                                                    this.Focus();
                                                    MessageBox.Show(this,"Some data could not be saved.", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                                    FormErrorMessage error = new FormErrorMessage(LogText);
                                                    error.ShowDialog();
                                                }
                                            }
                                        }
                                    }                                    

                                }
                            }
                        }                      

                    }
                    else
                    {
                        // Reached only if no radio button is checked.
                        FormProgress.IsWorkDone = true;
                        this.Focus();
                        MessageBox.Show("Please Select an Option", "Holiday Maker", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    }
                }
                else
                {
                    FormProgress.IsWorkDone = true;
                    this.Focus();
                    MessageBox.Show("Invalid or Corrupted Source DataBase", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Reached after a completed option or the no-option message; the flag is already
                // set on those paths.
                FormProgress.IsWorkDone = true;
            }
        }
        /// <summary>
        /// Lets the user pick the source file; only a confirmed choice sets the path and the
        /// connection string together, so cancelling keeps the previous file.
        /// </summary>
        private void btnBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Access Database files|*.mdb;*.accdb";
            fileDialog.FilterIndex = 2;
            fileDialog.RestoreDirectory = true;
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                txtBrowseFilePath.Text = fileDialog.FileName;
                // The path is placed into the Data Source part of the OLE DB connection string as
                // it stands.
                ConnectionForAccess = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtBrowseFilePath.Text + ";Persist Security Info=False;";
                
            }
        }       
        /// <summary>
        /// Disposes the form and ends the application whenever it closes, whether through
        /// btnExit_Click, the Escape key via CancelButton or the window's close box.
        /// </summary>
        private void FormMainNetwork_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Dispose();
            Application.Exit();
        }
    }
}
