using System.IO;
using System.Linq;
using Volume_Visualization;
using Xunit;

namespace VolumeVisualization.Tests
{
    public class VolumeTests
    {
        [Fact]
        public void ReadFileReadsSamplesAndComputesGradients()
        {
            // value = x + 10 y + 100 z, so x varies fastest in the file.
            Volume volume = TestVolume.Read(3, 2, 4, (x, y, z) => x + 10 * y + 100 * z);

            Assert.Equal(3, volume.xDimension);
            Assert.Equal(2, volume.yDimension);
            Assert.Equal(4, volume.zDimension);
            Assert.Equal(new Vector3(3, 2, 4).length(), volume.diagonal);
            Assert.Equal(10, volume.data[0, 1, 0]);
            Assert.Equal(312, volume.data[3, 1, 2]);

            // Inside: central differences at half weight; at a border the voxel stands in for
            // the missing neighbour.
            Vector3 inner = volume.gradient[1, 0, 1];
            Assert.Equal(1f, inner.x);
            Assert.Equal(5f, inner.y);
            Assert.Equal(100f, inner.z);
            Vector3 border = volume.gradient[0, 0, 0];
            Assert.Equal(0.5f, border.x);
            Assert.Equal(50f, border.z);
            Assert.Equal(new Vector3(1, 5, 100).length(), volume.maxGradientMagnitude);
        }

        [Fact]
        public void ReadFileRefusesFilesOfTheWrongLength()
        {
            // One sample short, and shorter than the header; the volume read before stays.
            string path = TestVolume.Write(3, 2, 4, (x, y, z) => 1);
            byte[] bytes = File.ReadAllBytes(path);
            foreach (int length in new int[] { bytes.Length - 2, 4 })
            {
                string cut = Path.GetTempFileName();
                File.WriteAllBytes(cut, bytes.Take(length).ToArray());
                Volume volume = TestVolume.Read(2, 2, 2, (x, y, z) => 1);
                Assert.False(volume.readFile(cut));
                Assert.Equal(2, volume.xDimension);
                Assert.Equal(new Vector3(2, 2, 2).length(), volume.diagonal);
            }
        }
    }
}
