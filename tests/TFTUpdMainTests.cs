/*
 * Drives the TFTUpdMain form through reflection: private fields, handlers and methods are read,
 * set or invoked by name, so renaming any of them breaks these tests. Port tests start a Python
 * board script on a device path and wait for its first output line before showing the form. Pump
 * and DoEvents keep the form's message loop running while its update thread works. Answer handles
 * dialogs from a WinForms timer, so the handlers that open them can be called directly. Protocol
 * tests build frames with Frame and feed them straight to RcvProc, then check the status and
 * offsets it derives.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// TFW.ini lives in the current directory and the form pumps its own messages: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TFT_UPDATE.Tests
{
    /// <summary>
    /// The TFT board stand-in (stubs/tft_board.py) on its own port name.
    /// </summary>
    sealed class Board : IDisposable
    {
        /// <summary>
        /// Device path given to the script and expected in the form's port list; Dispose deletes it
        /// as a file.
        /// </summary>
        public readonly string Port;
        /// <summary>
        /// Temp file given to the script as its second argument; the update test compares it with
        /// the image sent, and Dispose deletes it.
        /// </summary>
        public readonly string Out = Path.GetTempFileName();
        readonly Process m_Process;

        public Board(string port)
        {
            Port = port;
            // Resolved four directories above the test output directory, so it depends on the
            // build layout.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/tft_board.py");
            var info = new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + Out + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            m_Process = Process.Start(info);
            // Blocks until the script prints its first line, so the port exists before the form
            // lists or opens it.
            m_Process.StandardOutput.ReadLine();     // ready
        }

        // A stopped board keeps its port open and answers nothing.
        public void Stop()
        {
            // Waits for kill to exit so the process is suspended before the caller goes on; the
            // SIGKILL sent by Dispose still ends it.
            Process.Start("kill", "-STOP " + m_Process.Id).WaitForExit();
        }

        public void Dispose()
        {
            m_Process.Kill();
            m_Process.WaitForExit();
            File.Delete(Port);
            File.Delete(Out);
        }
    }

    public class TFTUpdMainTests
    {
        /// <summary>
        /// Public is absent, so only non-public members are found; static ones are included so the
        /// helpers need not know how a member is declared.
        /// </summary>
        const BindingFlags Members = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static object Get(TFTUpdMain form, string name)
        {
            // GetField returns null for an unknown name, so a misspelled name fails here with
            // NullReferenceException.
            return typeof(TFTUpdMain).GetField(name, Members).GetValue(form);
        }

        static void Set(TFTUpdMain form, string name, object value)
        {
            typeof(TFTUpdMain).GetField(name, Members).SetValue(form, value);
        }

        static object Call(TFTUpdMain form, string name, params object[] args)
        {
            // Invoke wraps any exception from the method in TargetInvocationException, and an
            // overloaded name makes GetMethod throw AmbiguousMatchException.
            return typeof(TFTUpdMain).GetMethod(name, Members).Invoke(form, args);
        }

        static void Click(TFTUpdMain form, string handler)
        {
            // The form is passed as sender, matching the (object, EventArgs) handler signature.
            Call(form, handler, form, EventArgs.Empty);
        }

        static string Text(TFTUpdMain form, string label)
        {
            return ((Control)Get(form, label)).Text;
        }

        static bool Enabled(TFTUpdMain form, string control)
        {
            return ((Control)Get(form, control)).Enabled;
        }

        static TFTUpdMain ShowForm(string port)
        {
            var form = new TFTUpdMain();
            form.Show();
            // Lets the form finish its shown-time setup before the port is chosen; a null port
            // leaves no port selected.
            Application.DoEvents();
            ((ComboBox)Get(form, "CmbBoxCOMSel")).SelectedItem = port;
            return form;
        }

        static void Pump(Func<bool> done)
        {
            // After 30 seconds Pump returns silently, and the assertions that follow report the
            // failure.
            DateTime limit = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < limit)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        // Answers each dialog or message box the form opens: the first with answers[0], and so on.
        static System.Windows.Forms.Timer Answer(params Action<Form>[] answers)
        {
            int next = 0;
            var timer = new System.Windows.Forms.Timer();
            timer.Interval = 300;
            timer.Tick += (s, e) =>
            {
                // Each tick handles at most one dialog; if an answer leaves its dialog open, the
                // next tick gives that same dialog to the next answer, and once answers run out,
                // dialogs stay open.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is TFTUpdMain) && f.Visible);
                if (dialog != null && next < answers.Length)
                {
                    answers[next++](dialog);
                }
            };
            timer.Start();
            // The caller disposes it with using, which stops further answers.
            return timer;
        }

        // The control of a dialog that shows the given text, as a user finds it.
        static Control Find(Control parent, string text)
        {
            // Depth-first in Controls order, returning the first match; the parent itself is never
            // compared.
            foreach (Control control in parent.Controls)
            {
                Control found = control.Text == text ? control : Find(control, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static byte[] Frame(byte cmd, params byte[] payload)
        {
            // Layout is 0x02, cmd, total length, payload, 0x03, checksum; Frame(0x81) gives 02 81
            // 05 03 8B.
            var frame = new byte[payload.Length + 5];
            frame[0] = 0x02;
            frame[1] = cmd;
            frame[2] = (byte)frame.Length;
            payload.CopyTo(frame, 3);
            frame[frame.Length - 2] = 0x03;
            for (int ix = 0; ix < frame.Length - 1; ix++)
            {
                // Byte addition wraps modulo 256, summing every byte before the checksum, the 0x03
                // included.
                frame[frame.Length - 1] += frame[ix];
            }
            return frame;
        }

        static void Receive(TFTUpdMain form, byte[] data)
        {
            // Replaces the whole buffer; RcvProc then runs on the test thread, so a caller racing
            // the update thread takes m_Rcv_lock first.
            Set(form, "m_Rcv_buffer", data);
            Call(form, "RcvProc");
        }

        [Fact]
        public void StartListsPortsAndDisablesUpdateAndCancel()
        {
            // The saved COM9 is not among the listed ports, and the form is still expected to
            // select the first entry.
            File.WriteAllLines("TFW.ini", new[] { "[TFW]", "[SELECT COMPORT] COM9" });
            using (var board = new Board("/dev/ttyUSB90"))
            {
                var form = new TFTUpdMain();
                form.Show();
                var combo = (ComboBox)Get(form, "CmbBoxCOMSel");
                // The list must match GetPortNames in content and order.
                Assert.Equal(SerialPort.GetPortNames(), combo.Items.Cast<string>());
                Assert.Contains(board.Port, combo.Items.Cast<string>());
                Assert.Equal(0, combo.SelectedIndex);
                Assert.Equal("TFW V01-01", Text(form, "Lbl_APP_NAME"));
                Assert.False(Enabled(form, "BtnUpdate"));
                Assert.False(Enabled(form, "BtnCancel"));
                form.Close();
            }
        }

        [Fact]
        public void EndSavesTheSelectedPortAndCloses()
        {
            using (var board = new Board("/dev/ttyUSB90"))
            {
                var form = ShowForm(board.Port);
                Click(form, "BtnEnd_Click");
                // The ini is rewritten with exactly these two lines.
                Assert.Equal(new[] { "[TFW]", "[SELECT COMPORT] " + board.Port }, File.ReadAllLines("TFW.ini"));
                Assert.True(form.IsDisposed);
            }
        }

        [Theory]
        [InlineData("[TFW]\n[SELECT COMPORT] COM3", "COM3")]
        [InlineData("[TFW]\n[SELECT COMPORT] /dev/ttyUSB0", null)]
        [InlineData("[TFX]\n[SELECT COMPORT] COM3", null)]
        [InlineData(null, null)]
        public void LoadIniGivesOnlyASavedComName(string ini, string expected)
        {
            // Deleting first lets the null case run with no file present; only a COM-style name
            // under the TFW header is expected back.
            File.Delete("TFW.ini");
            if (ini != null)
            {
                File.WriteAllText("TFW.ini", ini);
            }
            Assert.Equal(expected, Call(new TFTUpdMain(), "TFW_Load_ini"));
        }

        [Fact]
        public void FileSelectShowsTheFileAndEnablesUpdate()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1234]);
            var form = ShowForm(null);
            // The first dialog is cancelled, which must leave the path empty and Update disabled;
            // the second gets the file typed into the control showing "*.bin", then Open.
            using (Answer(dialog => ((Button)Find(dialog, "Cancel")).PerformClick(),
                dialog => { Find(dialog, "*.bin").Text = file; ((Button)Find(dialog, "Open")).PerformClick(); }))
            {
                Click(form, "BtnFileSelect_Click");
                Assert.Equal("", Text(form, "LblFilePath"));
                Assert.False(Enabled(form, "BtnUpdate"));

                Click(form, "BtnFileSelect_Click");
            }
            Assert.Equal(file, Text(form, "LblFilePath"));
            // The size shows as the byte count followed by " byte".
            Assert.Equal("1234 byte", Text(form, "LblFileSize"));
            Assert.True(Enabled(form, "BtnUpdate"));
            form.Close();
            File.Delete(file);
        }

        [Fact]
        public void UpdateWritesTheFileIntoTheBoard()
        {
            using (var board = new Board("/dev/ttyUSB90"))
            {
                var form = ShowForm(null);
                var image = new byte[5000];
                // A fixed seed gives the same 5000-byte image on every run.
                new Random(1).NextBytes(image);
                Set(form, "m_file_buffer", image);
                string shown = null;
                // The first answer records the message box title; the second closes the next
                // dialog, if one appears.
                using (Answer(dialog => { shown = dialog.Text; dialog.Close(); },
                    dialog => dialog.Close()))
                {
                    // ポートが選ばれていなければ開けないと知らせ、何も始めない
                    Click(form, "BtnUpdate_Click");
                    Assert.Equal("TFW", shown);
                    Assert.Null(Get(form, "m_UpdThread"));

                    ((ComboBox)Get(form, "CmbBoxCOMSel")).SelectedItem = board.Port;
                    Click(form, "BtnUpdate_Click");
                    // Join(0) is true once the worker has ended; pumping meanwhile lets its Invoke
                    // calls reach the form.
                    Pump(() => ((Thread)Get(form, "m_UpdThread")).Join(0));
                }
                Assert.Equal("update complete.", Text(form, "LblStatus"));
                // The board's output must equal the image byte for byte.
                Assert.Equal(image, File.ReadAllBytes(board.Out));
                form.Close();
            }
        }

        [Fact]
        public void CancelEndsAnUpdateThatGetsNoAnswer()
        {
            using (var board = new Board("/dev/ttyUSB91"))
            {
                // Suspended before the form opens, so no reply to the update request ever arrives.
                board.Stop();
                var form = ShowForm(board.Port);
                Set(form, "m_file_buffer", new byte[1000]);
                Click(form, "BtnUpdate_Click");
                // Waits until the form reports it is waiting for the board's reply.
                Pump(() => Text(form, "LblStatus") == "wait for update respose...");

                // 応答の後に残った1バイトは次のデータ送信を止めない
                lock (Get(form, "m_Rcv_lock"))
                {
                    // A 0x81 reply followed by one stray byte.
                    Receive(form, Frame(0x81).Concat(new byte[] { 0x00 }).ToArray());
                }
                // data_index leaving zero shows that sending went on despite the stray byte.
                Pump(() => (int)Get(form, "data_index") > 0);
                Assert.Equal(246, Get(form, "data_index"));

                Click(form, "BtnCancel_Click");
                // Cancel ends the worker, clears its reference and restores every control except
                // Cancel.
                Assert.Null(Get(form, "m_UpdThread"));
                Assert.True(Enabled(form, "BtnUpdate") && Enabled(form, "CmbBoxCOMSel") && Enabled(form, "BtnFileSelect") && Enabled(form, "BtnEnd"));
                Assert.False(Enabled(form, "BtnCancel"));
                form.Close();

                // 更新スレッドが進捗をInvokeしている最中のCancelも止まらずに終わる
                form = ShowForm(board.Port);
                Set(form, "m_file_buffer", new byte[1000]);
                Click(form, "BtnUpdate_Click");
                Thread.Sleep(1000);     // 更新スレッドはモード送信後のInvokeでこのスレッドを待っている
                var worker = (Thread)Get(form, "m_UpdThread");
                // 待ち合ったまま止まれば、10秒後に更新スレッドを中断して失敗させる
                using (new System.Threading.Timer(_ => worker.Abort(), null, 10000, Timeout.Infinite))
                {
                    Click(form, "BtnCancel_Click");
                }
                // Cancel is expected to leave the waiting text in place.
                Assert.Equal("wait for update respose...", Text(form, "LblStatus"));
                form.Close();
            }
        }

        [Theory]
        [InlineData(0x81, 2u)]
        [InlineData(0x83, 5u)]
        [InlineData(0x15, 6u)]
        [InlineData(0xFF, 7u)]
        public void ReplyMovesTheStatus(byte cmd, uint status)
        {
            // The form is never shown; RcvProc is exercised without a window.
            var form = new TFTUpdMain();
            Set(form, "m_Status", 1u);
            Receive(form, Frame(cmd));
            Assert.Equal(status, Get(form, "m_Status"));
        }

        [Fact]
        public void ReceiveRules()
        {
            var form = new TFTUpdMain();
            Set(form, "m_Status", 1u);

            // 誤ったチェックサムのフレームは何も変えない
            byte[] bad = Frame(0x81);
            // In a 5-byte frame index 4 is the checksum, so the sum no longer matches.
            bad[4]++;
            Receive(form, bad);
            Assert.Equal(1u, Get(form, "m_Status"));

            // オフセット通知は送信位置と残りサイズを設定する
            Set(form, "m_file_buffer", new byte[0x20000]);
            // The payload 00 01 23 45 is read as 0x12345, leaving 0x20000 - 0x12345 = 0xDCBB bytes
            // to send.
            Receive(form, Frame(0x14, 0x00, 0x01, 0x23, 0x45));
            Assert.Equal(0x12345, Get(form, "data_index"));
            Assert.Equal(0x20000 - 0x12345, Get(form, "rem_size"));

            // STXの前の不要データはフレームと一緒に削除される
            Receive(form, new byte[] { 0xAA, 0xBB }.Concat(Frame(0x81)).ToArray());
            Assert.Empty((byte[])Get(form, "m_Rcv_buffer"));

            // 途中までのフレームは前の不要データだけが除かれ、続きを受けて処理される
            byte[] write = Frame(0x83);
            // The checksum byte is held back; only 0xAA is dropped, so the buffer keeps the four
            // frame bytes for the next line to extend.
            Receive(form, new byte[] { 0xAA }.Concat(write.Take(4)).ToArray());
            Receive(form, ((byte[])Get(form, "m_Rcv_buffer")).Concat(write.Skip(4)).ToArray());
            Assert.Equal(5u, Get(form, "m_Status"));

            // 2つのフレームは1回に1つずつ処理される
            Receive(form, Frame(0x81).Concat(Frame(0x83)).ToArray());
            // Only the first frame is applied (status 2); the second RcvProc call handles the
            // remaining 0x83 frame, giving 5.
            Assert.Equal(2u, Get(form, "m_Status"));
            Call(form, "RcvProc");
            Assert.Equal(5u, Get(form, "m_Status"));
        }
    }
}
