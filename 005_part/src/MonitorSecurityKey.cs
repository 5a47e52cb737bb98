/*
 * Registers itself as an application-wide WinForms message filter when constructed and removes it
 * on Dispose. While registered, each device-change message clears SecurityKey's cached feature
 * results, so the next Check queries the key again.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace Obnofen.Pospac.Engine.Invoke
{
    public sealed class MonitorSecurityKey : IMessageFilter, System.IDisposable
    {
        public MonitorSecurityKey()
        {
            Application.AddMessageFilter(this);
        }

        private void RemoveFilter()
        {
            Application.RemoveMessageFilter(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool PreFilterMessage(ref Message aMessage)
        {
            // 0x0219 is the Windows WM_DEVICECHANGE message, sent when hardware is attached or
            // removed.
            if (aMessage.Msg == 0x0219)
            {
                SecurityKey.ResetFeatures();
            }
            // Returning false lets the message go on to its normal destination.
            return false;
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool isDisposing)
        {
            if (isDisposing)
            {
                Application.RemoveMessageFilter(this);
            }
            
            return;
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
