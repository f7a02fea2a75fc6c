/*
 * Tests a shown Form1 through its named controls: building the command line, running a child
 * process, showing its output, stopping it, sending standard input, saving the log, file pickers,
 * and drag and drop. xUnit builds a fresh instance for each test, so every test gets its own form,
 * and Dispose closes it afterwards. Open must come first in each test. Background work is waited
 * out with Pump, which keeps processing messages until a condition holds. Modal dialogs are
 * handled by WhileDialog, whose timer ticks inside the dialog's own message loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Mono の Windows Forms は複数スレッドのフォームに耐えないので, テストは並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace syraNia.Tests
{
    public class Form1Tests : IDisposable
    {
        private readonly Form1 form;

        public Form1Tests()
        {
            form = new Form1();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        // 本物のプログラムと同じく, フォームのスレッドにメッセージ ループの同期コンテキストを置いて開く
        private void Open()
        {
            // Set before Show, so code that captures the current context posts back to this
            // thread's queue, which DoEvents and Pump then drain.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            form.Show();
            // Handles the messages queued by showing the form before the test touches any control.
            Application.DoEvents();
        }

        private T Get<T>(string name) where T : Control
        {
            // Find with true also searches nested containers; Single throws if the name is missing
            // or repeated, and the cast throws if the control is of another type.
            return (T) form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Polls every 10 ms while processing messages, for at most milliseconds (10 s by default).
        /// The final check calls done again, so a condition met on the last pass still passes;
        /// otherwise the test fails instead of hanging.
        /// </summary>
        private static void Pump(Func<bool> done, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(done(), "timed out");
        }

        // Windows Forms がイベントを起こすときと同じく, コントロールの On<Event> を呼ぶ
        private static void Raise(Control control, string name, EventArgs e)
        {
            // The method is looked up on Control by name, such as OnKeyDown or OnDragEnter, and
            // Invoke dispatches virtually, so overrides and the attached handlers both run.
            typeof(Control).GetMethod("On" + name, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { e });
        }

        // ShowDialog の間, Form1 でない開いたフォームを見つけたら act に渡す
        private void WhileDialog(Action<Form> act, Action show)
        {
            // show blocks inside ShowDialog's modal loop, so nothing after it can reach the
            // dialog; a Forms timer still ticks on this thread inside that loop.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The first visible open form other than the main one is taken to be the dialog.
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
                if (dialog != null)
                {
                    // Stopped before act, so a slow act gets no second tick that would act on the
                    // same dialog again.
                    timer.Stop();
                    act(dialog);
                }
            };
            timer.Start();
            show();
            timer.Dispose();
        }

        private void ChooseFile(Form dialog, string path)
        {
            // The file-name field is taken to be the first editable (DropDown) ComboBox anywhere
            // in the dialog's tree; AcceptButton confirms the choice.
            var name = All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            name.Text = path;
            dialog.AcceptButton.PerformClick();
        }

        private static IEnumerable<Control> All(Control control)
        {
            // Depth first, with each control followed by all of its descendants.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private void Fill(string exe, string arg0, string arg1)
        {
            Get<ComboBox>("comboBox_exe_file").Text = exe;
            Get<ComboBox>("comboBox_arg_0").Text = arg0;
            Get<ComboBox>("comboBox_arg_1").Text = arg1;
        }

        private void Run(string exe, string arg0, string arg1)
        {
            Fill(exe, arg0, arg1);
            Get<Button>("button_exe_cmdline").PerformClick();
        }

        private bool Ended(string exe)
        {
            // The run tests treat the executable appearing in this box's history as the sign that
            // a run has ended.
            return Get<ComboBox>("comboBox_exe_file").Items.Contains(exe);
        }

        [Fact]
        public void CommandLineJoinsExecutableAndArguments()
        {
            Open();
            Fill("/bin/echo", "a", "");
            // An empty second argument adds no trailing space.
            Assert.Equal("/bin/echo a", Get<TextBox>("textBox_cmdline").Text);

            Get<ComboBox>("comboBox_arg_1").Text = "b c";
            // The argument goes in as typed, without added quotes, so "b c" yields two more words.
            Assert.Equal("/bin/echo a b c", Get<TextBox>("textBox_cmdline").Text);
        }

        [Fact]
        public void ClearEmptiesTheLog()
        {
            Open();
            var log = Get<TextBox>("textBox_STDOUT");
            log.Text = "line\r\n";
            Get<Button>("button_clear").PerformClick();
            Assert.Equal("", log.Text);
        }

        [Fact]
        public void CtrlASelectsTheWholeLog()
        {
            Open();
            var log = Get<TextBox>("textBox_STDOUT");
            log.Text = "one\r\ntwo";
            log.Select(0, 0);
            // The selection was emptied first, so equality holds only if the handler selects the
            // whole text.
            Raise(log, "KeyDown", new KeyEventArgs(Keys.Control | Keys.A));
            Assert.Equal(log.Text, log.SelectedText);
        }

        [Fact]
        public void RunShowsStandardOutputAndErrorAndKeepsHistory()
        {
            Open();
            var button = Get<Button>("button_exe_cmdline");
            // The script is wrapped in quotes so it stays one argument in the joined command line.
            Run("/bin/sh", "-c", "\"echo out; echo err >&2\"");
            // While the process runs, the button becomes a red 中止 (stop) button.
            Assert.Equal("中止", button.Text);
            Assert.Equal(Color.Red, button.ForeColor);

            Pump(() => Ended("/bin/sh"));
            var log = Get<TextBox>("textBox_STDOUT").Text;
            // Both streams go into the same log, each line ending in CRLF.
            Assert.Contains("out\r\n", log);
            Assert.Contains("err\r\n", log);
            Assert.Equal("実行", button.Text);
            Assert.Equal(Color.Black, button.ForeColor);
            Assert.Contains("-c", Get<ComboBox>("comboBox_arg_0").Items.Cast<string>());
            // History keeps each argument exactly as typed, quotes included.
            Assert.Contains("\"echo out; echo err >&2\"", Get<ComboBox>("comboBox_arg_1").Items.Cast<string>());
        }

        [Fact]
        public void StopKillsTheRunningProgram()
        {
            Open();
            // exec replaces the shell with cat, which waits on standard input, so the process runs
            // until it is killed.
            Run("/bin/sh", "-c", "\"echo started; exec cat\"");
            // Seeing started in the log confirms that the process is up and its output is flowing.
            Pump(() => Get<TextBox>("textBox_STDOUT").Text.Contains("started"));

            var button = Get<Button>("button_exe_cmdline");
            button.PerformClick();
            // The button reverts at once, without waiting for the process to exit.
            Assert.Equal("実行", button.Text);

            // 止めたプロセスの後始末が終わる前に, もう一度押す
            Thread.Sleep(500);
            button.PerformClick();
            Pump(() => Ended("/bin/sh"));
            Assert.Equal("実行", button.Text);
        }

        [Fact]
        public void RunWithoutExecutableWarnsAndRunsNothing()
        {
            Open();
            var exe = Get<ComboBox>("comboBox_exe_file");
            var caption = default(string);
            var color = default(Color);
            // Read inside the callback while the message box is still open, capturing its caption
            // and the executable box's colour during the warning.
            WhileDialog(box =>
            {
                caption = box.Text;
                color = exe.BackColor;
                box.Close();
            }, () => Get<Button>("button_exe_cmdline").PerformClick());

            Assert.Equal("Error", caption);
            Assert.Equal(Color.Pink, color);
            Assert.Equal("実行", Get<Button>("button_exe_cmdline").Text);
            // No process started, so the input button stays disabled.
            Assert.False(Get<Button>("button_stdin").Enabled);
        }

        [Fact]
        public void InputLinesReachTheProgramsStandardInput()
        {
            Open();
            var stdin = Get<ComboBox>("comboBox_stdin");
            Fill("/bin/sh", "-c", "\"read a; read b; echo got $a and $b\"");
            // Return in the last argument box starts the run, as the run button does.
            Raise(Get<ComboBox>("comboBox_arg_1"), "KeyDown", new KeyEventArgs(Keys.Return));

            stdin.Text = "first";
            // A line is sent once by the button and once by Return, in that order, to match read a
            // and read b.
            Get<Button>("button_stdin").PerformClick();
            stdin.Text = "second";
            Raise(stdin, "KeyDown", new KeyEventArgs(Keys.Return));

            Pump(() => Ended("/bin/sh"));
            var log = Get<TextBox>("textBox_STDOUT").Text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            // Each sent line also shows up in the log, next to the program's reply.
            Assert.Contains("first", log);
            Assert.Contains("second", log);
            Assert.Contains("got first and second", log);
            // Sent lines are kept in the input history in the order they were sent.
            Assert.Equal(new[] { "first", "second" }, stdin.Items.Cast<string>());
        }

        [Fact]
        public void SaveLogWritesTheLogToTheChosenFile()
        {
            Open();
            var path = Path.GetTempFileName();
            // Deleting leaves a unique path with no file at it, so reading the file afterwards
            // shows that the save created it.
            File.Delete(path);
            Get<TextBox>("textBox_STDOUT").Text = "out\r\nerr\r\n";
            WhileDialog(dialog => ChooseFile(dialog, path), () => Get<Button>("button_SaveLog").PerformClick());
            // The file holds the log text exactly, with CRLF kept and nothing added.
            Assert.Equal("out\r\nerr\r\n", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void FileButtonsPutTheChosenPathIntoTheirBox()
        {
            Open();
            var path = Path.GetTempFileName();
            foreach (var name in new[] { "exe_file", "arg_0", "arg_1" })
            {
                // Each button opens a file dialog and puts the chosen path into the combo box with
                // the same suffix.
                WhileDialog(dialog => ChooseFile(dialog, path), () => Get<Button>("button_" + name).PerformClick());
                Assert.Equal(path, Get<ComboBox>("comboBox_" + name).Text);
            }
            Assert.Equal(path + " " + path + " " + path, Get<TextBox>("textBox_cmdline").Text);
            File.Delete(path);
        }

        [Fact]
        public void DroppedFileLandsInTheBox()
        {
            Open();
            foreach (var name in new[] { "exe_file", "arg_0", "arg_1", "stdin" })
            {
                var box = Get<ComboBox>("comboBox_" + name);
                var path = "/tmp/" + name;
                var files = new DataObject(DataFormats.FileDrop, new[] { path });
                // The args start with Effect None; the DragEnter handler has to set All for a file
                // drop to be accepted.
                var enter = new DragEventArgs(files, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
                Raise(box, "DragEnter", enter);
                Assert.Equal(DragDropEffects.All, enter.Effect);
                // The dropped path replaces the box's text.
                Raise(box, "DragDrop", new DragEventArgs(files, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
                Assert.Equal(path, box.Text);
            }

            // Plain text data is refused, so Effect stays None.
            var text = new DragEventArgs(new DataObject(DataFormats.Text, "x"), 0, 0, 0, DragDropEffects.All, DragDropEffects.All);
            Raise(Get<ComboBox>("comboBox_stdin"), "DragEnter", text);
            Assert.Equal(DragDropEffects.None, text.Effect);
        }
    }
}
