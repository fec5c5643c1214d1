/*
 * Starts the WinForms app on an STA thread, runs MainForm's message loop until it closes, then
 * logs End to the console.
 */
using System;
using System.Windows.Forms;

namespace DraviZa_for_Video
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            Log("End");
        }

        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
