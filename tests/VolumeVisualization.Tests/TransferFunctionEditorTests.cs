/*
 * Drives TransferFunctionControlGDI with synthetic mouse events and checks the transfer function
 * it builds. Plain clicks and drags make opacity curve points, and clicks and drags in colorMode
 * make colour regions. The tests also check the histogram from SetVolume and a save-and-open round
 * trip. Colours are compared with alpha masked off, so only red, green and blue count.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Volume_Visualization;
using Xunit;

namespace VolumeVisualization.Tests
{
    /// <summary>
    /// The editor is 128 x 255 pixels: screen x maps to value 4096 / 128² * x² (x 64 is value
    /// 1024, x 80 is 1600) and screen y to opacity 255 - y.
    /// </summary>
    public class TransferFunctionEditorTests
    {
        /// <summary>
        /// Subclassing gives access to the control's protected mouse handlers, and the fixed size
        /// makes the pixel-to-value mapping in the summary hold.
        /// </summary>
        private class Editor : TransferFunctionControlGDI
        {
            public Editor()
            {
                Size = new Size(128, 255);
                // Sums x + y run from 0 to 3 thousand; over 3 × 2 voxels, sums 0 and 3 occur once
                // and sums 1 and 2 twice. Four slices give counts of 4, 8, 8 and 4, with 8 as
                // histogramMax.
                SetVolume(TestVolume.Read(3, 2, 4, (x, y, z) => (x + y) * 1000));
            }

            public void Drag(MouseButtons button, int x, int y, int toX, int toY)
            {
                OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
                OnMouseMove(new MouseEventArgs(button, 0, toX, toY, 0));
                OnMouseUp(new MouseEventArgs(button, 1, toX, toY, 0));
            }

            public void ClickAt(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }
        }

        [Fact]
        public void SetVolumeCountsTheValuesIntoTheHistogram()
        {
            Editor editor = new Editor();

            int[] histogram = TestVolume.Field<int[]>(editor, "histogram");
            Assert.Equal(4, histogram[0]);
            Assert.Equal(8, histogram[1000]);
            Assert.Equal(8, histogram[2000]);
            Assert.Equal(4, histogram[3000]);
            Assert.Equal(0, histogram[1]);
            Assert.Equal(8, TestVolume.Field<int>(editor, "histogramMax"));
        }

        [Fact]
        public void AClickAddsACurvePoint()
        {
            Editor editor = new Editor();
            Color[] seen = null;
            editor.OnFunctionChanged += delegate(Color[] function) { seen = function; };

            editor.ClickAt(64, 55);

            // The event hands over the same array instance that TransferFunction returns, not a
            // copy.
            Assert.Same(editor.TransferFunction, seen);
            Assert.Equal(200, editor.TransferFunction[1024].A);
            // Halfway between (0, 0) and the new point.
            Assert.Equal(100, editor.TransferFunction[512].A);
        }

        [Fact]
        public void DraggingACurvePointMovesIt()
        {
            Editor editor = new Editor();
            editor.ClickAt(64, 55);

            // Within the click radius of the point.
            editor.Drag(MouseButtons.Left, 66, 57, 64, 155);

            // The press at (66, 57) picks the point at (64, 55). Moving it to y 155 keeps value
            // 1024 and lowers the opacity to 100, and value 512 follows at half of that.
            Assert.Equal(100, editor.TransferFunction[1024].A);
            Assert.Equal(50, editor.TransferFunction[512].A);
        }

        [Fact]
        public void ReleasingACurvePointLeavesTheColourRegionsAlone()
        {
            Editor editor = new Editor();
            editor.colorMode = true;
            editor.currentColor = Color.Red;
            editor.ColorFade = 0;
            // Values 400 to 441; at width 100 their screen edges are rebuilt as pixels 31 and 32.
            editor.Drag(MouseButtons.Left, 40, 10, 42, 10);
            // At width 100, pixel 32 maps back to 4096 · 32² / 10000 ≈ 419, short of 441. So 441
            // stays red only if the curve click leaves the stored region values untouched.
            editor.Size = new Size(100, 255);

            editor.colorMode = false;
            editor.ClickAt(64, 55);

            Assert.Equal(Color.Red.ToArgb() & 0xffffff, editor.TransferFunction[441].ToArgb() & 0xffffff);
        }

        [Fact]
        public void ColourRegionsAreAddedWidenedAndMoved()
        {
            Editor editor = new Editor();
            editor.colorMode = true;
            editor.currentColor = Color.Red;
            editor.ColorFade = 0;

            // A click in a gap adds a region and a drag takes its right edge: values 1024 to 1600.
            editor.Drag(MouseButtons.Left, 64, 10, 80, 10);
            Assert.Equal(Color.Red.ToArgb() & 0xffffff, editor.TransferFunction[1300].ToArgb() & 0xffffff);
            Assert.Equal(Color.White.ToArgb() & 0xffffff, editor.TransferFunction[1700].ToArgb() & 0xffffff);

            // A drag inside the region moves both edges by 20 pixels: values 1764 to 2500.
            editor.Drag(MouseButtons.Left, 72, 10, 92, 10);
            Assert.Equal(Color.White.ToArgb() & 0xffffff, editor.TransferFunction[1300].ToArgb() & 0xffffff);
            Assert.Equal(Color.Red.ToArgb() & 0xffffff, editor.TransferFunction[2000].ToArgb() & 0xffffff);
        }

        [Fact]
        public void ARegionAddedAtTheLastPixelEndsThere()
        {
            Editor editor = new Editor();
            editor.colorMode = true;
            editor.currentColor = Color.Red;

            // Pixel 127 is value 4032; pixel 128 would be 4096, past the function's end.
            editor.ClickAt(127, 10);

            Assert.Equal(Color.Red.ToArgb() & 0xffffff, editor.TransferFunction[4032].ToArgb() & 0xffffff);
        }

        [Fact]
        public void ASavedFunctionOpensAsItWas()
        {
            Editor editor = new Editor();
            editor.ClickAt(64, 55);
            editor.colorMode = true;
            editor.currentColor = Color.Blue;
            editor.ClickAt(40, 10);
            string path = Path.GetTempFileName();

            editor.SaveTransferFunction(path);
            Editor opened = new Editor();
            opened.OpenTransferFunction(path);

            // Assert.Equal on arrays compares each entry, so every colour and opacity must come
            // back exactly; value 400 is the blue region made by the click at pixel 40.
            Assert.Equal(editor.TransferFunction, opened.TransferFunction);
            Assert.Equal(Color.Blue.B, opened.TransferFunction[400].B);
        }
    }
}
