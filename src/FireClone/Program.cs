using System;
using System.Windows.Forms;

namespace FireClone
{
    /// <summary>
    /// Starts the program with its main dialog.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FireCloneDlg());
        }
    }
}
