/*
 * Shows the text in a modal message box, not on a console.
 */
using System.Windows.Forms;

namespace Telvotro_Lib
{
    public static class User_Handler
    {
        public static void WriteLine(string text)
        {
            MessageBox.Show(text);
        }
    }
}
