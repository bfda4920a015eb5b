/*
 * Base view model. Fields stored through set_field raise PropertyChanged, and it carries one
 * status message with a success flag for the form to show.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telvotro_Lib
{
    public class base_vm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string message = "";

        public string Message { get { return message; } private set { set_field(ref message, value); } }

        public bool Is_Success { get; private set; }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. The event fires even when the
        /// value has not changed.
        /// </summary>
        protected void set_field<T>(ref T field, T value, [CallerMemberName] string property_name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
        }

        public void Log_Message(string message, bool success)
        {
            // Is_Success raises no event of its own, so it is set before Message: a listener woken
            // by Message then reads the new flag.
            this.Is_Success = success;
            this.Message = message;
        }
    }
}
