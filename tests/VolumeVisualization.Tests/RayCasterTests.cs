using System.Drawing;
using System.Windows.Forms;
using Volume_Visualization;
using Xunit;

namespace VolumeVisualization.Tests
{
    /// <summary>
    /// 5x5x5 volumes seen through a 32 pixel image: with the identity view, pixel (16, 16) looks
    /// along +z down the voxel column x = 2, y = 2 and takes samples at z = 0.25 .. 3.25.
    /// </summary>
    public class RayCasterTests
    {
        private const int dimension = 32;

        private static T Caster<T>(T caster, Color[] transferFunction) where T : RayCaster
        {
            caster.progressBar = new ProgressBar();
            caster.transferFunc = transferFunction;
            return caster;
        }

        private static byte[] Render(RayCaster caster)
        {
            caster.process();
            return (byte[])TestVolume.Field<byte[]>(caster, "imgData").Clone();
        }

        private static byte Red(byte[] image, int x, int y)
        {
            return image[(y * dimension + x) * 3];
        }

        /// <summary>
        /// Opaque white for every value above 0.
        /// </summary>
        private static Color[] OpaqueAboveZero()
        {
            Color[] transferFunction = new Color[4096];
            for (int i = 1; i < 4096; i++) transferFunction[i] = Color.White;
            return transferFunction;
        }

        [Fact]
        public void MipShowsTheBrightestVoxelAlongEachRay()
        {
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) =>
                x == 2 && y == 2 ? (z == 3 ? 4000 : z == 1 ? 1000 : 0) : x == 3 && y == 2 && z == 0 ? 2000 : 0);
            MIPRayCaster mip = Caster(new MIPRayCaster(volume, dimension), new Color[4096]);

            byte[] image = Render(mip);

            Assert.Equal(4000 >> 4, Red(image, 16, 16));
            Assert.Equal(2000 >> 4, Red(image, 18, 16));
            Assert.Equal(0, Red(image, 0, 0));
        }

        [Fact]
        public void MipAppliesTheTransferFunctionAndTrilinearLookups()
        {
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) => x == 2 && y == 2 && z == 3 ? 4000 : 0);
            Color[] transferFunction = new Color[4096];
            transferFunction[4000] = Color.FromArgb(128, 200, 100, 50);
            MIPRayCaster mip = Caster(new MIPRayCaster(volume, dimension), transferFunction);

            mip.useTransferFunction = true;
            byte[] image = Render(mip);
            // Premultiplied by alpha 128 / 255.
            Assert.Equal(new byte[] { 100, 50, 25 }, new byte[] { image[(16 * dimension + 16) * 3], image[(16 * dimension + 16) * 3 + 1], image[(16 * dimension + 16) * 3 + 2] });

            // Between z = 2 and 3 and between z = 3 and 4 the samples are three quarters of 4000.
            mip.useTransferFunction = false;
            mip.useTrilinear = true;
            Assert.Equal(3000 >> 4, Red(Render(mip), 16, 16));
        }

        [Fact]
        public void LevoyCompositesFrontToBack()
        {
            // An opaque slab from z = 2 on: the samples at z = 1.75 and 2.25 hit its face, where
            // the gradient points along the view, and add 255 * 0.5 and 255 * 0.25.
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) => z >= 2 ? 4000 : 0);
            LevoyRayCaster levoy = Caster(new LevoyRayCaster(volume, dimension), OpaqueAboveZero());

            byte[] image = Render(levoy);
            Assert.Equal(191, Red(image, 16, 16));
            Assert.Equal(0, Red(image, 0, 0));

            // Trilinear samples reach the face from z = 1.25 on and add 255 * (1/2 + 1/4 + 1/8 + 1/16).
            levoy.useTrilinear = true;
            Assert.Equal(239, Red(Render(levoy), 16, 16));
        }

        [Fact]
        public void LevoyAddsSpecularOnlyOutsidePreviews()
        {
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) => z >= 2 ? 4000 : 0);
            LevoyRayCaster levoy = Caster(new LevoyRayCaster(volume, dimension), OpaqueAboveZero());
            levoy.useSpecular = true;

            Assert.Equal(255, Red(Render(levoy), 16, 16));

            levoy.setPreviewRendering();
            Assert.Equal(191, Red(Render(levoy), 16, 16));
        }

        [Fact]
        public void LevoyOpacityFollowsGradientOffsetAndScale()
        {
            // Flat from z = 0 to 1, so the gradient is zero there; a step at z = 2 and 3.
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) => z >= 3 ? 4000 : 2000);
            LevoyRayCaster levoy = Caster(new LevoyRayCaster(volume, dimension), OpaqueAboveZero());

            Assert.Equal(239, Red(Render(levoy), 16, 16));

            // The flat samples now take opacity but add no colour, so less reaches the step.
            levoy.gradientDependentOffset = 0.5f;
            Assert.Equal(100, Red(Render(levoy), 16, 16));

            // The largest gradient, 1000, times 1 / (1000 * 2) gives the step half its opacity.
            levoy.gradientDependentOffset = 0;
            volume.scaleGradientMagnitude = 2;
            Assert.Equal(174, Red(Render(levoy), 16, 16));
        }

        [Fact]
        public void RotatingTheViewTurnsTheRays()
        {
            Volume volume = TestVolume.Read(5, 5, 5, (x, y, z) => x == 2 && y == 2 && z == 3 ? 4000 : 0);
            MIPRayCaster mip = Caster(new MIPRayCaster(volume, dimension), new Color[4096]);
            byte[] front = Render(mip);

            // A mouse event without movement leaves the view as it was.
            volume.rotateView(0, 0);
            Assert.Equal(front, Render(mip));

            // A drag of 90 pixels turns the view 90 degrees: the centre ray now runs along y and
            // misses the voxel, which shows elsewhere.
            volume.rotateView(0, 90);
            byte[] turned = Render(mip);
            Assert.Equal(0, Red(turned, 16, 16));
            Assert.Contains((byte)(4000 >> 4), turned);
        }
    }
}
