/*
 * Writes a firmware file to a device over a serial port. The user picks a .bin file, which is read
 * whole into m_file_buffer, and a COM port, whose name is remembered in TFW.ini. Update starts a
 * worker thread running UpdateProc, a state machine on m_Status: it sends framed commands (mode
 * switch 0x11, data 0x12, write request 0x13) and waits on rsp_wait for each reply. DataReceived
 * appends incoming bytes to m_Rcv_buffer under m_Rcv_lock, RcvProc cuts them into checked frames,
 * and CommandProc turns each reply into a new m_Status or send position. The worker reports to the
 * UI through Invoke of PrgBarUpdate, where negative values are status codes, while timer1 shows
 * elapsed time and rate; setting m_Cancel ends the worker loop, which then closes the port.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.IO;

namespace TFT_UPDATE
{
    public partial class TFTUpdMain : Form
    {
        //----------------------------------------------------------------
        /// <summary>
        /// ファイルデータを保持するバッファ
        /// </summary>
        private byte[] m_file_buffer;
        /// <summary>
        /// Created by BtnUpdate_Click and joined before a new run, on End and on Cancel.
        /// </summary>
        private Thread m_UpdThread;             //更新スレッド
        private string[] m_PortNames;           //ポート名一覧
        private SerialPort m_Com;               //現在のCOMポート
        private int m_SelCom;                   //選択したCOMポートインデックス
        /// <summary>
        /// The worker loop runs while this is 0. End, Cancel, the -1000 completion report and
        /// states 6 and 7 set it to 1; BtnUpdate_Click resets it before each run.
        /// </summary>
        private int m_Cancel;                   //Cancel要求
        private int m_WriteSize;                //書き込みサイズ
        private DateTime OldTime;               //旧時刻
        private DateTime NowTime;               //現在時刻
        private TimeSpan diffTime;              //時間差
        /// <summary>
        /// Created in TFTUpdMain_Load; the worker thread passes it to Invoke so that ProgressUpdate
        /// runs on the UI thread.
        /// </summary>
        private ProgressUpdateDelegate PrgBarUpdate;    //呼び出し側スレッドのデリゲート
        /// <summary>
        /// Worker state: 0 start, 1 mode command, 2 data frames, 4 write request, 5 write reply
        /// received, 6 update complete, 7 error reply. Both UpdateProc and CommandProc write it.
        /// </summary>
        private uint m_Status;                  //TFT更新ステータス
        private int rcv_index;                  //受信データ現在位置
        /// <summary>
        /// Parser state 1 to 6 in RcvProc: 1 looks for STX, 2 the command, 3 the length, 4 counts
        /// data bytes, 5 expects ETX, 6 takes the checksum.
        /// </summary>
        private int rcv_status;                 //受診ステータス
        /// <summary>
        /// Static and shared by the receive handler and the worker; it grows as bytes arrive and
        /// shrinks as frames are consumed.
        /// </summary>
        private static byte[] m_Rcv_buffer;     //受信バッファ
        private static object m_Rcv_lock = new object();    //受信バッファ排他
        /// <summary>
        /// 1 from sending a command until a reply or a timeout in UpdateProc clears it; while it is
        /// 1 no new command is sent.
        /// </summary>
        private int rsp_wait;                   //応答ウエイト待ち
        /// <summary>
        /// File bytes not yet sent, counted from data_index.
        /// </summary>
        private int rem_size;                   //書き込み残りサイズ
        /// <summary>
        /// Guard that makes a nested RcvProc call return at once.
        /// </summary>
        private int rcv_proc;                   //受信処理中
        private int m_len;                      //受信データ長（可変長）
        private int m_stx_index;                //受信データスタートィンデックス
        private int m_len_index;                //受信データ長長インデックス
        private int m_dat_index;                //受信データ位置
        /// <summary>
        /// Value of the frame's length byte, which counts the whole frame from STX to checksum.
        /// </summary>
        private int m_len_size;                 //受信データ長長
        private int data_index;                 //送信データ位置インデックス
        private int send_count;                 //送信回数カウント
        private int recv_count;                 //受信回数カウント
        private DateTime send_time;             //時刻比較用
        private DateTime check_time;            //時刻比較用
        private TimeSpan diff;                  //時刻差分
        //------------------------------------------------------------------
        //
        //「デリゲート」型の宣言
        delegate void ProgressUpdateDelegate(int value);
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TFTUpdMain()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 終了ボタンが押された
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">型名 e</param>
        private void BtnEnd_Click(object sender, EventArgs e)
        {
            // Set before Join so that a running worker leaves its loop; without it Join would wait
            // for the whole update to end.
            m_Cancel = 1;
            if (m_UpdThread != null) { 
                m_UpdThread.Join();
            }
            // The port is saved only when names were found and one is selected; otherwise TFW.ini
            // is left as it was.
            if (m_PortNames != null && CmbBoxCOMSel.SelectedIndex >= 0)
            {
                TFW_Save_ini(m_PortNames[CmbBoxCOMSel.SelectedIndex]);
            }
            Close();
        }
        private string TFW_Load_ini()
        {
            string return_com ;
            string[] lines = null;

            try
            {
                return_com = null;
                lines = File.ReadAllLines("TFW.ini");            //ファイル読み込み

                if (lines.Length >= 2)
                {
                    if (String.Compare("[TFW]", lines[0]) == 0)
                    {
                        if (lines[1].StartsWith("[SELECT COMPORT] "))
                        {
                            // 17 is the length of the prefix, trailing space included.
                            return_com = lines[1].Substring(17);
                            if (!return_com.StartsWith("COM"))
                            {
                                return_com = null ;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                return_com = null;
            }
            return return_com;
        }
        /// <summary>
        /// Overwrites TFW.ini with the two-line format that TFW_Load_ini expects; write errors are
        /// not caught here.
        /// </summary>
        private void TFW_Save_ini(string save_com)
        {
            string[] export_list = null;
            export_list = new string[2];
            export_list[0] = "[TFW]";
            export_list[1] = "[SELECT COMPORT] ";
            export_list[1] += save_com;
            File.WriteAllLines("TFW.ini", export_list);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TFTUpdMain_Load(object sender, EventArgs e)
        {
            int ix;
            string com_name = null;
            int sel_com;
            sel_com = 0;

            com_name = "";
            m_Cancel = 0;
            m_WriteSize = 0;
            BtnUpdate.Enabled = false;
            BtnCancel.Enabled = false;
            BtnEnd.Enabled = true;
            // Replaces the designer's label text at run time.
            Lbl_APP_NAME.Text = "TFW V01-01";

            // A null or unknown name matches no port, so sel_com stays 0 and the first port is
            // selected.
            com_name =  TFW_Load_ini();
            //使用できるポート名配列を取得する
            try
            {
                m_PortNames = SerialPort.GetPortNames();
                if (m_PortNames.Length > 0)
                {
                    //ポート名をコンボボックスに登録する
                    try
                    {
                        CmbBoxCOMSel.BeginUpdate();     //表示更新停止 
                        for (ix = 0; ix < m_PortNames.Length; ix++)
                        {
                            CmbBoxCOMSel.Items.Add(m_PortNames[ix]);
                            // If a name appears twice, the later index wins.
                            if (String.Compare(m_PortNames[ix], com_name) == 0)
                            {
                                sel_com = ix;
                            }
                        }
                        CmbBoxCOMSel.EndUpdate();        //表示更新開始
                        // Reached only with at least one port; with none, the list stays empty and
                        // nothing is selected.
                        CmbBoxCOMSel.SelectedIndex = sel_com;
                    }
                    catch (Exception ee)
                    {
                        //エラー発生時
                        MessageBox.Show("Set COM Name to Combobox is failed." +
                            "[" + ee.Message + "]", "TFT CTRL UPDATE");
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception e1)
            {
                //エラー発生時
                MessageBox.Show("Get COM Port Names failed." +
                    "[" + e1.Message + "]", "TFT CTRL UPDATE");
            }

            //呼び出し側スレッドのデリゲートを作成　（重要）
            PrgBarUpdate = new ProgressUpdateDelegate(ProgressUpdate);
        }

        /// <summary>
        /// ファイル選択ボタンが押された
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">型名 e</param>
        private void BtnFileSelect_Click(object sender, EventArgs e)
        {
            OpenFileDialog Dlg = null;

            Dlg = new OpenFileDialog();
            Dlg.FileName ="*.bin";
            Dlg.Filter = "プログラムファイル(*.bin)|*.bin";

            // Cancel leaves the earlier path, buffer and button state as they were.
            DialogResult dr = Dlg.ShowDialog(this);
            if (dr == DialogResult.Cancel)
            {
                return;
            }
            // The path is shown before reading, so after a failed read the label names the new
            // file while m_file_buffer still holds the earlier one.
            LblFilePath.Text = Dlg.FileName;
            if (System.IO.File.Exists(Dlg.FileName))
            {
                try
                {
                    // The whole file stays in memory; its length becomes the progress maximum and
                    // bounds every data frame offset.
                    m_file_buffer = System.IO.File.ReadAllBytes(Dlg.FileName);
                    int size = m_file_buffer.Length;
                    LblFileSize.Text = size.ToString() + " byte";
                    BtnUpdate.Enabled = true;
                }
                catch (Exception e1)
                {
                    MessageBox.Show("program file load failed.", "TFT CTRL UPDATE");
                }
            }
        }
        /// <summary>
        /// アップデート ボタンが押された
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">型名 e</param>
        private void BtnUpdate_Click(object sender, EventArgs e)
        {
            // Waiting for an earlier worker here blocks the UI until it has ended.
            if (m_UpdThread != null) {
                m_UpdThread.Join();
                m_UpdThread = null;
            }
            if (m_UpdThread == null)
            {
                m_SelCom = CmbBoxCOMSel.SelectedIndex;
                try
                {
                    // Opening and closing at once only tests that the port can be opened;
                    // UpdateProc opens its own instance. On failure nothing is changed.
                    m_Com = new System.IO.Ports.SerialPort(m_PortNames[m_SelCom], 115200);
                    m_Com.Open();
                    m_Com.Close();
                }
                catch (Exception e1)
                {
                    MessageBox.Show("Can not open "+ CmbBoxCOMSel.Text + ".","TFW");
                    return;
                }
                BtnUpdate.Enabled = false;
                BtnCancel.Enabled = true;
                CmbBoxCOMSel.Enabled = false;
                BtnEnd.Enabled = false;
                BtnFileSelect.Enabled = false;
                ProgUpdate.Minimum = 0;
                // The maximum is the file length in bytes, matching the data_index values the
                // worker reports.
                ProgUpdate.Maximum = m_file_buffer.Length;
                ProgUpdate.Value = 0;

                //開始時刻の保存
                // OldTime is the start point for elapsed time and rate in timer1_Tick.
                OldTime = DateTime.Now;

                timer1.Start();
                // Reset because End, Cancel and completion all leave it at 1.
                m_Cancel = 0;
                m_UpdThread = new Thread(new ThreadStart(UpdateProc));
                m_UpdThread.Start();
            }
        }
        /// <summary>
        /// キャンセルボタンが押された
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">型名 e</param>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            BtnCancel.Enabled = false;
            m_Cancel = 1;
            // Join waits until the update loop sees m_Cancel and closes the port, so the controls
            // come back only after the thread has ended. Messages are processed meanwhile, so an
            // Invoke from the update loop can finish.
            while (!m_UpdThread.Join(100))
            {
                Application.DoEvents();
            }
            BtnUpdate.Enabled = true;
            CmbBoxCOMSel.Enabled = true;
            BtnFileSelect.Enabled = true;
            BtnEnd.Enabled = true;
            // Cleared so that the next Update does not Join this thread again.
            m_UpdThread = null;
            timer1.Stop();
        }
        /// <summary>
        /// タイマー処理
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">型名 e</param>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // The bar value is data_index at the worker's last report.
            int value = ProgUpdate.Value;
            NowTime = DateTime.Now;
            diffTime = NowTime - OldTime;
            // Only the minute and second components are shown, so 75 s shows as "1m15s " and hours
            // are dropped.
            int secs = diffTime.Seconds;
            int mins = diffTime.Minutes;
            LblInfoTime.Text = mins.ToString() + "m" + secs.ToString() + "s ";
            // Bits per second over the whole run: 23040 bytes after 2 s gives 23040 * 8 / 2 =
            // 92160.
            value = (int)(value * 8 / diffTime.TotalSeconds);
            LblInfoTime.Text += value.ToString() + "bps";
        }

        /// <summary>
        /// プログレスバー更新処理
        /// </summary>
        /// <param name="value">現在値</param>
        private void ProgressUpdate(int value)
        {
            //ステータスが正の場合
            if (value >= 0)
            {
                //更新
                ProgUpdate.Value = value;
                // A non-negative value is the number of file bytes sent, shown against the file
                // size.
                int size = m_file_buffer.Length;
                LblStatus.Text = "size is " + value.ToString() + "/" + size.ToString();
            }
            else
            {
                // Negative values are status codes; a code not listed leaves the label as it was.
                switch (value)
                {
                    case -201:
                        LblStatus.Text = "Data Send Complete. NEXT UPD_STATUS_WRITE.(-201)";
                        break;
                    case -200:
                        LblStatus.Text = "UPD_STATUS_WRITE wait CMD_RSP_WRIT.(-200)";
                        break;
                    case -301:
                        LblStatus.Text = "CMD_RSP_WRIT recv NEXT UPD_STATUS_WAIT.";
                        break;
                    case -1000:
                        LblStatus.Text = "update complete.";
                        // Resets the controls as Cancel does, but without joining the worker,
                        // which already ends its loop after this call returns.
                        BtnCancel.Enabled = false;
                        m_Cancel = 1;
                        BtnUpdate.Enabled = true;
                        CmbBoxCOMSel.Enabled = true;
                        BtnFileSelect.Enabled = true;
                        BtnEnd.Enabled = true;
                        timer1.Stop();
                        MessageBox.Show(this, "TFT firmware update complete.", "TFW");
                        break;
                    case -900:
                        LblStatus.Text = "TFT Respose TIMEOUT.(-900)";
                        break;
                    case -101:
                        LblStatus.Text = "CMD_RSP_MODE recv NEXT UPD_STATUS_SEND.(-101)";
                        break;
                    case -100:
                        LblStatus.Text = "wait for update respose...";
                        break;
                }
            }
        }
        /// <summary>
        /// シリアル受信ハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the port's event thread, or on the worker thread with a null e when
            // UpdateProc calls it under Mono.
            SerialPort sp = null;
            sp = (System.IO.Ports.SerialPort)sender;

            //受信データ読み取り
            lock (m_Rcv_lock)
            {
                // A null e stands for the worker's own call, which reads whatever bytes are
                // waiting.
                if (e == null || e.EventType == SerialData.Chars)
                {
                    int rcv_bytes, old_rcv_bytes;

                    //データを受信した
                    rcv_bytes = sp.BytesToRead;
                    // New bytes go after the old ones: with 3 bytes held and 7 waiting, the buffer
                    // grows to 10 and the read fills indices 3 to 9.
                    old_rcv_bytes = m_Rcv_buffer.Length;

                    //既存のデータ長
                    rcv_bytes += old_rcv_bytes;
                    //データ長を拡張する
                    Array.Resize(ref m_Rcv_buffer, rcv_bytes);
                    sp.Read (m_Rcv_buffer, old_rcv_bytes , rcv_bytes - old_rcv_bytes);
                    // Parsing happens inside the lock, so the worker never sees the buffer while
                    // it is being replaced.
                    RcvProc();
                }
            }
        }
        /// <summary>
        /// 受信処理
        /// </summary>
        private void RcvProc()
        {
            // Scans m_Rcv_buffer from index 0 for one frame: STX 0x02, a command code, a length
            // byte L (5 to 255) counting the whole frame, L - 5 data bytes, ETX 0x03, and an 8-bit
            // sum of the first L - 1 bytes. At most one frame is taken per call; when the sum
            // matches it goes to CommandProc, and either way it is removed along with everything
            // before it.
            int ix;
            byte[] cmdbuf = null;
            int offset;
            byte cksum;
            int cmd_len;
            byte[] sinkbuf = null;
            int newbufsize;

            // Prevents a nested call from working on the buffer while a scan is under way.
            if (rcv_proc != 0)
            {
                return;
            }

            // Each call starts the scan from the beginning, so a partial frame is read again once
            // more bytes arrive.
            rcv_status = 1;     //再受信
            // The shortest frame is 5 bytes; with fewer the buffer is left as it is.
            if (m_Rcv_buffer.Length >= 5)
            {
                //受信データフレーム
                rcv_proc = 1;
                //受信データを解析
                for (ix = 0; ix < m_Rcv_buffer.Length; ix++)
                {
                    switch (rcv_status - 1)
                    {
                        case 0:
                            if (m_Rcv_buffer[ix] == 0x02)
                            {
                                rcv_status = 2;    //STX検出
                                m_stx_index = ix;
                            }
                            break;
                        case 1:
                            //コマンド夏のチェック
                            if (((m_Rcv_buffer[ix] >= 0x11 && m_Rcv_buffer[ix] <= 0x15) ||
                                (m_Rcv_buffer[ix] >= 0x81 && m_Rcv_buffer[ix] <= 0x83) ||
                                (m_Rcv_buffer[ix] == 0xFF)) )
                            {
                                // The code must come straight after STX. A byte outside the
                                // accepted codes leaves the state unchanged, so the next byte is
                                // tested and then fails this position check.
                                if ((ix - 1) == m_stx_index)
                                {
                                    rcv_status = 3;    //CMD データセット
                                }
                                else
                                {
                                    rcv_status = 1;
                                    m_stx_index = 0;
                                }
                            }
                            break;
                        case 2:
                            //受処データ長のチェック
                            if (m_Rcv_buffer[ix] >= 0x05 && m_Rcv_buffer[ix] <= 0xFF)
                            {
                                // The length must sit two bytes after STX.
                                if ((ix - 2) == m_stx_index)
                                {
                                    m_len_index = ix;
                                    m_len_size = m_Rcv_buffer[ix];
                                    // L = 5 means no data bytes, so the next byte must be ETX.
                                    if (m_len_size > 0x05)
                                    {
                                        m_len = 0;
                                        rcv_status = 4;    //データ長 データセット
                                    }
                                    else
                                    {
                                        rcv_status = 5; //ETX検出
                                    }
                                }
                                else
                                {
                                    rcv_status = 1;
                                    m_stx_index = 0;
                                }
                            }
                            break;
                        case 3:
                            // Counts data bytes after the length byte: for L = 9 the data are
                            // bytes 3 to 6, ETX is byte 7 and the checksum byte 8.
                            m_len++;
                            if (m_len_size - 5 == m_len)
                            {
                                m_dat_index = ix;
                                rcv_status = 5;    //ETX検出
                            }
                            else if (m_len > 250)
                            {
                                rcv_status = 1;
                                m_stx_index = 0;
                                m_len = 0;
                            }
                            break;
                        case 4:
                            if (m_Rcv_buffer[ix] == 0x03)
                            {
                                rcv_status = 6;    //チェックサム検出
                            }
                            else
                            {
                                rcv_status = 1;
                                m_stx_index = 0;
                            }
                            break;
                        case 5:
                            // This state is reached only through an ETX, so the byte before is
                            // 0x03 and the current byte is the checksum.
                            if (m_Rcv_buffer[ix - 1] == 0x03)
                            {
                                cmd_len = m_Rcv_buffer[m_len_index];
                                cmdbuf = new byte[cmd_len];
                                Array.Copy(m_Rcv_buffer, m_stx_index, cmdbuf, 0, cmd_len);
                                //チェック計算
                                cksum = 0;
                                for (offset = 0; offset < (cmd_len - 1); offset++)
                                {
                                    cksum += cmdbuf[offset];
                                }
                                // A frame whose sum does not match is dropped without a reply.
                                if (cksum == cmdbuf[cmd_len - 1])
                                {
                                    CommandProc(cmdbuf);
                                }
                                else
                                {
                                    cksum = 0xFF;
                                }

                                //処理したデータを削除する
                                cmd_len += m_stx_index;     //STX前の不要データも削除する
                                if (m_Rcv_buffer.Length > cmd_len)
                                {
                                    newbufsize = m_Rcv_buffer.Length - cmd_len;
                                    sinkbuf = new byte[newbufsize];
                                    try
                                    {
                                        Array.Copy(m_Rcv_buffer, cmd_len, sinkbuf, 0, newbufsize);
                                    }
                                    catch (Exception excpt1)
                                    {
                                        MessageBox.Show(excpt1.Message, "TFT CTRL UPDATE 1");
                                    }
                                    try
                                    {
                                        Array.Clear(m_Rcv_buffer, 0, m_Rcv_buffer.Length);
                                        m_Rcv_buffer = null;
                                    }
                                    catch (Exception excpt2)
                                    {
                                        MessageBox.Show(excpt2.Message, "TFT CTRL UPDATE 2");
                                    }
                                    m_Rcv_buffer = sinkbuf;
                                }
                                else if (m_Rcv_buffer.Length == cmd_len)
                                {
                                    // A buffer that was exactly one frame becomes empty.
                                    Array.Resize(ref m_Rcv_buffer, 0);
                                }
                                rcv_status = 1;     //再受信
                                m_len = 0;
                                m_len_size = 0;
                                Array.Clear(cmdbuf, 0, cmdbuf.Length);
                                cmdbuf = null;
                                // Returning after one frame leaves any later bytes for the next
                                // call from the worker loop or the receive handler.
                                rcv_proc = 0;
                                return;
                            }
                            rcv_status = 1;
                            m_stx_index = 0;
                            break;                                
                        default:
                            rcv_status = 1;     //再受信
                            Array.Clear(m_Rcv_buffer, 0, m_Rcv_buffer.Length);
                            break;
                    }
                }
                //fetch dataを取り出す
                Array.Copy(m_Rcv_buffer, m_stx_index, m_Rcv_buffer, 0, m_Rcv_buffer.Length - m_stx_index);
                Array.Resize(ref m_Rcv_buffer, m_Rcv_buffer.Length - m_stx_index);
                rcv_proc = 0;
            }
        }
        /// <summary>
        /// 受信コマンド処理
        /// </summary>
        /// <param name="cmdbuf"></param>
        private void CommandProc(byte[] cmdbuf)
        {
            // Gets one checked frame from RcvProc and changes the worker's state or send position;
            // the worker thread acts on these on its next pass.
            int tgt_index;

            //コマンド長
            if (cmdbuf.Length < 5 || cmdbuf.Length > 255)
            {
                return;
            }
            //ステータス
            tgt_index = cmdbuf[1];
            // Codes 0x11 to 0x13 pass the parser but match no case and are ignored.
            switch (tgt_index)
            {
                //---------------------------------------------
                case 0x14:   //オフセット通知 0x14
                    // The offset notice sets the send position to the big-endian offset in bytes 3
                    // to 6, so the next data frame starts there and the rest of the file remains.
                    data_index = cmdbuf[3] << 24;
                    // Example: offset bytes 00 00 10 00 give 4096.
                    data_index |= cmdbuf[4] << 16;
                    data_index |= cmdbuf[5] << 8;
                    data_index |= cmdbuf[6];
                    rem_size = m_file_buffer.Length - data_index;
                    break;
                case 0x15:   //更新完了通知 0x15
                   // State 6 makes the worker end its loop and report -1000.
                   m_Status = 6;
                   break;
                //-------------------------------------------
                case 0x81:   //モード移行応答 0x81
                    // The mode reply ends the wait and starts the data phase.
                    rsp_wait = 0;
                    m_Status = 2;
                    break;
                //-------------------------------------------
                case 0x82:   //データ受信応答 0x82
                    // Each data frame is acknowledged; clearing rsp_wait lets the next frame go
                    // out, and once data_index has reached the end of the file the write request
                    // follows.
                    recv_count++;
                    rsp_wait = 0;
                    if (data_index >= m_file_buffer.Length)
                    {
                        m_Status = 4;    //全部送信完了
                    }
                    break;
                //-------------------------------------------
                case 0x83:   //書き込み応答 0x83
                    rsp_wait = 0;
                    m_Status = 5;
                    // The state 5 progress reports then show 0.
                    data_index = 0;
                    break;
                //-------------------------------------------
                case 0xFF:   //エラー応答 0xFF
                    // State 7 ends the worker loop.
                    m_Status = 7;
                    break;
            }
        }
        /// <summary>
        /// データ送信ルーチン
        /// </summary>
        private void UpdateProc()
        {
            // Worker thread body. It returns early, without any UI reset, when the file is empty
            // or the port will not open.
            object value;
            int old_write = 0;
            int write_req_count = 0;
            int wait_size = 0;
            value = null;

            //データがなかったら処理しない
            if (m_file_buffer.Length <= 0)
            {
                MessageBox.Show("update file data is 0.", "TFT CTRL UPDATE");
                return;
            }

            try
            {
                // 115200 baud, 8 data bits, no parity, two stop bits, no handshake; the handler is
                // attached before Open so no arrival is missed.
                m_Com = new System.IO.Ports.SerialPort(m_PortNames[m_SelCom], 115200);
                m_Com.DataBits = 8;
                m_Com.Parity = System.IO.Ports.Parity.None;
                m_Com.StopBits = System.IO.Ports.StopBits.Two;
                m_Com.Handshake = System.IO.Ports.Handshake.None;
                m_Com.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(DataReceived);
                // Parser and send counters are reset for each run.
                rcv_status = 1;
                rcv_index = 0;
                data_index = 0;
                m_Rcv_buffer = new byte[0];
                rem_size = m_file_buffer.Length;
                send_count = 0;
                recv_count = 0;
                if (!m_Com.IsOpen)
                {
                    //ポートを開く
                    m_Com.Open();
                }
                // Clears bytes left over from before this run so they are not parsed as replies.
                m_Com.DiscardInBuffer();
                m_Com.DiscardOutBuffer();
            }
            catch (Exception excpt)
            {
                MessageBox.Show("COM port Open failed. [" + excpt.Message + "].", "TFT CTRL UPDATE");
                return;
            }
            m_Status = 0;
            while (m_Cancel == 0)
            {
                //MonoはDataReceivedを発生させないため、受信データをここで受信処理に渡す
                if (Type.GetType("Mono.Runtime") != null && m_Com.BytesToRead > 0)
                {
                    DataReceived(m_Com, null);
                }
                lock (m_Rcv_lock)
                {
                    if (m_Rcv_buffer != null)
                    {
                        // Received data is parsed before anything new is sent, but only when no reply
                        // is awaited; during a wait the receive handler does the parsing. Bytes that
                        // the parse leaves as they are do not hold up sending.
                        if (m_Rcv_buffer.Length > 0 && rsp_wait == 0)
                        {
                            int old_rcv_size = m_Rcv_buffer.Length;
                            RcvProc();
                            Thread.Sleep(0);
                            if (m_Rcv_buffer.Length != old_rcv_size)
                            {
                                // Skips the state switch and the timeout check for this pass, so a
                                // state change from the parsed frame is acted on first.
                                continue;
                            }
                        }
                    }
                }

                switch (m_Status)
                {
                    case 0:
                        m_Status = 1;   //モード移行コマンド発行
                        break;
                    case 1:
                        //待ち時間がなかったら
                        if (rsp_wait == 0)
                        {
                            // Sends the mode command, then waits; a 5 s timeout below clears
                            // rsp_wait, so the command repeats about every 5 s until 0x81 arrives.
                            COMSnd_Mode();
                            value = -100;   //ステータス
                            object[] obj = { value };
                            // Invoke blocks until the UI thread has run ProgressUpdate.
                            Invoke(PrgBarUpdate, obj);
                        }
                        Thread.Sleep(500);
                        break;
                    case 2:
                        //待ち時間がなかったら
                        if (rsp_wait == 0)
                        {
                            int ret;
                            // Returns the frame length sent, or -1 when nothing is left.
                            ret = COMSnd_Data();
                            if (ret > 0)
                            {
                                wait_size += ret;
                                // Frame bytes include the 9 overhead bytes; with 255-byte frames a
                                // report follows every 9th frame, since 9 * 255 = 2295 is over
                                // 2048 and 8 * 255 = 2040 is not.
                                if (wait_size > 2048)
                                {
                                    wait_size = 0;
                                    value = data_index;   //ステータス
                                    object[] obj = { value };
                                    Invoke(PrgBarUpdate, obj);
                                }
                                break;
                            }
                            //転送完了
                            m_Status = 4;
                            break;
                        }
                        // While an acknowledgement is awaited the loop spins, yielding the rest of
                        // its time slice.
                        Thread.Sleep(0);
                        break;
                    case 3:
                        Thread.Sleep(1000);
                        break;
                    case 4: //全データ送信完了 書き込み要求
                        // write_req_count makes the write request go out once per run.
                        if (write_req_count == 0 && rsp_wait == 0)
                        {
                            COMSnd_Write();
                            write_req_count++;
                        }
                        Thread.Sleep(100);
                        break;
                    case 5: //書き込み応答受信
                        // Passes alternate between a 500 ms sleep and a progress report until 0x15
                        // moves the state on.
                        if (old_write > 0)
                        {
                            old_write = 0;
                            value = data_index;   //ステータス
                            object[] obj = { value };
                            Invoke(PrgBarUpdate, obj);
                            break;
                        }
                        old_write++;
                        Thread.Sleep(500);
                        break;
                    case 6: //更新完了
                        // The loop ends after this pass; the -1000 report restores the controls.
                        m_Cancel = 1;
                        value = -1000;   //ステータス
                        object[] obj3 = { value };
                        Invoke(PrgBarUpdate, obj3);
                        break;
                    case 7:
                        // Ends the loop without a status report.
                        m_Cancel = 1;
                        break;
                    default:
                        Thread.Sleep(1000);
                        break;
                }
                
                //応答がない場合のタイムアウト処理
                if (rsp_wait != 0)
                {
                    check_time = DateTime.Now;
                    diff = check_time - send_time;
                    // Mode and data waits give up after 5 s and clear rsp_wait, so the state's
                    // send step runs again on the next pass; for data this sends the frame at the
                    // current data_index.
                    if (m_Status == 1)
                    {
                        if (diff.TotalSeconds > 5.0)
                        {
                            rsp_wait = 0;
                        }
                    }
                    else if (m_Status == 2)
                    {
                        if (diff.TotalSeconds > 5.0)
                        {
                            rsp_wait = 0;
                        }
                    }
                    else if (diff.TotalSeconds > 300.0)
                    {
                        // In other states a wait over 300 s reports -900 and shows a message from
                        // the worker thread.
                        value = -900;   //ステータス
                        object[] obj = { value };
                        Invoke(PrgBarUpdate, obj);
                        MessageBox.Show("TIMEOUT! TFT Board is NOT ALIVE. " + m_Status.ToString(), "TFT CTRL UPDATE");

                        send_time = DateTime.Now;
                        // This break leaves the while loop, so the worker goes on to close the
                        // port and end.
                        break;
                    }
                }
            }
            m_Com.Close();
            if (m_Com != null) 
            { 
                m_Com.Dispose();
            }
        }

        /// <summary>
        /// モード切り替えコマンド送信
        /// </summary>
        private void COMSnd_Mode()
        {
            // Builds 02 11 05 03 and a checksum of 2 + 0x11 + 5 + 3 = 0x1B.
            byte[] dat_buf = null;
            int ix;
            byte chk = 0;
            int size = 5;
            dat_buf = new byte[size];
            dat_buf[0] = 2;
            dat_buf[1] = 0x11; //          モード切り替え
            dat_buf[2] = (byte)(size);
            dat_buf[3] = 3;
            for (ix = 0; ix < size - 1; ix++)
            {
                chk += dat_buf[ix];
            }
            dat_buf[4] = chk;
            SndData(dat_buf);
            // send_time marks when the reply wait began; the timeout check in UpdateProc measures
            // from here.
            send_time = DateTime.Now;
            // Cleared by the 0x81 reply or by the 5 s timeout in UpdateProc.
            rsp_wait = 1;
        }
        /// <summary>
        /// データ送信コマンド {STX}{CMD}{len}{offset(4)}{Data}{ETX}{CHK}
        /// 最大246バイト単位で送信
        /// </summary>
        /// <returns>送信データ長</returns>
        private int COMSnd_Data()
        {
            // 9 bytes of overhead (STX, command, length, 4 offset bytes, ETX, checksum) plus up to
            // 246 data bytes keep the frame within the 255 a length byte can hold.
            byte[] dat_buf = null;
            int size;
            int ix;
            byte chk = 0;
            dat_buf = new byte[255];
            size = 255;

            // With 246 or more bytes left a full 255-byte frame is sent.
            if (rem_size >= 246)
            {
                size = 0xFF;
            }
            else if (rem_size > 0)
            {
                // A shorter last frame: 100 bytes left gives size 109.
                size = rem_size + 9;
                Array.Resize(ref dat_buf, size);
            }
            else
            {
                dat_buf = null;
                return -1;
            }
            dat_buf[0] = 2;
            dat_buf[1] = 0x12; //          データ送信
            dat_buf[2] = (byte)(size);
            // Big-endian offset, the same order the 0x14 notice uses.
            dat_buf[3] = (byte)((data_index & 0xFF000000) >> 24);
            dat_buf[4] = (byte)((data_index & 0x00FF0000) >> 16);
            dat_buf[5] = (byte)((data_index & 0x0000FF00) >> 8);
            dat_buf[6] = (byte)((data_index & 0x000000FF));
            Array.Copy(m_file_buffer, data_index, dat_buf, 7, size - 9);
            dat_buf[dat_buf.Length - 2] = 3;
            //チェック計算
            for (ix = 0; ix < dat_buf.Length - 1; ix++)
            {
                chk += dat_buf[ix];
            }
            dat_buf[dat_buf.Length - 1] = chk;
            SndData(dat_buf);
            send_time = DateTime.Now;
            send_count++;
            // For a 500-byte file the frames carry 246, 246 and 8 data bytes, with lengths 255,
            // 255 and 17.
            data_index += size - 9;
            rem_size -= size - 9;
            rsp_wait = 1;
            // The caller adds this to its count for progress reports.
            return size;
        }
        /// <summary>
        /// 書き込み要求
        /// </summary>
        private void COMSnd_Write()
        {
            // Builds 02 13 05 03 and a checksum of 2 + 0x13 + 5 + 3 = 0x1D.
            byte[] dat_buf = null;
            int ix;
            byte chk = 0;
            int size = 5;
            dat_buf = new byte[size];
            dat_buf[0] = 2;
            dat_buf[1] = 0x13; //          書き込み要求
            dat_buf[2] = (byte)(size);
            dat_buf[3] = 3;

            for (ix = 0; ix < size - 1; ix++)
            {
                chk += dat_buf[ix];
            }
            dat_buf[4] = chk;
            SndData(dat_buf);
            send_time = DateTime.Now;
            // The 0x83 reply clears this; outside states 1 and 2 the timeout is 300 s.
            rsp_wait = 1;
        }
        /// <summary>
        /// データ送信
        /// </summary>
        /// <param name="sndbuf">byte[]</param>
        private void SndData(byte[] sndbuf)
        {
            //データがなかったら処理しない
            if (sndbuf.Length <= 0)
            {
                return;
            }
            try
            {
                // Runs on the worker thread; a failed write shows a message and returns, and the
                // caller still marks a reply as awaited.
                m_Com.Write(sndbuf, 0, sndbuf.Length);
            }
            catch (Exception excpt)
            {
                MessageBox.Show("COM port write failed. [" + excpt.Message + "]", "TFT CTRL UPDATE");
            }
        }
    }
}
