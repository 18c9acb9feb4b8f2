/*
 * Draws a loaded volume into an OpenGL window, either as a ray-cast image or as a slice, as chosen
 * by rayCastingEnabled. Each paint makes the context current and clears it. It then has the caster
 * (recomputing first when process is set) or the slicer render at the control size, and swaps
 * buffers. A left drag rotates the volume's view at preview quality, and any button release
 * restores normal quality and requests a recompute. The slicer, caster and volume setters must be
 * assigned before painting or mouse input, since they are used without null checks.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using OpenGL;

namespace Volume_Visualization
{
    public class VolVisGL : BaseGLControl
    {
        private SliceViewer m_slicer;
        private RayCaster m_caster;
        private int oldMouseX, oldMouseY;

        public SliceViewer slicer { set { m_slicer = value; } }
        public RayCaster caster { set { m_caster = value; } }
        public Volume volume { set { m_volume = value; } }

        #region Component Designer generated code
        private System.ComponentModel.Container components = null;

        private Volume m_volume = null;
        public bool rayCastingEnabled = false;
        /// <summary>
        /// Requests a full m_caster.process() on the next paint; set by UpdateAndPaint and drags.
        /// </summary>
        public bool process = false;

        public VolVisGL()
        {
            InitializeComponent();

            this.MouseDown += new MouseEventHandler(VolVisGL_MouseDown);
            this.MouseMove += new MouseEventHandler(VolVisGL_MouseMove);
            this.MouseUp += new MouseEventHandler(VolVisGL_MouseUp);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        #region Events

        protected override void OnPaint(PaintEventArgs e) 
        {
            // tests to see if we can actually use the opengl context (makecurrent) if not we return out
            if (DC == 0 || RC == 0)
                return;

            WGL.wglMakeCurrent(DC, RC);

            GL.glClear(GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT);
            if (rayCastingEnabled)
            {
                if (process) m_caster.process();
                m_caster.renderGL(Width, Height);
            }
            else
                m_slicer.renderSlice(Width, Height);
            WGL.wglSwapBuffers(DC);
            // Cleared after drawing, so repaints nobody requested, such as window exposure, skip
            // m_caster.process().
            process = false;
        }

        protected override void ResizeGL(object sender, System.EventArgs e)
        {
            // check if we are ready.
            if (DC == 0 || RC == 0)
                return;

            // no resize at width 0, need to check because lots of windows operate
            // weirdly with initial width 0 and resize event
            if (Width == 0 || Height == 0)
                return;
			
            // makes the opengl window the current one for ops, also relevant if there are more then 1
            // opengl window on the screen
            WGL.wglMakeCurrent(DC, RC);

            GL.glViewport(0, 0, Width, Height);
            Invalidate();
        }

        #endregion

        /// <summary>
        /// One color table goes to both renderers, so switching rayCastingEnabled keeps the same
        /// mapping.
        /// </summary>
        public void RePaint(Color[] transferFunction)
        {
            m_slicer.TransferFunction = transferFunction;
            m_caster.transferFunc = transferFunction;
            UpdateAndPaint();
        }

        /// <summary>
        /// Drawing waits for the OnPaint that Invalidate triggers.
        /// </summary>
        public void UpdateAndPaint()
        {
            process = true;
            m_caster.setNormalRendering();
            Invalidate();
        }

        private void VolVisGL_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Delta from the last recorded point: moving from (100,50) to (103,50) gives
                // rotateView(3, 0). The point is then updated so each move rotates only by its own
                // step.
                m_volume.rotateView(e.X - oldMouseX, e.Y - oldMouseY);
                oldMouseX = e.X;
                oldMouseY = e.Y;
                process = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Records the drag start so the first move's delta is not taken from a stale point.
        /// </summary>
        private void VolVisGL_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_caster.setPreviewRendering(); //lower quality, higher speed rendering
                oldMouseX = e.X;
                oldMouseY = e.Y;
            }
        }

        private void VolVisGL_MouseUp(object sender, MouseEventArgs e)
        {
            // Runs for any button, not only the left one.
            UpdateAndPaint(); //normal rendering
        }
    }
}
