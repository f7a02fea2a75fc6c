/*
 * Runs a chosen executable with up to two arguments in the background, shows its standard output
 * and error in a log box, and sends lines typed by the user to its standard input. Any text change
 * in the executable or argument combo boxes rebuilds the command line. The run button starts a
 * BackgroundWorker whose DoWork starts the process, attaches async read events and then polls
 * every 100 ms, draining a concurrent queue that the input button fills. Output events arrive on
 * other threads; the static handlers reach the form through the static that_ptr, and DispMsg__
 * passes the text to the UI thread. When the worker ends, RunWorkerCompleted resets the buttons
 * and saves the used paths to the combo history.
 */
#region

using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using scConnect;

#endregion

namespace syraNia
{
    public partial class Form1 : Form
    {
        #region コントロール

        /// <summary>
        /// Controls created, placed and wired to their handlers by InitializeComponent.
        /// </summary>
        private GroupBox groupBox_Exe_Arg;
        private ComboBox comboBox_arg_1;
        private Button button_arg_1;
        private ComboBox comboBox_arg_0;
        private Button button_arg_0;
        private Button button_exe_file;
        private ComboBox comboBox_exe_file;
        private GroupBox groupBox_STDIN;
        private Button button_stdin;
        private ComboBox comboBox_stdin;
        private GroupBox groupBox_STDOUT;
        private TextBox textBox_STDOUT;
        private Button button_clear;
        private Button button_SaveLog;
        private GroupBox groupBox_cmdline;
        private TextBox textBox_cmdline;
        private Button button_exe_cmdline;
        private BackgroundWorker backgroundWorker_exe;

        #endregion

        #region 変数

        /// <summary>
        /// Static because the output handlers are static and need an instance to call. It is set in
        /// DoWork and in button_stdin_Click before any output or input can flow.
        /// </summary>
        private static Form1 that_ptr;                  // staticからFormのポインタ参照用

        /// <summary>
        /// Both values are rebuilt by comboBox_something_TextChanged and read by DoWork when the
        /// process starts, so edits made directly in textBox_cmdline do not change what runs.
        /// </summary>
        private string str_filename__;                  // プロセス ファイル名格納用
        private string str_argument__;                  // プロセス 引数格納用

        // コリジョン対応
        private int flag_busy_out__;                    // 標準出力busyフラグ
        /// <summary>
        /// Each flag is set to 1 just before its DispMsg__ call and reset to 0 after it.
        /// </summary>
        private int flag_busy_err__;                    // 標準エラー出力busyフラグ
        private int flag_busy_in__;                     // 標準入力busyフラグ

        /// <summary>
        /// Non-null only while DoWork owns the process. The UI thread reads it to decide whether
        /// the run button can kill the process.
        /// </summary>
        private Process proc__;                         // プロセスのインスタンス格納用

        /// <summary>
        /// Producer is the UI thread (button_stdin_Click) and consumer is the worker thread
        /// (DispMsg_in__), hence the concurrent queue.
        /// </summary>
        private ConcurrentQueue<string> que_input__;    // プロセスの入力用キュー

        #endregion

        #region コンストラクタ

        /// <summary>
        /// If InitializeComponent throws, the partly built form is disposed before the exception is
        /// rethrown, so no half-made window handle is left behind.
        /// </summary>
        public Form1()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        #endregion
        
        /// <summary>
        /// The components container is disposed only on an explicit Dispose (disposing true), not
        /// from the finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }


        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// Designer layout. The executable and both argument combo boxes share one set of drag,
        /// Enter-key and TextChanged handlers; the stdin combo box has its own Enter handler and no
        /// TextChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.groupBox_Exe_Arg = new System.Windows.Forms.GroupBox();
            this.comboBox_arg_1 = new System.Windows.Forms.ComboBox();
            this.button_arg_1 = new System.Windows.Forms.Button();
            this.comboBox_arg_0 = new System.Windows.Forms.ComboBox();
            this.button_arg_0 = new System.Windows.Forms.Button();
            this.button_exe_file = new System.Windows.Forms.Button();
            this.comboBox_exe_file = new System.Windows.Forms.ComboBox();
            this.groupBox_STDIN = new System.Windows.Forms.GroupBox();
            this.button_stdin = new System.Windows.Forms.Button();
            this.comboBox_stdin = new System.Windows.Forms.ComboBox();
            this.groupBox_STDOUT = new System.Windows.Forms.GroupBox();
            this.button_clear = new System.Windows.Forms.Button();
            this.button_SaveLog = new System.Windows.Forms.Button();
            this.textBox_STDOUT = new System.Windows.Forms.TextBox();
            this.groupBox_cmdline = new System.Windows.Forms.GroupBox();
            this.textBox_cmdline = new System.Windows.Forms.TextBox();
            this.button_exe_cmdline = new System.Windows.Forms.Button();
            this.backgroundWorker_exe = new System.ComponentModel.BackgroundWorker();
            this.groupBox_Exe_Arg.SuspendLayout();
            this.groupBox_STDIN.SuspendLayout();
            this.groupBox_STDOUT.SuspendLayout();
            this.groupBox_cmdline.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBox_Exe_Arg
            //
            this.groupBox_Exe_Arg.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_Exe_Arg.Controls.Add(this.comboBox_arg_1);
            this.groupBox_Exe_Arg.Controls.Add(this.button_arg_1);
            this.groupBox_Exe_Arg.Controls.Add(this.comboBox_arg_0);
            this.groupBox_Exe_Arg.Controls.Add(this.button_arg_0);
            this.groupBox_Exe_Arg.Controls.Add(this.button_exe_file);
            this.groupBox_Exe_Arg.Controls.Add(this.comboBox_exe_file);
            this.groupBox_Exe_Arg.Location = new System.Drawing.Point(13, 13);
            this.groupBox_Exe_Arg.Margin = new Padding(4);
            this.groupBox_Exe_Arg.Name = "groupBox_Exe_Arg";
            this.groupBox_Exe_Arg.Padding = new Padding(4);
            this.groupBox_Exe_Arg.Size = new Size(598, 144);
            this.groupBox_Exe_Arg.TabIndex = 0;
            this.groupBox_Exe_Arg.TabStop = false;
            this.groupBox_Exe_Arg.Text = "実行ファイル, 引数";
            //
            // comboBox_arg_1
            //
            this.comboBox_arg_1.AllowDrop = true;
            this.comboBox_arg_1.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_arg_1.FormattingEnabled = true;
            this.comboBox_arg_1.Location = new System.Drawing.Point(7, 106);
            this.comboBox_arg_1.Name = "comboBox_arg_1";
            this.comboBox_arg_1.Size = new Size(479, 24);
            this.comboBox_arg_1.TabIndex = 4;
            this.comboBox_arg_1.DragDrop += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragDrop);
            this.comboBox_arg_1.DragEnter += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragEnter);
            this.comboBox_arg_1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox_something_KeyDown);
            this.comboBox_arg_1.TextChanged += new System.EventHandler(this.comboBox_something_TextChanged);
            //
            // button_arg_1
            //
            this.button_arg_1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_arg_1.Location = new System.Drawing.Point(493, 101);
            this.button_arg_1.Name = "button_arg_1";
            this.button_arg_1.Size = new Size(97, 32);
            this.button_arg_1.TabIndex = 5;
            this.button_arg_1.Text = "引数 1";
            this.button_arg_1.UseVisualStyleBackColor = true;
            this.button_arg_1.Click += new System.EventHandler(this.button_something_Click);
            //
            // comboBox_arg_0
            //
            this.comboBox_arg_0.AllowDrop = true;
            this.comboBox_arg_0.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_arg_0.FormattingEnabled = true;
            this.comboBox_arg_0.Location = new System.Drawing.Point(7, 68);
            this.comboBox_arg_0.Name = "comboBox_arg_0";
            this.comboBox_arg_0.Size = new Size(479, 24);
            this.comboBox_arg_0.TabIndex = 2;
            this.comboBox_arg_0.DragDrop += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragDrop);
            this.comboBox_arg_0.DragEnter += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragEnter);
            this.comboBox_arg_0.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox_something_KeyDown);
            this.comboBox_arg_0.TextChanged += new System.EventHandler(this.comboBox_something_TextChanged);
            //
            // button_arg_0
            //
            this.button_arg_0.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_arg_0.Location = new System.Drawing.Point(493, 63);
            this.button_arg_0.Name = "button_arg_0";
            this.button_arg_0.Size = new Size(98, 32);
            this.button_arg_0.TabIndex = 3;
            this.button_arg_0.Text = "引数 0";
            this.button_arg_0.UseVisualStyleBackColor = true;
            this.button_arg_0.Click += new System.EventHandler(this.button_something_Click);
            //
            // button_exe_file
            //
            this.button_exe_file.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_exe_file.Location = new System.Drawing.Point(493, 25);
            this.button_exe_file.Name = "button_exe_file";
            this.button_exe_file.Size = new Size(97, 32);
            this.button_exe_file.TabIndex = 1;
            this.button_exe_file.Text = "実行ファイル";
            this.button_exe_file.UseVisualStyleBackColor = true;
            this.button_exe_file.Click += new System.EventHandler(this.button_something_Click);
            //
            // comboBox_exe_file
            //
            this.comboBox_exe_file.AllowDrop = true;
            this.comboBox_exe_file.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_exe_file.FormattingEnabled = true;
            this.comboBox_exe_file.Location = new System.Drawing.Point(7, 30);
            this.comboBox_exe_file.Name = "comboBox_exe_file";
            this.comboBox_exe_file.Size = new Size(480, 24);
            this.comboBox_exe_file.TabIndex = 0;
            this.comboBox_exe_file.DragDrop += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragDrop);
            this.comboBox_exe_file.DragEnter += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragEnter);
            this.comboBox_exe_file.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox_something_KeyDown);
            this.comboBox_exe_file.TextChanged += new System.EventHandler(this.comboBox_something_TextChanged);
            //
            // groupBox_STDIN
            //
            this.groupBox_STDIN.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_STDIN.Controls.Add(this.button_stdin);
            this.groupBox_STDIN.Controls.Add(this.comboBox_stdin);
            this.groupBox_STDIN.Location = new System.Drawing.Point(13, 342);
            this.groupBox_STDIN.Margin = new Padding(4);
            this.groupBox_STDIN.Name = "groupBox_STDIN";
            this.groupBox_STDIN.Padding = new Padding(4);
            this.groupBox_STDIN.Size = new Size(598, 68);
            this.groupBox_STDIN.TabIndex = 3;
            this.groupBox_STDIN.TabStop = false;
            this.groupBox_STDIN.Text = "標準入力(STDIN)";
            //
            // button_stdin
            //
            this.button_stdin.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_stdin.Location = new System.Drawing.Point(493, 25);
            this.button_stdin.Name = "button_stdin";
            this.button_stdin.Size = new Size(97, 32);
            this.button_stdin.TabIndex = 1;
            this.button_stdin.Text = "入力";
            this.button_stdin.UseVisualStyleBackColor = true;
            this.button_stdin.Click += new System.EventHandler(this.button_stdin_Click);
            //
            // comboBox_stdin
            //
            this.comboBox_stdin.AllowDrop = true;
            this.comboBox_stdin.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_stdin.FormattingEnabled = true;
            this.comboBox_stdin.Location = new System.Drawing.Point(7, 30);
            this.comboBox_stdin.Name = "comboBox_stdin";
            this.comboBox_stdin.Size = new Size(480, 24);
            this.comboBox_stdin.TabIndex = 0;
            this.comboBox_stdin.DragDrop += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragDrop);
            this.comboBox_stdin.DragEnter += new System.Windows.Forms.DragEventHandler(this.comboBox_something_DragEnter);
            this.comboBox_stdin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.comboBox_stdin_KeyDown);
            //
            // groupBox_STDOUT
            //
            this.groupBox_STDOUT.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_STDOUT.Controls.Add(this.button_clear);
            this.groupBox_STDOUT.Controls.Add(this.button_SaveLog);
            this.groupBox_STDOUT.Controls.Add(this.textBox_STDOUT);
            this.groupBox_STDOUT.Location = new System.Drawing.Point(13, 417);
            this.groupBox_STDOUT.Name = "groupBox_STDOUT";
            this.groupBox_STDOUT.Size = new Size(598, 176);
            this.groupBox_STDOUT.TabIndex = 4;
            this.groupBox_STDOUT.TabStop = false;
            this.groupBox_STDOUT.Text = "出力(STDOUT, STDERR)";
            //
            // button_clear
            //
            this.button_clear.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_clear.Location = new System.Drawing.Point(493, 92);
            this.button_clear.Name = "button_clear";
            this.button_clear.Size = new Size(96, 32);
            this.button_clear.TabIndex = 2;
            this.button_clear.Text = "ログ消去";
            this.button_clear.UseVisualStyleBackColor = true;
            this.button_clear.Click += new System.EventHandler(this.button_clear_Click);
            //
            // button_SaveLog
            //
            this.button_SaveLog.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_SaveLog.Location = new System.Drawing.Point(493, 22);
            this.button_SaveLog.Name = "button_SaveLog";
            this.button_SaveLog.Size = new Size(96, 64);
            this.button_SaveLog.TabIndex = 1;
            this.button_SaveLog.Text = "ログ保存";
            this.button_SaveLog.UseVisualStyleBackColor = true;
            this.button_SaveLog.Click += new System.EventHandler(this.button_SaveLog_Click);
            //
            // textBox_STDOUT
            //
            this.textBox_STDOUT.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_STDOUT.Location = new System.Drawing.Point(7, 23);
            this.textBox_STDOUT.Multiline = true;
            this.textBox_STDOUT.Name = "textBox_STDOUT";
            this.textBox_STDOUT.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_STDOUT.Size = new Size(480, 147);
            this.textBox_STDOUT.TabIndex = 0;
            this.textBox_STDOUT.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_STDOUT_KeyDown);
            //
            // groupBox_cmdline
            //
            this.groupBox_cmdline.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_cmdline.Controls.Add(this.textBox_cmdline);
            this.groupBox_cmdline.Location = new System.Drawing.Point(13, 165);
            this.groupBox_cmdline.Margin = new Padding(4);
            this.groupBox_cmdline.Name = "groupBox_cmdline";
            this.groupBox_cmdline.Padding = new Padding(4);
            this.groupBox_cmdline.Size = new Size(598, 108);
            this.groupBox_cmdline.TabIndex = 1;
            this.groupBox_cmdline.TabStop = false;
            this.groupBox_cmdline.Text = "コマンドライン";
            //
            // textBox_cmdline
            //
            this.textBox_cmdline.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_cmdline.Location = new System.Drawing.Point(8, 30);
            this.textBox_cmdline.Multiline = true;
            this.textBox_cmdline.Name = "textBox_cmdline";
            this.textBox_cmdline.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_cmdline.Size = new Size(479, 64);
            this.textBox_cmdline.TabIndex = 0;
            //
            // button_exe_cmdline
            //
            this.button_exe_cmdline.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.button_exe_cmdline.Font = new Font("MS UI Gothic", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (128)));
            this.button_exe_cmdline.Location = new System.Drawing.Point(13, 280);
            this.button_exe_cmdline.Name = "button_exe_cmdline";
            this.button_exe_cmdline.Size = new Size(598, 55);
            this.button_exe_cmdline.TabIndex = 2;
            this.button_exe_cmdline.Text = "実行";
            this.button_exe_cmdline.UseVisualStyleBackColor = true;
            this.button_exe_cmdline.Click += new System.EventHandler(this.button_exe_cmdline_Click);
            //
            // backgroundWorker_exe
            //
            this.backgroundWorker_exe.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_exe_DoWork);
            this.backgroundWorker_exe.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_exe_RunWorkerCompleted);
            //
            // Form1
            //
            this.AutoScaleDimensions = new SizeF(9F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(624, 602);
            this.Controls.Add(this.groupBox_cmdline);
            this.Controls.Add(this.button_exe_cmdline);
            this.Controls.Add(this.groupBox_STDOUT);
            this.Controls.Add(this.groupBox_STDIN);
            this.Controls.Add(this.groupBox_Exe_Arg);
            this.Font = new Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (128)));
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "Form1";
            this.Text = "Get Standard Out";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox_Exe_Arg.ResumeLayout(false);
            this.groupBox_STDIN.ResumeLayout(false);
            this.groupBox_STDOUT.ResumeLayout(false);
            this.groupBox_STDOUT.PerformLayout();
            this.groupBox_cmdline.ResumeLayout(false);
            this.groupBox_cmdline.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
        
        #region イベント処理, メソッド

        /// <summary>
        ///     プロセス実行中の標準出力用のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void sttc_OutputDataReceived__(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream and empty lines are skipped. The line break
            // removed by the line reader is put back as CRLF for the multiline text box.
            if (e.Data != null && e.Data != "")
            {
                that_ptr.DispMsg_out__(e.Data + "\r\n");
            }
        }


        /// <summary>
        ///     プロセス実行中の標準エラー出力用のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void sttc_ErrorDataReceived__(object sender, DataReceivedEventArgs e)
        {
            // Same filtering as for standard output, so error lines appear in the same log with
            // nothing to tell them apart.
            if (e.Data != null && e.Data != "")
            {
                that_ptr.DispMsg_err__(e.Data + "\r\n");
            }
        }


        /// <summary>
        ///     標準出力のログ出力
        /// </summary>
        /// <param name="str"></param>
        private void DispMsg_out__(string str)
        {
            // Runs on the thread that raised the output event. DispMsg__ blocks until the UI
            // thread has shown the text, and only then is the flag cleared.
            flag_busy_out__ = 1;
            DispMsg__(str);
            flag_busy_out__ = 0;
        }


        /// <summary>
        ///     標準エラー出力のログ出力
        /// </summary>
        /// <param name="str"></param>
        private void DispMsg_err__(string str)
        {
            flag_busy_err__ = 1;
            DispMsg__(str);
            flag_busy_err__ = 0;
        }


        /// <summary>
        ///     ファイル ダイアログ引数Boxの呼出し
        /// </summary>
        /// <returns></returns>
        private string OpenFileDialog__(ComboBox comboBox)
        {
            // Whatever is chosen is written into the given combo box's Text. For the executable
            // and argument boxes, this raises TextChanged and rebuilds the command line; callers
            // ignore the return value.
            var dialog = default(OpenFileDialog);
            var str_result = default(string);
            var str_msg = default(string);
            var result = default(DialogResult);


            try
            {
                dialog = new OpenFileDialog();

                dialog.FileName = "";
                dialog.Filter = "ALL(*.*)|*.*";

                result = dialog.ShowDialog();

                // Cancelling the dialog leaves the combo box text unchanged.
                if (result == DialogResult.OK)
                {
                    comboBox.Text = dialog.FileName;
                }
            }
            catch (Exception error)
            {
                // On failure, the message is shown with the error icon and null is returned.
                str_msg = error.Message + "(" + ".\\From1.cpp" + "," + 92 + ")";
                MessageBox.Show(str_msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);
                return null;
            }

            return str_result;
        }

        /// <summary>
        ///     標準出力ログ出力デリゲート 呼出し
        /// </summary>
        /// <param name="str"></param>
        private void DispMsg__(string str)
        {
            IAsyncResult res;

            var dlgt = default(myDelegate_Disp);


            // Text is posted only when called off the UI thread, which is the case for the output
            // handlers and for DispMsg_in__ on the worker. EndInvoke then blocks the caller until
            // the UI thread has run the delegate, so lines show in arrival order.
            if (InvokeRequired)
            {
                // The delegate gets the log text box and the string as its two arguments.
                dlgt = new DLGT_DISP().DispMsg;

                res = BeginInvoke(dlgt, textBox_STDOUT, str);


                EndInvoke(res);
            }
        }


        /// <summary>
        ///     コンボ ボックスへの追加
        /// </summary>
        private void AddComboBoxItems__()
        {
            // Only these three boxes keep history here; stdin history is kept by
            // AddComboBoxItems_STDIN__.
            ComboBox[] list =
            {
                comboBox_exe_file, comboBox_arg_0,
                comboBox_arg_1
            };

            int j;
            string _str;


            foreach (var f in list)
            {
                _str = f.Text;

                // An empty text is never added. Matching is exact and case-sensitive: with Text
                // "a.exe" and items {"a.exe"}, the flag becomes 1 and nothing is added, but
                // "A.exe" would be added as a new item.
                if (_str != "")
                {
                    var flag = 0;

                    for (j = 0; j < f.Items.Count; j++)
                    {
                        if (_str == f.Items[j].ToString())
                        {
                            flag = 1;
                        }
                    }

                    if (flag == 0)
                    {
                        f.Items.Add(_str);
                    }
                }
            }
        }


        /// <summary>
        /// Stores the text just sent to stdin as a history entry, using the same exact-match rule
        /// as AddComboBoxItems__. It is called after each send.
        /// </summary>
        private void AddComboBoxItems_STDIN__()
        {
            ComboBox o = null;
            int i;

            string _str = null;


            o = comboBox_stdin;
            _str = o.Text;

            if (_str != "")
            {
                var Item_flag = 0;

                for (i = 0; i < o.Items.Count; i++)
                {
                    if (_str == o.Items[i].ToString())
                    {
                        Item_flag = 1;
                    }
                }

                if (Item_flag == 0)
                {
                    o.Items.Add(_str);
                }
            }
        }


        /// <summary>
        ///     デリゲートのバックグラウンドのメイン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker_exe_DoWork(object sender, DoWorkEventArgs e)
        {
            var strStreamWriter = default(StreamWriter);

            try
            {
                // Set before the process starts so the static output handlers already have a form
                // to call.
                that_ptr = this;
                proc__ = new Process();

                //指定したプロセス用に実行ファイルのあるフォルダをセット
                proc__.StartInfo.WorkingDirectory = Path.GetDirectoryName(str_filename__);

                // 実行ファイル名設定
                proc__.StartInfo.FileName = str_filename__;
                // 引数
                proc__.StartInfo.Arguments = str_argument__;

                // 出力先リダイレクト
                proc__.StartInfo.RedirectStandardOutput = true;
                // Redirecting any stream needs UseShellExecute to be false, which is set below.
                proc__.StartInfo.RedirectStandardError = true;
                proc__.StartInfo.RedirectStandardInput = true;

                // コンソール・ウィンドウを開かない
                proc__.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc__.StartInfo.CreateNoWindow = true;
                // Handlers must be attached before BeginOutputReadLine and BeginErrorReadLine, and
                // those two calls are only valid after Start.
                proc__.StartInfo.UseShellExecute = false;

                // 出力受信時のイベントハンドラ登録
                proc__.OutputDataReceived += sttc_OutputDataReceived__;
                proc__.ErrorDataReceived += sttc_ErrorDataReceived__;

                //プロセス開始
                proc__.Start();

                //プロセス出力を行った時のイベントの登録
                proc__.BeginOutputReadLine();
                proc__.BeginErrorReadLine();

                // 標準入力
                strStreamWriter = proc__.StandardInput;

                bool Is_exit;

                // 標準入力取り込みループ
                do
                {
                    // WaitForExit(100) returns true once the process has ended, including after a
                    // Kill from the run button. The queue is drained once more after that, because
                    // the body of a do-while runs before the test.
                    Is_exit = proc__.WaitForExit(100);

                    // Queued input is written at most about 100 ms after it is enqueued, because
                    // the loop only checks the queue between waits.
                    DispMsg_in__(strStreamWriter);
                } while (!Is_exit);

                // 非同期の出力を読み終えるまで待つ
                proc__.WaitForExit();

                // Closing the writer ends the process's stdin; Close on the Process frees its
                // handle.
                strStreamWriter.Close();
                proc__.Close();
            }
            catch (Exception error)
            {
                // The message box is shown from the worker thread. The writer is closed only if it
                // was reached before the failure.
                MessageBox.Show(error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);

                strStreamWriter?.Close();
            }

            // Cleared on both paths, so the run button stops trying to kill the process, and the
            // next click after completion starts a new run.
            proc__ = null;
        }


        /// <summary>
        ///     キューの入力をプロセスの標準入力へ書込み, ログ出力
        /// </summary>
        /// <param name="strStreamWriter"></param>
        private void DispMsg_in__(StreamWriter strStreamWriter)
        {
            // Called only from DoWork, the single consumer, so a positive Count means TryDequeue
            // succeeds.
            var str = default(string);

            flag_busy_in__ = 1;

            while (que_input__.Count > 0)
            {
                que_input__.TryDequeue(out str);

                // WriteLine adds the line terminator the child needs to read a full line. The same
                // text is echoed into the log with CRLF, so inputs appear in the log with the
                // output.
                strStreamWriter.WriteLine(str);

                DispMsg__(str + "\r\n");
            }

            flag_busy_in__ = 0;
        }
        /// <summary>
        /// Raised on the UI thread after DoWork returns, whether the process exited, was killed or
        /// failed to start. It puts the buttons back into the idle state.
        /// </summary>
        private void backgroundWorker_exe_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            button_stdin.Enabled = false;

            button_exe_cmdline.Text = "実行";

            button_exe_cmdline.ForeColor = Color.Black;

            AddComboBoxItems__();
        }


        /// <summary>
        ///     フォーム ロード
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Load(object sender, EventArgs e)
        {
            // ボタンenable制御
            button_stdin.Enabled = false;

            // コリジョン対応フラグ初期化
            flag_busy_out__ = 0;
            // All busy flags start at 0; each is only ever set to 1 around a single display or
            // write step.
            flag_busy_err__ = 0;
            flag_busy_in__ = 0;

            // The queue is created here, so the stdin button stays disabled until a run enables
            // it.
            proc__ = null;

            // プロセスの入力用キュー
            que_input__ = new ConcurrentQueue<string>();
        }


        /// <summary>
        ///     ファイル ダイアログ呼出し
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_something_Click(object sender, EventArgs e)
        {
            // Maps each browse button to its own combo box; any other sender does nothing.
            if (sender.Equals(button_exe_file))
            {
                OpenFileDialog__(comboBox_exe_file);
            }
            else if (sender.Equals(button_arg_0))
            {
                OpenFileDialog__(comboBox_arg_0);
            }
            else if (sender.Equals(button_arg_1))
            {
                OpenFileDialog__(comboBox_arg_1);
            }
        }


        /// <summary>
        ///     コンボ ボックス上でドラッグ アンド ドロップ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_something_DragDrop(object sender, DragEventArgs e)
        {
            // Only the first dropped path is used; any further files in the same drop are ignored.
            var files = default(string[]);

            // ファイルがドロップされた
            // つかむ
            files = (string[]) e.Data.GetData(DataFormats.FileDrop, false);

            // 文字列を入れる
            if (sender.Equals(comboBox_exe_file))
            {
                comboBox_exe_file.Text = files[0];
            }
            else if (sender.Equals(comboBox_arg_0))
            {
                comboBox_arg_0.Text = files[0];
            }
            else if (sender.Equals(comboBox_arg_1))
            {
                comboBox_arg_1.Text = files[0];
            }
            else if (sender.Equals(comboBox_stdin))
            {
                comboBox_stdin.Text = files[0];
            }
        }


        /// <summary>
        ///     コンボ ボックスへのドラッグ開始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_something_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops are accepted. For other data the effect is None, and DragDrop is not
            // raised.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }


        /// <summary>
        ///     ログ テキスト ボックス keydown event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBox_STDOUT_KeyDown(object sender, KeyEventArgs e)
        {
            // The Control test uses a mask, so Ctrl+Shift+A also selects all.
            if ((e.Modifiers & Keys.Control) == Keys.Control && e.KeyCode == Keys.A)
            {
                textBox_STDOUT.SelectAll();
            }
        }


        /// <summary>
        ///     コマンドラインTextChanged発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBox_something_TextChanged(object sender, EventArgs e)
        {
            // Example: exe "C:\t\a.exe", arg0 "x", arg1 "y" gives arguments "x y" and the command
            // line "C:\t\a.exe x y". With arg0 empty and arg1 "y", the arguments become " y". No
            // quotes are added around either part.
            str_filename__ = comboBox_exe_file.Text;
            str_argument__ = comboBox_arg_0.Text;
            if (comboBox_arg_1.Text != "")
            {
                str_argument__ += " " + comboBox_arg_1.Text;
            }

            textBox_cmdline.Text = str_filename__ + " " + str_argument__;
        }


        /// <summary>
        ///     入力 ファイルからの実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_exe_cmdline_Click(object sender, EventArgs e)
        {
            // Acts as a toggle. When the worker is idle it starts a run. When the worker is busy
            // and a process exists, it kills that process. When the worker is busy but proc__ is
            // still null or already cleared, the click does nothing.
            if (comboBox_exe_file.Text != "")
            {
                if (!backgroundWorker_exe.IsBusy)
                {
                    button_stdin.Enabled = true;

                    button_exe_cmdline.Text = "中止";
                    button_exe_cmdline.ForeColor = Color.Red;

                    backgroundWorker_exe.RunWorkerAsync();
                }
                else if (proc__ != null)
                {
                    try
                    {
                        // Killing makes the WaitForExit(100) poll in DoWork return true, so the
                        // worker ends and RunWorkerCompleted fires.
                        proc__.Kill();
                    }
                    catch (Exception error) when (error is InvalidOperationException || error is Win32Exception)
                    {
                        // 起動前か終了済みのプロセス
                        return;
                    }

                    // The idle state is set here right away, and again by RunWorkerCompleted.
                    button_stdin.Enabled = false;

                    button_exe_cmdline.Text = "実行";
                    button_exe_cmdline.ForeColor = Color.Black;
                }
            }
            else
            {
                // The pink colour stays visible only while the modal message box is open, because
                // the colour is reset as soon as Show returns.
                comboBox_exe_file.BackColor = Color.Pink;
                MessageBox.Show("\"Exe File\" is Empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);

                comboBox_exe_file.BackColor = Color.White;
            }
        }


        /// <summary>
        ///     ログ削除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_clear_Click(object sender, EventArgs e)
        {
            // Clears only the log display; the process and the input queue are untouched.
            textBox_STDOUT.Clear();
        }


        /// <summary>
        ///     ログ保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_SaveLog_Click(object sender, EventArgs e)
        {
            var dialog = default(SaveFileDialog);

            try
            {
                dialog = new SaveFileDialog();

                dialog.FileName = "";
                dialog.Filter = "ALL(*.*)|*.*";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Writes the log text exactly as shown, replacing any existing file of that
                    // name.
                    File.WriteAllText(dialog.FileName, textBox_STDOUT.Text);
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand,
                    MessageBoxDefaultButton.Button1);
            }
        }


        private void button_stdin_Click(object sender, EventArgs e)
        {
            // The Enabled check matters because comboBox_stdin_KeyDown calls this method directly,
            // which would otherwise bypass a disabled button. Empty text is never queued.
            if (comboBox_stdin.Text != "" && button_stdin.Enabled == true)
            {
                // Set again here so the static handlers have a form reference even if input is
                // sent before output arrives.
                that_ptr = this;

                // The worker writes this line on its next poll, then it is added to the stdin
                // history.
                que_input__.Enqueue(comboBox_stdin.Text);

                AddComboBoxItems_STDIN__();
            }
        }        

        /// <summary>
        /// Enter in the executable or argument boxes acts like the run button, so pressing Enter
        /// during a run kills the process.
        /// </summary>
        private void comboBox_something_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                button_stdin.Focus();
                button_exe_cmdline_Click(sender, e);
            }
        }


        /// <summary>
        /// Enter in the stdin box sends its text, subject to the same enabled check as the button.
        /// </summary>
        private void comboBox_stdin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                button_stdin_Click(sender, e);
            }
        }

        #endregion
        #region 変数

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private Container components = null;

        #endregion
    }
}
