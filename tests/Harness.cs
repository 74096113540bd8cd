using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace ImportData.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a fresh data file for the whole run, and gives the
    /// tests a plain connection to it.
    /// </summary>
    [SetUpFixture]
    public class Harness
    {
        public const string NetworkConnection = "Data Source=127.0.0.1,1433;Initial Catalog=HPLDB;User ID=sa;Password=x";
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Harness).Assembly.Location), "..", "..", ".."));
        static readonly string DataFile = Path.Combine(Path.GetTempPath(), "importdata-tests-" + Process.GetCurrentProcess().Id + ".sqlite");
        static Process server;

        [SetUp]
        public void StartRun()
        {
            File.Delete(DataFile);
            StartServer();
        }

        [TearDown]
        public void EndRun()
        {
            StopServer();
            File.Delete(DataFile);
        }

        public static void StartServer()
        {
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "stubs/SqlServer/bin/Debug/SqlServerStandIn.exe") + "\" --port 1433 --data \"" + DataFile + "\" --schema \"" + Path.Combine(Root, "src/HPLDB.sql") + "\"") { UseShellExecute = false });
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", 1433).Close(); SqlConnection.ClearAllPools(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            Assert.Fail("The SQL Server stand-in did not start.");
        }

        public static void StopServer()
        {
            SqlConnection.ClearAllPools();
            server.Kill();
            server.WaitForExit();
        }

        public static DataTable Query(string sql)
        {
            var table = new DataTable();
            new SqlDataAdapter(sql, NetworkConnection).Fill(table);
            return table;
        }

        public static void Execute(string sql)
        {
            using (var connection = new SqlConnection(NetworkConnection))
            {
                connection.Open();
                new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        public static void EmptyTables()
        {
            foreach (var table in new[] { "tblHolidayMakers", "tblMaintenanceProviders", "tblOwners", "tblPropertyMaintenance", "tblProperties", "tblPropertyOwnerships", "tblHistories", "tblPriceBands" })
            {
                Execute("DELETE FROM " + table);
            }
        }

        public static T Member<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }

    /// <summary>
    /// One of the two forms, shown as the program shows it, with a timer on the UI thread that
    /// answers every other window the form opens: it records each message box's text and each
    /// log window's text and closes them, and types the file to pick into the Browse dialog.
    /// </summary>
    public class Window : IDisposable
    {
        public readonly Form Form;
        public readonly List<string> Messages = new List<string>();
        public readonly List<string> Logs = new List<string>();
        public string FileToPick;
        readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };

        public Window(bool network)
        {
            Form = network ? (Form)new FormMainNetwork(Harness.NetworkConnection) : new FormMain();
            Form.Show();
            timer.Tick += Answer;
            timer.Start();
        }

        public static string DataPath(string file)
        {
            return Path.Combine(Harness.Root, "tests", "data", file);
        }

        public void Browse(string file)
        {
            FileToPick = DataPath(file);
            Harness.Member<Button>(Form, "btnBrowse").PerformClick();
        }

        /// <summary>Picks the option, clicks Import and waits for the progress dialog to close.</summary>
        public void Import(string option)
        {
            if (option != null)
            {
                Harness.Member<RadioButton>(Form, option).Checked = true;
            }
            bool withProgress = Harness.Member<TextBox>(Form, "txtBrowseFilePath").Text != "";
            // A click with the mouse moves the focus to the button.
            Button import = Harness.Member<Button>(Form, "btnImport");
            import.Focus();
            import.PerformClick();
            // Closed means told and gone, and still so a moment later, when a late progress
            // thread would have shown it again.
            for (int i = 0, closed = 0; i < 400 && withProgress; i++)
            {
                closed = FormProgress.IsWorkDone && !Application.OpenForms.OfType<FormProgress>().Any() ? closed + 1 : 0;
                if (closed == 12)
                {
                    return;
                }
                Application.DoEvents();
                Thread.Sleep(25);
            }
            Assert.IsFalse(withProgress, "The progress dialog did not close.");
        }

        void Answer(object sender, EventArgs e)
        {
            timer.Stop();
            foreach (Form other in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (other == Form || other is FormProgress)
                {
                    continue;
                }
                FieldInfo messageText = other.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (messageText != null)
                {
                    Messages.Add((string)messageText.GetValue(other));
                    Controls(other).OfType<Button>().First().PerformClick();
                }
                else if (other is FormErrorMessage)
                {
                    Logs.Add(Harness.Member<TextBox>(other, "txtLog").Text);
                    Harness.Member<Button>(other, "btnClose").PerformClick();
                }
                else if (other.Text == "Open")
                {
                    // Mono's file dialog: file type, file name and folder boxes, then Open.
                    Controls(other).OfType<ComboBox>().ElementAt(1).Text = FileToPick;
                    Controls(other).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                }
            }
            timer.Start();
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                {
                    yield return grandChild;
                }
            }
        }

        public void Dispose()
        {
            timer.Dispose();
            Form.Dispose();
        }
    }
}
