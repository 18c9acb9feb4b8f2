/*
 * Renders a square image by casting one parallel ray per pixel through the volume and keeping the
 * largest sample found along each ray (a maximum-intensity projection). Both render methods walk
 * the same m_dimension × m_dimension grid from startPos. They step by xStep along a row and by
 * yStep between rows, write three bytes per pixel into imgData, and advance m_progress once per
 * row unless m_preview is set. They differ only in how a sample is read from m_vol: the nearest
 * voxel or a trilinear blend.
 */
using System.Drawing;

namespace Volume_Visualization
{
    /// <summary>
    /// RayCaster that uses the Maximum-Intensity-Projection technique
    /// </summary>
    public class MIPRayCaster : RayCaster
    {
        public MIPRayCaster(Volume vol, int dimension)
            : base(vol, dimension)
        {
        }

        protected override void renderNearest(Vector3 startPos, Vector3 xStep, Vector3 yStep)
        {
            // The ray direction is perpendicular to the plane spanned by xStep and yStep.
            // Normalizing and then scaling makes each march step exactly m_stepSize long, and the
            // loop below counts t1 and t2 in such steps.
            Vector3 viewDir = xStep.cross(yStep);
            viewDir.normalize();
            viewDir.scale(m_stepSize);

            int pos = 0;

            Vector3 rayStartPos = startPos;
            // Kept as a float so fractions add up: with Maximum 100 and 256 rows, each row adds
            // 0.390625 and the bar reaches 100 after the last row.
            float progressBarTick = (float)m_progress.Maximum / m_dimension;

            float prog = 0;
            for (int y = 0; y < m_dimension; y++)
            {
                Vector3 rayPos = rayStartPos;
                for (int x = 0; x < m_dimension; x++)
                {
                    //render volume
                    ushort maxValue = 0;
                    float t1, t2;
                    // A ray that misses leaves maxValue at 0, so the pixel gets entry 0 of the
                    // transfer function, or black without one.
                    if (m_vol.intersect(rayPos, viewDir, out t1, out t2)) //does ray hit the volume?
                    {
                        float diff = t2 - t1;
                        // Sampling starts half a step inside the entry point. Each pass moves one
                        // step and takes one off diff, so diff 3.5 gives three samples and diff 3
                        // gives two.
                        Vector3 curPos = rayPos + t1 * viewDir + 0.5f * viewDir;
                        while (diff > 1)
                        {
                            ushort value = m_vol.getValueNearest(curPos);
                            if (value > maxValue)
                            {
                                maxValue = value;
                            }
                            curPos.add(viewDir);
                            diff--;
                        }
                    }

                    //mix density and transferfunction color values
                    Vector3 color;
                    if (m_useTransferFunction)
                    {
                        // maxValue indexes m_transf directly, and the color is scaled by
                        // alpha/255, so (200,100,50) with alpha 128 becomes about (100,50,25).
                        Color c = m_transf[maxValue];
                        color = new Vector3(c.R, c.G, c.B);
                        color.scale((float)c.A / 255);
                    }
                    else
                    {
                        // Shifting right by 4 brings the value toward byte range: 4095 becomes 255
                        // and 160 becomes 10.
                        maxValue = (ushort)(maxValue >> 4);
                        color = new Vector3(maxValue, maxValue, maxValue);
                    }

                    // Pixels are stored as three bytes in x, y, z order, row after row in y order,
                    // so pos ends at 3·m_dimension².
                    imgData[pos++] = (byte)color.x;
                    imgData[pos++] = (byte)color.y;
                    imgData[pos++] = (byte)color.z;

                    rayPos.add(xStep);
                }
                rayStartPos.add(yStep);
                if (!m_preview)
                {
                    prog += progressBarTick;
                    m_progress.Value = (int)prog;
                }
            }
            // Resets the bar after the last row so the next render starts from zero.
            m_progress.Value = 0;
        }

        /// <summary>
        /// Matches renderNearest except that samples come from getValueTrilinear, so any change to
        /// marching, color mixing or pixel layout has to be made in both methods.
        /// </summary>
        protected override void renderTrilinear(Vector3 startPos, Vector3 xStep, Vector3 yStep)
        {
            Vector3 viewDir = xStep.cross(yStep);
            viewDir.normalize();
            viewDir.scale(m_stepSize);

            int pos = 0;

            Vector3 rayStartPos = startPos;
            float progressBarTick = (float)m_progress.Maximum / m_dimension;

            float prog = 0;
            for (int y = 0; y < m_dimension; y++)
            {
                Vector3 rayPos = rayStartPos;
                for (int x = 0; x < m_dimension; x++)
                {
                    //render volume
                    ushort maxValue = 0;
                    float t1, t2;
                    if (m_vol.intersect(rayPos, viewDir, out t1, out t2)) //does ray hit the volume?
                    {
                        float diff = t2 - t1;
                        Vector3 curPos = rayPos + t1 * viewDir + 0.5f * viewDir;
                        while (diff > 1)
                        {
                            ushort value = m_vol.getValueTrilinear(curPos);
                            if (value > maxValue)
                            {
                                maxValue = value;
                            }
                            curPos.add(viewDir);
                            diff--;
                        }
                    }

                    //mix density and transferfunction color values
                    Vector3 color;
                    if (m_useTransferFunction)
                    {
                        Color c = m_transf[maxValue];
                        color = new Vector3(c.R, c.G, c.B);
                        color.scale((float)c.A/255);
                    }
                    else
                    {
                        maxValue = (ushort)(maxValue >> 4);
                        color = new Vector3(maxValue, maxValue, maxValue);
                    }

                    imgData[pos++] = (byte)color.x;
                    imgData[pos++] = (byte)color.y;
                    imgData[pos++] = (byte)color.z;
                    
                    rayPos.add(xStep);
                }
                rayStartPos.add(yStep);
                if (!m_preview)
                {
                    prog += progressBarTick;
                    m_progress.Value = (int)prog;
                }
            }
            m_progress.Value = 0;
        }
    }
}
