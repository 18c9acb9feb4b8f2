/*
 * Opens a small volume through MainForm and checks that it replaces the form's volume and reaches
 * the transfer function editor, the view, the view's slicer and its caster.
 */
using Volume_Visualization;
using Xunit;

namespace VolumeVisualization.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void AnOpenedVolumeReachesEveryPart()
        {
            MainForm form = new MainForm();

            form.OpenVolume(TestVolume.Write(3, 2, 4, (x, y, z) => 1000 * x));

            Volume volume = TestVolume.Field<Volume>(form, "volume");
            Assert.Equal(4, volume.zDimension);
            TransferFunctionControlGDI editor = TestVolume.Field<TransferFunctionControlGDI>(form, "transferFunction");
            // With x running from 0 to 2, the value 2000 comes only from the x = 2 plane, which
            // holds 2 × 4 = 8 voxels.
            Assert.Equal(8, TestVolume.Field<int[]>(editor, "histogram")[2000]);
            VolVisGL view = TestVolume.Field<VolVisGL>(form, "view");
            Assert.Same(volume, TestVolume.Field<Volume>(view, "m_volume"));
            Assert.Same(volume, TestVolume.Field<Volume>(TestVolume.Field<SliceViewer>(view, "m_slicer"), "volume"));
            Assert.Same(volume, TestVolume.Field<Volume>(TestVolume.Field<RayCaster>(view, "m_caster"), "m_vol"));
        }
    }
}
