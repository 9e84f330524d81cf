using System;
using System.Windows.Forms;
using Tobii.Cx.Common;

namespace Tobii.Cx.HWConfigurationTool.Utils
{
    /// <summary>
    /// A hidden top-level window, created by the constructor on the calling thread, so it also
    /// receives messages broadcast to every top-level window. Message is raised, on that thread,
    /// with each message before the default handling.
    /// </summary>
    public sealed class MessageWindow : NativeWindow, IDisposable
    {
        public event EventHandler<ParameterizedEventArgs<System.Windows.Forms.Message>> Message;

        public MessageWindow()
        {
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            EventHelper.Fire(Message, this, new ParameterizedEventArgs<System.Windows.Forms.Message>(m));
            base.WndProc(ref m);
        }

        public void Dispose()
        {
            DestroyHandle();
        }
    }
}
