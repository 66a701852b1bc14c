/*
 * Runs the TFTUpdMain form on an STA thread, pumping its message loop until it closes.
 */
using System;
using System.Windows.Forms;

namespace TFT_UPDATE
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new TFTUpdMain());
        }
    }
}
