using System;
using OpenGL;
using System.Drawing;
using System.Drawing.Imaging;

namespace Volume_Visualization
{
    /// <summary>
    /// Copies one axis-aligned cross-section of a Volume into an RGB buffer and draws it as a
    /// single textured quad in the current OpenGL context.
    /// </summary>
    public class SliceViewer
    {
        public enum SliceType {SLICE_XY = 0, SLICE_XZ, SLICE_YZ};

        private SliceType sliceType;
        private Volume volume;
        private byte[] sliceData;
        private byte[] sliceDataColor;
        private int width, height, depth, index;

        /// <summary>
        /// The TransferFunction for a SliceViewer. This will only be used if TransferFunctionEnabled is true.
        /// </summary>
        public Color[] TransferFunction;
        /// <summary>
        /// Returns and sets the relative position of the slice which will be rendered the next time renderSlice is called.
        /// </summary>
        public int slicePercent
        {
            set
            {
                // The value is in tenths of a percent, so it ranges over 0..1000. With depth 200,
                // a value of 500 gives index 100, and 1000 gives the last slice, 199.
                index = Math.Min(value * depth / 1000, depth - 1);
            }
        }
        /// <summary>
        /// If true, the TransferFunction of the SliceViewer will be used(slow). Otherwise, the volume data will be rendered as grey values.
        /// </summary>
        public bool TransferFunctionEnabled = false;

        /// <summary>
        /// Creates a new SliceViewer instance which renders slices through the specified volume.
        /// </summary>
        /// <param name="vol">The volume containing the data for rendering.</param>
        public SliceViewer(Volume vol)
        {
            sliceData = null;
            volume = vol;
            this.changeSliceType(SliceType.SLICE_XY);
        }
        /// <summary>
        /// Changes the orientation of the slices which will be rendered the next time renderSlice is called.
        /// </summary>
        /// <param name="type">The new slice type. This will also alter the relative position of the rendered slice.
        /// You will have to make sure that calls to slicePercent are made <i>after</i> calling ChangeSliceType.</param>
        /// <returns>Returns false if the requested slice position lies outside of the volume, true otherwise.
        /// The function can fail if the TransferFunction has the wrong dimension.</returns>
        public bool changeSliceType(SliceType type)
        {
            // width and height are the in-plane extents and depth is the axis the slice moves
            // along. Both buffers are resized to match, so any earlier index may now lie past the
            // new depth.
            this.sliceType = type;
            switch (type)
            {
                case SliceType.SLICE_XY:
                    this.width = volume.xDimension;
                    this.height = volume.yDimension;
                    this.depth = volume.zDimension;
                    break;
                case SliceType.SLICE_XZ:
                    this.width = volume.xDimension;
                    this.height = volume.zDimension;
                    this.depth = volume.yDimension;
                    break;
                case SliceType.SLICE_YZ:
                    this.width = volume.yDimension;
                    this.height = volume.zDimension;
                    this.depth = volume.xDimension;
                    break;
            }
            // Three bytes per pixel hold RGB. The grey path writes the same value into all three.
            sliceData = new byte[width * height];
            sliceDataColor = new byte[width * height * 3];
            return true;
        }
        /// <summary>
        /// Renders the next slice in the specified area. Placed into the top left corner of the currently active OpenGL context.
        /// </summary>
        /// <param name="winWidth">Width of the rendered image in screen pixels.</param>
        /// <param name="winHeight">Height of the rendered image in screen pixels.</param>
        /// <returns>False, if the requested slice position was outside of the volume (e.g. because of an invalid TransferFunction), true otherwise.</returns>
        public bool renderSlice(int winWidth, int winHeight)
        {
            // An index outside the range would fault on volume.data, so rendering is refused
            // instead.
            if (index < 0 || index >= this.depth)
            {
                return false;
            }

            int p = 0;
            switch (sliceType)
            {
                case SliceType.SLICE_XY:
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // volume.data is indexed [z, y, x]. Each value is used directly as an
                            // index into TransferFunction, so that array must have at least as
                            // many entries as the largest data value.
                            if (TransferFunctionEnabled)
                            {
                                // Colour is premultiplied by alpha so that transparency shows as
                                // darkening. For example, R 200 with A 128 gives 200 * 0.502,
                                // which is 100.
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[index, y, x]].R * (this.TransferFunction[volume.data[index, y, x]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[index, y, x]].G * (this.TransferFunction[volume.data[index, y, x]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[index, y, x]].B * (this.TransferFunction[volume.data[index, y, x]].A / 255.0f));
                            }
                            else
                            {
                                // The shift by 4 maps 12-bit values (0..4095) onto 0..255. For
                                // example, 4095 >> 4 is 255.
                                sliceDataColor[p++] = (byte) (volume.data[index, y, x] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[index, y, x] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[index, y, x] >> 4);
                            }
                        }
                    }
                    break;
                case SliceType.SLICE_XZ:
                    for (int z = 0; z < height; z++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            if (TransferFunctionEnabled)
                            {
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, index, x]].R * (this.TransferFunction[volume.data[z, index, x]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, index, x]].G * (this.TransferFunction[volume.data[z, index, x]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, index, x]].B * (this.TransferFunction[volume.data[z, index, x]].A / 255.0f));
                            }
                            else
                            {
                                sliceDataColor[p++] = (byte) (volume.data[z, index, x] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[z, index, x] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[z, index, x] >> 4);
                            }
                        }
                    }
                    break;
                case SliceType.SLICE_YZ:
                    for (int z = 0; z < height; z++)
                    {
                        for (int y = 0; y < width; y++)
                        {
                            if (TransferFunctionEnabled)
                            {
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, y, index]].R * (this.TransferFunction[volume.data[z, y, index]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, y, index]].G * (this.TransferFunction[volume.data[z, y, index]].A / 255.0f));
                                sliceDataColor[p++] = (byte) (this.TransferFunction[volume.data[z, y, index]].B * (this.TransferFunction[volume.data[z, y, index]].A / 255.0f));
                            }
                            else
                            {
                                sliceDataColor[p++] = (byte) (volume.data[z, y, index] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[z, y, index] >> 4);
                                sliceDataColor[p++] = (byte) (volume.data[z, y, index] >> 4);
                            }
                        }
                    }
                    break;
            }

            float x_ratio = (float) winWidth / width;
            float y_ratio = (float) winHeight / height;
            // The smaller ratio fits the whole slice inside the window without distorting its
            // aspect.
            float ratio = Math.Min(x_ratio, y_ratio);

            //Scale to 2^n x 2^n for filtering
            int max = Math.Max(width, height);
            int texDim = 0;
            // Finds the smallest power of two strictly larger than the larger slice side. For
            // example, max 300 gives 512, and max 256 gives 512 as well.
            for (int i = 0; i <= 11; i++)
            {
                texDim = (int) Math.Pow(2, i);
                if (texDim > max) break;
            }
            // If max is more than 2048, the loop ends at 2048, which cannot hold the slice.
            if (texDim < max)
            {
                System.Windows.Forms.MessageBox.Show("Volume too big for filtered rendering");
                return false;
            }
            byte[] scaled = new byte[texDim * texDim * 3];

            // Centres the slice inside the square texture, with black padding around it. For
            // example, width 300 in texDim 512 gives xOff 106.
            int xOff = (texDim - width) / 2;
            int yOff = (texDim - height) / 2;
            int c = 0;
            // Clears the padding rows above the slice.
            for (int i = 0; i < texDim * yOff * 3; i++)
            {
                scaled[i] = 0;
            }
            for (int j = yOff; j < (yOff + height); j++)
            {
                for (int i = 0; i < xOff; i++)
                {
                    for (int a = 0; a < 3; a++)
                    {
                        scaled[j * texDim * 3 + i * 3 + a] = 0;
                    }
                }
                // c walks sliceDataColor linearly, so rows are copied in the same order they were
                // filled above.
                for (int i = xOff; i < (xOff + width) && c < (width * height * 3); i++)
                {
                    for (int a = 0; a < 3 && c < (width * height * 3); c++, a++)
                    {
                        scaled[j * texDim * 3 + i * 3 + a] = sliceDataColor[c];
                    }
                }
                for (int i = (xOff + width); i < texDim; i++)
                {
                    for (int a = 0; a < 3; a++)
                    {
                        scaled[j * texDim * 3 + i * 3 + a] = 0;
                    }
                }
            }
            // Clears the padding rows below the slice.
            for (int i = (yOff + height) * texDim * 3; i < texDim * texDim * 3; i++)
            {
                scaled[i] = 0;
            }

            renderTexture(scaled, texDim, winWidth, winHeight, ratio);

            return true;
        }

        /// <summary>
        /// Draws a square RGB texture, texDim texels a side, centred in the current OpenGL
        /// context at ratio screen pixels a texel.
        /// </summary>
        public static void renderTexture(byte[] scaled, int texDim, int winWidth, int winHeight, float ratio)
        {
            GL.glMatrixMode(GL.GL_PROJECTION);
            GL.glLoadIdentity();
            // The ortho volume is the window size divided by the fit ratio. One texel is then
            // ratio screen pixels wide, and the whole slice fits the window.
            ratio = 1.0f / ratio;
            GL.glOrtho(-winWidth / 2 * ratio, winWidth / 2 * ratio, -winHeight / 2 * ratio, winHeight / 2 * ratio, -1, 1);

            GL.glMatrixMode(GL.GL_MODELVIEW);
            GL.glLoadIdentity();

            // Uses the default texture object, which is re-uploaded on every call.
            GL.glBindTexture(GL.GL_TEXTURE_2D, 0);
            // RGB rows are 3 * texDim bytes long and need not be 4-byte aligned, so tight packing
            // is required.
            GL.glPixelStorei(GL.GL_UNPACK_ALIGNMENT, 1);
            GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MAG_FILTER, GL.GL_LINEAR);
            GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, GL.GL_LINEAR);
            // REPLACE shows the texel colour unchanged, with no lighting or vertex colour applied.
            GL.glTexEnvf(GL.GL_TEXTURE_ENV, GL.GL_TEXTURE_ENV_MODE, GL.GL_REPLACE);
            GL.glTexImage2D(GL.GL_TEXTURE_2D, 0, (int) GL.GL_RGB, texDim, texDim, 0, GL.GL_RGB, GL.GL_UNSIGNED_BYTE, scaled);
            GL.glEnable(GL.GL_TEXTURE_2D);

            // The quad spans texDim units centred on the origin, so the slice itself appears at
            // its scaled size with the padding around it.
            int halfTexDim = texDim / 2;

            GL.glBegin(GL.GL_QUADS);
            GL.glTexCoord2f(0.0f, 1.0f);
            GL.glVertex2f(-halfTexDim, halfTexDim);

            GL.glTexCoord2f(0.0f, 0.0f);
            GL.glVertex2f(-halfTexDim, -halfTexDim);

            GL.glTexCoord2f(1.0f, 0.0f);
            GL.glVertex2f(halfTexDim, -halfTexDim);

            GL.glTexCoord2f(1.0f, 1.0f);
            GL.glVertex2f(halfTexDim, halfTexDim);
            GL.glEnd();

            GL.glFlush();
        }
    }
}
