/*
 * Shows a fixed tool dialog where the user picks one of five HTML outputs for a bitmap and its
 * list of clickable four-point polygons, and then writes that output. The radio handlers enable or
 * disable the magnifier radius group and the viewer size group to match the choice, and OK closes
 * the dialog with DialogResult.OK. Save reads the checked button and hands the file name, bitmap
 * and polygon list to one writer. The writers produce an image-map page with a JPEG, a
 * magnifying-glass page with a JPEG, or one of three deep-zoom pages that share a <name>_files
 * folder filled by ImagePyramid.Save. SaveMap and SaveJSONMap turn the polygon list into an HTML
 * map or a script function, and each writer first stores the output directory under LastDirectory.
 */
namespace TorreNex
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using System.Windows.Forms;

    public class htmlOptions : Form
    {
        /// <summary>
        /// The five radio buttons are all direct children of the form, so they act as one group and
        /// at most one is checked at a time. Save tests them in a fixed order.
        /// </summary>
        private RadioButton radioImageMap;
        private RadioButton radioMagnifyingGlass;
        private Button buttonOK;
        private Label label2;
        private TextBox textImageHeight;
        private Label label1;
        private TextBox textImageWidth;
        private Label label3;
        private TextBox textBoxRadius;
        private RadioButton radioSilverlight;
        private RadioButton radioSeadragon;
        /// <summary>
        /// groupBoxMG holds only the radius box, and groupBoxViewer holds the width and height
        /// boxes. Disabling a group disables the boxes inside it, but Save still reads their text.
        /// </summary>
        private GroupBox groupBoxMG;
        private GroupBox groupBoxViewer;
        private RadioButton radioFlash;

        /// <summary>
        /// Disposes the designer container only when called through Dispose() and when it exists.
        /// base.Dispose then disposes the form and the controls it owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control. The defaults are radius "100" and width and height
        /// "100%", with the SaveSilverlight button checked. The starting Enabled flags are set to
        /// match that choice: the radius group off and the size group on. Layout is suspended
        /// around the setup so all positions are applied in one pass at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new Label();
            this.textBoxRadius = new TextBox();
            this.label2 = new Label();
            this.textImageHeight = new TextBox();
            this.label1 = new Label();
            this.textImageWidth = new TextBox();
            this.radioImageMap = new RadioButton();
            this.radioMagnifyingGlass = new RadioButton();
            this.buttonOK = new Button();
            this.radioSilverlight = new RadioButton();
            this.radioSeadragon = new RadioButton();
            this.groupBoxMG = new GroupBox();
            this.groupBoxViewer = new GroupBox();
            this.radioFlash = new RadioButton();
            this.groupBoxMG.SuspendLayout();
            this.groupBoxViewer.SuspendLayout();
            base.SuspendLayout();
            this.label3.Location = new Point(12, 0x1b);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x93, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = Resource.ViewerRadius;
            this.textBoxRadius.Location = new Point(0xa5, 0x18);
            this.textBoxRadius.Name = "textBoxRadius";
            this.textBoxRadius.Size = new Size(0x31, 20);
            this.textBoxRadius.TabIndex = 4;
            this.textBoxRadius.Text = "100";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x10, 0x35);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x49, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = Resource.ImageHeight;
            this.textImageHeight.Location = new Point(0xa9, 50);
            this.textImageHeight.Name = "textImageHeight";
            this.textImageHeight.Size = new Size(0x31, 20);
            this.textImageHeight.TabIndex = 2;
            this.textImageHeight.Text = "100%";
            this.textImageHeight.TextChanged += new EventHandler(this.textImageHeight_TextChanged);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x10, 0x1a);
            this.label1.Name = "label1";
            this.label1.Size = new Size(70, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = Resource.ImageWidth;
            this.textImageWidth.Location = new Point(0xa9, 0x17);
            this.textImageWidth.Name = "textImageWidth";
            this.textImageWidth.Size = new Size(0x31, 20);
            this.textImageWidth.TabIndex = 0;
            this.textImageWidth.Text = "100%";
            this.radioImageMap.AutoSize = true;
            this.radioImageMap.Location = new Point(0x10, 0x51);
            this.radioImageMap.Name = "radioImageMap";
            this.radioImageMap.Size = new Size(0x4e, 0x11);
            this.radioImageMap.TabIndex = 1;
            this.radioImageMap.Text = Resource.ImageMap;
            this.radioImageMap.UseVisualStyleBackColor = true;
            this.radioImageMap.CheckedChanged += new EventHandler(this.radioImageMap_CheckedChanged);
            this.radioMagnifyingGlass.AutoSize = true;
            this.radioMagnifyingGlass.Location = new Point(0x10, 0x68);
            this.radioMagnifyingGlass.Name = "radioMagnifyingGlass";
            this.radioMagnifyingGlass.Size = new Size(0x69, 0x11);
            this.radioMagnifyingGlass.TabIndex = 2;
            this.radioMagnifyingGlass.Text = Resource.MagnifyingGlass;
            this.radioMagnifyingGlass.UseVisualStyleBackColor = true;
            this.radioMagnifyingGlass.CheckedChanged += new EventHandler(this.radioMagnifyingGlass_CheckedChanged);
            this.buttonOK.Location = new Point(0xac, 280);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(0x4b, 0x17);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = Resource.OK;
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.radioSilverlight.AutoSize = true;
            this.radioSilverlight.Checked = true;
            this.radioSilverlight.Location = new Point(0x10, 12);
            this.radioSilverlight.Name = "radioSilverlight";
            this.radioSilverlight.Size = new Size(0x81, 0x11);
            this.radioSilverlight.TabIndex = 4;
            this.radioSilverlight.TabStop = true;
            this.radioSilverlight.Text = Resource.SilverlightDeepZoom;
            this.radioSilverlight.UseVisualStyleBackColor = true;
            this.radioSilverlight.CheckedChanged += new EventHandler(this.radioDeepZoom_CheckedChanged);
            this.radioSeadragon.AutoSize = true;
            this.radioSeadragon.Location = new Point(0x10, 0x3a);
            this.radioSeadragon.Name = "radioSeadragon";
            this.radioSeadragon.Size = new Size(0x9f, 0x11);
            this.radioSeadragon.TabIndex = 5;
            this.radioSeadragon.Text = Resource.SeadragonDeepZoom;
            this.radioSeadragon.UseVisualStyleBackColor = true;
            this.radioSeadragon.CheckedChanged += new EventHandler(this.radioSeadragon_CheckedChanged);
            this.groupBoxMG.Controls.Add(this.label3);
            this.groupBoxMG.Controls.Add(this.textBoxRadius);
            this.groupBoxMG.Enabled = false;
            this.groupBoxMG.Location = new Point(0x10, 0x89);
            this.groupBoxMG.Name = "groupBoxMG";
            this.groupBoxMG.Size = new Size(0xeb, 50);
            this.groupBoxMG.TabIndex = 6;
            this.groupBoxMG.TabStop = false;
            this.groupBoxMG.Text = Resource.MagnifyingGlassProperties;
            this.groupBoxViewer.Controls.Add(this.textImageHeight);
            this.groupBoxViewer.Controls.Add(this.label1);
            this.groupBoxViewer.Controls.Add(this.textImageWidth);
            this.groupBoxViewer.Controls.Add(this.label2);
            this.groupBoxViewer.Enabled = true;
            this.groupBoxViewer.Location = new Point(12, 0xc1);
            this.groupBoxViewer.Name = "groupBoxViewer";
            this.groupBoxViewer.Size = new Size(0xeb, 0x51);
            this.groupBoxViewer.TabIndex = 7;
            this.groupBoxViewer.TabStop = false;
            this.groupBoxViewer.Text = Resource.ViewerProperties;
            this.radioFlash.AutoSize = true;
            this.radioFlash.Location = new Point(0x10, 0x23);
            this.radioFlash.Name = "radioFlash";
            this.radioFlash.Size = new Size(0x6d, 0x11);
            this.radioFlash.TabIndex = 8;
            this.radioFlash.Text = Resource.FlashOpenZoom;
            this.radioFlash.UseVisualStyleBackColor = true;
            this.radioFlash.CheckedChanged += new EventHandler(this.radioFlash_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x107, 0x136);
            base.Controls.Add(this.radioFlash);
            base.Controls.Add(this.groupBoxViewer);
            base.Controls.Add(this.groupBoxMG);
            base.Controls.Add(this.radioSeadragon);
            base.Controls.Add(this.radioSilverlight);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.radioMagnifyingGlass);
            base.Controls.Add(this.radioImageMap);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "htmlOptions";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resource.SaveHtmlOptions;
            this.groupBoxMG.ResumeLayout(false);
            this.groupBoxMG.PerformLayout();
            this.groupBoxViewer.ResumeLayout(false);
            this.groupBoxViewer.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Only set to null here, so Dispose finds nothing in it to release.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// The dialog starts in the state InitializeComponent sets, and no handler runs until the
        /// user changes the selection.
        /// </summary>
        public htmlOptions()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The magnifying-glass page uses all three boxes: the radius for the glass, and width and
        /// height for the displayed image.
        /// </summary>
        private void radioMagnifyingGlass_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxMG.Enabled = true;
            this.groupBoxViewer.Enabled = true;
        }

        /// <summary>
        /// SaveImageMap reads none of the text boxes, so both groups are turned off.
        /// </summary>
        private void radioImageMap_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxMG.Enabled = false;
            this.groupBoxViewer.Enabled = false;
        }

        /// <summary>
        /// Each handler sets the groups without checking whether its own button became checked or
        /// unchecked. The groups therefore end in the state set by whichever handler runs last.
        /// </summary>
        private void radioDeepZoom_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxMG.Enabled = false;
            this.groupBoxViewer.Enabled = true;
        }

        private void radioFlash_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxMG.Enabled = false;
            this.groupBoxViewer.Enabled = true;
        }

        /// <summary>
        /// SaveDeepZoomSeadragon passes the width and height text to the embed call, but it has no
        /// use for the radius.
        /// </summary>
        private void radioSeadragon_CheckedChanged(object sender, EventArgs e)
        {
            this.groupBoxMG.Enabled = false;
            this.groupBoxViewer.Enabled = true;
        }

        private void textImageHeight_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sets the result that ShowDialog returns to the caller. The choice stays readable from
        /// the radio buttons after the dialog closes, which is what Save relies on.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            base.DialogResult = DialogResult.OK;
            base.Close();
        }

        /// <summary>
        /// The checked radio button picks the writer, and anything not matched falls through to the
        /// magnifying glass. Any exception ends the save here without the preview prompt. The
        /// deep-zoom writers show their own error box before passing the exception on; for the
        /// others the exception's message is shown here.
        /// </summary>
        internal void Save(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            try
            {
                if (this.radioImageMap.Checked)
                {
                    this.SaveImageMap(filename, bitmap, imageMapList);
                }
                else if (this.radioSilverlight.Checked)
                {
                    this.SaveSilverlight(filename, bitmap, imageMapList);
                }
                else if (this.radioFlash.Checked)
                {
                    this.SaveFlash(filename, bitmap, imageMapList);
                }
                else if (this.radioSeadragon.Checked)
                {
                    this.SaveDeepZoomSeadragon(filename, bitmap, imageMapList);
                }
                else
                {
                    this.SaveMagnifyingGlass(filename, bitmap, imageMapList);
                }
                // The preview prompt is reached only if the chosen writer returned without
                // throwing.
                if (DialogResult.Yes == MessageBox.Show(Resource.PreviewInBrowser, Resource.TorreNex, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                {
                    // Passes the html file path as the argument to the browser program that
                    // Utils.GetDefaultBrowserPath returns.
                    Process.Start(Utils.GetDefaultBrowserPath(), filename);
                }
            }
            catch (Exception exception)
            {
                if (this.radioImageMap.Checked || this.radioMagnifyingGlass.Checked)
                    MessageBox.Show(exception.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes a page with a client-side image map over a JPEG of the bitmap. Clicking an area
        /// opens the linked image in a floating box that grows in place, and clicking the box
        /// shrinks it away.
        /// </summary>
        private void SaveImageMap(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(filename));
            string path = filename.Replace(".html", ".jpg");
            StreamWriter sw = File.CreateText(filename);
            sw.WriteLine("<!-- Image map generated by TorreNex (imagetiles.example) -->");
            sw.WriteLine("<html>");
            sw.WriteLine("<head>");
            sw.WriteLine("<title>TorreNex - " + Path.GetFileName(path) + "</title>");
            // viewPort1 starts hidden and absolutely placed. The fill class stretches the loaded
            // image to the box, so the box size alone sets the zoom.
            sw.WriteLine("<style type=\"text/css\">.fill{width:100%;height:100%;}#viewPort1{display:none; background-color: white; border-style:ridge; padding: 2px;position:absolute; top:0px; left:0px; overflow:hidden;}</style>");
            sw.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
            // mXW = 300 is the size in pixels at which growth stops and the margin used to keep
            // the box on screen.
            sw.WriteLine("var vp,timer=null,mXW=300;");
            sw.WriteLine("function load(){vp=document.getElementById('viewPort1');}");
            // show() places the box at the average of the area's vertices. For coords
            // "0,0,100,0,100,50,0,50" that is (50, 25) plus the image offset. It then preloads the
            // link target as an image and returns false, so the browser does not follow the link.
            sw.WriteLine("function show(thumb){vp.style.display='none';var coords = thumb.coords.split(',');var im1=document.getElementById('im1');var x=new Number(0);var y=new Number(0);var cc=coords.length>>1;for(var i=0;i<cc;i++){x+=new Number(coords[i<<1]);y+=new Number(coords[(i<<1)+1]);}vp.x=im1.offsetLeft+x/cc;vp.y=im1.offsetTop+y/cc;vp.scale=20;thumb.style.cursor=im1.style.cursor='wait';var img=new Image();img.onload=function(){grow(this);thumb.style.cursor=im1.style.cursor='auto';};img.onerror=function(){thumb.style.cursor=im1.style.cursor='auto';};img.src=thumb.href;return false;}");
            // grow() adds 4 percent to the scale every 10 ms, starting from 20. It stops once both
            // width and height reach 300 pixels or the scale passes 100, so an image smaller than
            // 300 pixels never grows past its natural size.
            sw.WriteLine("function grow(img){if(img){vp.dw=img.width;vp.dh=img.height;vp.innerHTML='';setViewport(1,1);img.className='fill';vp.appendChild(img);}clearTimeout(timer);if(vp.scale<=100){vp.scale+=4;var w=Math.floor((vp.scale*vp.dw)/100);var h = Math.floor((vp.scale*vp.dh)/100);if(w<mXW||h<mXW){timer=setTimeout('grow()',10);setViewport(w,h);}}}");
            // shrink() steps the scale down by 4 until it is 4 or less, then hides the box.
            sw.WriteLine("function shrink(){clearTimeout(timer);if(vp.scale>4){vp.scale-=4;timer = setTimeout('shrink()',10);setViewport(Math.floor((vp.scale*vp.dw)/100), Math.floor((vp.scale*vp.dh)/100));}else{vp.style.display='none';}}");
            // setViewport() centres the box on the click point. It anchors the box to the far edge
            // instead when the point lies within 150 pixels of the visible right or bottom edge.
            sw.WriteLine("function setViewport(w,h){var s=vp.style;s.width=w+'px';s.height=h+'px';var sl=document.body.scrollLeft;var st=document.body.scrollTop;var iw=document.body.clientWidth+sl-10;var ih=document.body.clientHeight+st-18;s.left=(vp.x-(mXW>>1)>sl)?vp.x-(w>>1):vp.x;if(vp.x+(mXW>>1)>iw)s.left=vp.x-w;s.top=(vp.y-(mXW>>1)>st)?vp.y-(h>>1):vp.y;if(vp.y+(mXW>>1)>ih)s.top=vp.y-h;s.display='block';}");
            sw.WriteLine("</script>");
            sw.WriteLine("</head>");
            sw.WriteLine("<body onload=\"load()\">");
            // The map is written before the img tag, and usemap="#map1" must match the name that
            // SaveMap writes.
            this.SaveMap(sw, filename, bitmap, imageMapList);
            sw.WriteLine("<img border=\"0\" id=\"im1\" src=\"" + Path.GetFileName(path) + "\" usemap=\"#map1\" />");
            sw.WriteLine("<div id=\"viewPort1\" style=\"cursor:pointer\" onclick=\"shrink()\"></div>");
            sw.WriteLine("</body>");
            sw.WriteLine("</html>");
            // The page is closed before the JPEG is saved, so a failing image save still leaves a
            // complete page behind.
            sw.Close();
            bitmap.Save(path, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Writes one polygon area for each entry that has a link. Entries with a null or empty
        /// UrlOrFileName are left out and get no clickable area.
        /// </summary>
        private void SaveMap(StreamWriter sw, string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            string href;
            sw.WriteLine(string.Concat(new object[] { "<map name=\"map1\" id=\"map1\" Width=\"", bitmap.Width, "\" Height=\"", bitmap.Height, "\">" }));
            // Relative links are resolved first against the page's folder and then against the
            // program folder.
            string directoryName = Path.GetDirectoryName(filename);
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
            foreach (ImageEngine.ImageMapInfo info in imageMapList)
            {
                if (!string.IsNullOrEmpty(info.UrlOrFileName))
                {
                    if (info.UrlOrFileName.StartsWith("http://"))
                    {
                        href = info.UrlOrFileName;
                    }
                    else if (File.Exists(Path.Combine(directoryName, info.UrlOrFileName)))
                    {
                        href = Utils.EvaluateRelativePath(directoryName, info.UrlOrFileName);
                    }
                    else if (File.Exists(path + info.UrlOrFileName))
                    {
                        href = Utils.EvaluateRelativePath(path, info.UrlOrFileName);
                    }
                    else
                    {
                        href = info.UrlOrFileName;
                    }
                    // Only the first four points are used, each turned into a whole number by
                    // Convert.ToInt32. For example, (10,20), (50,20), (50,60) and (10,60) give
                    // coords="10,20,50,20,50,60,10,60". The title is HTML-encoded because it sits
                    // inside quoted attributes.
                    object[] args = new object[] { 
                        "<area onclick=\"return show(this)\" href=\"", href, "\" shape=\"poly\" alt=\"", Encode(info.title), "\" title=\"", Encode(info.title), "\"", string.IsNullOrEmpty(info.title) ? string.Empty : (" site=\"" + Encode(info.site) + "\""), " coords=\"", Convert.ToInt32(info.points[0].X), ",", Convert.ToInt32(info.points[0].Y), 
                        ",", Convert.ToInt32(info.points[1].X), ",", Convert.ToInt32(info.points[1].Y), ",", Convert.ToInt32(info.points[2].X), ",", Convert.ToInt32(info.points[2].Y), ",", Convert.ToInt32(info.points[3].X), ",", Convert.ToInt32(info.points[3].Y), 
                        "\" />"
                     };
                    sw.WriteLine(string.Concat(args));
                }
            }
            sw.WriteLine("</map>");
        }

        /// <summary>
        /// Writes a script function getMap() that returns the mosaic size and an array of links and
        /// polygons, for the deep-zoom pages to read. It must be called inside an open script
        /// element.
        /// </summary>
        private void SaveJSONMap(StreamWriter sw, string targetPath, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            string href;
            sw.WriteLine(string.Concat(new object[] { "function getMap(){return {\"width\":", bitmap.Width, ", \"height\":", bitmap.Height, ", \"map\":[" }));
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\";
            // A null or empty list still produces a valid function with an empty "map" array.
            if ((imageMapList != null) && (imageMapList.Count > 0))
            {
                foreach (ImageEngine.ImageMapInfo info in imageMapList)
                {
                    if (!string.IsNullOrEmpty(info.UrlOrFileName))
                    {
                        if (info.UrlOrFileName.StartsWith("http://"))
                        {
                            href = info.UrlOrFileName;
                        }
                        else if (File.Exists(Path.Combine(targetPath, info.UrlOrFileName)))
                        {
                            href = Utils.EvaluateRelativePath(targetPath, info.UrlOrFileName);
                        }
                        else if (File.Exists(path + info.UrlOrFileName))
                        {
                            href = Utils.EvaluateRelativePath(path, info.UrlOrFileName);
                        }
                        else
                        {
                            href = info.UrlOrFileName;
                        }
                        // Backslashes from the resolved Windows path are turned into forward
                        // slashes so the link works as a URL.
                        href = href.Replace(@"\", "/");
                        // Each entry looks like {"u":"a/b.jpg", "title":"...",
                        // "coords":[x0,y0,...,x3,y3]}. "site" is added only when it is non-empty.
                        // HtmlEncode turns a double quote into &quot;, so a title cannot end the
                        // script string early.
                        object[] args = new object[] { 
                            "{\"u\":\"", href, "\", \"title\":\"", Encode(info.title), "\",", string.IsNullOrEmpty(info.site) ? string.Empty : ("\"site\":\"" + Encode(info.site) + "\","), "\"coords\":[", Convert.ToInt32(info.points[0].X), ",", Convert.ToInt32(info.points[0].Y), 
                            ",", Convert.ToInt32(info.points[1].X), ",", Convert.ToInt32(info.points[1].Y), ",", Convert.ToInt32(info.points[2].X), ",", Convert.ToInt32(info.points[2].Y), ",", Convert.ToInt32(info.points[3].X), ",", Convert.ToInt32(info.points[3].Y), 
                            "]},"
                         };
                        sw.WriteLine(string.Concat(args));
                    }
                }
            }
            // Closes the map array, the returned object and the function body.
            sw.WriteLine("]}}");
        }

        /// <summary>
        /// Writes a page where the mosaic is scaled to the chosen size and a round glass follows
        /// the mouse. The glass is made of strips whose background is the full-size JPEG, shifted
        /// so the point under the mouse appears enlarged.
        /// </summary>
        private void SaveMagnifyingGlass(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(filename));
            int radius;
            // Any radius text that is not a whole number falls back to 100 without a warning.
            if (!int.TryParse(this.textBoxRadius.Text, out radius))
                radius = 100;
            string path = filename.Replace(".html", ".jpg");
            string widthExpr = this.textImageWidth.Text;
            string heightExpr = this.textImageHeight.Text;
            string resizeScript = null;
            // With a percentage, the sizes become script expressions tied to the window. For
            // example, "50%" gives "document.body.clientWidth*0.5" and "100%" gives "*1". Without
            // a percentage, the text as typed is used directly as the script value.
            if (this.textImageWidth.Text.Contains("%") || this.textImageHeight.Text.Contains("%"))
            {
                // The factors are written with a point, as script reads them, whatever the culture.
                widthExpr = "document.body.clientWidth*" + (float.Parse(this.textImageWidth.Text.Replace("%", string.Empty)) / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                heightExpr = "document.body.clientHeight*" + (float.Parse(this.textImageHeight.Text.Replace("%", string.Empty)) / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                resizeScript = "window.onresize=function(){var mgsrc=document.getElementById('mgsrc');if(mgsrc){mgsrc.w=" + widthExpr + ";mgsrc.h=" + heightExpr + ";}}";
            }
            // Opened once the sizes have been read, so a bad size leaves no file open.
            StreamWriter sw = File.CreateText(filename);
            sw.WriteLine("<!-- File generated by TorreNex (imagetiles.example) -->");
            sw.WriteLine("<html>");
            sw.WriteLine("<head>");
            sw.WriteLine("<title>TorreNex - " + Path.GetFileName(path) + "</title>");
            // The glass box is 4 + 2 * radius pixels square, 204 for radius 100. magnSrc uses the
            // text-box values as CSS sizes exactly as typed.
            sw.WriteLine("<style type=\"text/css\">.mgscan{overflow:hidden; float:left;}.mgscani{background-image:url(" + Path.GetFileName(path) + ");overflow:hidden; float:left; background-repeat:repeat; cursor:pointer}.magnSrc{width:" + this.textImageWidth.Text + "; height:" + this.textImageHeight.Text + "}#magnGlass{ width:" + (4 + (radius * 2)) + ";height:" + (4 + (radius * 2)) + ";position:absolute;z-index:100}.clearLeft{clear:left;}body{margin:0px;background-color:#555;overflow:hidden;</style>");
            sw.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
            // The image is built in script so its natural size can be read after loading. w and h
            // hold the displayed size that zoom() scales by, and the loaded image replaces the
            // "Loading ..." text.
            sw.WriteLine("var ic=new Image(),cs=false;ic.onmousemove=function(e){zoom(e||event,'mgsrc')};ic.id='mgsrc';ic.onload=function(){if(this.naturalWidth==null){this.naturalWidth=this.width;this.naturalHeight=this.height;};this.w=" + widthExpr + ";this.h=" + heightExpr + ";this.className='magnSrc';var dv=document.getElementById('img');dv.innerHTML='';dv.appendChild(this);};ic.src='" + Path.GetFileName(path) + "';");
            sw.WriteLine("function pos(e){var left=0;var top=0;while(e.offsetParent){left+=e.offsetLeft;top+=e.offsetTop;e=e.offsetParent;}left+=e.offsetLeft;top+=e.offsetTop;return{x:left,y:top};}");
            // zoom() maps the mouse to source pixels by position times natural size over displayed
            // size. For example, 100 px into a 500 px wide display of a 2000 px image gives x =
            // 400. x is clamped to at least RADIUS, and the cs flag drops calls that arrive while
            // one is still running.
            sw.WriteLine("function zoom(ev,imgId){if(cs)return;cs=true;var RADIUS=" + radius + ";var element=document.getElementById(imgId);var magnGlass = document.getElementById('magnGlass');var sx=ev.clientX+document.body.scrollLeft;var sy=ev.clientY+document.body.scrollTop;magnGlass.style.left=sx-RADIUS;magnGlass.style.top=sy-RADIUS;magnGlass.style.display='';var p=pos(element);var x=Math.floor((sx-p.x)*element.naturalWidth/element.w);var y=Math.floor((sy-p.y) *element.naturalHeight/element.h);var z=null,c=1;if(y<0||y>element.naturalHeight||x<0||x>element.naturalWidth){magnGlass.style.display='none';cs=false;return;}if(x<RADIUS)x=RADIUS;if(x>element.naturalWidth-RADIUS*2)x=element.naturalWidth-RADIUS*2;y=RADIUS-y;do{z=document.getElementById('z'+c);c++;if(z){var p1=z.getAttribute('w')-x;z.style.backgroundPosition=p1+' '+y;y-=z.getAttribute('h')}}while(z);cs=false;}");
            // The resize handler is written only in the percentage case, where the displayed size
            // depends on the window.
            if (resizeScript != null)
            {
                sw.WriteLine(resizeScript);
            }
            sw.WriteLine("</script>");
            sw.WriteLine("</head>");
            sw.WriteLine("<body>");
            // This text stays visible until the image's onload replaces the div's contents.
            sw.WriteLine("<div id=\"img\"><center><h1 style=\"color:#DDDDDD\"><br />Loading ...</h1></center></div>");
            sw.WriteLine("<div id=\"holder\"> </div>");
            sw.WriteLine("<div id=\"magnGlass\" style=\"display:none\">");
            // The spacer width margin + (radius - half-width) plus the strip width 2 * half-width
            // puts every strip's centre at radius + 2, the middle of the 4 + 2 * radius wide glass.
            int margin = 2;
            int runHalfWidth = 0;
            // runStart holds the first row of the current run and runHeight its height.
            // stripNumber is the next strip index; strips are numbered from 1 because zoom() looks
            // up 'z1', 'z2', ... and stops at the first missing id.
            int runStart = -radius;
            int runHeight = 0;
            int stripNumber = 1;
            // Builds the round glass from horizontal strips, one per run of rows that share the
            // same half-width floor(sqrt(radius² - i²)). For radius = 2 the rows i = -2..2 have
            // half-widths 0, 1, 2, 1, 0, giving strips z1 (w 1), z2 (w 2) and z3 (w 1), each one
            // row high.
            for (int i = -radius; i <= radius; i++)
            {
                // The row is counted before the check below. When row i ends a run, runHeight
                // equals i - runStart, which covers rows runStart to i - 1.
                runHeight++;
                // For example, with radius 100 the row i = 60 has half-width sqrt(10000 - 3600) =
                // 80, so that strip is 160 px wide.
                int halfWidth = (int)Math.Sqrt((radius * radius) - (i * i));
                string stripId = "z" + stripNumber;
                // A run ends when the half-width changes. At i = radius the half-width is always 0,
                // so the last non-empty run is written on the final pass and no flush is needed
                // after the loop.
                if (runHalfWidth != halfWidth)
                {
                    // A run with half-width 0 covers only the top and bottom rows, where the
                    // circle has no width, so no strip is written for it.
                    if (runHalfWidth > 0)
                    {
                        // zoom() reads back the w and h attributes: w offsets the background
                        // horizontally and h moves y down to the next strip. The starting vertical
                        // position -(radius + runStart) lines the strip up with its row in the
                        // glass; for radius = 2, strip z2 starts at row 0 and gets -2.
                        sw.WriteLine(string.Concat(new object[] { "<div style=\"width:", margin + (radius - runHalfWidth), ";height:", runHeight, "\" class=\"mgscan\"></div><div id=\"", stripId, "\" w=\"", runHalfWidth, "\" h=\"", runHeight, "\" style=\"width:", runHalfWidth * 2, ";height:", runHeight, ";background-position:", (-radius * 2) + runHalfWidth, " ", -radius - runStart, ";\" onmousemove=\"zoom(event,'mgsrc')\" class=\"mgscani\"></div><div class=\"clearLeft\"></div>" }));
                        stripNumber++;
                    }
                    // The row that ended the previous run becomes the first row of the new run.
                    runHeight = 0;
                    runStart = i;
                }
                runHalfWidth = halfWidth;
            }
            sw.WriteLine("</div>");
            sw.WriteLine("</body>");
            sw.WriteLine("</html>");
            sw.Close();
            bitmap.Save(path, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Writes the page for the deep-zoom plug-in viewer, with the link map as a getMap()
        /// script. It then rebuilds &lt;name&gt;_files, copies mmdz.xap from the program folder
        /// into it, and calls ImagePyramid.Save with the bitmap and the page path.
        /// </summary>
        private void SaveSilverlight(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            try
            {
                RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(filename));
                // This .jpg path is used only to derive the folder, the base name and the title;
                // no JPEG is written by this method.
                string path = filename.Replace(".html", ".jpg");
                string directoryName = Path.GetDirectoryName(path);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
                string filesFolder = fileNameWithoutExtension + "_files";
                StreamWriter sw = File.CreateText(filename);
                sw.WriteLine("<!-- File generated by TorreNex (imagetiles.example) -->");
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>TorreNex - " + Path.GetFileName(path) + "</title>");
                sw.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
                sw.WriteLine("function onSilverlightError(sender, args){alert(\"Silverlight Error: \"+args.errormessage);}");
                this.SaveJSONMap(sw, filename, bitmap, imageMapList);
                sw.WriteLine("</script>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                // Both the data attribute and the source parameter point at the copy of mmdz.xap
                // in <name>_files. The width and height are used exactly as typed, such as "100%".
                sw.WriteLine("<object data=\"" + filesFolder + "/mmdz.xap\" type=\"application/x-silverlight-2\" width=\"" + this.textImageWidth.Text + "\" height=\"" + this.textImageHeight.Text + "\">");
                sw.WriteLine("<param name=\"source\" value=\"" + filesFolder + "/mmdz.xap\"/>");
                sw.WriteLine("<param name=\"onerror\" value=\"onSilverlightError\" />");
                sw.WriteLine("<param name=\"background\" value=\"white\" />");
                sw.WriteLine("<param name=\"minRuntimeVersion\" value=\"2.0.31005.0\" />");
                sw.WriteLine("<param name=\"autoUpgrade\" value=\"true\" />");
                // Passes <name>.xml to the viewer through initParams.
                sw.WriteLine("<param name=\"initParams\" value=\"Src=" + fileNameWithoutExtension + ".xml\" /> ");
                sw.WriteLine("<a href=\"http://go.microsoft.com/fwlink/?LinkID=124807\" style=\"text-decoration: none;\">");
                sw.WriteLine("<img src=\"http://go.microsoft.com/fwlink/?LinkId=108181\" alt=\"Get Microsoft Silverlight\" style=\"border-style: none\"/>");
                sw.WriteLine("</a>");
                sw.WriteLine("</object>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Close();
                string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // An old folder is removed first. Any error while deleting is ignored, and
                // CreateDirectory succeeds even if the folder is still there.
                if (Directory.Exists(directoryName + @"\" + filesFolder))
                {
                    try
                    {
                        Directory.Delete(directoryName + @"\" + filesFolder, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                Directory.CreateDirectory(directoryName + @"\" + filesFolder);
                // Overwrites any existing copy. A missing mmdz.xap in the program folder throws
                // and lands in the catch below.
                File.Copy(programDir + @"\mmdz.xap", directoryName + @"\" + filesFolder + @"\mmdz.xap", true);
                ImagePyramid.Save(bitmap, filename);
                GC.Collect();
                GC.Collect();
            }
            catch (Exception exception)
            {
                MessageBox.Show(Resource.UnableSaveDeepZoom, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                throw exception;
            }
        }

        /// <summary>
        /// Follows the same folder sequence as SaveSilverlight and copies the viewer and
        /// swfobject.js. The page loads both from &lt;name&gt;_files and passes
        /// &lt;name&gt;_files/&lt;name&gt;.xml as the FlashVars source.
        /// </summary>
        private void SaveFlash(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            try
            {
                RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(filename));
                // Unlike SaveSilverlight, the folder and base name come straight from the page
                // path.
                string directoryName = Path.GetDirectoryName(filename);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                string filesFolder = fileNameWithoutExtension + "_files";
                StreamWriter sw = File.CreateText(filename);
                sw.WriteLine("<!-- File generated by TorreNex (imagetiles.example) -->");
                sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
                sw.WriteLine("<!-- File generated by TorreNex (imagetiles.example) -->");
                sw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"en\" lang=\"en\">");
                sw.WriteLine("<head><style type=\"text/css\">");
                sw.WriteLine("html {height: 100%;overflow: hidden;}");
                sw.WriteLine("body {color: #ccc;font-family: Verdana, Arial, Helvetica, sans-serif;font-weight: bold;height: 100%;margin: 0;padding: 0;background-color: #111;}");
                sw.WriteLine("</style>");
                sw.WriteLine("<script type=\"text/javascript\" src=\"" + filesFolder + "/swfobject.js\"></script>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body style=\"margin:0; background-color:Black; overflow:hidden;\">");
                sw.WriteLine("<div id=\"container\">\tYou need to upgrade your Flash Player. \t<a href=\"http://www.adobe.com/go/getflashplayer/\">Download here.</a><br />");
                sw.WriteLine("<a href=\"?detectflash=false\">Bypass the detection</a> if you wish.</div>");
                sw.WriteLine("<script type=\"text/javascript\">");
                // The player object fills the window at 100% by 100%, and it is written into the
                // "container" div, replacing the upgrade message.
                sw.WriteLine("var viewer = new SWFObject(\"" + filesFolder + "/mmoz.swf\", \"viewer\", \"100%\", \"100%\", \"9\", \"#111111\");");
                sw.WriteLine("viewer.useExpressInstall(\"expressInstall.swf\");");
                sw.WriteLine("viewer.addParam(\"scale\", \"noScale\");");
                sw.WriteLine("viewer.addParam(\"allowFullScreen\", \"true\");");
                sw.WriteLine("viewer.addParam(\"allowNetworking\", \"all\");");
                sw.WriteLine("viewer.addParam(\"FlashVars\", \"source=" + filesFolder + "/" + fileNameWithoutExtension + ".xml\");");
                sw.WriteLine("viewer.write(\"container\");");
                // The link map is added to the same script block, after the player has been
                // written into the page.
                this.SaveJSONMap(sw, directoryName + @"\" + filesFolder, bitmap, imageMapList);
                sw.WriteLine("</script>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Close();
                string programDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (Directory.Exists(directoryName + @"\" + filesFolder))
                {
                    try
                    {
                        Directory.Delete(directoryName + @"\" + filesFolder, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                Directory.CreateDirectory(directoryName + @"\" + filesFolder);
                File.Copy(programDir + @"\mmoz.swf", directoryName + @"\" + filesFolder + @"\mmoz.swf", true);
                File.Copy(programDir + @"\swfobject.js", directoryName + @"\" + filesFolder + @"\swfobject.js", true);
                // The pyramid is written only after the player files are copied, so it lands in
                // the freshly created folder.
                ImagePyramid.Save(bitmap, filename);
                GC.Collect();
                GC.Collect();
            }
            catch (Exception exception)
            {
                MessageBox.Show(Resource.UnableSaveDeepZoom, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                throw exception;
            }
        }

        /// <summary>
        /// Writes a page that embeds a remote script viewer pointed at the tile pyramid. Unlike the
        /// other deep-zoom writers, it copies no viewer files from the program folder.
        /// </summary>
        private void SaveDeepZoomSeadragon(string filename, Bitmap bitmap, ImageEngine.ImageMapList imageMapList)
        {
            try
            {
                RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(filename));
                string directoryName = Path.GetDirectoryName(filename);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                string filesFolder = fileNameWithoutExtension + "_files";
                StreamWriter sw = File.CreateText(filename);
                sw.WriteLine("<!-- File generated by TorreNex (imagetiles.example) -->");
                sw.WriteLine("<html>");
                sw.WriteLine("<head>");
                sw.WriteLine("<title>TorreNex - " + fileNameWithoutExtension + "</title>");
                // The viewer script is loaded from a remote host, so the page needs network access
                // to show anything.
                sw.WriteLine("<script type=\"text/javascript\" src=\"http://seadragon.com/ajax/embed.js\"></script>");
                sw.WriteLine("</head>");
                sw.WriteLine("<body>");
                sw.WriteLine("<script type=\"text/javascript\">");
                // Passes the viewer size as typed, the XML path (its name as ImagePyramid.Save
                // writes it; a web server may tell case apart) and the mosaic's pixel size. The
                // trailing tile size, overlap and "jpg" describe the tiles ImagePyramid.Save writes.
                sw.WriteLine(string.Concat(new object[] { "Seadragon.embed(\"", this.textImageWidth.Text, "\", \"", this.textImageHeight.Text, "\", \"", filesFolder, "/", fileNameWithoutExtension, ".xml\", ", bitmap.Width, ",", bitmap.Height, ", ", ImagePyramid.TILESIZE, ", ", ImagePyramid.OVERLAP, ", \"jpg\");" }));
                sw.WriteLine("</script>");
                sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Close();
                // The same delete-and-recreate sequence as SaveSilverlight, so a second save does
                // not mix in tiles from an earlier one.
                if (Directory.Exists(directoryName + @"\" + filesFolder))
                {
                    try
                    {
                        Directory.Delete(directoryName + @"\" + filesFolder, true);
                    }
                    catch (Exception)
                    {
                    }
                }
                Directory.CreateDirectory(directoryName + @"\" + filesFolder);
                ImagePyramid.Save(bitmap, filename);
                GC.Collect();
                GC.Collect();
            }
            catch (Exception exception)
            {
                MessageBox.Show(Resource.UnableSaveDeepZoom, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                throw exception;
            }
        }

        /// <summary>
        /// HTML-encodes the text, turning characters such as &amp;, &lt; and double quotes into
        /// entities. This lets titles sit inside quoted HTML attributes and script strings.
        /// </summary>
        private string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text);
        }
    }
}
