/*
 * Holds a grid of 16-bit samples read from a raw file, a central-difference gradient for each
 * sample, and a view rotation with its inverse. readFile checks the header against the file
 * length, fills the data slice by slice, then derives the gradients. Both passes drive the
 * ProgressBar, which must be set beforehand. Nearest and trilinear lookups take continuous
 * coordinates without bounds checks, while intersect clips a ray to the box spanned by sample
 * positions 0 to dim-1. rotateView turns mouse movement into an accumulated rotation.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace Volume_Visualization
{
	public class Volume
	{
		private int m_xDim;
        private int m_yDim;
        private int m_zDim;
        /// <summary>
        /// Length of the vector (xDim, yDim, zDim): 3x4x12 gives 13.
        /// </summary>
        private float m_diagonal;
        private ushort[,,] m_data;
        private Vector3[,,] m_gradients;
        /// <summary>
        /// Largest gradient length found by calculateGradients, the base for
        /// scaleGradientMagnitude.
        /// </summary>
        private float m_maxGradientMagnitude;
        private float m_scaleGradientMagnitude = 1.0f;
        private Matrix4 m_viewMatrix;
        /// <summary>
        /// Kept as the inverse of m_viewMatrix; rotateView recomputes it after every rotation.
        /// </summary>
        private Matrix4 m_invViewMatrix;

        protected ProgressBar m_progress;

        public Int32 xDimension
        {
            get { return m_xDim; }
        }

        public Int32 yDimension
        {
            get { return m_yDim; }
        }

        public Int32 zDimension
        {
            get { return m_zDim; }
        }

        public float diagonal
        {
            get { return m_diagonal; }
        }

        public ushort[,,] data
        {
            get { return m_data; }
        }

        public Vector3[,,] gradient
        {
            get { return m_gradients; }
        }

        public float maxGradientMagnitude
        {
            get { return m_maxGradientMagnitude; }
        }

        public float scaleGradientMagnitude
        {
            get { return m_scaleGradientMagnitude; }
            set
            {
                // Stores a reciprocal, not the value given: a maximum of 200 and a value of 0.5
                // store 1/(200*0.5) = 0.01. Zero or a negative value resets it to 1.
                if (value > 0) m_scaleGradientMagnitude = 1.0f / (m_maxGradientMagnitude * value);
                else m_scaleGradientMagnitude = 1.0f;
            }
        }

        public Matrix4 viewMatrix
        {
            get { return m_viewMatrix; }
        }

        public Matrix4 invViewMatrix
        {
            get { return m_invViewMatrix; }
        }

        public ProgressBar progressBar
        {
            set { m_progress = value; }
        }

		public Volume()
		{
			m_data = null;
            m_gradients = null;
            m_xDim = 0;
            m_yDim = 0;
            m_zDim = 0;

            // Both start as identity, so the view is unrotated until the first rotateView.
            m_viewMatrix = new Matrix4();
            m_viewMatrix.setIdentity();
            m_invViewMatrix = new Matrix4();
            m_invViewMatrix.setIdentity();
		}

        public bool readFile(string filename)
        {
            FileStream inputFile = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            BinaryReader inputReader = new System.IO.BinaryReader(inputFile);
            int byteCount = (int)inputFile.Length;

            if (byteCount < 6)
            {
                inputReader.Close();
                return false;
            }

            // BinaryReader reads little-endian, so the header is three little-endian 16-bit sizes
            // in x, y, z order, and each sample after it is read the same way.
            int xDim = inputReader.ReadUInt16();
            int yDim = inputReader.ReadUInt16();
            int zDim = inputReader.ReadUInt16();
            // Six header bytes plus two bytes per sample; for 2x3x4 that is (24 + 3) * 2 = 54
            // bytes. Any other file length rejects the file and leaves the volume as it was.
            if (byteCount != ((xDim * yDim * zDim + 3) << 1))
            {
                inputReader.Close();
                return false;
            }
            // Dimensions are committed only after the length check passes.
            m_xDim = xDim;
            m_yDim = yDim;
            m_zDim = zDim;
            m_diagonal = (new Vector3(m_xDim, m_yDim, m_zDim)).length();

            // Progress advances once per z slice: a Maximum of 100 with 40 slices adds 2.5 each
            // time, shown truncated as 2, 5, 7 and so on. It is reset to 0 after the load.
            float stepSize = (float)m_progress.Maximum / m_zDim;
            float progress = 0;

            // Indexed [z, y, x] with x innermost, matching file order in which x varies fastest;
            // every lookup uses this order.
            m_data = new ushort[m_zDim, m_yDim, m_xDim];
            for (int k = 0; k < m_zDim; k++)
            {
                for (int j = 0; j < m_yDim; j++)
                    for (int i = 0; i < m_xDim; i++)
                        m_data[k, j, i] = inputReader.ReadUInt16();

                progress += stepSize;
                m_progress.Value = (int)progress;
            }
            m_progress.Value = 0;

            inputReader.Close();
            inputFile.Close();

            // Gradients read neighbors across the whole array, so they are computed only once it
            // is full.
            calculateGradients();

            return true;
        }

        /// <summary>
        /// Adding 0.5 and truncating rounds non-negative coordinates to the nearest sample: 2.6
        /// becomes 3 and 2.4 becomes 2. Each rounded index must lie in 0..dim-1.
        /// </summary>
        public ushort getValueNearest(Vector3 coord)
        {
            int x = (int)(coord.x + 0.5);
            int y = (int)(coord.y + 0.5);
            int z = (int)(coord.z + 0.5);
            return m_data[z, y, x];
        }

        public Vector3 getGradientNearest(Vector3 coord)
        {
            int x = (int)(coord.x + 0.5);
            int y = (int)(coord.y + 0.5);
            int z = (int)(coord.z + 0.5);
            return m_gradients[z, y, x];
        }

        /// <summary>
        /// Blends the eight surrounding samples, first along x, then y, then z. With coord.x =
        /// 2.25, samples 2 and 3 are weighted 0.75 and 0.25. It reads index+1 on each axis, so each
        /// coordinate must be at least 0 and below dim-1. The blend is truncated to ushort.
        /// </summary>
        public ushort getValueTrilinear(Vector3 coord)
        {
            int X = (int)coord.x;
            int Y = (int)coord.y;
            int Z = (int)coord.z;
            int x = X + 1;
            int y = Y + 1;
            int z = Z + 1;
            float deltaX = coord.x - X;
            float deltaY = coord.y - Y;
            float deltaZ = coord.z - Z;
            float zeroDeltaX = 1.0f - deltaX;

            float XYZ = m_data[Z, Y, X] * zeroDeltaX + m_data[Z, Y, x] * deltaX;
            float xYZ = m_data[Z, y, X] * zeroDeltaX + m_data[Z, y, x] * deltaX;
            float XyZ = m_data[z, Y, X] * zeroDeltaX + m_data[z, Y, x] * deltaX;
            float xyZ = m_data[z, y, X] * zeroDeltaX + m_data[z, y, x] * deltaX;

            float X_z = XYZ * (1 - deltaY) + xYZ * deltaY;
            float x_z = XyZ * (1 - deltaY) + xyZ * deltaY;

            return (ushort)(X_z * (1 - deltaZ) + x_z * deltaZ);
        }

        /// <summary>
        /// Uses the same weights as getValueTrilinear on gradient vectors; the result is not
        /// normalized.
        /// </summary>
        public Vector3 getGradientTrilinear(Vector3 coord)
        {
            int X = (int)coord.x;
            int Y = (int)coord.y;
            int Z = (int)coord.z;
            int x = X + 1;
            int y = Y + 1;
            int z = Z + 1;
            float deltaX = coord.x - X;
            float deltaY = coord.y - Y;
            float deltaZ = coord.z - Z;
            float zeroDeltaX = 1.0f - deltaX;

            Vector3 XYZ = m_gradients[Z, Y, X] * zeroDeltaX + m_gradients[Z, Y, x] * deltaX;
            Vector3 xYZ = m_gradients[Z, y, X] * zeroDeltaX + m_gradients[Z, y, x] * deltaX;
            Vector3 XyZ = m_gradients[z, Y, X] * zeroDeltaX + m_gradients[z, Y, x] * deltaX;
            Vector3 xyZ = m_gradients[z, y, X] * zeroDeltaX + m_gradients[z, y, x] * deltaX;

            Vector3 X_z = XYZ * (1 - deltaY) + xYZ * deltaY;
            Vector3 x_z = XyZ * (1 - deltaY) + xyZ * deltaY;

            return X_z * (1 - deltaZ) + x_z * deltaZ;
        }

        public void rotateView(int deltaX, int deltaY)
        {
            // The axis lies in the xy plane perpendicular to the drag, so a horizontal drag turns
            // about y and a vertical one about x.
            Vector3 axis = new Vector3(-deltaY, deltaX, 0);
            float angle = axis.normLength() * (float)Math.PI / 180.0f; //1 degree per pixel

            m_viewMatrix.rotateDotLeft(new Matrix4(m_viewMatrix), angle, axis.x, axis.y, axis.z);
            m_invViewMatrix = m_viewMatrix.inverse();
        }

        /// <summary>
        /// Central differences halved per axis, so neighbors 10 and 30 along x give 10. At a border
        /// the out-of-range index is clamped to the sample itself, giving a one-sided difference
        /// that is still halved, and a dimension of 1 gives 0 on that axis.
        /// </summary>
        private void calculateGradients()
        {
            m_gradients = new Vector3[m_zDim, m_yDim, m_xDim];
            m_maxGradientMagnitude = 0;

            float stepSize = (float)m_progress.Maximum / m_zDim;
            float progress = 0;

            for (int k = 0; k < m_zDim; k++)
            {
                int kLow = k - 1;
                int kHigh = k + 1;
                if (kLow < 0) kLow = 0;
                if (kHigh >= m_zDim) kHigh = m_zDim - 1;

                for (int j = 0; j < m_yDim; j++)
                {
                    int jLow = j - 1;
                    int jHigh = j + 1;
                    if (jLow < 0) jLow = 0;
                    if (jHigh >= m_yDim) jHigh = m_yDim - 1;

                    for (int i = 0; i < m_xDim; i++)
                    {
                        int iLow = i - 1;
                        int iHigh = i + 1;
                        if (iLow < 0) iLow = 0;
                        if (iHigh >= m_xDim) iHigh = m_xDim - 1;

                        Vector3 gradient = new Vector3(
                            0.5f * (m_data[k, j, iHigh] - m_data[k, j, iLow]),
                            0.5f * (m_data[k, jHigh, i] - m_data[k, jLow, i]),
                            0.5f * (m_data[kHigh, j, i] - m_data[kLow, j, i]));

                        float gMag = gradient.length();
                        if (gMag > m_maxGradientMagnitude)
                            m_maxGradientMagnitude = gMag;
                        m_gradients[k, j, i] = gradient;
                    }
                }

                progress += stepSize;
                m_progress.Value = (int)progress;
            }
            m_progress.Value = 0;
        }

        /// <summary>
        /// Slab test against the box from 0 to dim-1 on each axis. Every axis with a nonzero
        /// direction gives the ray parameters at its two planes, and the interval keeps the largest
        /// entry and the smallest exit. With orig.x = -10, dir.x = 1 and xDim = 101, this gives
        /// entry 10 and exit 110. nearDist is negative when the origin is inside the box.
        /// </summary>
        public bool intersect(Vector3 orig, Vector3 dir, out float nearDist, out float farDist)
        {
            nearDist = float.MinValue;
            farDist = float.MaxValue;
            float near, far;

            if (dir.x != 0)
            {
                near = (0.0f - orig.x) / dir.x;
                far = ((m_xDim - 1) - orig.x) / dir.x;
                nearDist = Math.Max(nearDist, Math.Min(near, far));
                farDist = Math.Min(farDist, Math.Max(near, far));
            }
            else if (orig.x < 0 || orig.x >= m_xDim - 1)
            {
                // A zero direction component makes the ray parallel to the slab, so it misses
                // unless the origin lies within it. Here the upper bound excludes dim-1 itself.
                return false;
            }
            if (dir.y != 0)
            {
                near = (0.0f - orig.y) / dir.y;
                far = ((m_yDim - 1) - orig.y) / dir.y;
                nearDist = Math.Max(nearDist, Math.Min(near, far));
                farDist = Math.Min(farDist, Math.Max(near, far));
                // The x axis needs no such check, since one axis alone always gives entry no
                // greater than exit.
                if (nearDist > farDist) return false;
            }
            else if (orig.y < 0 || orig.y >= m_yDim - 1)
            {
                return false;
            }
            if (dir.z != 0)
            {
                near = (0.0f - orig.z) / dir.z;
                far = ((m_zDim - 1) - orig.z) / dir.z;
                nearDist = Math.Max(nearDist, Math.Min(near, far));
                farDist = Math.Min(farDist, Math.Max(near, far));
                if (nearDist > farDist) return false;
            }
            else if (orig.z < 0 || orig.z >= m_zDim - 1)
            {
                return false;
            }

            return true;
        }
    }
}
