/*
 * Lets the user lay thumbnails out as a grid of rows or columns and previews the result. The first
 * paint picks a grid from the thumb count. BuildMatrix then deals the thumbs into groups and
 * records each one's aspect ratio, and ResizeMatrix scales every group to fill the target width
 * (row mode) or height (column mode), giving each cell its corner points. The text-box and radio
 * handlers rebuild or rescale after edits, keep the other target dimension in step and store both
 * targets with RegistryUtils. OnPaint draws the cells as red rectangles, and the matrix and
 * imageLookups fields hold the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

using ImageEngine;
using static ImageEngine.AutoBuilder;

namespace TorreNex 
{
  partial class AutoArrange : Form
  {
    #region Private fields
    /// <summary>
    /// Null until the first paint; each entry is a row in row mode and a column in column mode.
    /// </summary>
    MyMatrix        matrix         = null;
    Thumbs          thumbs         = null;
    Bitmap          bitmap         = null;
    BuildParams     buildParams    = null;
    /// <summary>
    /// Refilled by each resize with the placed cells in group order; it is cleared first so no
    /// stale cells remain.
    /// </summary>
    ImageLookups    imageLookups   = new ImageLookups();
    private IContainer components  = null;
    #endregion

    #region Internal properties
    /// <summary>
    /// int.Parse throws a FormatException if the box text is not an integer; OnPaint divides cell
    /// positions by this value.
    /// </summary>
    internal int TargetWidth
    {
      get { return int.Parse(textBoxWidth.Text); }
    }

    internal int TargetHeight
    {
      get { return int.Parse(textBoxHeight.Text); }
    }

    public ImageLookups ImageLookups
    {
      get { return imageLookups; }
    }
    #endregion

    #region Construction
    /// <summary>
    /// No matrix is made here; the first OnPaint builds it from the thumb count.
    /// </summary>
    internal AutoArrange(Bitmap bitmap, BuildParams buildParams, Thumbs thumbs)
    {
      this.bitmap     = bitmap;
      this.buildParams = buildParams;
      this.thumbs      = thumbs;
      InitializeComponent();
    }
    #endregion
  
    #region Private methods

    #region Build and resize matrix
    /// <summary>
    /// Thumbs are dealt out in order, and each quota is the remaining thumbs divided by the
    /// remaining groups. Example: 10 thumbs in 3 groups get quotas 3, then 7/2 = 3, then 4/1 = 4,
    /// so the groups hold 3, 3 and 4.
    /// </summary>
    private void BuildMatrix(int rowsOrColumns)
    {
      if (radioButtonRowMatrix.Checked)
        textNumRows.Text = rowsOrColumns.ToString();
      else if (radioButtonColumnMatrix.Checked)
        textNumColumns.Text = rowsOrColumns.ToString();

      // A new matrix each time, so scaled values from an earlier layout never carry over.
      matrix = new MyMatrix();

      for (int row = 0; row < rowsOrColumns; ++row)
        matrix.Add(new Row());

      int thumbsLeft = thumbs.Count;
      int group = 0;
      int groupsLeft = rowsOrColumns;
      int groupQuota = thumbsLeft / groupsLeft;
      for (int i = 0; i < thumbs.Count; ++i)
      {
        try
        {
          Thumb thumb = thumbs[i];
          ThumbLookup tLookup = new ThumbLookup();
          tLookup.name = thumb.UrlOrFileName;
          tLookup.title = thumb.title;
          tLookup.site = thumb.site;

          // A zero dimension means no size was recorded, so the ratio is read from the image file;
          // any exception there skips the thumb.
          if (thumb.size.Width == 0 || thumb.size.Height == 0)
          {
            string fileName = Utils.UrlToFilename(thumb.name);
            using (Image image = Image.FromFile(fileName))
            {
              if (radioButtonRowMatrix.Checked)
              {
                // Row mode stores width per unit height, so a 300x200 image gets rw 1.5 and rh 1;
                // column mode mirrors this with height per unit width.
                tLookup.rw = image.PhysicalDimension.Width / image.PhysicalDimension.Height;
                tLookup.rh = 1;
              }
              else if (radioButtonColumnMatrix.Checked)
              {
                tLookup.rh = image.PhysicalDimension.Height / image.PhysicalDimension.Width;
                tLookup.rw = 1;
              }
            }
          }
          else
          {
            if (radioButtonRowMatrix.Checked)
            {
              tLookup.rw = (float)thumb.size.Width / thumb.size.Height;
              tLookup.rh = 1;
            }
            else if (radioButtonColumnMatrix.Checked)
            {
              tLookup.rh = (float)thumb.size.Height / thumb.size.Width;
              tLookup.rw = 1;
            }
          }
          matrix[group].Add(tLookup);
        }
        catch (Exception)
        {
          /* Ignore this failed image */
        }
        finally
        {
          // Counts visited thumbs, skipped ones included, so the next quota divides only the
          // thumbs still to be dealt.
          thumbsLeft--;
        }

        // A skipped thumb still uses up a slot, so its group ends up one cell short.
        groupQuota--;
        if (groupQuota <= 0)
        {
          groupsLeft--;
          group++;
          if (groupsLeft > 0)
            groupQuota = thumbsLeft / groupsLeft;
        }
      }

      ResizeMatrix();
    }

    private void ResizeMatrix()
    {
      if (radioButtonRowMatrix.Checked)
        ResizeRowMatrix();
      else if (radioButtonColumnMatrix.Checked)
        ResizeColumnMatrix();
    }

    /// <summary>
    /// Scales each row so its widths sum to the target width while each cell keeps its ratio; the
    /// scale factor becomes the row height. Example: target 1600 and ratios 1.5 and 0.5 sum to 2,
    /// giving factor 800, cells of 1200x800 and 400x800 at x 0 and 1200, and a row height of 800.
    /// </summary>
    private void ResizeRowMatrix()
    {
      imageLookups.Clear();

      float scaledHeightFloat = 0;
      float scaledWidthFloat  = 0;

      // If the text does not parse, TryParse leaves the width at 0 and every cell scales to zero.
      float.TryParse(textBoxWidth.Text, out scaledWidthFloat);

      float matrixTop  = 0;
      for (int row = 0; row < matrix.Count; ++row)
      {
        // The first guess may ask for more rows than there are thumbs; the empty ones take no room.
        if (matrix[row].Count == 0)
          continue;
        /* Calculate the total ratio width, and use that in calculating scaleFactor */
        float matrixWidth = 0;
        for (int column = 0; column < matrix[row].Count; ++column)
          matrixWidth += matrix[row][column].rw;

        float scaleFactor = scaledWidthFloat / matrixWidth;
      
        float matrixLeft = 0;
        for (int column = 0; column < matrix[row].Count; ++column)
        {
          ThumbLookup tLookup = matrix[row][column];
          // Scaling in place lets later calls rescale: after one pass a row's widths sum to the
          // old target, so the next factor is the new target over the old.
          tLookup.rw         *= scaleFactor;
          tLookup.rh         *= scaleFactor;

          imageLookups.Add(tLookup);

          // Corners run top-left, top-right, bottom-right, bottom-left; OnPaint reads entries 0, 1
          // and 3.
          tLookup.points = new PointF[] 
          {
            new PointF(matrixLeft, matrixTop), 
            new PointF(tLookup.rw+matrixLeft, matrixTop),
            new PointF(tLookup.rw+matrixLeft, tLookup.rh+matrixTop),
            new PointF(matrixLeft, tLookup.rh+matrixTop),
          };

          matrixLeft += tLookup.rw;
        }
        // Every cell in a row shares one height, so the first cell gives the row height.
        scaledHeightFloat += matrix[row][0].rh;

        matrixTop += matrix[row][0].rh;
      }

      // matrix.size truncates to whole pixels while the height box is rounded, so a total of
      // 1199.6 gives 1199 in the size and 1200 in the box.
      scaledWidthFloat  = (int)scaledWidthFloat;
      scaledHeightFloat = (int)scaledHeightFloat;

      matrix.size        = new SizeF(scaledWidthFloat, scaledHeightFloat);
      // The height box gets the rows' total rounded to a whole pixel; its handler leaves it alone
      // in row mode.
      textBoxHeight.Text = ((int)Math.Round(matrixTop)).ToString();
    }

    /// <summary>
    /// Column-mode mirror: each column is scaled to the target height and placed to the right of
    /// the one before it, and the summed column widths go to the width box.
    /// </summary>
    private void ResizeColumnMatrix()
    {
      imageLookups.Clear();

      float scaledWidthFloat  = 0;
      float scaledHeightFloat = 0;
      float.TryParse(textBoxHeight.Text, out scaledHeightFloat);
    
      float matrixLeft = 0;

      for (int column = 0; column < matrix.Count; ++column)
      {
        if (matrix[column].Count == 0)
          continue;
        float matrixHeight = 0;
        for (int row = 0; row < matrix[column].Count; ++row)
          matrixHeight += matrix[column][row].rh;

        float scaleFactor = scaledHeightFloat / matrixHeight;

        float matrixTop = 0;

        for (int row = 0; row < matrix[column].Count; ++row)
        {
          ThumbLookup tLookup = matrix[column][row];
          tLookup.rw *= scaleFactor;
          tLookup.rh *= scaleFactor;

          imageLookups.Add(tLookup);

          tLookup.points = new PointF[] 
          {
            new PointF(matrixLeft, matrixTop), 
            new PointF(tLookup.rw+matrixLeft, matrixTop),
            new PointF(tLookup.rw+matrixLeft, tLookup.rh+matrixTop),
            new PointF(matrixLeft, tLookup.rh+matrixTop),
          };

          matrixTop += tLookup.rh;
        }
        scaledWidthFloat += matrix[column][0].rw;

        matrixLeft += matrix[column][0].rw;
      }
      scaledWidthFloat = (int)scaledWidthFloat;
      scaledHeightFloat = (int)scaledHeightFloat;

      matrix.size = new SizeF(scaledWidthFloat, scaledHeightFloat);
      // This write does not rescale, because textBoxWidth_TextChanged returns at once in column
      // mode.
      textBoxWidth.Text = ((int)Math.Round(matrixLeft)).ToString();
    }
    #endregion

    #region Calculate matrix size
    /// <summary>
    /// Searches for a width-by-height grid whose width is under twice its height, raising the count
    /// until one fits; height is the largest divisor found below the square root. Example: 12 has
    /// divisors 2 and 3, giving 4 by 3. For 7, the counts 7, 9 and 11 have no divisor, and 8 and 10
    /// give ratios of 2 or more, so the search ends at 12 with 4 by 3.
    /// </summary>
    private Size FindMatrixSize(int count)
    {
      while (true)
      {
        List<int> divisors = GetDivisors(count);
        if (divisors.Count > 0)
        {
          int height = divisors[divisors.Count - 1];
          int width  = count / height;

          if ((width / (double) height) < 2.0)
            return new Size(width, height);
        }
        ++count;
      }
    }

    private List<int> GetDivisors(int value)
    {
      List<int> divisors = new List<int>();
      // The bound is strict, so a perfect square's root is not counted; 9 yields no divisors at
      // all.
      for (int i = 2; i < Math.Sqrt(value); ++i)
      {
        if (value % i == 0)
          divisors.Add(i);
      }
      
      return divisors;
    }
    #endregion

    #endregion

    #region Event handlers
    protected override void OnPaint(PaintEventArgs e)
    {
      Graphics g = e.Graphics;

      // The first paint chooses the grid, fills both count boxes and builds the matrix with the
      // grid's height as the group count.
      if (matrix == null)
      {
        Size size = FindMatrixSize(thumbs.Count);

        // Handlers are detached while the boxes are filled, so these writes do not each start a
        // build.
        EventHandler eh = new EventHandler(textNumRows_TextChanged);
        textNumRows.TextChanged -= eh;
        textNumRows.Text = size.Height.ToString();
        textNumRows.TextChanged += eh;

        eh = new EventHandler(textNumColumns_TextChanged);
        textNumColumns.TextChanged -= eh;
        textNumColumns.Text = size.Width.ToString();
        textNumColumns.TextChanged += eh;

        BuildMatrix(size.Height);
      }

      /* Calculate preview rectangle */
      int width  = panelPreview.Width;
      int height = panelPreview.Height;

      // The longer side of the layout fills the panel. Example: a 1600x1200 layout in the 320x320
      // panel gets height 1200*320/1600 = 240.
      if (matrix.size.Width > matrix.size.Height)
        height = (int) (matrix.size.Height * panelPreview.Width / matrix.size.Width);
      else
        width = (int) (matrix.size.Width * panelPreview.Height / matrix.size.Height);

      // Centred on the panel's place in form coordinates, since the form's Graphics does the
      // drawing; a height of 240 gives a top offset of 40, and both sides are one pixel smaller.
      Rectangle preview = new Rectangle
      (
        panelPreview.Left + (panelPreview.Width - width) / 2,
        panelPreview.Top  + (panelPreview.Height - height) / 2,
        width-1, height-1
      );
      
      foreach (ThumbLookup lookup in ImageLookups)
      {
        // Cells are mapped from target pixels to the preview by dividing by the target size boxes,
        // so those boxes must hold the size the layout was scaled to.
        float left   = preview.Left + preview.Width * lookup.points[0].X / TargetWidth;
        float top    = preview.Top  + preview.Height * lookup.points[0].Y / TargetHeight;
        float cellWidth  = (lookup.points[1].X - lookup.points[0].X) * preview.Width / TargetWidth;
        float cellHeight = (lookup.points[3].Y - lookup.points[0].Y) * preview.Height / TargetHeight;

        g.DrawRectangle(Pens.Red, left, top, cellWidth, cellHeight);
      }
    }

    /// <summary>
    /// Row mode only. A positive width rescales the layout and sets the height from the current
    /// aspect; other text is replaced by the stored width.
    /// </summary>
    private void textBoxWidth_TextChanged(object sender, EventArgs e)
    {
      int width;

      // In column mode ResizeColumnMatrix writes this box; rescaling from that write again would
      // repeat without end for a layout taller than wide.
      if (!radioButtonRowMatrix.Checked)
        return;

      if (int.TryParse(textBoxWidth.Text, out width) && width > 0)
      {
        this.Invalidate();

        // The height handler stays detached through the update; ResizeMatrix then overwrites the
        // height with the rounded total of the rows.
        EventHandler eventHandler = new EventHandler(textBoxHeight_TextChanged);
        textBoxHeight.TextChanged -= eventHandler;
        // Example: a 1600x1200 layout and a new width of 800 give a height of 600.
        this.textBoxHeight.Text = ((int)(matrix.size.Height * width / matrix.size.Width)).ToString();
        RegistryUtils.Write("TargetWidth", textBoxWidth.Text);
        RegistryUtils.Write("TargetHeight", textBoxHeight.Text);
        ResizeMatrix();
        textBoxHeight.TextChanged += eventHandler;
      }
      else
      {
        // Setting the text raises this handler again, which then handles the stored value.
        textBoxWidth.Text = RegistryUtils.Read("TargetWidth");
      }
    }

    private void textBoxHeight_TextChanged(object sender, EventArgs e)
    {
      int height;

      // As for the width: only the column-mode driver.
      if (!radioButtonColumnMatrix.Checked)
        return;

      if (int.TryParse(textBoxHeight.Text, out height) && height > 0)
      {
        this.Invalidate();

        EventHandler eventHandler = new EventHandler(textBoxWidth_TextChanged);
        textBoxWidth.TextChanged -= eventHandler;
        // Example: a 1200x1600 layout and a new height of 800 give a width of 600.
        this.textBoxWidth.Text = ((int)(matrix.size.Width * height / matrix.size.Height)).ToString();
        RegistryUtils.Write("TargetWidth", textBoxWidth.Text);
        RegistryUtils.Write("TargetHeight", textBoxHeight.Text);
        ResizeMatrix();
        textBoxWidth.TextChanged += eventHandler;
      }
      else
      {
        textBoxHeight.Text = RegistryUtils.Read("TargetHeight");
      }
    }
    #endregion

    private void AutoArrange_Load(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Clamps the row count between 1 and the thumb count and writes any clamped value back with
    /// this handler detached, then rebuilds.
    /// </summary>
    private void textNumRows_TextChanged(object sender, EventArgs e)
    {
      int rows;

      if (int.TryParse(textNumRows.Text, out rows))
      {
        EventHandler eventHandler = new EventHandler(textNumRows_TextChanged);
        textNumRows.TextChanged -= eventHandler;

        if (rows >= thumbs.Count)
        {
          rows = thumbs.Count;
          textNumRows.Text = rows.ToString();
        }

        if (rows <= 0)
        {
          rows = 1;
          textNumRows.Text = rows.ToString();
        }

        this.Invalidate();
        BuildMatrix(rows);
        textNumRows.TextChanged += eventHandler;
      }
    }

    private void textNumColumns_TextChanged(object sender, EventArgs e)
    {
      int columns;

      // Unlike the rows handler, this one ignores zero or negative text rather than raising it to
      // 1.
      if (int.TryParse(textNumColumns.Text, out columns) && columns > 0)
      {
        EventHandler eventHandler = new EventHandler(textNumColumns_TextChanged);
        textNumColumns.TextChanged -= eventHandler;

        if (columns >= thumbs.Count)
        {
          columns = thumbs.Count;
          textNumColumns.Text = columns.ToString();
        }

        if (columns <= 0)
        {
          columns = 1;
          textNumColumns.Text = columns.ToString();
        }

        this.Invalidate();
        BuildMatrix(columns);
        textNumColumns.TextChanged += eventHandler;
      }
    }

    /// <summary>
    /// Enables the row-count group and the width box, the inputs that drive row mode; it rebuilds
    /// only while this button is checked and the rows box holds a positive count.
    /// </summary>
    private void radioButtonRowMatrix_CheckedChanged(object sender, EventArgs e)
    {
      groupBoxRowMatrix.Enabled      = true;
      groupBoxColumnMatrix.Enabled   = false;
      textBoxHeight.Enabled    = false;
      textBoxWidth.Enabled     = true;

      int rows;

      if (radioButtonRowMatrix.Checked && int.TryParse(textNumRows.Text, out rows) && rows > 0)
        BuildMatrix(rows);

      panelPreview.Invalidate();
    }

    /// <summary>
    /// Column-mode counterpart: enables the column-count group and the height box, and rebuilds
    /// from the columns box.
    /// </summary>
    private void radioButtonColumnMatrix_CheckedChanged(object sender, EventArgs e)
    {
      groupBoxRowMatrix.Enabled    = false;
      groupBoxColumnMatrix.Enabled = true;
      textBoxHeight.Enabled        = true;
      textBoxWidth.Enabled         = false;

      int columns;

      if (radioButtonColumnMatrix.Checked && int.TryParse(textNumColumns.Text, out columns) && columns > 0)
        BuildMatrix(columns);

      panelPreview.Invalidate();
    }
  }

  /// <summary>
  /// One group of cells: a row in row mode, a column in column mode.
  /// </summary>
  internal class Row : List<ThumbLookup>
  {
    public Row
        ()
    {
    }
  }

  internal class MyMatrix : List<Row>
  {
    /// <summary>
    /// Layout size in whole pixels, set by the resize methods; OnPaint and the target-size handlers
    /// read its aspect from here.
    /// </summary>
    public SizeF size;

    public MyMatrix
        ()
    {
    }
  }
}
