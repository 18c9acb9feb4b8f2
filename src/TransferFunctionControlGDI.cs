using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Volume_Visualization
{
	/// <summary>
	/// Control for specifying a transferfunction of a scalar voxel dataset via GDI+ rendering.
	/// </summary>
	public partial class TransferFunctionControlGDI : UserControl
	{
		/// <summary>
		/// Control is currently in color mode.
		/// </summary>
		public bool colorMode = false;
		/// <summary>
		/// Current color, value will be assigned to a color region when it is placed in the color transfer function
		/// </summary>
		public Color currentColor = Color.White;
		/// <summary>
		/// The fade width is measured in data values (0..4095), not in pixels.
		/// </summary>
		private int colorFade = 250;
		/// <summary>
		/// Color of the histogram.
		/// </summary>
		private readonly Color histogramColor = Color.DarkGray;
		/// <summary>
		/// One bin for each data value.
		/// </summary>
		private int[] histogram = new int[densityRange];
		private int histogramMax = 0;
		private float histogramScaling = 1.0f;
		/// <summary>
		/// Each curve point has a value-space entry (X 0..4096, Y 0..255 opacity) and a
		/// screen-space twin at the same index. The two lists must stay the same length and order.
		/// </summary>
		private ArrayList curvePoints = new ArrayList();
		private ArrayList curvePointsScreen = new ArrayList();
		/// <summary>
		/// Colour points come in pairs that form the left and right edges of a region. colors holds
		/// one entry per pair, so pair k uses colors[k].
		/// </summary>
		private ArrayList colorPoints = new ArrayList();
		private ArrayList colorPointsScreen = new ArrayList();
		private ArrayList colors = new ArrayList();
		/// <summary>
		/// Function mapping the data values in a voxel dataset from 0 to 4095 to RGBA colors.
		/// </summary>
		public Color[] TransferFunction = new Color[densityRange];

		private const int clickRadius = 5;
		private const int densityRange = 4096;
		private Volume volumeInstance;
		private Bitmap histogramImage;
		private Graphics g;
		private System.ComponentModel.Container components = null;
		private Point currentPoint;
		private int currentPointIndex;
		private int leftBoundary, rightBoundary;

		/// <summary>
		/// Specifies the context menu (visible while in curve mode).
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenuCurve;
		/// <summary>
		/// Specifies the context menu (visible while in color mode).
		/// </summary>
		private System.Windows.Forms.ContextMenu contextMenuColor;
		private System.Windows.Forms.MenuItem menuItemDeleteColorRegion;
		private System.Windows.Forms.MenuItem menuItemSetColor;
		private System.Windows.Forms.MenuItem menuItemDelete;

		/// <summary>
		/// Defines the event handler that will be called when the transfer function was modified.
		/// </summary>
		public delegate void functionChangedEventHandler(Color[] transferFunction);
		/// <summary>
		/// Event that is triggered when the transfer function is modified.
		/// </summary>
		public event functionChangedEventHandler OnFunctionChanged;
		/// <summary>
		/// Fade region for color regions in the color transfer function.
		/// </summary>
		public int ColorFade
		{
			get
			{
				return colorFade;
			}
			set
			{
				colorFade = value;
				updateTransferFunction();
				Invalidate();
			}
		}

		/// <summary>
		/// Scaling factor for the histogram. Values greater than 1 stretch the histogram in Y direction.
		/// </summary>
		public float HistogramScaling
		{
			set
			{
				histogramScaling = value;
				CalculateHistogramImage();
				Invalidate();
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public TransferFunctionControlGDI()
		{
			InitializeComponent();

			histogramImage = new Bitmap(Width, Height);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.DoubleBuffer, true);
		}

		#region MouseControl
		/// <summary>
		/// Inserts the point before the first curve point that lies to its right, so X stays in
		/// ascending order. Returns 0 when no such point exists, and nothing is inserted in that
		/// case.
		/// </summary>
		private int InsertCurvePoint(int x, int y)
		{
			for (int i = 1; i < curvePointsScreen.Count; i++)
			{
				if (((Point)curvePointsScreen[i]).X > x)
				{
					Point newPoint = new Point(x, y);
					curvePointsScreen.Insert(i, newPoint);
					curvePoints.Insert(i, ScreenToValues(newPoint));
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Inserts a new region, 5 pixels wide, before the first region that starts to the right of
		/// x. The region is appended when none does, and an appended region is only 2 pixels wide,
		/// ending at the last pixel at most (pixel Width maps past the last value). Returns the
		/// index of the new region's right edge.
		/// </summary>
		private int InsertColorRegion(int x)
		{
			if (colorPointsScreen.Count > 1)
			{
				if (x < (int)colorPointsScreen[0])
				{
					colorPointsScreen.Insert(0, x);
					colorPointsScreen.Insert(1, x + 5);
					colorPoints.Insert(0, ScreenToValues(x));
					colorPoints.Insert(1, ScreenToValues(x + 5));
					colors.Insert(0, currentColor);
					return 1;
				}
				for (int i = 0; i < colorPointsScreen.Count; i += 2)
				{
					int p = (int)colorPointsScreen[i];
					if (p > x)
					{
						colorPointsScreen.Insert(i, x);
						colorPointsScreen.Insert(i+1, x + 5);
						colorPoints.Insert(i, ScreenToValues(x));
						colorPoints.Insert(i+1, ScreenToValues(x + 5));
						colors.Insert(i/2, currentColor);
						return i+1;
					}
				}
			}
			colorPointsScreen.Add(x);
			colorPointsScreen.Add(Math.Min(x+2, Width - 1));
			colorPoints.Add(ScreenToValues(x));
			colorPoints.Add(ScreenToValues(Math.Min(x+2, Width - 1)));
			colors.Add(currentColor);
			return colorPointsScreen.Count - 1;
		}

		/// <summary>
		/// The screen X axis is square-root scaled. Low data values get more room. For example,
		/// with Width 150, x 75 maps to 4096 / 22500 * 5625, which is 1024.
		/// </summary>
		private Point ScreenToValues(Point point) 
		{
			point.X = (int) (densityRange / Math.Pow(Width, 2) * Math.Pow(point.X, 2));
			point.Y = 255 - (int) Math.Round(255.0f / Height * point.Y);
			return point;
		}

		/// <summary>
		/// The inverse of ScreenToValues. Y is flipped so that opacity 255 sits at the top.
		/// </summary>
		private Point ValuesToScreen(Point point) 
		{
			point.X = (int) (Width / Math.Sqrt(densityRange) * Math.Sqrt(point.X));
			point.Y = (int) Math.Round((Height / 255.0f) * (255 - point.Y));
			return point;
		}

		private int ScreenToValues(int colorPoint) 
		{
			return (int) (densityRange / Math.Pow(Width, 2) * Math.Pow(colorPoint, 2));
		}

		private int ValuesToScreen(int colorPoint) 
		{
			return (int) (Width / Math.Sqrt(densityRange) * Math.Sqrt(colorPoint));
		}

		/// <summary>
		/// Sets the horizontal limits for dragging. The first and last points are pinned to x 0 and
		/// x Width, so the curve always spans the full range.
		/// </summary>
		private void setCurrentCurvePoint(int number) 
		{
			if (number == 0)
			{
				leftBoundary = 0;
				rightBoundary = 0;
			} 
			else if (number == (curvePointsScreen.Count - 1))
			{
				leftBoundary = Width;
				rightBoundary = Width;
			} 
			else
			{
				leftBoundary = ((Point)curvePointsScreen[number-1]).X;
				rightBoundary = ((Point)curvePointsScreen[number+1]).X;
			}
			currentPoint = (Point)curvePointsScreen[number];
			currentPointIndex = number;
		}

		/// <summary>
		/// A colour edge may move only between its neighbouring edges, so regions cannot cross or
		/// turn inside out.
		/// </summary>
		private void setCurrentColorPoint(int number) 
		{
			if (number == (colorPointsScreen.Count - 1))
			{
				rightBoundary = Width - 1;
			} 
			else
			{
				rightBoundary = (int)colorPointsScreen[number+1];
			}
			if (number == 0)
			{
				leftBoundary = 0;
			} 
			else
			{
				leftBoundary = (int)colorPointsScreen[number-1];
			}
			currentPointIndex = number;
		}

		private void MoveCurvePoint(int x, int y)
		{
			currentPoint.X = Math.Min(Math.Max(x, leftBoundary), rightBoundary);
			currentPoint.Y = Math.Min(Math.Max(y, 0), Height);
			curvePointsScreen[currentPointIndex] = currentPoint;
			Invalidate();
		}

		private void MoveColorPoint(int x)
		{
			colorPointsScreen[currentPointIndex] = Math.Min(Math.Max(x, leftBoundary), rightBoundary);
			Invalidate();
		}

		/// <summary>
		/// Moves both edges by the same amount. At a boundary the region is clamped there and keeps
		/// its width.
		/// </summary>
		private void MoveColorRegion(int x)
		{
			int diff = x - currentPoint.X;
			int l = (int)colorPointsScreen[currentPointIndex] + diff;
			int r = (int)colorPointsScreen[currentPointIndex + 1] + diff;

			if (l > leftBoundary && r < rightBoundary)
			{
				colorPointsScreen[currentPointIndex] = l;
				colorPointsScreen[currentPointIndex + 1] = r;
			}
			else
			{
				if (l <= leftBoundary)
				{
					colorPointsScreen[currentPointIndex] = leftBoundary;
					colorPointsScreen[currentPointIndex + 1] = leftBoundary + r - l;
				}
				else
				{
					colorPointsScreen[currentPointIndex] = rightBoundary - (r - l);
					colorPointsScreen[currentPointIndex + 1] = rightBoundary;
				}
			}
			currentPoint.X = currentPoint.X + diff;
			Invalidate();
		}

		/// <summary>
		/// Only the screen lists change while dragging. The value lists are synced here when the
		/// mouse is released. currentPointIndex refers to the list of the current mode, so only
		/// that list is synced, and it is bounds-checked.
		/// </summary>
		private void MoveFinished()
		{
			if (!colorMode && currentPointIndex < curvePoints.Count)
			{
				curvePoints[currentPointIndex] = ScreenToValues((Point)curvePointsScreen[currentPointIndex]);
			}
			if (colorMode && currentPointIndex < colorPoints.Count)
			{
				colorPoints[currentPointIndex] = ScreenToValues((int)colorPointsScreen[currentPointIndex]);
			}
			if (colorMode && (currentPointIndex + 1) < colorPoints.Count) 
			{
				colorPoints[currentPointIndex + 1] = ScreenToValues((int)colorPointsScreen[currentPointIndex + 1]);
			}
			updateTransferFunction();
		}

		#endregion

		/// <summary>
		/// called when a datafile is loaded.
		/// </summary>
		/// <param name="volume">The loaded volume.</param>
		public void SetVolume(Volume volume)
		{
			volumeInstance = volume;
			// remove all transferfunction-Points
			curvePoints = new ArrayList();
			curvePointsScreen = new ArrayList();
			colorPoints = new ArrayList();
			colorPointsScreen = new ArrayList();
			colors = new ArrayList();
			// add default points;
			Point p = new Point(0, 0);
			curvePoints.Add(p);
			curvePointsScreen.Add(ValuesToScreen(p));
			p = new Point(densityRange, 255);
			curvePoints.Add(p);
			curvePointsScreen.Add(ValuesToScreen(p));
			Enabled = true;
			// write points to function
			updateTransferFunction();
			CalculateHistogram();
		}

		/// <summary>
		/// Counts the voxels of each data value into the histogram and redraws its image.
		/// </summary>
		private void CalculateHistogram()
		{
			histogram = new int[densityRange];
			histogramMax = 0;
			foreach (ushort value in volumeInstance.data)
			{
				histogram[value]++;
				if (histogram[value] > histogramMax)
					histogramMax = histogram[value];
			}
			CalculateHistogramImage();
		}

		private void CalculateHistogramImage()
		{
			if (histogramImage != null) histogramImage.Dispose();
			histogramImage = new Bitmap(Width, Height);
			// Square-root scaling keeps rare values visible. With histogramScaling 1, the tallest
			// bin reaches the full height.
			float scaling = Height / (float) Math.Sqrt(histogramMax) * histogramScaling;
			for (int x = 0; x < Width; x++) 
			{
				for (int y = 1; y <= Height; y++) 
				{
					if (y < Math.Sqrt(histogram[ScreenToValues(x)]) * scaling)
						histogramImage.SetPixel(x, Height - y, histogramColor);
					else
						histogramImage.SetPixel(x, Height - y, Color.White);
				}
			}
			Invalidate();
		}

		/// <summary>
		/// Calculates the transfer function resulting from the current control points.
		/// The result is stored in the TransferFunction member.
		/// </summary>
		public void updateTransferFunction()
		{
			// Linearly interpolates opacity between consecutive curve points. The points are
			// assumed to be sorted by X.
			int trEnd = 1;		// next sample for which the transparency is to be calculated
			int trPoint = 1;	// next index in the curvePoints array whose point has not been used for interpolation yet
			int[] tr_function = new int[densityRange];
			if (curvePoints.Count > 0)
			{
				tr_function[0] = ((Point)curvePoints[0]).Y;	
			}

			while(trEnd < densityRange && trPoint < curvePoints.Count) 
			{
				Point current = (Point) curvePoints[trPoint];
				if (current.X == trEnd) 
				{
					// point is equal to sample
					tr_function[trEnd] = current.Y;
					++trEnd;
					++trPoint;
				} 
				else 
				{
					Point previous = (Point) curvePoints[trPoint-1];
					if (trEnd < current.X && trEnd > previous.X) 
					{
						float alpha = (float)(trEnd - previous.X) / (current.X - previous.X);
						// For example, previous (0,0) and current (100,200) at sample 25 give
						// alpha 0.25 and opacity 50.
						tr_function[trEnd] = (int)(alpha * current.Y + (1.0f-alpha) * previous.Y);
						++trEnd;
					}
					else 
					{
						++trPoint;
					}
				}
			}

			for (trEnd =0; trEnd < densityRange; trEnd++) 
			{
			    TransferFunction[trEnd] = Color.FromArgb(tr_function[trEnd], Color.White);
			}

			//colorregions
			for (trEnd = 1; trEnd < colorPoints.Count; trEnd += 2)
			{
				// Fills each region with its colour, from the left edge to the right edge
				// inclusive. Opacity is kept from the curve.
				for (trPoint = (int)colorPoints[trEnd-1]; trPoint <= (int)colorPoints[trEnd]; trPoint++)
				{
					TransferFunction[trPoint] = Color.FromArgb(tr_function[trPoint], (Color)colors[trEnd/2]);
				}
			}

			// Adds a fade outward from each edge over colorFade values. The blend goes left of
			// even (left) edges and right of odd (right) edges. Alpha starts near 1 and falls to
			// 0, blending into the colour already there.
			for (trEnd = 0; trEnd < colorPoints.Count; trEnd++) 
			{
				int mid = (int)colorPoints[trEnd];
				for (trPoint = 1; trPoint <= colorFade; trPoint++)
				{
					float alpha = 1 - ((1.0f / colorFade) * trPoint);
					mid = (trEnd%2 == 0 ? mid - 1 : mid + 1);
					// Fades that would run past either end of the value range are cut off.
					if (mid >=0 && mid < densityRange)
					{
						int r = (int)((alpha * ((Color)colors[trEnd/2]).R) + (1 - alpha) * TransferFunction[mid].R);
						int g = (int)((alpha * ((Color)colors[trEnd/2]).G) + (1 - alpha) * TransferFunction[mid].G);
						int b = (int)((alpha * ((Color)colors[trEnd/2]).B) + (1 - alpha) * TransferFunction[mid].B);
						TransferFunction[mid] = Color.FromArgb(tr_function[mid], r, g, b);
					}
				}
			}

			if (OnFunctionChanged != null)
				OnFunctionChanged(TransferFunction);
		}

		/// <summary>
		/// Saves the current transfer function to the specified file name.
		/// </summary>
		/// <param name="fileName">Name / path of the file to write to.</param>
		public void SaveTransferFunction(string fileName) 
		{
			Stream stream = null;
			try 
			{
				// Only the value-space lists are stored. The screen positions are rebuilt on load
				// to fit the current size.
				TransferFunction tr = new TransferFunction();
				tr.curvePoints = curvePoints;
				tr.colorPoints = colorPoints;
				tr.colors = colors;
				tr.colorFade = colorFade;
				stream = File.Create(fileName);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				bf.Serialize(stream, tr);
			}
			catch (Exception) 
			{
				MessageBox.Show("Unable to save to file " + fileName);
			}
			finally 
			{
				if (stream != null) stream.Close();
			}
		}

		/// <summary>
		/// Reads and replaces the transfer function with the one stored in a file.
		/// </summary>
		/// <param name="fileName">Name / path of the file to read.</param>
		public void OpenTransferFunction(string fileName) 
		{
			Stream stream = null;
			try 
			{
				stream = File.OpenRead(fileName);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// The binder limits which types the file may create to those this format contains.
				bf.Binder = new TransferFunctionBinder();
				TransferFunction tr = (TransferFunction) bf.Deserialize(stream);

				// replace old functions with new ones

				curvePoints = tr.curvePoints;
				curvePointsScreen = new ArrayList();
				for (int idx = 0; idx < curvePoints.Count; idx++)
				{
					curvePointsScreen.Add(ValuesToScreen((Point) curvePoints[idx]));
				}

				colorPoints = tr.colorPoints;
				colorPointsScreen = new ArrayList();
				for (int idx = 0; idx < colorPoints.Count; idx++)
				{
					colorPointsScreen.Add(ValuesToScreen((int) colorPoints[idx]));
				}
				colors = tr.colors;
				colorFade = tr.colorFade;

				// triggers update too
				updateTransferFunction();
				Invalidate();
			}
			catch (Exception)
			{
				MessageBox.Show("Unable to read file " + fileName);
			}
			finally 
			{
				if (stream != null) stream.Close();
			}
		}

		/// <summary>
		/// Restricts deserialization of transfer function files to the types they contain.
		/// </summary>
		private sealed class TransferFunctionBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(TransferFunction).FullName) return typeof(TransferFunction);
				if (typeName == typeof(ArrayList).FullName) return typeof(ArrayList);
				if (typeName == typeof(Point).FullName) return typeof(Point);
				if (typeName == typeof(Color).FullName) return typeof(Color);
				if (typeName == typeof(int).FullName) return typeof(int);
				throw new System.Runtime.Serialization.SerializationException("Unexpected type " + typeName);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code from the Visual Studio designer

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.contextMenuCurve = new System.Windows.Forms.ContextMenu();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.contextMenuColor = new System.Windows.Forms.ContextMenu();
			this.menuItemDeleteColorRegion = new System.Windows.Forms.MenuItem();
			this.menuItemSetColor = new System.Windows.Forms.MenuItem();
			// 
			// contextMenuCurve
			// 
			this.contextMenuCurve.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemDelete});
			// 
			// menuItemDelete
			// 
			this.menuItemDelete.Index = 0;
			this.menuItemDelete.Text = "Delete Point";
			this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
			// 
			// contextMenuColor
			// 
			this.contextMenuColor.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItemDeleteColorRegion,
																						 this.menuItemSetColor});
			// 
			// menuItemDeleteColorRegion
			// 
			this.menuItemDeleteColorRegion.Index = 0;
			this.menuItemDeleteColorRegion.Text = "Delete Color Region";
			this.menuItemDeleteColorRegion.Click += new System.EventHandler(this.menuItemDeleteColorRegion_Click);
			this.menuItemSetColor.Index = 1;
			this.menuItemSetColor.Text = "Set to current color";
			this.menuItemSetColor.Click += new System.EventHandler(this.menuItemSetColor_Click);
			this.Cursor = Cursors.Cross;
			Enabled = false;
			Name = "TransferFunctionControlGDI";
			Size = new System.Drawing.Size(150, 90);
			Resize += new System.EventHandler(this.TransferFunctionControlGDI_Resize);
			MouseUp += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseUp);
			Paint += new PaintEventHandler(this.TransferFunctionControlGDI_Paint);
			MouseMove += new MouseEventHandler(this.TransferFunctionControlGDI_MouseMove);
			MouseDown += new MouseEventHandler(this.TransferFunctionControlGDI_MouseDown);
		}

		private void TransferFunctionControlGDI_Paint(object sender, PaintEventArgs e)
		{
			g = e.Graphics;

			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.DrawImageUnscaled(histogramImage, 0, 0);
			// draw colorregions
			for (int cp = 0; cp < colorPointsScreen.Count; cp += 2)
			{
				Color c = (Color)colors[cp/2];
				Brush b = new SolidBrush(Color.FromArgb(64, c));
				g.FillRectangle(b, (int)colorPointsScreen[cp], 0, (int)colorPointsScreen[cp+1] - (int)colorPointsScreen[cp], Height);
				Brush bb = new SolidBrush(c);
				g.FillRectangle(bb, (int)colorPointsScreen[cp], 0, (int)colorPointsScreen[cp+1] - (int)colorPointsScreen[cp], 5);
				if (colorFade > 0)
				{
					int cfr = ValuesToScreen(colorFade);
					LinearGradientBrush lgbl = new LinearGradientBrush(new Point((int)colorPointsScreen[cp] - cfr - 1, 0), new Point((int)colorPointsScreen[cp] + 1, 0), Color.FromArgb(0, c), Color.FromArgb(64, c));
					LinearGradientBrush lgbr = new LinearGradientBrush(new Point((int)colorPointsScreen[cp+1] - 1, 0), new Point((int)colorPointsScreen[cp+1] + cfr + 1, 0), Color.FromArgb(64, c), Color.FromArgb(0, c));
					g.FillRectangle(lgbl, (int) colorPointsScreen[cp] - cfr, 0, cfr, Height);
					g.FillRectangle(lgbr, (int) colorPointsScreen[cp+1], 0, cfr, Height);
					lgbl.Dispose();
					lgbr.Dispose();
				}
				b.Dispose();
				bb.Dispose();
			}

			// curve connecting dots
			for (int i = 1; i < curvePointsScreen.Count; i++) 
				g.DrawLine(Pens.Black, (Point) curvePointsScreen[i-1], (Point) curvePointsScreen[i]);

			// draw dots
            // curvepoints
			if (!colorMode)
			{
				for (int i = 0; i < curvePointsScreen.Count; i++)
				{
						g.FillEllipse(Brushes.Red, ((Point)curvePointsScreen[i]).X - 2,
							((Point)curvePointsScreen[i]).Y - 2, 4, 4);
				}
			}
			else
			{
				for (int i = 0; i < colorPointsScreen.Count; i++)
				{
					g.DrawLine(Pens.Red, new Point((int)colorPointsScreen[i], 0), new Point((int)colorPointsScreen[i], Height));
				}
			}
		}

		private void TransferFunctionControlGDI_Resize(object sender, System.EventArgs e)
		{
			// Width 0 would make ScreenToValues divide by zero, and new Bitmap rejects a 0 size.
			if (Height != 0 & Width != 0)
			{
				for (int i = 0; i < curvePoints.Count; i++)
				{
					curvePointsScreen[i] = ValuesToScreen((Point) curvePoints[i]);
				}
				for (int cp = 0; cp < colorPoints.Count; cp++)
				{
					colorPointsScreen[cp] = ValuesToScreen((int) colorPoints[cp]);
				}
				CalculateHistogramImage();
				Invalidate();
			}
		}

		private void TransferFunctionControlGDI_MouseMoveCurvePoint(object sender, MouseEventArgs e)
		{
			MoveCurvePoint(e.X, e.Y);
		}

		private void TransferFunctionControlGDI_MouseMoveColorPoint(object sender, MouseEventArgs e)
		{
			MoveColorPoint(e.X);
		}

		private void TransferFunctionControlGDI_MouseMoveColorRegion(object sender, MouseEventArgs e)
		{
			MoveColorRegion(e.X);
		}

		private void TransferFunctionControlGDI_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				MoveFinished();
				this.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveCurvePoint);
				this.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveColorPoint);
				this.MouseMove -= new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveColorRegion);
			}
		}

		/// <summary>
		/// Picks the point, edge or region under the mouse the way TransferFunctionControlGDI_MouseMove
		/// shows it with its cursors. A left click elsewhere inserts a curve point or a colour region
		/// and picks it, so a drag moves it; a right click opens the context menu.
		/// </summary>
		private void TransferFunctionControlGDI_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!colorMode)
			{
				for (int i = 0; i < curvePointsScreen.Count; i++)
				{
					Point cPoint = (Point) curvePointsScreen[i];
					if ((e.X >= cPoint.X - clickRadius && e.X <= cPoint.X + clickRadius) &&
						(e.Y >= cPoint.Y - clickRadius && e.Y <= cPoint.Y + clickRadius))
					{
						if (e.Button == MouseButtons.Left)
						{
							setCurrentCurvePoint(i);
							this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveCurvePoint);
						}
						// The first and last points stay pinned to the ends of the range.
						else if (e.Button == MouseButtons.Right && i > 0 && i < curvePointsScreen.Count - 1)
						{
							setCurrentCurvePoint(i);
							contextMenuCurve.Show(this, new Point(e.X, e.Y));
						}
						return;
					}
				}
				if (e.Button == MouseButtons.Left)
				{
					int index = InsertCurvePoint(e.X, e.Y);
					if (index > 0)
					{
						setCurrentCurvePoint(index);
						this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveCurvePoint);
					}
					Invalidate();
				}
			}
			else
			{
				for (int i = 0; i < colorPointsScreen.Count; i++)
				{
					int cPoint = (int)colorPointsScreen[i];
					bool onEdge = e.X >= cPoint - clickRadius && e.X <= cPoint + clickRadius;
					// Past this edge, or in the gap before a region.
					if (!onEdge && cPoint <= e.X) continue;
					if (!onEdge && i % 2 == 0) break;
					int left = i - i % 2;
					if (e.Button == MouseButtons.Right)
					{
						// Both menu items read currentPointIndex as the region's left edge.
						currentPointIndex = left;
						contextMenuColor.Show(this, new Point(e.X, e.Y));
					}
					else if (e.Button == MouseButtons.Left && onEdge)
					{
						setCurrentColorPoint(i);
						this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveColorPoint);
					}
					else if (e.Button == MouseButtons.Left)
					{
						// MoveColorRegion moves the region between its neighbours.
						currentPointIndex = left;
						currentPoint.X = e.X;
						leftBoundary = left > 0 ? (int)colorPointsScreen[left - 1] : 0;
						rightBoundary = left + 2 < colorPointsScreen.Count ? (int)colorPointsScreen[left + 2] : Width - 1;
						this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveColorRegion);
					}
					return;
				}
				if (e.Button == MouseButtons.Left)
				{
					// The new region's right edge is picked, so a drag widens it.
					setCurrentColorPoint(InsertColorRegion(e.X));
					this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TransferFunctionControlGDI_MouseMoveColorPoint);
					Invalidate();
				}
			}
		}

		private void TransferFunctionControlGDI_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (!colorMode)
			{
				// The cursor changes to SizeAll over a curve point, within clickRadius pixels in
				// both axes.
				for (int i = 0; i < curvePointsScreen.Count; i++)
				{
					Point cPoint = (Point) curvePointsScreen[i];
					if ((e.X >= cPoint.X - clickRadius && e.X <= cPoint.X + clickRadius) &&
						(e.Y >= cPoint.Y - clickRadius && e.Y <= cPoint.Y + clickRadius))
					{
						Cursor = Cursors.SizeAll;
						break;
					}
					else
					{
						Cursor = Cursors.Cross;
					}
				}
			}
			else
			{
				Cursor = Cursors.UpArrow;
				// The cursor shows VSplit on an edge, SizeAll inside a region, and UpArrow in a
				// gap where a new region would go.
				for (int i = 0; i < colorPointsScreen.Count; i++)
				{
					int cPoint = (int)colorPointsScreen[i];
					if ((e.X >= cPoint - clickRadius && e.X <= cPoint + clickRadius))
					{
						Cursor = Cursors.VSplit;
						break;
					}
					else if (i % 2 == 0 && cPoint > e.X)
					{
						Cursor = Cursors.UpArrow;
						break;
					}
					else if (cPoint > e.X)
					{
						Cursor = Cursors.SizeAll;
						break;
					}
				}
			}
		}

		private void menuItemDelete_Click(object sender, System.EventArgs e)
		{
			curvePoints.RemoveAt(currentPointIndex);
			curvePointsScreen.RemoveAt(currentPointIndex);
			updateTransferFunction();
			Invalidate();
		}

		private void menuItemDeleteColorRegion_Click(object sender, System.EventArgs e)
		{
			// Removing at the same index twice takes out the left edge and then the right edge,
			// which has shifted down into that slot.
			colorPoints.RemoveAt(currentPointIndex);
			colorPoints.RemoveAt(currentPointIndex);
			colorPointsScreen.RemoveAt(currentPointIndex);
			colorPointsScreen.RemoveAt(currentPointIndex);
			colors.RemoveAt(currentPointIndex/2);
			updateTransferFunction();
			Invalidate();
		}

		private void menuItemSetColor_Click(object sender, System.EventArgs e)
		{
			colors[currentPointIndex/2] = currentColor;
			updateTransferFunction();
			Invalidate();
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Contains the data needed for storing and loading transfer functions.
	/// </summary>
	[Serializable]
	public class TransferFunction 
	{
		public ArrayList curvePoints;
		public ArrayList colorPoints;
		public ArrayList colors;
		public int colorFade;
	}
}
