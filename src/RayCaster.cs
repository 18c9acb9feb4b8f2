using System;
using System.Drawing;
using System.Windows.Forms;

namespace Volume_Visualization
{
    /// <summary>
    /// Base of the ray casters. process casts one ray per pixel of a square image plane into
    /// imgData, m_dimension RGB pixels a row; renderGL draws that image.
    /// </summary>
    public abstract class RayCaster
    {
        protected Volume m_vol;
        protected int m_dimension;
        protected byte[] imgData;
        protected Color[] m_transf;
        protected ProgressBar m_progress;
        /// <summary>
        /// Distance between two samples along a ray, in voxels.
        /// </summary>
        protected float m_stepSize = 0.5f;
        protected bool m_preview = false;
        protected bool m_useTrilinear = false;
        protected bool m_useSpecular = false;
        protected bool m_useTransferFunction = false;

        public Color[] transferFunc
        {
            set { m_transf = value; }
        }

        public ProgressBar progressBar
        {
            set { m_progress = value; }
        }

        public bool useTrilinear
        {
            set { m_useTrilinear = value; }
        }

        public bool useSpecular
        {
            set { m_useSpecular = value; }
        }

        public bool useTransferFunction
        {
            set { m_useTransferFunction = value; }
        }

        public RayCaster(Volume vol, int dimension)
        {
            m_vol = vol;
            m_dimension = dimension;
            imgData = new byte[dimension * dimension * 3];
        }

        protected abstract void renderNearest(Vector3 startPos, Vector3 xStep, Vector3 yStep);

        protected abstract void renderTrilinear(Vector3 startPos, Vector3 xStep, Vector3 yStep);

        public void setPreviewRendering()
        {
            m_preview = true;
        }

        public void setNormalRendering()
        {
            m_preview = false;
        }

        /// <summary>
        /// Renders the volume as seen through its current view. The image plane is a square one
        /// diagonal wide, so the volume fits at any rotation, and lies half a diagonal in front of
        /// the volume's centre; its rays run along xStep x yStep, view +z.
        /// </summary>
        public void process()
        {
            float half = m_vol.diagonal / 2;
            float step = m_vol.diagonal / m_dimension;
            Matrix4 inv = m_vol.invViewMatrix;
            Vector3 center = new Vector3((m_vol.xDimension - 1) / 2.0f, (m_vol.yDimension - 1) / 2.0f, (m_vol.zDimension - 1) / 2.0f);
            Vector3 startPos = center + inv * new Vector3(-half, -half, -half);
            Vector3 xStep = inv * new Vector3(step, 0, 0);
            Vector3 yStep = inv * new Vector3(0, step, 0);

            if (m_useTrilinear) renderTrilinear(startPos, xStep, yStep);
            else renderNearest(startPos, xStep, yStep);
        }

        /// <summary>
        /// Draws the image as a textured quad fitted to the window, as SliceViewer draws a slice.
        /// </summary>
        public void renderGL(int width, int height)
        {
            SliceViewer.renderTexture(imgData, m_dimension, width, height, (float) Math.Min(width, height) / m_dimension);
        }
    }
}
