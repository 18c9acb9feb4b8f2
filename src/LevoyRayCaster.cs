/*
 * Renders a volume into an RGB byte image by casting one ray per pixel over an m_dimension by
 * m_dimension grid and compositing samples front to back, with each sample's opacity weighted by
 * its gradient magnitude. The two render overrides do the same work and differ only in sampling:
 * one uses nearest-neighbour value and gradient lookups, the other trilinear ones. Each writes
 * three bytes per pixel into imgData in row order, moving the ray start by xStep per pixel and the
 * row start by yStep per row. Outside preview, m_progress advances after each row and is set back
 * to zero at the end.
 */
using System;
using System.Drawing;

namespace Volume_Visualization
{
    public class LevoyRayCaster : RayCaster
    {
        /// <summary>
        /// Added to the scaled gradient magnitude before the result is capped at 1, so a positive
        /// offset keeps some opacity where the gradient is near zero; for example, offset 0.2 with
        /// a scaled magnitude of 0.5 gives 0.7, while 0.9 caps at 1.
        /// </summary>
        public float m_gradientDependentOffset = 0.0f;
        public float gradientDependentOffset
        {
            set { m_gradientDependentOffset = value; }
        }

        public LevoyRayCaster(Volume vol, int dimension)
            : base(vol, dimension)
        {
        }

        /// <summary>
        /// The ray direction is the normalized cross product of the two pixel steps, so rays run
        /// perpendicular to the image plane.
        /// </summary>
        protected override void renderNearest(Vector3 startPos, Vector3 xStep, Vector3 yStep)
        {
            // step along view direction
            Vector3 rayStep = xStep.cross(yStep);
            rayStep.normalize();
            Vector3 viewDir = rayStep;
            // Scaled only after normalizing, so each sample moves exactly m_stepSize along the
            // view direction.
            rayStep.scale(m_stepSize);

            // start writing at the first pixel of the output image
            int index = 0;
            Vector3 planeStart = startPos;
            // Spreads the progress bar's range over the rows; for example, a Maximum of 100 with
            // 200 rows gives 0.5 per row, kept in a float so fractional steps still add up.
            float progressStepSize = (float)m_progress.Maximum / m_dimension;
            float progressAccum = 0.0f;

            // trace rays from the camera into the volume
            for (int yt = 0; yt < m_dimension; yt++)
            {
                Vector3 rayStart = planeStart;
                for (int xt = 0; xt < m_dimension; xt++)
                {
                    // initialize accumulated color and opacity
                    Vector3 pixelColor = new Vector3(0.0f, 0.0f, 0.0f);
                    float pixelOpacity;
                    // find volume intersection
                    float firstHit, lastHit;
                    // A ray that misses the volume leaves the pixel black.
                    if (m_vol.intersect(rayStart, rayStep, out firstHit, out lastHit))
                    {
                        // compute front-to-back compositing
                        float distance = lastHit - firstHit;
                        // firstHit and lastHit count multiples of rayStep, and the loop takes one
                        // sample per unit of distance; for example, hits at 10 and 14.5 give
                        // distance 4.5, which yields samples at 4.5, 3.5, 2.5 and 1.5.
                        Vector3 currentPos = rayStart + (firstHit + 0.5f) * rayStep;
                        pixelOpacity = 0.0f;
                        // Stops early once the pixel is almost opaque, since later samples could
                        // add little.
                        while (distance > 1.0f && pixelOpacity < 0.99f)
                        {
                            // get sample value and look up corresponding color and opacity from transfer function
                            ushort sampleValue = m_vol.getValueNearest(currentPos);
                            Color sampleColor = m_transf[sampleValue];
                            // A fully transparent sample skips the gradient and shading work and
                            // only moves the position forward.
                            if (sampleColor.A > 0)
                            {
                                Vector3 c_s = new Vector3(sampleColor.R, sampleColor.G, sampleColor.B);
                                // compute the gradient and its magnitude
                                Vector3 gradient = m_vol.getGradientNearest(currentPos);
                                float gLength = gradient.normLength();
                                float f_gt = m_gradientDependentOffset + (gLength * m_vol.scaleGradientMagnitude);
                                if (f_gt > 1.0f)
                                {
                                    f_gt = 1.0f;
                                }

                                // Scaling by the step size makes smaller steps contribute less
                                // opacity each; for example, alpha 255, f_gt 1 and step 0.5 give
                                // 0.5.
                                float opacity_s = (sampleColor.A / 255.0f) * f_gt * m_stepSize;
                                // The absolute dot product with the gradient is the diffuse
                                // factor, so gradients pointing toward or away from the viewer
                                // shade the same.
                                float dotval = Math.Abs(viewDir.dot(gradient));
                                // determine the sample color with phong shading
                                if (!m_preview && m_useSpecular)
                                {
                                    // phong exponent 64 -> we use 16
                                    float specular = 128 * (float)Math.Pow(dotval, 16);
                                    // The specular term is added equally to all three channels,
                                    // pushing highlights toward white; preview renders skip it.
                                    c_s.add(specular);
                                }

                                // Weights the sample by the transparency still left; for example,
                                // pixelOpacity 0.6 and opacity_s 0.5 give a weight of 0.2 times
                                // dotval.
                                c_s.scale((1 - pixelOpacity) * opacity_s * dotval);
                                pixelColor.add(c_s);
                                // Must come after the colour step, which needs the opacity from
                                // before this sample; in the example above, the opacity rises to
                                // 0.8.
                                pixelOpacity += (1 - pixelOpacity) * opacity_s;
                            }
                            currentPos.add(rayStep);
                            distance--;
                        }
                    }

                    // write color
                    imgData[index++] = (byte)Math.Min(pixelColor.x, 255);
                    imgData[index++] = (byte)Math.Min(pixelColor.y, 255);
                    imgData[index++] = (byte)Math.Min(pixelColor.z, 255);

                    rayStart.add(xStep);
                }
                planeStart.add(yStep);
                if (!m_preview)
                {
                    progressAccum += progressStepSize;
                    m_progress.Value = (int)progressAccum;
                }
            }
            
            // Sets the progress bar back to zero once the whole image is written.
            m_progress.Value = 0;
        }

        /// <summary>
        /// Same ray setup, compositing and output as renderNearest, but values and gradients are
        /// interpolated trilinearly.
        /// </summary>
        protected override void renderTrilinear(Vector3 startPos, Vector3 xStep, Vector3 yStep)
        {
            // step along view direction
            Vector3 rayStep = xStep.cross(yStep);
            rayStep.normalize();
            Vector3 viewDir = rayStep;
            rayStep.scale(m_stepSize);

            Vector3 planeStart = startPos;
            int index = 0;
            float progressStepSize = (float)m_progress.Maximum / m_dimension;
            float progressAccum = 0.0f;

            // trace rays from the camera into the volume
            for (int yt = 0; yt < m_dimension; yt++)
            {
                Vector3 rayStart = planeStart;
                for (int xt = 0; xt < m_dimension; xt++)
                {
                    // initialize accumulated color and opacity
                    Vector3 pixelColor = new Vector3(0.0f, 0.0f, 0.0f);
                    float pixelOpacity;
                    // find volume intersection
                    float firstHit, lastHit;
                    if (m_vol.intersect(rayStart, rayStep, out firstHit, out lastHit))
                    {
                        // compute front-to-back compositing
                        float distance = lastHit - firstHit;
                        Vector3 currentPos = rayStart + (firstHit + 0.5f) * rayStep;
                        pixelOpacity = 0.0f;
                        while (distance > 1.0f && pixelOpacity < 0.99f)
                        {
                            // get sample value and look up corresponding color and opacity from transfer function
                            ushort sampleValue = m_vol.getValueTrilinear(currentPos);
                            Color sampleColor = m_transf[sampleValue];
                            if (sampleColor.A > 0)
                            {
                                // compute the gradient and its magnitude
                                Vector3 gradient = m_vol.getGradientTrilinear(currentPos);
                                float gLength = gradient.normLength();
                                // Same opacity weighting as the nearest path: the offset plus the
                                // scaled gradient magnitude, capped at 1.
                                float f_gt = (gLength * m_vol.scaleGradientMagnitude) + m_gradientDependentOffset;
                                if (f_gt > 1.0f)
                                {
                                    f_gt = 1.0f;
                                }

                                float opacity_s = (sampleColor.A / 255.0f) * f_gt * m_stepSize;
                                float dotval = Math.Abs(viewDir.dot(gradient));
                                Vector3 c_s = new Vector3(sampleColor.R, sampleColor.G, sampleColor.B);
                                // determine the sample color with phong shading
                                if (!m_preview && m_useSpecular)
                                {
                                    // phong exponent 64 -> we use 16
                                    float specular = 128 * (float)Math.Pow(dotval, 16);
                                    c_s.add(specular);
                                }

                                c_s.scale((1 - pixelOpacity) * opacity_s * dotval);
                                pixelColor.add(c_s);
                                pixelOpacity += (1 - pixelOpacity) * opacity_s;
                            }
                            currentPos.add(rayStep);
                            distance--;
                        }
                    }

                    // write color
                    imgData[index++] = (byte)Math.Min(pixelColor.x, 255);
                    imgData[index++] = (byte)Math.Min(pixelColor.y, 255);
                    imgData[index++] = (byte)Math.Min(pixelColor.z, 255);

                    rayStart.add(xStep);
                }
                planeStart.add(yStep);
                if (!m_preview)
                {
                    progressAccum += progressStepSize;
                    m_progress.Value = (int)progressAccum;
                }
            }
            // Sets the progress bar back to zero after the last row.
            m_progress.Value = 0;
        }
    }
}
