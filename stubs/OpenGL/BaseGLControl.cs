// Stand-in for the OpenGL renderer's control: it draws nothing. DC and RC become non-zero once
// the control has its handle, so the project's rendering code runs on every paint.
using System;
using System.Windows.Forms;

namespace OpenGL
{
    public class BaseGLControl : UserControl
    {
        public uint DC;
        public uint RC;

        public BaseGLControl()
        {
            Resize += new EventHandler(ResizeGL);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            DC = 1;
            RC = 1;
            base.OnHandleCreated(e);
        }

        protected virtual void ResizeGL(object sender, EventArgs e)
        {
        }
    }
}
