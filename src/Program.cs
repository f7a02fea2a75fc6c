/*
 * Starts the Windows Forms message loop on an STA thread, with a new Form1 as its main window.
 */
using System;
using System.Windows.Forms;

namespace syraNia
{
    internal static class Program
    {
        /// <summary>
        ///     アプリケーションのエントリ ポイント
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
