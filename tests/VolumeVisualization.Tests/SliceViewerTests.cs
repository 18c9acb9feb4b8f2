/*
 * Renders slices of generated volumes with SliceViewer and checks the private sliceDataColor
 * bytes. Grades gives each voxel its own grey, so a byte shows which voxel it came from.
 */
using System.Drawing;
using System.Windows.Forms;
using Volume_Visualization;
using Xunit;

namespace VolumeVisualization.Tests
{
    public class SliceViewerTests
    {
        /// <summary>
        /// 3x4x5 voxels whose grey value, value >> 4, is x + 4 y + 16 z.
        /// </summary>
        private static Volume Grades()
        {
            return TestVolume.Read(3, 4, 5, (x, y, z) => 16 * (x + 4 * y + 16 * z));
        }

        [Theory]
        [InlineData(SliceViewer.SliceType.SLICE_XY, 64)]  // z = 4
        [InlineData(SliceViewer.SliceType.SLICE_XZ, 12)]  // y = 3
        [InlineData(SliceViewer.SliceType.SLICE_YZ, 2)]   // x = 2
        public void TheTopOfTheSliderShowsTheLastSlice(SliceViewer.SliceType type, int firstPixel)
        {
            SliceViewer slicer = new SliceViewer(Grades());
            slicer.changeSliceType(type);
            // Every top slice holds the far corner, so each slice type ends with 78 = 2 + 12 + 64.
            slicer.slicePercent = 1000;

            Assert.True(slicer.renderSlice(200, 100));
            byte[] image = TestVolume.Field<byte[]>(slicer, "sliceDataColor");
            Assert.Equal(firstPixel, image[0]);
            Assert.Equal(firstPixel, image[2]);
            // The far corner, x = 2, y = 3, z = 4.
            Assert.Equal(78, image[image.Length - 1]);
        }

        [Fact]
        public void ASliceLargerThanTheBiggestTextureIsRefused()
        {
            // 3000 voxels high: the biggest texture, 2048 texels a side, cannot hold the slice.
            SliceViewer slicer = new SliceViewer(TestVolume.Read(1, 3000, 1, (x, y, z) => y));
            slicer.slicePercent = 0;
            // Closes the message box that renderSlice shows.
            Timer closer = new Timer();
            closer.Interval = 200;
            closer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.Modal) continue;
                    form.Close();
                    break;
                }
            };
            closer.Start();

            Assert.False(slicer.renderSlice(200, 100));
            closer.Stop();
        }

        [Fact]
        public void TheTransferFunctionColoursSlicesPremultiplied()
        {
            Volume volume = Grades();
            Color[] transferFunction = new Color[4096];
            // data is indexed [z, y, x], so this is raw value 16, voxel x = 1 of the first row;
            // every other value maps to the default, all-zero colour.
            transferFunction[volume.data[0, 0, 1]] = Color.FromArgb(128, 200, 100, 50);
            SliceViewer slicer = new SliceViewer(volume);
            slicer.TransferFunction = transferFunction;
            slicer.TransferFunctionEnabled = true;
            slicer.slicePercent = 0;

            Assert.True(slicer.renderSlice(200, 100));
            byte[] image = TestVolume.Field<byte[]>(slicer, "sliceDataColor");
            // Pixel 1 gets 200, 100 and 50 scaled by alpha 128 of 255, which rounds to 100, 50 and
            // 25.
            Assert.Equal(new byte[] { 0, 0, 0, 100, 50, 25 }, new byte[] { image[0], image[1], image[2], image[3], image[4], image[5] });
        }
    }
}
