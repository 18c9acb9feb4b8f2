/*
 * Builds the window and keeps one volume, its slice viewer and two ray casters in step with the
 * controls. The constructor connects transfer function changes to the view's repaint and installs
 * an empty volume. Opening a file goes through setVolume, as start-up does: it builds fresh parts,
 * pushes the current settings into them and hands them to the view. Each control's handler then
 * copies its setting onto those parts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Volume_Visualization
{
    /// <summary>
    /// Main window: the view on the left, the transfer function editor and the settings on the
    /// right. It joins the volume with its slicer and ray casters and hands each setting to its
    /// part.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Side in pixels of the ray casters' square image; each caster allocates 256 × 256 × 3 =
        /// 196,608 bytes for it.
        /// </summary>
        private const int imageDimension = 256;

        /// <summary>
        /// Only setVolume assigns these four, and it replaces them together, so the slicer and both
        /// casters belong to this volume.
        /// </summary>
        private Volume volume;
        private SliceViewer slicer;
        private MIPRayCaster mip;
        private LevoyRayCaster levoy;

        private VolVisGL view;
        private TransferFunctionControlGDI transferFunction;
        private ProgressBar progressBar;
        private Panel panelSettings;
        private MainMenu mainMenu;
        private MenuItem menuItemFile;
        private MenuItem menuItemOpenVolume;
        private MenuItem menuItemOpenTransferFunction;
        private MenuItem menuItemSaveTransferFunction;
        private MenuItem menuItemExit;
        private MenuItem menuItemMode;
        private MenuItem menuItemSlices;
        private MenuItem menuItemMIP;
        private MenuItem menuItemLevoy;
        private CheckBox checkBoxColorMode;
        private Button buttonColor;
        private Label labelColorFade;
        private NumericUpDown numericColorFade;
        private Label labelHistogramScaling;
        private NumericUpDown numericHistogramScaling;
        private GroupBox groupBoxSlices;
        private ComboBox comboBoxOrientation;
        private TrackBar trackBarSlice;
        private CheckBox checkBoxSliceTransferFunction;
        private GroupBox groupBoxRayCasting;
        private CheckBox checkBoxTrilinear;
        private CheckBox checkBoxSpecular;
        private CheckBox checkBoxMipTransferFunction;
        private Label labelGradientOffset;
        private NumericUpDown numericGradientOffset;
        private Label labelGradientScale;
        private NumericUpDown numericGradientScale;

        public MainForm()
        {
            InitializeComponent();

            // The editor is created once, so this single subscription serves every volume opened
            // later.
            transferFunction.OnFunctionChanged += new TransferFunctionControlGDI.functionChangedEventHandler(view.RePaint);
            // An empty volume means the handlers below have a volume, slicer and casters to write
            // to from the start.
            Volume empty = new Volume();
            empty.progressBar = progressBar;
            setVolume(empty);
        }

        /// <summary>
        /// Reads a volume file and shows it. A refused file leaves the current volume in place.
        /// </summary>
        public void OpenVolume(string fileName)
        {
            Volume vol = new Volume();
            vol.progressBar = progressBar;
            if (!vol.readFile(fileName))
            {
                MessageBox.Show("Unable to read volume " + fileName);
                return;
            }
            setVolume(vol);
            // Fires OnFunctionChanged, which repaints the view, so the view already holds the new
            // parts.
            transferFunction.SetVolume(vol);
        }

        /// <summary>
        /// Gives the volume a new slicer and new ray casters with the current settings, and sets
        /// them on the view.
        /// </summary>
        private void setVolume(Volume vol)
        {
            // This must come before applyRayCastingSettings, which writes the gradient scale onto
            // this volume.
            volume = vol;
            slicer = new SliceViewer(vol);
            slicer.TransferFunction = transferFunction.TransferFunction;
            mip = new MIPRayCaster(vol, imageDimension);
            levoy = new LevoyRayCaster(vol, imageDimension);
            foreach (RayCaster caster in new RayCaster[] { mip, levoy })
            {
                caster.progressBar = progressBar;
                caster.transferFunc = transferFunction.TransferFunction;
            }
            // Settings are pushed in before the view receives the parts, so the new slicer and
            // casters start with the controls' values rather than their own defaults.
            applySliceSettings();
            applyRayCastingSettings();
            view.volume = vol;
            view.slicer = slicer;
            // This comes last because it picks between the casters just built.
            applyMode();
        }

        private void applyMode()
        {
            // Ray casting is off only in slice mode; MIP and Levoy differ only in the caster
            // chosen next.
            view.rayCastingEnabled = !menuItemSlices.Checked;
            // The view also calls its caster on every mouse-up in slice mode.
            view.caster = menuItemLevoy.Checked ? (RayCaster) levoy : mip;
        }

        private void applySliceSettings()
        {
            slicer.TransferFunctionEnabled = checkBoxSliceTransferFunction.Checked;
            // The combo index (0 XY, 1 XZ, 2 YZ) is cast straight to SliceType, so the item order
            // must follow that enum's order.
            slicer.changeSliceType((SliceViewer.SliceType) comboBoxOrientation.SelectedIndex);
            // The track bar runs from 0 to 1000 and starts at 500.
            slicer.slicePercent = trackBarSlice.Value;
        }

        private void applyRayCastingSettings()
        {
            // Trilinear goes to both casters, specular only to Levoy, and the transfer function
            // switch only to MIP.
            mip.useTrilinear = checkBoxTrilinear.Checked;
            levoy.useTrilinear = checkBoxTrilinear.Checked;
            levoy.useSpecular = checkBoxSpecular.Checked;
            mip.useTransferFunction = checkBoxMipTransferFunction.Checked;
            // The spin box limits the offset to 0 .. 1 in steps of 0.05. The gradient scale below
            // is set on the volume itself, so each new volume gets it again through setVolume.
            levoy.gradientDependentOffset = (float) numericGradientOffset.Value;
            // The multiplier depends on the volume's maximum gradient.
            volume.scaleGradientMagnitude = (float) numericGradientScale.Value;
        }

        #region Events

        private void menuItemOpenVolume_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
                OpenVolume(dialog.FileName);
        }

        private void menuItemOpenTransferFunction_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
                transferFunction.OpenTransferFunction(dialog.FileName);
        }

        private void menuItemSaveTransferFunction_Click(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            if (dialog.ShowDialog(this) == DialogResult.OK)
                transferFunction.SaveTransferFunction(dialog.FileName);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// All three mode items share this handler. RadioCheck only draws the round mark, so
        /// comparing sender here is what leaves exactly one item checked.
        /// </summary>
        private void menuItemMode_Click(object sender, EventArgs e)
        {
            menuItemSlices.Checked = sender == menuItemSlices;
            menuItemMIP.Checked = sender == menuItemMIP;
            menuItemLevoy.Checked = sender == menuItemLevoy;
            applyMode();
            view.UpdateAndPaint();
        }

        /// <summary>
        /// The orientation box, the slice track bar and the slice transfer function check box share
        /// this handler, and any one of them reapplies all three settings.
        /// </summary>
        private void sliceSettings_Changed(object sender, EventArgs e)
        {
            applySliceSettings();
            view.UpdateAndPaint();
        }

        /// <summary>
        /// The five ray casting controls share this handler, and any change reapplies every setting
        /// to both casters.
        /// </summary>
        private void rayCastingSettings_Changed(object sender, EventArgs e)
        {
            applyRayCastingSettings();
            view.UpdateAndPaint();
        }

        private void checkBoxColorMode_CheckedChanged(object sender, EventArgs e)
        {
            transferFunction.colorMode = checkBoxColorMode.Checked;
            transferFunction.Invalidate();
        }

        private void buttonColor_Click(object sender, EventArgs e)
        {
            ColorDialog dialog = new ColorDialog();
            dialog.Color = transferFunction.currentColor;
            // On Cancel, the editor's colour and the button's swatch both stay as they were; on
            // OK, both take the new colour.
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                transferFunction.currentColor = dialog.Color;
                buttonColor.BackColor = dialog.Color;
            }
        }

        private void numericColorFade_ValueChanged(object sender, EventArgs e)
        {
            // The spin box keeps the value in 0 .. 4095, moving in steps of 10.
            transferFunction.ColorFade = (int) numericColorFade.Value;
        }

        private void numericHistogramScaling_ValueChanged(object sender, EventArgs e)
        {
            transferFunction.HistogramScaling = (float) numericHistogramScaling.Value;
        }

        #endregion

        /// <summary>
        /// Creates every control with the starting value that setVolume later reads. Each starting
        /// value is set before that control's handler is attached, so no handler runs here while
        /// the slicer and casters are still null.
        /// </summary>
        private void InitializeComponent()
        {
            this.view = new VolVisGL();
            this.transferFunction = new TransferFunctionControlGDI();
            this.progressBar = new ProgressBar();
            this.panelSettings = new Panel();
            this.mainMenu = new MainMenu();
            this.menuItemFile = new MenuItem("&File");
            this.menuItemOpenVolume = new MenuItem("Open &Volume...", new EventHandler(this.menuItemOpenVolume_Click));
            this.menuItemOpenTransferFunction = new MenuItem("&Open Transfer Function...", new EventHandler(this.menuItemOpenTransferFunction_Click));
            this.menuItemSaveTransferFunction = new MenuItem("&Save Transfer Function...", new EventHandler(this.menuItemSaveTransferFunction_Click));
            this.menuItemExit = new MenuItem("E&xit", new EventHandler(this.menuItemExit_Click));
            this.menuItemMode = new MenuItem("&Mode");
            this.menuItemSlices = new MenuItem("&Slices", new EventHandler(this.menuItemMode_Click));
            this.menuItemMIP = new MenuItem("&MIP", new EventHandler(this.menuItemMode_Click));
            this.menuItemLevoy = new MenuItem("&Levoy", new EventHandler(this.menuItemMode_Click));
            this.checkBoxColorMode = new CheckBox();
            this.buttonColor = new Button();
            this.labelColorFade = new Label();
            this.numericColorFade = new NumericUpDown();
            this.labelHistogramScaling = new Label();
            this.numericHistogramScaling = new NumericUpDown();
            this.groupBoxSlices = new GroupBox();
            this.comboBoxOrientation = new ComboBox();
            this.trackBarSlice = new TrackBar();
            this.checkBoxSliceTransferFunction = new CheckBox();
            this.groupBoxRayCasting = new GroupBox();
            this.checkBoxTrilinear = new CheckBox();
            this.checkBoxSpecular = new CheckBox();
            this.checkBoxMipTransferFunction = new CheckBox();
            this.labelGradientOffset = new Label();
            this.numericGradientOffset = new NumericUpDown();
            this.labelGradientScale = new Label();
            this.numericGradientScale = new NumericUpDown();
            //
            // mainMenu
            //
            this.mainMenu.MenuItems.AddRange(new MenuItem[] { this.menuItemFile, this.menuItemMode });
            this.menuItemFile.MenuItems.AddRange(new MenuItem[] {
                this.menuItemOpenVolume, this.menuItemOpenTransferFunction, this.menuItemSaveTransferFunction,
                new MenuItem("-"), this.menuItemExit });
            this.menuItemMode.MenuItems.AddRange(new MenuItem[] { this.menuItemSlices, this.menuItemMIP, this.menuItemLevoy });
            this.menuItemSlices.RadioCheck = true;
            this.menuItemSlices.Checked = true;
            this.menuItemMIP.RadioCheck = true;
            this.menuItemLevoy.RadioCheck = true;
            //
            // view
            //
            this.view.Dock = DockStyle.Fill;
            this.view.BackColor = Color.Black;
            //
            // transferFunction
            //
            this.transferFunction.Location = new Point(8, 8);
            this.transferFunction.Size = new Size(250, 150);
            //
            // colour settings of the transfer function
            //
            this.checkBoxColorMode.Text = "Colour mode";
            this.checkBoxColorMode.Location = new Point(8, 164);
            this.checkBoxColorMode.Size = new Size(120, 24);
            this.checkBoxColorMode.CheckedChanged += new EventHandler(this.checkBoxColorMode_CheckedChanged);
            this.buttonColor.Text = "Colour...";
            this.buttonColor.Location = new Point(138, 164);
            this.buttonColor.Size = new Size(120, 24);
            this.buttonColor.BackColor = this.transferFunction.currentColor;
            this.buttonColor.Click += new EventHandler(this.buttonColor_Click);
            this.labelColorFade.Text = "Colour fade";
            this.labelColorFade.Location = new Point(8, 196);
            this.labelColorFade.Size = new Size(120, 20);
            this.numericColorFade.Location = new Point(138, 194);
            this.numericColorFade.Size = new Size(120, 20);
            this.numericColorFade.Maximum = 4095;
            this.numericColorFade.Increment = 10;
            this.numericColorFade.Value = this.transferFunction.ColorFade;
            this.numericColorFade.ValueChanged += new EventHandler(this.numericColorFade_ValueChanged);
            this.labelHistogramScaling.Text = "Histogram scaling";
            this.labelHistogramScaling.Location = new Point(8, 224);
            this.labelHistogramScaling.Size = new Size(120, 20);
            this.numericHistogramScaling.Location = new Point(138, 222);
            this.numericHistogramScaling.Size = new Size(120, 20);
            this.numericHistogramScaling.DecimalPlaces = 1;
            this.numericHistogramScaling.Increment = 0.1M;
            this.numericHistogramScaling.Minimum = 0.1M;
            this.numericHistogramScaling.Maximum = 10;
            this.numericHistogramScaling.Value = 1;
            this.numericHistogramScaling.ValueChanged += new EventHandler(this.numericHistogramScaling_ValueChanged);
            //
            // groupBoxSlices
            //
            this.groupBoxSlices.Text = "Slices";
            this.groupBoxSlices.Location = new Point(8, 252);
            this.groupBoxSlices.Size = new Size(250, 118);
            this.groupBoxSlices.Controls.AddRange(new Control[] {
                this.comboBoxOrientation, this.trackBarSlice, this.checkBoxSliceTransferFunction });
            this.comboBoxOrientation.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxOrientation.Items.AddRange(new object[] { "XY", "XZ", "YZ" });
            this.comboBoxOrientation.SelectedIndex = 0;
            this.comboBoxOrientation.Location = new Point(8, 20);
            this.comboBoxOrientation.Size = new Size(234, 21);
            this.comboBoxOrientation.SelectedIndexChanged += new EventHandler(this.sliceSettings_Changed);
            this.trackBarSlice.Maximum = 1000;
            this.trackBarSlice.TickFrequency = 100;
            this.trackBarSlice.Value = 500;
            this.trackBarSlice.Location = new Point(8, 46);
            this.trackBarSlice.Size = new Size(234, 30);
            this.trackBarSlice.ValueChanged += new EventHandler(this.sliceSettings_Changed);
            this.checkBoxSliceTransferFunction.Text = "Transfer function on slices";
            this.checkBoxSliceTransferFunction.Location = new Point(8, 88);
            this.checkBoxSliceTransferFunction.Size = new Size(234, 24);
            this.checkBoxSliceTransferFunction.CheckedChanged += new EventHandler(this.sliceSettings_Changed);
            //
            // groupBoxRayCasting
            //
            this.groupBoxRayCasting.Text = "Ray casting";
            this.groupBoxRayCasting.Location = new Point(8, 376);
            this.groupBoxRayCasting.Size = new Size(250, 150);
            this.groupBoxRayCasting.Controls.AddRange(new Control[] {
                this.checkBoxTrilinear, this.checkBoxSpecular, this.checkBoxMipTransferFunction,
                this.labelGradientOffset, this.numericGradientOffset, this.labelGradientScale, this.numericGradientScale });
            this.checkBoxTrilinear.Text = "Trilinear interpolation";
            this.checkBoxTrilinear.Location = new Point(8, 18);
            this.checkBoxTrilinear.Size = new Size(234, 22);
            this.checkBoxTrilinear.CheckedChanged += new EventHandler(this.rayCastingSettings_Changed);
            this.checkBoxSpecular.Text = "Specular (Levoy)";
            this.checkBoxSpecular.Location = new Point(8, 40);
            this.checkBoxSpecular.Size = new Size(234, 22);
            this.checkBoxSpecular.CheckedChanged += new EventHandler(this.rayCastingSettings_Changed);
            this.checkBoxMipTransferFunction.Text = "Transfer function (MIP)";
            this.checkBoxMipTransferFunction.Location = new Point(8, 62);
            this.checkBoxMipTransferFunction.Size = new Size(234, 22);
            this.checkBoxMipTransferFunction.CheckedChanged += new EventHandler(this.rayCastingSettings_Changed);
            this.labelGradientOffset.Text = "Gradient offset";
            this.labelGradientOffset.Location = new Point(8, 92);
            this.labelGradientOffset.Size = new Size(120, 20);
            this.numericGradientOffset.Location = new Point(130, 90);
            this.numericGradientOffset.Size = new Size(112, 20);
            this.numericGradientOffset.DecimalPlaces = 2;
            this.numericGradientOffset.Increment = 0.05M;
            this.numericGradientOffset.Maximum = 1;
            this.numericGradientOffset.ValueChanged += new EventHandler(this.rayCastingSettings_Changed);
            this.labelGradientScale.Text = "Gradient scale";
            this.labelGradientScale.Location = new Point(8, 120);
            this.labelGradientScale.Size = new Size(120, 20);
            this.numericGradientScale.Location = new Point(130, 118);
            this.numericGradientScale.Size = new Size(112, 20);
            this.numericGradientScale.DecimalPlaces = 2;
            this.numericGradientScale.Increment = 0.05M;
            this.numericGradientScale.Minimum = 0.01M;
            this.numericGradientScale.Maximum = 10;
            this.numericGradientScale.Value = 1;
            this.numericGradientScale.ValueChanged += new EventHandler(this.rayCastingSettings_Changed);
            //
            // progressBar
            //
            this.progressBar.Location = new Point(8, 534);
            this.progressBar.Size = new Size(250, 20);
            //
            // panelSettings
            //
            this.panelSettings.Dock = DockStyle.Right;
            this.panelSettings.Width = 266;
            this.panelSettings.Controls.AddRange(new Control[] {
                this.transferFunction, this.checkBoxColorMode, this.buttonColor, this.labelColorFade,
                this.numericColorFade, this.labelHistogramScaling, this.numericHistogramScaling,
                this.groupBoxSlices, this.groupBoxRayCasting, this.progressBar });
            //
            // MainForm
            //
            this.Text = "Volume Visualization";
            this.ClientSize = new Size(820, 562);
            this.Menu = this.mainMenu;
            this.Controls.Add(this.view);
            this.Controls.Add(this.panelSettings);
        }
    }
}
