/*
 * Lets the user pick one file with the standard open dialog. On dismissal it returns false and
 * path is empty.
 */
using System.Windows.Forms;

namespace Telvotro_Lib
{
    public static class IO_Handler
    {
        public static bool try_select_a_file(out string path)
        {
            path = "";
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                path = dialog.FileName;
                return true;
            }
        }
    }
}
