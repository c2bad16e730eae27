/*
 * Main window of a photo mosaic and collage tool: it holds a master image, a library of images
 * listed in a side bar, and a rendered target image shown in a custom picture box. The Render menu
 * handlers fill build parameters from a dialog, clone the master as the starting target, and start
 * a worker thread that runs a mosaic, collage or auto-arrange builder. Each builder reports
 * through the progress dialog and ThreadFinished, which moves back onto the UI thread, closes the
 * dialog and shows the result. The master path and library are saved as an XML project in the
 * cache folder after most edits, and the constructor reloads that project. Side-bar pictures load
 * lazily: drawing a row queues its thumb for a single loader thread, which repaints that row when
 * the bitmap is ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
namespace TorreNex
{
	/// <summary>
	/// The constructor stores the single form in the static instance, which the static Preview and
	/// ShowMessage helpers and the worker threads use to reach it.
	/// </summary>
	class TorreNex: System.Windows.Forms.Form
	{
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem buildPictureMosaic;
		private System.Windows.Forms.ToolStripMenuItem addToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem imageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem imageDirectoryToolStripMenuItem;
		private System.Windows.Forms.ContextMenu contextThumbLibrary;
		private System.Windows.Forms.MenuItem menuItemRemove;
		private TorreNexPictureBox pictureBox1;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.ListBox listBox1;
		private System.DirectoryServices.DirectoryEntry directoryEntry1;
		private System.Windows.Forms.StatusStrip statusStrip1;
		private System.Windows.Forms.MenuItem menuItemImage;
		private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
		private System.Windows.Forms.MenuItem menuItemRemoveAll;
		private System.Windows.Forms.MenuItem menuItemAddSingleImage;
		private System.Windows.Forms.MenuItem menuItemAddImageDirectory;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuViewByThumbnails;
		private System.Windows.Forms.MenuItem menuViewByDetails;
		private System.Windows.Forms.ToolStripMenuItem collageToolStripMenuItem;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton toolBestFit;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton toolSourceBitmap;
		private System.Windows.Forms.ToolStripButton toolTargetBitmap;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolStripMenuItem menuImageSave;
		private System.Windows.Forms.ToolStripMenuItem menuHTMLSave;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		/// <summary>
		/// Besides the image count written by UpdateUiState, SideBar_DragDrop uses its Image for
		/// the download icon and its Tag as a boxed int count of drops still being fetched.
		/// </summary>
		public System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		private System.Windows.Forms.ToolStripMenuItem filtersToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fromFlickrToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem loadFromPhotobucketToolStripMenuItem;
		private System.Windows.Forms.MenuItem menuItemRemoveThis;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.ContextMenuStrip contextMenuTarget;
		private System.Windows.Forms.ToolStripMenuItem menuErase;
		private System.Windows.Forms.ToolStripMenuItem menuSubstitute;
		private System.Windows.Forms.ToolStripMenuItem moreOnLineToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator sepToolStripMenuItem;
		private System.Windows.Forms.MenuItem menuItemFindDuplicates;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton toolStripResize;
		private System.Windows.Forms.MenuItem menuItemSetAsMaster;
		private System.Windows.Forms.ToolStripMenuItem autoArrangeToolStripMenuItem;
		internal System.Windows.Forms.ToolStripMenuItem unlockMenuItem;
		private ToolStripMenuItem languagesToolStripMenuItem;
        /// <summary>
        /// Set first in the constructor; Preview and ShowMessage reach the form only through it, so
        /// neither may run before the form exists.
        /// </summary>
        internal static TorreNex instance;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;


		/// <summary>
		/// Path of the last master loaded; it goes into the project's Master element, the window
		/// title and the progress captions.
		/// </summary>
		private string masterFileName;
		/// <summary>
		/// An in-memory copy that does not depend on the file. For unverified copies
		/// LoadMasterImage caps it at 1024 pixels on each side.
		/// </summary>
		internal Bitmap masterBitmap;
		/// <summary>
		/// The rendered result. Each mosaic or collage build starts it as a clone of the master and
		/// the worker replaces it. SetViewArea and Preview lock on it while they copy it for
		/// display.
		/// </summary>
		internal Bitmap targetBitmap;
		/// <summary>
		/// Crop mode from the mosaic dialog, passed on to BuildMosaic.
		/// </summary>
		private ImageEngine.Crop crop = ImageEngine.Crop.Scale;
		/// <summary>
		/// Tile counts from the mosaic dialog. They are kept in fields because the build thread's
		/// ThreadStart takes no arguments.
		/// </summary>
		private int XTiles, YTiles;
		/// <summary>
		/// Index of the side-bar row under the mouse when the library menu opened, or -1 over empty
		/// space. The preview item, Remove This, the image info and Set As Master all read it.
		/// </summary>
		private short contextIndex = 0;

		/// <summary>
		/// The image library; the side bar shows its contents after RebuildSideBar.
		/// </summary>
		internal Thumbs                thumbs;
		/// <summary>
		/// Replaced at the start of every build thread and filled by the builder. The HTML export
		/// and the resize redraw read it afterwards.
		/// </summary>
		internal ImageEngine.ImageMapList  imageMapList = null;

		/// <summary>
		/// Non-null while a build or resize is running. UpdateUiState disables building, printing
		/// and Save As while it is set, and ThreadFinished clears it.
		/// </summary>
		internal Progress                     progressDialog = null;

		// for printing
		PrintDocument printDoc = new PrintDocument();

		// build parameters
		internal ImageEngine.BuildParams      buildParams = null;
		/// <summary>
		/// Parameters of the running or last build. When a project supplied buildParams this is the
		/// same object, so values from a dialog also change buildParams; otherwise it is a new set.
		/// The resize handler reuses it.
		/// </summary>
		internal ImageEngine.BuildParams      bParams = null;

		// image lookup used in auto build
		private ImageEngine.AutoBuilder.ImageLookups imageLookups;

		/// <summary>
		/// Set only while the print options dialog and Print run; printDoc_PrintPage reads Selected
		/// from it.
		/// </summary>
		private PrintOptions printOptions = null;

		//-------------------------------------------------------------------
		// Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TorreNex));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageDirectoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromFlickrToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadFromPhotobucketToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuImageSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHTMLSave = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buildPictureMosaic = new System.Windows.Forms.ToolStripMenuItem();
            this.collageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoArrangeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filtersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.moreOnLineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.unlockMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sepToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextThumbLibrary = new System.Windows.Forms.ContextMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuViewByThumbnails = new System.Windows.Forms.MenuItem();
            this.menuViewByDetails = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItemAddImageDirectory = new System.Windows.Forms.MenuItem();
            this.menuItemAddSingleImage = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItemRemove = new System.Windows.Forms.MenuItem();
            this.menuItemRemoveAll = new System.Windows.Forms.MenuItem();
            this.menuItemRemoveThis = new System.Windows.Forms.MenuItem();
            this.menuItemFindDuplicates = new System.Windows.Forms.MenuItem();
            this.menuItemImage = new System.Windows.Forms.MenuItem();
            this.menuItemSetAsMaster = new System.Windows.Forms.MenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new TorreNexPictureBox();
            this.contextMenuTarget = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuErase = new System.Windows.Forms.ToolStripMenuItem();
            this.menuSubstitute = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBestFit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolSourceBitmap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolTargetBitmap = new System.Windows.Forms.ToolStripButton();
            this.toolStripResize = new System.Windows.Forms.ToolStripButton();
            this.directoryEntry1 = new System.DirectoryServices.DirectoryEntry();
            this.languagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.contextMenuTarget.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.toolsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1072, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.addToolStripMenuItem,
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.printToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
            this.fileToolStripMenuItem.Text = Resource.MenuFile;
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Image = global::TorreNex.Properties.Resources.folder;
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.newToolStripMenuItem.Text = Resource.MenuLoadMasterImage;
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // addToolStripMenuItem
            // 
            this.addToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.imageToolStripMenuItem,
            this.imageDirectoryToolStripMenuItem,
            this.fromFlickrToolStripMenuItem,
            this.loadFromPhotobucketToolStripMenuItem,
            this.clearAllToolStripMenuItem});
            this.addToolStripMenuItem.Name = "addToolStripMenuItem";
            this.addToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.addToolStripMenuItem.Text = Resource.MenuImageLibrary;
            this.addToolStripMenuItem.Click += new System.EventHandler(this.addToolStripMenuItem_Click);
            // 
            // imageToolStripMenuItem
            // 
            this.imageToolStripMenuItem.Name = "imageToolStripMenuItem";
            this.imageToolStripMenuItem.Size = new System.Drawing.Size(198, 22);
            this.imageToolStripMenuItem.Text = Resource.MenuLoadSingleImages;
            this.imageToolStripMenuItem.Click += new System.EventHandler(this.menuItemAddSingleImage_Click);
            // 
            // imageDirectoryToolStripMenuItem
            // 
            this.imageDirectoryToolStripMenuItem.Name = "imageDirectoryToolStripMenuItem";
            this.imageDirectoryToolStripMenuItem.Size = new System.Drawing.Size(198, 22);
            this.imageDirectoryToolStripMenuItem.Text = Resource.MenuLoadImageDirectories;
            this.imageDirectoryToolStripMenuItem.Click += new System.EventHandler(this.menuItemAddImageDirectory_Click);
            // 
            // fromFlickrToolStripMenuItem
            // 
            this.fromFlickrToolStripMenuItem.Image = global::TorreNex.Properties.Resources.flickr;
            this.fromFlickrToolStripMenuItem.Name = "fromFlickrToolStripMenuItem";
            this.fromFlickrToolStripMenuItem.Size = new System.Drawing.Size(198, 22);
            this.fromFlickrToolStripMenuItem.Text = Resource.MenuLoadFromFlickr;
            this.fromFlickrToolStripMenuItem.Click += new System.EventHandler(this.fromFlickrToolStripMenuItem_Click);
            // 
            // loadFromPhotobucketToolStripMenuItem
            // 
            this.loadFromPhotobucketToolStripMenuItem.Image = global::TorreNex.Properties.Resources.photobucket;
            this.loadFromPhotobucketToolStripMenuItem.Name = "loadFromPhotobucketToolStripMenuItem";
            this.loadFromPhotobucketToolStripMenuItem.Size = new System.Drawing.Size(198, 22);
            this.loadFromPhotobucketToolStripMenuItem.Text = Resource.MenuLoadFromPhotobucket;
            this.loadFromPhotobucketToolStripMenuItem.Click += new System.EventHandler(this.loadFromPhotobucketToolStripMenuItem_Click);
            // 
            // clearAllToolStripMenuItem
            // 
            this.clearAllToolStripMenuItem.Name = "clearAllToolStripMenuItem";
            this.clearAllToolStripMenuItem.Size = new System.Drawing.Size(198, 22);
            this.clearAllToolStripMenuItem.Text = Resource.MenuRemoveAll;
            this.clearAllToolStripMenuItem.Click += new System.EventHandler(this.menuItemRemoveAll_Click);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.loadToolStripMenuItem,
            this.saveToolStripMenuItem1});
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.openToolStripMenuItem.Text = Resource.MenuProject;
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            this.loadToolStripMenuItem.Size = new System.Drawing.Size(109, 22);
            this.loadToolStripMenuItem.Text = Resource.MenuLoad;
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem1
            // 
            this.saveToolStripMenuItem1.Name = "saveToolStripMenuItem1";
            this.saveToolStripMenuItem1.Size = new System.Drawing.Size(109, 22);
            this.saveToolStripMenuItem1.Text = Resource.MenuSave;
            this.saveToolStripMenuItem1.Click += new System.EventHandler(this.saveToolStripMenuItem1_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuImageSave,
            this.menuHTMLSave});
            this.saveToolStripMenuItem.Image = global::TorreNex.Properties.Resources.disk;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.saveToolStripMenuItem.Text = Resource.MenuSaveAs;
            // 
            // menuImageSave
            // 
            this.menuImageSave.Name = "menuImageSave";
            this.menuImageSave.Size = new System.Drawing.Size(115, 22);
            this.menuImageSave.Text = Resource.MenuSaveAsImage;
            this.menuImageSave.Click += new System.EventHandler(this.menuImageSave_Click);
            // 
            // menuHTMLSave
            // 
            this.menuHTMLSave.Name = "menuHTMLSave";
            this.menuHTMLSave.Size = new System.Drawing.Size(115, 22);
            this.menuHTMLSave.Text = Resource.MenuSaveAsHTML;
            this.menuHTMLSave.Click += new System.EventHandler(this.menuHTMLSave_Click);
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Image = global::TorreNex.Properties.Resources.printer;
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.printToolStripMenuItem.Text = Resource.MenuPrint;
            this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.exitToolStripMenuItem.Text = Resource.MenuExit;
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buildPictureMosaic,
            this.collageToolStripMenuItem,
            this.autoArrangeToolStripMenuItem,
            this.filtersToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.toolsToolStripMenuItem.Text = Resource.MenuRender;
            // 
            // buildPictureMosaic
            // 
            this.buildPictureMosaic.Name = "buildPictureMosaic";
            this.buildPictureMosaic.Size = new System.Drawing.Size(151, 22);
            this.buildPictureMosaic.Text = Resource.MenuPhotoMosaic;
            this.buildPictureMosaic.Click += new System.EventHandler(this.buildToolStripMenuItem_Click);
            // 
            // collageToolStripMenuItem
            // 
            this.collageToolStripMenuItem.Name = "collageToolStripMenuItem";
            this.collageToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.collageToolStripMenuItem.Text = Resource.MenuPhotoCollage;
            this.collageToolStripMenuItem.Click += new System.EventHandler(this.collageToolStripMenuItem_Click);
            // 
            // autoArrangeToolStripMenuItem
            // 
            this.autoArrangeToolStripMenuItem.Name = "autoArrangeToolStripMenuItem";
            this.autoArrangeToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.autoArrangeToolStripMenuItem.Text = Resource.MenuAutoArrange;
            this.autoArrangeToolStripMenuItem.Click += new System.EventHandler(this.autoArrangeToolStripMenuItem_Click);
            // 
            // filtersToolStripMenuItem
            // 
            this.filtersToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.moreOnLineToolStripMenuItem});
            this.filtersToolStripMenuItem.Name = "filtersToolStripMenuItem";
            this.filtersToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
            this.filtersToolStripMenuItem.Text = Resource.MenuFilterPacks;
            this.filtersToolStripMenuItem.Visible = false;
            // 
            // moreOnLineToolStripMenuItem
            // 
            this.moreOnLineToolStripMenuItem.Name = "moreOnLineToolStripMenuItem";
            this.moreOnLineToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.moreOnLineToolStripMenuItem.Text = Resource.MenuMoreOnLine;
            this.moreOnLineToolStripMenuItem.Click += new System.EventHandler(this.moreOnLineToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.optionsToolStripMenuItem,
            this.languagesToolStripMenuItem,
            this.unlockMenuItem,
            this.sepToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(40, 20);
            this.helpToolStripMenuItem.Text = Resource.MenuHelp;
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Image = global::TorreNex.Properties.Resources.help;
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(185, 22);
            this.helpToolStripMenuItem1.Text = Resource.MenuOnlineHelp;
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.optionsToolStripMenuItem.Text = Resource.MenuOptions;
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.optionsToolStripMenuItem_Click);
            // 
            // unlockMenuItem
            // 
            this.unlockMenuItem.Image = global::TorreNex.Properties.Resources._15;
            this.unlockMenuItem.Name = "unlockMenuItem";
            this.unlockMenuItem.Size = new System.Drawing.Size(185, 22);
            this.unlockMenuItem.Text = Resource.Unlock;
            this.unlockMenuItem.Visible = false;
            this.unlockMenuItem.Click += new System.EventHandler(this.unlockMenuItem_Click);
            // 
            // sepToolStripMenuItem
            // 
            this.sepToolStripMenuItem.Name = "sepToolStripMenuItem";
            this.sepToolStripMenuItem.Size = new System.Drawing.Size(182, 6);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.aboutToolStripMenuItem.Text = Resource.AboutTorreNex;
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // contextThumbLibrary
            // 
            this.contextThumbLibrary.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem1,
            this.menuItem2,
            this.menuItem3,
            this.menuItemFindDuplicates,
            this.menuItemImage,
            this.menuItemSetAsMaster});
            this.contextThumbLibrary.Popup += new System.EventHandler(this.contextThumbLibrary_Popup);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 0;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuViewByThumbnails,
            this.menuViewByDetails});
            this.menuItem1.Text = Resource.MenuView;
            // 
            // menuViewByThumbnails
            // 
            this.menuViewByThumbnails.Index = 0;
            this.menuViewByThumbnails.Text = Resource.MenuThumbnails;
            this.menuViewByThumbnails.Click += new System.EventHandler(this.menuViewByThumbnails_Click);
            // 
            // menuViewByDetails
            // 
            this.menuViewByDetails.Index = 1;
            this.menuViewByDetails.Text = Resource.MenuList;
            this.menuViewByDetails.Click += new System.EventHandler(this.menuViewByDetails_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAddImageDirectory,
            this.menuItemAddSingleImage});
            this.menuItem2.Text = Resource.MenuAdd;
            // 
            // menuItemAddImageDirectory
            // 
            this.menuItemAddImageDirectory.Index = 0;
            this.menuItemAddImageDirectory.Text = Resource.MenuAddImageDirectory;
            this.menuItemAddImageDirectory.Click += new System.EventHandler(this.menuItemAddImageDirectory_Click);
            // 
            // menuItemAddSingleImage
            // 
            this.menuItemAddSingleImage.Index = 1;
            this.menuItemAddSingleImage.Text = Resource.MenuAddSingleImage;
            this.menuItemAddSingleImage.Click += new System.EventHandler(this.menuItemAddSingleImage_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 2;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemRemove,
            this.menuItemRemoveAll,
            this.menuItemRemoveThis});
            this.menuItem3.Text = Resource.MenuRemove;
            // 
            // menuItemRemove
            // 
            this.menuItemRemove.Index = 0;
            this.menuItemRemove.Text = Resource.MenuRemove;
            this.menuItemRemove.Click += new System.EventHandler(this.menuItemRemove_Click);
            // 
            // menuItemRemoveAll
            // 
            this.menuItemRemoveAll.Index = 1;
            this.menuItemRemoveAll.Text = Resource.MenuRemoveAll;
            this.menuItemRemoveAll.Click += new System.EventHandler(this.menuItemRemoveAll_Click);
            // 
            // menuItemRemoveThis
            // 
            this.menuItemRemoveThis.Index = 2;
            this.menuItemRemoveThis.Text = Resource.MenuRemoveThis;
            this.menuItemRemoveThis.Click += new System.EventHandler(this.menuItemRemoveThis_Click);
            // 
            // menuItemFindDuplicates
            // 
            this.menuItemFindDuplicates.Index = 3;
            this.menuItemFindDuplicates.Text = Resource.MenuFindDuplicates;
            this.menuItemFindDuplicates.Click += new System.EventHandler(this.menuItemFindDuplicates_Click);
            // 
            // menuItemImage
            // 
            this.menuItemImage.Index = 4;
            this.menuItemImage.OwnerDraw = true;
            this.menuItemImage.Text = Resource.MenuSaveAsImage;
            this.menuItemImage.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.menuItemImage_DrawItem);
            this.menuItemImage.Click += new System.EventHandler(this.menuItemImage_Click);
            this.menuItemImage.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.menuItemImage_MeasureItem);
            // 
            // menuItemSetAsMaster
            // 
            this.menuItemSetAsMaster.Index = 5;
            this.menuItemSetAsMaster.Text = Resource.MenuSetAsMaster;
            this.menuItemSetAsMaster.Click += new System.EventHandler(this.menuItemSetAsMaster_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AutoScroll = true;
            this.splitContainer1.Panel1.BackColor = System.Drawing.Color.White;
            this.splitContainer1.Panel1.Controls.Add(this.listBox1);
            this.splitContainer1.Panel1.Controls.Add(this.statusStrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AutoScroll = true;
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            this.splitContainer1.Panel2.Controls.Add(this.toolStrip1);
            this.splitContainer1.Size = new System.Drawing.Size(1072, 559);
            this.splitContainer1.SplitterDistance = 230;
            this.splitContainer1.TabIndex = 1;
            // 
            // listBox1
            // 
            this.listBox1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.ItemHeight = 40;
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.listBox1.Size = new System.Drawing.Size(230, 537);
            this.listBox1.TabIndex = 0;
            this.listBox1.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBox1_DrawItem);
            this.listBox1.Resize += new System.EventHandler(this.listBox1_Resize);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 537);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(230, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.BackColor = System.Drawing.Color.Transparent;
            this.toolStripStatusLabel1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // panel1
            // 
            this.panel1.AutoScroll = true;
            this.panel1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(838, 534);
            this.panel1.TabIndex = 3;
            // 
            // pictureBox1
            // 
            this.pictureBox1.AllowDrop = true;
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.ContextMenuStrip = this.contextMenuTarget;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(798, 368);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // contextMenuTarget
            // 
            this.contextMenuTarget.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuErase,
            this.menuSubstitute});
            this.contextMenuTarget.Name = "contextMenuTarget";
            this.contextMenuTarget.Size = new System.Drawing.Size(183, 48);
            this.contextMenuTarget.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuTarget_Opening);
            // 
            // menuErase
            // 
            this.menuErase.Image = global::TorreNex.Properties.Resources._01;
            this.menuErase.Name = "menuErase";
            this.menuErase.Size = new System.Drawing.Size(182, 22);
            this.menuErase.Text = Resource.MenuErase;
            this.menuErase.Click += new System.EventHandler(this.menuErase_Click);
            // 
            // menuSubstitute
            // 
            this.menuSubstitute.Image = global::TorreNex.Properties.Resources._21;
            this.menuSubstitute.Name = "menuSubstitute";
            this.menuSubstitute.Size = new System.Drawing.Size(182, 22);
            this.menuSubstitute.Text = Resource.MenuUseDifferent;
            this.menuSubstitute.Click += new System.EventHandler(this.menuSubstitute_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(9, 2, 2, 2);
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator3,
            this.toolBestFit,
            this.toolStripSeparator1,
            this.toolSourceBitmap,
            this.toolStripSeparator2,
            this.toolTargetBitmap,
            this.toolStripResize});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(838, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // toolBestFit
            // 
            this.toolBestFit.Image = global::TorreNex.Properties.Resources.plus;
            this.toolBestFit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolBestFit.Name = "toolBestFit";
            this.toolBestFit.Size = new System.Drawing.Size(80, 22);
            this.toolBestFit.Text = Resource.ButtonScaleToFit;
            this.toolBestFit.ToolTipText = Resource.ButtonScaleToFit;
            this.toolBestFit.Click += new System.EventHandler(this.toolBestFit_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolSourceBitmap
            // 
            this.toolSourceBitmap.Enabled = false;
            this.toolSourceBitmap.Image = global::TorreNex.Properties.Resources.camera;
            this.toolSourceBitmap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolSourceBitmap.Name = "toolSourceBitmap";
            this.toolSourceBitmap.Size = new System.Drawing.Size(93, 22);
            this.toolSourceBitmap.Text = Resource.ButtonMasterImage;
            this.toolSourceBitmap.ToolTipText = Resource.ButtonMasterImage;
            this.toolSourceBitmap.Click += new System.EventHandler(this.toolSourceBitmap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolTargetBitmap
            // 
            this.toolTargetBitmap.Enabled = false;
            this.toolTargetBitmap.Image = global::TorreNex.Properties.Resources.mosaic;
            this.toolTargetBitmap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolTargetBitmap.Name = "toolTargetBitmap";
            this.toolTargetBitmap.Size = new System.Drawing.Size(92, 22);
            this.toolTargetBitmap.Text = Resource.ButtonTargetImage;
            this.toolTargetBitmap.ToolTipText = Resource.ButtonTargetImage;
            this.toolTargetBitmap.Click += new System.EventHandler(this.toolTargetBitmap_Click);
            // 
            // toolStripResize
            // 
            this.toolStripResize.Enabled = false;
            this.toolStripResize.Image = ((System.Drawing.Image)(resources.GetObject("toolStripResize.Image")));
            this.toolStripResize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripResize.Name = "toolStripResize";
            this.toolStripResize.Size = new System.Drawing.Size(58, 22);
            this.toolStripResize.Text = Resource.ButtonResize;
            this.toolStripResize.ToolTipText = Resource.ButtonResize;
            this.toolStripResize.Click += new System.EventHandler(this.toolStripResize_Click);
            // 
            // languagesToolStripMenuItem
            // 
            this.languagesToolStripMenuItem.Name = "languagesToolStripMenuItem";
            this.languagesToolStripMenuItem.Size = new System.Drawing.Size(185, 22);
            this.languagesToolStripMenuItem.Text = Resource.Languages;
            // 
            // TorreNex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1072, 583);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TorreNex";
            this.Text = Resource.TorreNex;
            this.Move += new System.EventHandler(this.TorreNex_Move);
            this.Resize += new System.EventHandler(this.TorreNex_Resize);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            this.splitContainer1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.contextMenuTarget.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		// Splash() -- put up the splash screen.
		// Made with the form, before the splash thread starts, so OnLoad always has it to close.
		private Splash splash = new Splash();
		/// <summary>
		/// Runs on its own thread: ShowDialog blocks that thread in the splash's message loop until
		/// OnLoad closes the splash.
		/// </summary>
		internal void SplashThread()
		{
			splash.ShowDialog();
		}

		//////////////////////////////////////////////////////////////////////////
		// TorreNex -- Main for dialog box
		//////////////////////////////////////////////////////////////////////////

		internal System.Windows.Forms.ContextMenu contextMenu
		{
			get
			{
				return this.contextThumbLibrary;
			}
		}

		/// <summary>
		/// The library list box; the thumbs collection, drag-drop and the library menu handlers all
		/// work through this property.
		/// </summary>
		internal System.Windows.Forms.ListBox SideBar
		{
			get { return listBox1; }
		}

		/// <summary>
		/// The order of steps matters. The splash starts first. Verify runs before the unlock
		/// item's visibility is set. thumbs must exist before LoadProject fills it. The filter and
		/// language menus are added last. The cache project restored here gives the window the last
		/// master and library.
		/// </summary>
		internal TorreNex()
		{
            instance = this;
			// Thread to put up the splash screen.
			Thread splashThread = new Thread(new ThreadStart(this.SplashThread));
			// Not joined; OnLoad closes the splash instead.
			splashThread.Start();

			// Fills TrialDialog.info, whose verified flag later decides the unlock item, the
			// master size cap and the Resize button.
			TrialDialog.Verify();
			InitializeComponent();
			// Help > Unlock is offered while the copy is not verified.
			unlockMenuItem.Visible = !TrialDialog.info.verified;

			// Inits
			this.thumbs = new Thumbs(this.SideBar);
			// SideBar_DragDrop unboxes this Tag as an int and adds one per drop it fetches, so it must
			// hold a boxed int before the first drop.
			toolStripStatusLabel1.Tag = 0;


			// Make sure the library supports drag-drop.
			this.SideBar.AllowDrop = true;
			// DragEnter decides whether a drop is accepted; DragDrop turns it into thumbs.
			this.SideBar.DragDrop += new DragEventHandler(this.SideBar_DragDrop);
			this.SideBar.DragEnter += new DragEventHandler(this.SideBar_DragEnter);

			// Restores the bounds saved by WriteWindowLocation; when nothing is stored the parse
			// fails and the designer size stays.
			ReadWindowLocation();

			// localize the message box buttons.
			System.Windows.Forms.MessageBoxManager.Localize();

            // Popup on this classic ContextMenu records the row under the mouse before any of its
            // items run.
            SideBar.ContextMenu = contextThumbLibrary;

            // Null loads the cache project; if no such file exists, nothing changes.
            LoadProject(null);

			// wire up printing
			printDoc.PrintPage += new PrintPageEventHandler(this.printDoc_PrintPage);

			// add filters
			ToolStripMenuItem filter = null;
			// Each subfolder of Filters beside the executable becomes a menu item whose Name holds
			// the full folder path, which executeFilter reads back.
			string filterPath = Path.GetDirectoryName(Application.ExecutablePath)+"\\Filters";
			if (Directory.Exists(filterPath))
			{
				string[] names = Directory.GetDirectories(filterPath);
				foreach(string name in names)
				{
					filter = new ToolStripMenuItem(Path.GetFileName(name));
					filter.Name	= name;
					filter.Click += new EventHandler(executeFilter);
					// Inserting before the last entry keeps More On Line at the bottom. The
					// Filters menu is shown only once at least one folder is found.
					this.filtersToolStripMenuItem.DropDownItems.Insert(this.filtersToolStripMenuItem.DropDownItems.Count-1, filter);
					this.filtersToolStripMenuItem.Visible = true;
				}
			}

			// load known language
			string languagePath = Path.GetDirectoryName(Application.ExecutablePath)+"\\Languages";
			if (Directory.Exists(languagePath))
			{
				// Files are named Resource.<culture>.xml, so Resource.fr.xml splits into three
				// parts and gives culture fr. A name with more dots splits into more parts and is
				// skipped.
				string[] names = Directory.GetFiles(languagePath, "Resource.*.xml");
				foreach (string name in names)
				{
					string[] split = Path.GetFileName(name).Split('.');
					if (split.Length == 3)
					{
						System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo(split[1]);
						if (culture != null)
						{
							filter = new ToolStripMenuItem(culture.DisplayName);
							filter.Name = culture.Name;
							filter.Click += new EventHandler(Resource.ChangeLanguage);
							// Name holds the culture name, kept apart from the displayed name. The
							// item for the current resource culture is checked.
							filter.Checked = culture.Name == Resource.resourceCulture.Name;
							this.languagesToolStripMenuItem.DropDownItems.Add(filter);
							this.languagesToolStripMenuItem.Visible = true;
						}
					}
				}
			}
			// to add more languages
			filter = new ToolStripMenuItem(Resource.MenuMoreOnLine);
			// This last entry has no Name, unlike the culture items, and goes to the same handler.
			filter.Click += new EventHandler(Resource.ChangeLanguage);
			this.languagesToolStripMenuItem.DropDownItems.Add(filter);
		}

		/// <summary>
		/// Closes the splash once the form has loaded, then sets menu states for the project the
		/// constructor restored.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.Invoke(
				new EventHandler(
					delegate(object s, EventArgs d)
					{
						// Kill the splash dialog.
						splash.Close();
					})
				);

			UpdateUiState();
		}

		/// <summary>
		/// A filter is a saved project plus its images. The current library is first saved to the
		/// cache project, then cleared. The filter project is loaded and the collage dialog opened
		/// on it. From then on the master and library are the filter's, and later cache saves store
		/// them.
		/// </summary>
		private void executeFilter(object sender, System.EventArgs e)
		{
			// filters are built with resources stored in a project.
			// we load the project file and then render.
			string path = ((ToolStripMenuItem)sender).Name;
			// For example, the folder Filters\Sketch gives Filters\Sketch\Sketch.mm.xml.
			path = Path.Combine(path, Path.GetFileName(path) + ".mm.xml");
			if (File.Exists(path))
			{
				SaveProject(null);
				this.thumbs.Clear();
				this.thumbs.RebuildSideBar();
				// A filter names its images relative to the program folder, as the builders'
				// threads read them; the library and the master load from there too.
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
				LoadProject(path);
				// Called with null sender and args, which the handler does not read.
				this.collageToolStripMenuItem_Click(null, null);
			}
			else
				MessageBox.Show(string.Format(Resource.CantLoadFilter, Path.GetFileName(path)), Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			about aboutdlg = new about();
			aboutdlg.ShowDialog();
		}


		/// <summary>
		/// The dialog starts in the folder stored under MasterDirectory, which replaces the c:\ set
		/// just above. The cache project is saved even when the dialog is cancelled.
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			openFileDialog.Title = Resource.LoadMasterImage;
			openFileDialog.InitialDirectory = @"c:\";
			openFileDialog.Filter = Resource.ImageFiles;
			openFileDialog.FilterIndex = 2;
			openFileDialog.InitialDirectory = RegistryUtils.Read("MasterDirectory");

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				LoadMasterImage(openFileDialog.FileName);
				RegistryUtils.Write("MasterDirectory", Path.GetDirectoryName(openFileDialog.FileName));
			}
			// save last open file
			SaveProject(null);
		}

		// load the master image to use.
		internal void LoadMasterImage(string fileName)
		{
			// An empty or missing path is ignored silently, so a project whose master has moved
			// loads without a master.
			if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
			{
				Stream fs = File.OpenRead(fileName);

				if (fs != null)
				{
					this.masterFileName = fileName;
					// src image
					// The stream stays open while the image is copied, as the image reads from it.
					System.Drawing.Image sourceImage = System.Drawing.Image.FromStream(fs);

					// Only unverified copies are capped, and only when a side exceeds 1024. For
					// example, 1200x800 is scaled into a 1024x1024 box by Utils.ScaleToFit, while
					// 1024x1024 is copied as it is.
					if (TrialDialog.info != null && !TrialDialog.info.verified && (sourceImage.Width > 1024 || sourceImage.Height > 1024))
					{
						Rectangle r = Utils.ScaleToFit(new Size(sourceImage.Width, sourceImage.Height), new Rectangle(0, 0, 1024, 1024));
						this.masterBitmap = new Bitmap(sourceImage, new Size(r.Width, r.Height));
						// The notice is shown once per run, and not while the form is hidden, as
						// during the constructor's LoadProject.
						if (!limitDialogShown && this.Visible)
						{
							MessageBox.Show(Resource.TrialInfo, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
							limitDialogShown = true;
						}
					}
					else
						this.masterBitmap = new Bitmap(sourceImage);
					// Both branches built a new Bitmap holding its own pixels, so the decoded
					// source can be disposed and the stream closed.
					sourceImage.Dispose();

					this.Text = Resource.TorreNex + " - " + Path.GetFileNameWithoutExtension(masterFileName);

					// destination image
					SetViewArea(this.masterBitmap);

					// The master's size is stored as TargetWidth and TargetHeight in the registry
					// store.
					RegistryUtils.Write("TargetWidth", this.masterBitmap.Width.ToString());
					RegistryUtils.Write("TargetHeight", this.masterBitmap.Height.ToString());
					this.toolSourceBitmap.Enabled = true;
				}

				fs.Close();

				UpdateUiState();
			}
		}

		/// <summary>
		/// Runs before the library menu shows. It records the row under the mouse, labels Remove
		/// with the selection count, and enables the preview and per-image items only when the
		/// mouse is over a row.
		/// </summary>
		private void contextThumbLibrary_Popup(object sender, System.EventArgs e)
		{
			ContextMenu m = sender as ContextMenu;
			ListBox source = m.SourceControl as ListBox;
			System.Drawing.Point pt = source.PointToClient(
				new Point(Control.MousePosition.X, Control.MousePosition.Y));
			this.contextIndex = (short)source.IndexFromPoint(pt.X, pt.Y);

			// Deal with single, multiple, all (new for removing images).
			if (source.SelectedItems.Count > 0)
			{
				this.menuItemRemove.Text = string.Format(Resource.RemoveSelected, source.SelectedItems.Count);
				this.menuItemRemove.Enabled = true;
			}
			else
			{
				this.menuItemRemove.Text = Resource.Remove;
				this.menuItemRemove.Enabled = false;
			}

			this.menuItemRemoveAll.Enabled = source.Items.Count > 0;

			// details
			if (contextIndex >= 0)
			{
				// Removing and re-adding the owner-drawn preview item moves it to the end of the
				// menu.
				contextThumbLibrary.MenuItems.Remove(this.menuItemImage);
				contextThumbLibrary.MenuItems.Add(this.menuItemImage);
				menuItemImage.Visible = menuItemRemoveThis.Enabled = menuItemSetAsMaster.Enabled = true;
			}
			else
				menuItemImage.Visible = menuItemRemoveThis.Enabled = menuItemSetAsMaster.Enabled = false;
		}

		/// <summary>
		/// Removes every selected thumb from the library. TopIndex is saved before the rebuild and
		/// restored after it, so the scroll position is kept.
		/// </summary>
		private void menuItemRemove_Click(object sender, System.EventArgs e)
		{
			// Only the thumbs collection changes inside the loop; the list box, and so
			// SelectedItems, is rebuilt only after it.
			foreach (object o in this.SideBar.SelectedItems)
			{
				Thumb thumb = o as Thumb;
				this.thumbs.Remove(thumb);
			}
			int topIndex = SideBar.TopIndex;
			this.thumbs.RebuildSideBar();
			SideBar.TopIndex = topIndex;
			UpdateUiState();
			SaveProject(null);
		}

		private void addToolStripMenuItem_Click(object sender, System.EventArgs e)
		{

		}

		private void sourceImageListToolStripMenuItem_Click(object sender, System.EventArgs e)
		{

		}
		/// <summary>
		/// Draws the thumbnail that menuItemImage_MeasureItem loaded into thumb.temp, 120 pixels wide
		/// at the measured height.
		/// </summary>
		private void menuItemImage_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			int w, h;
			MenuItem menuItem = (MenuItem)sender;
			ContextMenu ctxm = menuItem.Parent as ContextMenu;
			ListBox source = ctxm.SourceControl as ListBox;
			// Mono paints the owner-drawn item even while it is hidden (off any image).
			if (this.contextIndex < 0 || this.contextIndex >= source.Items.Count)
				return;
			Thumb thumb = source.Items[this.contextIndex] as Thumb;

			try
			{
				// temp holds the bitmap MeasureItem loaded; it is null when the file was missing
				// or failed to load, and then nothing is drawn.
				Bitmap bmp = thumb.temp as Bitmap;

				if (bmp != null)
				{
					// The width matches the 120 set in MeasureItem and the height is the measured
					// height, so the picture fills the item at its own aspect.
					w = 120;
					h = e.Bounds.Height;

					using (SolidBrush back = new SolidBrush(e.BackColor))
						e.Graphics.FillRectangle(back, e.Bounds);
					// Since w is 120 and h is the bounds height, the picture is centred
					// horizontally with offset (Width - 120) / 2, and the vertical offset is 0.
					e.Graphics.DrawImage(bmp, 
						new Rectangle(
						(e.Bounds.X + (e.Bounds.Width - w) / 2),
						(e.Bounds.Y + (e.Bounds.Height - h) / 2),
						w,
						h));
				}
			}
			catch (Exception ex)
			{
				// sometimes we get an exception for no reason, like "Parameter is not valid".
				// and if we continue, we get a exception again, "Object is currently in use elsewhere".
				if (ex.Message == "Parameter is not valid.")
					return;
				e.Graphics.FillRectangle(Brushes.Red, e.Bounds);
				e.Graphics.DrawString(Resource.FaildLoadImage+ex.Message,  this.Font, Brushes.Black, e.Bounds.X, e.Bounds.Y);
			}
		}

		/// <summary>
		/// Loads the full image of the row under the mouse to size the preview item, and leaves the
		/// bitmap in thumb.temp for DrawItem. If the file is missing or fails to load, temp becomes
		/// null and the item keeps its default size.
		/// </summary>
		private void menuItemImage_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ContextMenu ctxm = menuItem.Parent as ContextMenu;
			ListBox source = ctxm.SourceControl as ListBox;
			// As in DrawItem: no image under the cursor.
			if (this.contextIndex < 0 || this.contextIndex >= source.Items.Count)
				return;
			Thumb thumb = source.Items[this.contextIndex] as Thumb;

			Bitmap thumbnail = null;
			try
			{
				if (File.Exists(thumb.name))
				{
					thumbnail = new Bitmap(thumb.name);

					// Height keeps the aspect at a width of 120: for example, 800x600 gives
					// (600*120)/800 = 90.
					e.ItemHeight = (thumbnail.Height*120)/thumbnail.Width;
					e.ItemWidth = 120;
				}
			}
			catch (Exception)
			{
			}
			thumb.temp = thumbnail;
		}

		/// <summary>
		/// WSize holds X,Y,Width,Height as written by WriteWindowLocation. A missing value or parse
		/// failure is swallowed and the defaults stay.
		/// </summary>
		private void ReadWindowLocation()
		{
			try
			{
				string location = RegistryUtils.Read("WSize");
				string[] locations = location.Split(',');
				StartPosition = FormStartPosition.Manual;
				DesktopLocation = new Point(int.Parse(locations[0]), int.Parse(locations[1]));
				// A window whose right or bottom edge lies beyond the screen's left or top is
				// moved to 0,0. This check uses the size before the saved size is applied.
				if (this.DesktopLocation.X + this.Width < 0 || this.DesktopLocation.Y + this.Height < 0)
				{
					this.DesktopLocation = new Point(0, 0);
				}
				Size = new Size(int.Parse(locations[2]), int.Parse(locations[3]));
			}
			catch (Exception)
			{
			}
		}


		private void WriteWindowLocation()
		{
			// Mono's auto-scaling resizes the form inside InitializeComponent, before
			// ReadWindowLocation; only the bounds of a created window are kept.
			if (!this.IsHandleCreated)
				return;
			try
			{
				// Written as one comma-separated string, for example "100,50,1072,583".
				RegistryUtils.Write("WSize", this.DesktopBounds.X.ToString() + "," +
					this.DesktopBounds.Y.ToString() + "," +
					this.DesktopBounds.Width.ToString() + "," +
					this.DesktopBounds.Height.ToString());
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Each move and each resize calls WriteWindowLocation, so the stored bounds follow the
		/// window.
		/// </summary>
		private void TorreNex_Move(object sender, System.EventArgs e)
		{
			WriteWindowLocation();
		}

		private void TorreNex_Resize(object sender, System.EventArgs e)
		{
			WriteWindowLocation();
		}

		/// <summary>
		/// After the chosen project loads it is copied to the cache project, so the next start
		/// restores it.
		/// </summary>
		private void loadToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog filedlg = new OpenFileDialog();
			filedlg.Title = Resource.OpenProject;
			filedlg.Filter = Resource.SavedProjFiles;
			filedlg.FilterIndex = 0;
			filedlg.InitialDirectory = RegistryUtils.Read("ProjDirectory");

			if (filedlg.ShowDialog() == DialogResult.OK)
			{
				RegistryUtils.Write("ProjDirectory", Path.GetDirectoryName(filedlg.FileName));
				LoadProject(filedlg.FileName);
			}
			// save last open file
			SaveProject(null);
		}


		private void saveToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog filedlg = new SaveFileDialog();
			filedlg.Filter = Resource.SavedProjFiles;
			filedlg.FilterIndex = 0;
			filedlg.InitialDirectory = RegistryUtils.Read("ProjDirectory");
			filedlg.AddExtension = true;
			filedlg.DefaultExt = "mm.xml";

			if (filedlg.ShowDialog() == DialogResult.OK)
			{
				// Mono's dialog adds only the filter's last extension (".xml"), so a name under the
				// project filter is completed here.
				string fileName = filedlg.FileName;
				// FilterIndex counts from 1. Under the project filter, "mosaic.xml" becomes
				// "mosaic.mm.xml", and a name already ending in .mm.xml stays as it is.
				if (filedlg.FilterIndex <= 1 && !fileName.EndsWith(".mm.xml", StringComparison.OrdinalIgnoreCase))
					fileName = Path.ChangeExtension(fileName, "mm.xml");
				RegistryUtils.Write("ProjDirectory", Path.GetDirectoryName(fileName));
				SaveProject(fileName);
			}
		}

		// load project including thumb library
		private void LoadProject(string fileName)
		{
			// Null or empty means the cache project.
			if (string.IsNullOrEmpty(fileName))
				fileName = Utils.CachePath + "TorreNex.mm.xml";

			// If the file is missing, the current master, library and build options stay as they
			// are.
			if (File.Exists(fileName))
			{
				XPathDocument xNav;
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are ignored and no resolver is set, so no external content is fetched while
				// the file is read.
				settings.DtdProcessing = DtdProcessing.Ignore;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(fileName, settings))
					xNav = new XPathDocument(reader);
				XPathNavigator docNav = xNav.CreateNavigator();

				XPathNodeIterator nodeIter = docNav.Select("Details/Master");
				nodeIter.MoveNext();
				// GetAttribute returns an empty string when path is absent, and LoadMasterImage
				// ignores that.
				LoadMasterImage(nodeIter.Current.GetAttribute("path", string.Empty));

				nodeIter = docNav.Select("Details/BuildOptions");
				nodeIter.MoveNext();
				// Build options are taken only from exactly one BuildOptions element. Otherwise
				// buildParams is reset to null and the next build creates a fresh set.
				if (nodeIter.Count == 1)
					this.buildParams = new ImageEngine.BuildParams(nodeIter.Current);
				else
					this.buildParams = null;

				nodeIter = docNav.Select("Details/Thumb");
				// The library is cleared first, so loading replaces it rather than adding to it.
				this.thumbs.Clear();
				string appPath = Assembly.GetExecutingAssembly().Location;
				while (nodeIter.MoveNext())
				{
					string path = nodeIter.Current.GetAttribute("path", string.Empty);
					string title = nodeIter.Current.GetAttribute("title", string.Empty);
					string site = nodeIter.Current.GetAttribute("site", string.Empty);
					string width = nodeIter.Current.GetAttribute("width", string.Empty);
					string height = nodeIter.Current.GetAttribute("height", string.Empty);

					// width and height are optional; a missing or non-numeric value stays 0, the
					// same 0x0 that SaveProject leaves out.
					int w = 0, h = 0;
					int.TryParse(width, out w);
					int.TryParse(height, out h);

					Thumb thumb = new Thumb(path, site, title, new Size(w, h));
					this.thumbs.Add(thumb);
				}
				// The list is rebuilt once, after all thumbs are added.
				this.thumbs.RebuildSideBar();
				UpdateUiState();
			}
		}

		// save project including thumb library.
		// if filename is null save in the cache directory.
		internal void SaveProject(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				fileName = Utils.CachePath + "TorreNex.mm.xml";

			// The document is a declaration, a comment, and a Details root holding one Master
			// element and one Thumb per library entry. No BuildOptions element is written, so a
			// project saved here loads back with buildParams null.
			XmlDocument doc = new XmlDocument();
			XmlNode decl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc.AppendChild(decl);

			XmlComment comment = doc.CreateComment("TorreNex.exe project file.");
			XmlNode root = doc.CreateElement("Details");
			doc.AppendChild(comment);
			doc.AppendChild(root);

			XmlNode node = doc.CreateElement("Master");
			XmlAttribute attr = doc.CreateAttribute("path");
			attr.Value = masterFileName;
			node.Attributes.Append(attr);
			root.AppendChild(node);

			foreach (Thumb t in this.thumbs)
			{
				node = doc.CreateElement("Thumb");
				attr = doc.CreateAttribute("path");
				// LoadProject passes this value back as the first argument of the Thumb
				// constructor.
				attr.Value = t.UrlOrFileName;
				node.Attributes.Append(attr);
				attr = doc.CreateAttribute("title");
				attr.Value = t.title;
				node.Attributes.Append(attr);
				attr = doc.CreateAttribute("site");
				attr.Value = t.site;
				node.Attributes.Append(attr);
				// The size is written only when both sides are known, that is non-zero. LoadThumbs
				// fills it when it loads a picture.
				if (t.size.Width != 0 && t.size.Height != 0)
				{
					attr = doc.CreateAttribute("width");
					attr.Value = t.size.Width.ToString();
					node.Attributes.Append(attr);
					attr = doc.CreateAttribute("height");
					attr.Value = t.size.Height.ToString();
					node.Attributes.Append(attr);
				}
				root.AppendChild(node);
			}
			doc.Save(fileName);
		}

		// start the thread to load sidebar image thumbs while on screen.
		// just go thru the thumbs queue and generate the images.
		private Queue<Thumb> thumbsToLoad = new Queue<Thumb>();
		/// <summary>
		/// The running loader thread, or null. listBox1_DrawItem starts a new one only while this
		/// is null, and the loader sets it back to null when it ends.
		/// </summary>
		private Thread thumbLoader = null;
		/// <summary>
		/// Dequeues thumbs under the queue lock and scales each existing file into a bitmap of at
		/// most 38x38 for its side-bar row. It also records the full size and asks the UI thread to
		/// repaint only that row. A file that fails to load keeps bmp null, so the next time its
		/// row is drawn it is queued again. The data argument is not read.
		/// </summary>
		private void LoadThumbs(object data)
		{
			try
			{
				while (true)
				{
					// mt-save this queue while removing an item.
					Thumb thumb = null;
					lock (this.thumbsToLoad)
					{
						if (this.thumbsToLoad.Count > 0)
							thumb = this.thumbsToLoad.Dequeue();
						else
						{
							// An empty queue ends the thread. Clearing the field lets the next
							// draw of a missing thumb start a new loader.
							this.thumbLoader = null;
							return;
						}
					}

					if (File.Exists(thumb.name))
					{
						try
						{
							using (Image image = System.Drawing.Image.FromFile(thumb.name))
							{
								// 38,38 is max bitmap allowed in list
								Rectangle rectBitmap = Utils.ScaleToFit(image.Size, new Rectangle(0, 0, 38, 38));
								thumb.bmp = new Bitmap(image, rectBitmap.Size);
								// The full size is kept for SaveProject's width and height
								// attributes.
								thumb.size = image.Size;
							}
							// invalidate the item when the bitmap is generated.
							this.SideBar.Invoke(
								new EventHandler(
								delegate(object s, EventArgs e)
								{
									// The row is found again on the UI thread because a rebuild
									// may have moved or removed the thumb; -1 means it is no
									// longer listed.
									int i = this.SideBar.Items.IndexOf(thumb);
									if (i != -1)
										this.SideBar.Invalidate(this.SideBar.GetItemRectangle(i));
								})
								);
						}
						catch { }
					}
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				this.thumbLoader = null;
			}
		}

		// item to draw in the sidebar list controls (thumb in the library)
		private void listBox1_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (!(sender is ListControl))
				return;
			try
			{
				// An empty list sends index -1, and bounds can be zero-sized; either way nothing
				// is drawn.
				if (e.Index < 0 || e.Bounds.Width <= 0 || e.Bounds.Height <= 0)
					return;

				// background gradient varies by whether it is selected.
				Brush b;
				// The gradient runs from the item's back colour to 40 darker per channel, floored
				// at 0: for example, (200,220,255) gives (160,180,215). Selected rows get a
				// different back colour, so their gradient differs.
				Color c2 = Color.FromArgb(Math.Max(0, e.BackColor.R - 40), Math.Max(0, e.BackColor.G - 40), Math.Max(0, e.BackColor.B - 40));
				b = new LinearGradientBrush(e.Bounds, e.BackColor, c2, LinearGradientMode.Vertical);
				e.Graphics.FillRectangle(b, e.Bounds);
				b.Dispose();

				Thumb thumb = SideBar.Items[e.Index] as Thumb;
				// The picture goes in a 38-pixel slot inset by 1 pixel on the left; the text
				// starts at x+40. With ItemHeight 40 the slot is 38 high.
				Rectangle bitmapRect =
					new Rectangle(e.Bounds.X + 1, e.Bounds.Y + 1, 38, e.Bounds.Height - 2);

				// With no bitmap yet, the text is drawn in red as a placeholder. The Contains
				// check queues each thumb only once.
				if (thumb.bmp == null)
				{
					// to avoid a flood of tasks, put it in queue for thumb loader.
					b = Brushes.Red;
					lock (this.thumbsToLoad)
					{
						if (!this.thumbsToLoad.Contains(thumb))
							this.thumbsToLoad.Enqueue(thumb);
					}
					// start the thumbnail loader thread.
					if (thumbLoader == null)
					{
						this.thumbLoader = new Thread(new ParameterizedThreadStart(LoadThumbs));
						thumbLoader.Priority = ThreadPriority.Highest;
						// LoadThumbs reads the field, not this argument.
						thumbLoader.Start(this.thumbsToLoad);
					}
				}
				else
				{
					b = new SolidBrush(e.ForeColor);
					e.Graphics.FillRectangle(b, bitmapRect);
					// Centred in the slot: a 38x25 bitmap in a 38x38 slot is drawn at offsets 0
					// and (38-25)/2 = 6.
					e.Graphics.DrawImage(thumb.bmp,
						bitmapRect.X + (bitmapRect.Width - thumb.bmp.Width) / 2,
						bitmapRect.Y + (bitmapRect.Height - thumb.bmp.Height) / 2);
				}

				Rectangle textRect =
					new Rectangle(e.Bounds.X + 40, e.Bounds.Y, e.Bounds.Width - 40, e.Bounds.Height);

				// The text uses b: the fore colour once the picture is shown, red while it loads.
				e.Graphics.DrawString(SideBar.Items[e.Index].ToString(),
					e.Font,
					b,
					textRect,
					StringFormat.GenericDefault);
				// Brushes.Red is a shared system brush and must not be disposed; the SolidBrush is
				// disposed.
				if (b != Brushes.Red)
					b.Dispose();

				e.DrawFocusRectangle();
			}
			catch (Exception dme)
			{
				MessageBox.Show(dme.Message);
			}
		}

		/// <summary>
		/// Asks first, then clears the library, rebuilds the list and saves the cache project; the
		/// master and target are not touched.
		/// </summary>
		private void menuItemRemoveAll_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(Resource.AskRemoveThumbs, Resource.TorreNex, MessageBoxButtons.YesNo, MessageBoxIcon.Question)
				== DialogResult.Yes)
			{
				this.thumbs.Clear();
				this.thumbs.RebuildSideBar();

				SaveProject(null);
				UpdateUiState();
			}
		}

		/// <summary>
		/// Several files can be picked. Each is added with no site and its file name as title, and
		/// its picture loads when its row is drawn.
		/// </summary>
		private void menuItemAddSingleImage_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();

			openFileDialog.InitialDirectory = @"c:\";
			openFileDialog.Title = Resource.AddThumb;
			openFileDialog.Filter = Resource.ImageFiles;
			openFileDialog.FilterIndex = 2;
			openFileDialog.Multiselect = true;
			openFileDialog.InitialDirectory = RegistryUtils.Read("LastDirectory");

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// With several files picked, FileName is the first one, and its folder becomes
				// LastDirectory.
				RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(openFileDialog.FileName));

				foreach (string s in openFileDialog.FileNames)
					thumbs.Add(new Thumb(s, null, Path.GetFileName(s)));

				UpdateUiState();
				SaveProject(null);
			}
		}

		// recursive get all thumbnails in host directory
		private void getAllThumbs(string source)
		{
			// Extensions accepted in lower case; a file's extension is matched against these.
			string[] searchPatterns = { "*.jpg", "*.jpeg", "*.jpe", "*.gif", "*.png", "*.bmp", "*.dib", "*.tif" };

			StringCollection files = new StringCollection();
			try
			{
				// Patterns match case-sensitively on this host, so each file's extension is compared
				// in lower case, as Windows matches "*.jpg" to "IMG.JPG".
				foreach (string file in Directory.GetFiles(source))
					if (Array.IndexOf(searchPatterns, "*" + Path.GetExtension(file).ToLowerInvariant()) >= 0)
						files.Add(file);

				foreach (string file in files)
					thumbs.Add(new Thumb(file, null, Path.GetFileName(file)));

				// Recursion goes depth-first. A failure in one folder stops that folder and its
				// subfolders not yet visited, and the catch below swallows it; the parent folder
				// carries on with its other subfolders.
				string[] dirs = Directory.GetDirectories(source);
				foreach (string dir in dirs)
					getAllThumbs(dir);
			}
			catch
			{
			}

			// Runs once for every folder visited, so the count updates as the walk goes on.
			UpdateUiState();
		}

		private void menuItemAddImageDirectory_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog openFileDialog = new FolderBrowserDialog();

			openFileDialog.ShowNewFolderButton = false;
			openFileDialog.Description = Resource.SelectImageFolder;
			openFileDialog.SelectedPath = RegistryUtils.Read("LastDirectory");

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// GetDirectoryName of the chosen folder is its parent, so the next browse starts
				// one level above it.
				RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(openFileDialog.SelectedPath));
				getAllThumbs(openFileDialog.SelectedPath);
				SaveProject(null);
			}
		}

		/// <summary>
		/// OwnerDrawVariable routes painting through listBox1_DrawItem with pictures;
		/// DrawMode.Normal in the other view draws only the text.
		/// </summary>
		private void menuViewByThumbnails_Click(object sender, System.EventArgs e)
		{
			this.SideBar.DrawMode = DrawMode.OwnerDrawVariable;
		}

		private void menuViewByDetails_Click(object sender, System.EventArgs e)
		{
			this.SideBar.DrawMode = DrawMode.Normal;
		}


		/// <summary>
		/// Builds a mosaic on a worker thread. The dialog's values go into bParams, the target
		/// starts as a clone of the master, and a modeless progress dialog tied to the thread
		/// opens. SetBuildingUI locks the File and Render menus until ThreadFinished releases them.
		/// </summary>
		private void buildToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// check that the web image support is present. without it we crash.
				if (!WebImages.CheckPresent()) return;

				BuildOptions mosaicDlg = new BuildOptions(this.masterBitmap, buildParams);
				if (DialogResult.OK == mosaicDlg.ShowDialog())
				{
					this.XTiles = mosaicDlg.XTiles;
					this.YTiles = mosaicDlg.YTiles;
					bParams = this.buildParams != null ? this.buildParams : new ImageEngine.BuildParams();
					bParams.ReuseImages = mosaicDlg.ReuseImages;
					bParams.AdjustHue = mosaicDlg.AdjustHue;
					bParams.TargetWidth = mosaicDlg.TargetWidth;
					bParams.TargetHeight = mosaicDlg.TargetHeight;
					// Opacity becomes transparency: for example, opacity 200 gives 55, and 255
					// gives 0.
					bParams.Transparency = 255 - mosaicDlg.MasterOpacity;
					bParams.RenderingEngine = ImageEngine.BuildParams.RenderingEngines.Mosaic;

					crop = mosaicDlg.Crop;
					SetBuildingUI(true);

					Thread buildThread = new Thread(new ThreadStart(this.BuildMosaic));
					buildThread.Priority = ThreadPriority.Highest;

					// progressDialog must be set before the thread starts, because BuildMosaic
					// subscribes its ShowProgress at once.
					progressDialog = new Progress(buildThread, string.Format(Resource.BuildingMosaic, Path.GetFileName(this.masterFileName)));

					progressDialog.progressBar.Maximum = thumbs.Count;
					progressDialog.progressBar.Value = 0;

					// leave old image there in case start redrawing
					targetBitmap = (Bitmap)masterBitmap.Clone();
					
					// The progress maximum is the library size; the builder moves the bar.
					progressDialog.Show();
					buildThread.Start();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Called by the builders through the done callback, by the build catch blocks with (null,
		/// 0), and by ResizeThread with phase 3. Off the UI thread it calls itself again through
		/// Invoke and waits. On the UI thread it closes the progress dialog, shows any bitmap, asks
		/// about a redraw only for phase 2, and restores the menus.
		/// </summary>
		internal void ThreadFinished(Bitmap bitmap, int phase)
		{
			if (this.InvokeRequired)
			{
				try
				{
					// If Invoke fails, for example after the form is disposed, the error is
					// swallowed and the UI is left as it is.
					this.Invoke(new ImageEngine.DoneCallbackHandler(ThreadFinished), new object[] { bitmap, phase });
				}
				catch (Exception)
				{
				}
			}
			else
			{
				if (this.progressDialog != null)
				{
					this.progressDialog.Close();
					this.progressDialog = null;
					UpdateUiState();
				}
				if (bitmap != null)
				{
					// button status
					this.toolTargetBitmap.Enabled = true;
					// SetViewArea shows a copy, so the bitmap itself stays the builder's result.
					this.SetViewArea(bitmap);
				}
				if (phase == 2)
				{
					if (DialogResult.Yes == MessageBox.Show(Resource.TerminateOrRedraw, Resource.RenderingTerminated, MessageBoxButtons.YesNo)) 
                    {
                        pictureBox1.Redraw(null);
                    }
			
				}

				this.progressDialog = null;
				UpdateUiState();
				this.SetBuildingUI(false);
			}
		}

		/// <summary>
		/// Static, for code without a form reference: shows the current target and repaints at
		/// once, under the same lock SetViewArea takes. Any exception is dropped.
		/// </summary>
		public static void Preview()
		{
			try
			{
				if (TorreNex.instance.targetBitmap != null)
				{
					lock (instance.targetBitmap)
					{
						instance.SetViewArea(instance.targetBitmap);
						instance.pictureBox1.Refresh();
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// MessageBox.Show for the worker threads: the box is shown on the main window's thread,
		/// since Mono draws text from only one thread at a time safely.
		/// </summary>
		internal static DialogResult ShowMessage(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.None)
		{
			// On the UI thread the box is shown directly. Elsewhere Invoke blocks the worker until
			// the user answers and returns the result as object, hence the cast.
			if (!instance.InvokeRequired)
				return MessageBox.Show(text, caption, buttons, icon);
			return (DialogResult)instance.Invoke(new Func<DialogResult>(() => MessageBox.Show(text, caption, buttons, icon)));
		}

		// Thread to build mosaic.
		private void BuildMosaic()
		{
			// Localizes the box buttons for this thread too, as the constructor does for the UI
			// thread.
			MessageBoxManager.Localize();
			using (ImageEngine.MosaicBuilder mosaicBuilder = new ImageEngine.MosaicBuilder())
			{
				this.imageMapList = new ImageEngine.ImageMapList();
				mosaicBuilder.ProgressMonitor += new Progress.ProgressMonitor(this.progressDialog.ShowProgress);
				// The program folder becomes the current directory, because filter projects name
				// their images relative to it.
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
				
				try
                { 
					// The builder gets the master's clone and returns the finished bitmap, which
					// replaces targetBitmap; ThreadFinished is its done callback.
					targetBitmap = mosaicBuilder.BuildMosaic(this.masterBitmap, targetBitmap, this.XTiles, this.YTiles, this.bParams, string.Empty, this.thumbs,
						this.crop, this.imageMapList, new ImageEngine.DoneCallbackHandler(this.ThreadFinished));

				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					// The progress dialog is closed and the menus restored before the error is
					// shown on the UI thread.
					ThreadFinished(null, 0);
					ShowMessage(e.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}


		// build the collage

		private void collageToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			try
			{
				// check that the web image support is present. without it we crash.
				if (!WebImages.CheckPresent()) return;

				BuildOptionsCollage collageDlg = new BuildOptionsCollage(this.masterBitmap, this.buildParams);
				if (DialogResult.OK == collageDlg.ShowDialog())
				{
					bParams = this.buildParams != null ? this.buildParams : new ImageEngine.BuildParams();
					bParams.CollageMaxThumbSize = collageDlg.MaxThumbSize;
					bParams.MinAngle = collageDlg.MinAngle;
					bParams.MaxAngle = collageDlg.MaxAngle;
					bParams.ReuseImages = collageDlg.ReuseImages;
					bParams.AdjustHue = collageDlg.AdjustHue;
					bParams.TargetWidth = collageDlg.TargetWidth;
					bParams.TargetHeight = collageDlg.TargetHeight;
					// At least one step: a dialog value of 0 or less becomes 1.
					bParams.Steps = Math.Max (1, collageDlg.Steps);
					bParams.Transparency = 255 - collageDlg.MasterOpacity;
					bParams.Arrange = collageDlg.Arrange;
					bParams.RenderingEngine = ImageEngine.BuildParams.RenderingEngines.Collage;

					SetBuildingUI(true);

					Thread buildThread = new Thread(new ThreadStart(this.BuildCollage));
					this.progressDialog = new Progress(buildThread, string.Format(Resource.BuildingCollage, Path.GetFileName(this.masterFileName)));

					progressDialog.progressBar.Maximum = thumbs.Count;
					progressDialog.progressBar.Value = 0;

					// As for the mosaic, the master's clone is the starting target and what
					// Preview shows while the build runs.
					targetBitmap = (Bitmap)masterBitmap.Clone();

					progressDialog.Show();
					buildThread.Start();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		// Background thread.

		private void BuildCollage()
		{
			MessageBoxManager.Localize();
			using (ImageEngine.CollageBuilder collageBuilder = new ImageEngine.CollageBuilder())
			{
				this.imageMapList = new ImageEngine.ImageMapList();
				collageBuilder.ProgressMonitor += new Progress.ProgressMonitor(this.progressDialog.ShowProgress);
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));

				try
				{
					this.targetBitmap = collageBuilder.BuildFilteredImage(this.masterBitmap, this.targetBitmap,
						this.bParams, this.thumbs, this.imageMapList, new ImageEngine.DoneCallbackHandler(this.ThreadFinished));

				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					// just close the progress dialog and restore UI if it dies.
					ThreadFinished(null, 0);
					ShowMessage(e.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}


		/// <summary>
		/// Auto arrange needs images but no master. The dialog computes the image lookups, kept in
		/// imageLookups for the thread. No clone is made here: the builder takes targetBitmap by
		/// ref as it stands, which may be null.
		/// </summary>
		private void autoArrangeToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// check that the web image support is present. without it we crash.
			if (!WebImages.CheckPresent()) return;

			// need the main image
			AutoArrange auto = new AutoArrange(this.masterBitmap, this.buildParams, thumbs);

			if (DialogResult.OK == auto.ShowDialog())
			{
				bParams = this.buildParams != null ? this.buildParams : new ImageEngine.BuildParams();
				bParams.TargetWidth = auto.TargetWidth;
				bParams.TargetHeight = auto.TargetHeight;
				bParams.RenderingEngine = ImageEngine.BuildParams.RenderingEngines.Collage;
				imageLookups = auto.ImageLookups;

				SetBuildingUI(true);

				Thread buildThread = new Thread(new ThreadStart(this.BuildAutoArrange));
				this.progressDialog = new Progress(buildThread, Resource.BuildingAutoArranged);

				progressDialog.progressBar.Maximum = thumbs.Count;
				progressDialog.progressBar.Value = 0;

				progressDialog.Show();
				buildThread.Start();
			}

		}

		// Background thread.

		private void BuildAutoArrange()
		{
			MessageBoxManager.Localize();
			using (ImageEngine.AutoBuilder autoBuilder = new ImageEngine.AutoBuilder())
			{
				this.imageMapList = new ImageEngine.ImageMapList();
				autoBuilder.ProgressMonitor += new Progress.ProgressMonitor(this.progressDialog.ShowProgress);
				Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));

				try
				{
					// targetBitmap goes in by ref and is also assigned from the return value.
					targetBitmap = autoBuilder.Build(this.imageLookups, ref this.targetBitmap,
						this.bParams, this.thumbs, this.imageMapList, new ImageEngine.DoneCallbackHandler(this.ThreadFinished));

				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					// just close the progress dialog and restore UI if it dies.
					ThreadFinished(null, 0);
					ShowMessage(e.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

			}
		}

		// toggle between scale to fit and actual size
		private void toolBestFit_Click(object sender, System.EventArgs e)
		{
			// Toggles between a docked, zoomed view that fits the panel and an undocked 1:1 view
			// that the panel scrolls. The button then offers the other mode: ScaleToFit with the
			// minus icon at actual size, and ActualSize with the plus icon when fitted.
			if (this.pictureBox1.Dock == DockStyle.Fill)
			{
				this.pictureBox1.Dock = DockStyle.None;
				this.pictureBox1.SizeMode = PictureBoxSizeMode.Normal;
				this.toolBestFit.ToolTipText = this.toolBestFit.Text = Resource.ScaleToFit;
				this.toolBestFit.Image = global::TorreNex.Properties.Resources.minus;
			}
			else
			{
				this.pictureBox1.Dock = DockStyle.Fill;
				this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
				this.toolBestFit.ToolTipText = this.toolBestFit.Text = Resource.ActualSize;
				this.toolBestFit.Image = global::TorreNex.Properties.Resources.plus;
			}
		}

		// Show source image

		private void toolSourceBitmap_Click(object sender, System.EventArgs e)
		{
			if (this.masterBitmap != null)
				this.SetViewArea(this.masterBitmap);
		}

		// Show mosaic
		private void toolTargetBitmap_Click(object sender, System.EventArgs e)
		{
			if (this.targetBitmap != null)
				this.SetViewArea(this.targetBitmap);
		}

		// Set the viewing area to the appropriate image
		public void SetViewArea(Bitmap bitmap)
		{
			try
			{
				// The source bitmap is locked while it is cloned, as Preview does; the box shows
				// its own clone, not the shared bitmap.
				lock (bitmap)
				{
					pictureBox1.isTarget = bitmap == targetBitmap;
					if (!object.ReferenceEquals(this.pictureBox1.Image, bitmap))
					{
						this.pictureBox1.SuspendLayout();

						// Discard the current view.
						if (this.pictureBox1.Image != null)
						{
							// The box owns its previous clone, so that clone is disposed here.
							this.pictureBox1.Image.Dispose();
						}

						try
						{
							this.pictureBox1.Image = (Bitmap)bitmap.Clone();
							// The box takes the image's size. This matters at actual size, where
							// the box is undocked and the panel scrolls over it.
							this.pictureBox1.Height = bitmap.Height;
							this.pictureBox1.Width = bitmap.Width;
							this.pictureBox1.ResumeLayout();
							this.pictureBox1.Refresh();
						}
						catch (Exception)
						{
							// The old image was already disposed, so if cloning fails the box
							// shows nothing rather than that image.
							this.pictureBox1.Image = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Writes the target as JPEG whatever name or filter is chosen. FilterIndex 2 preselects
		/// All files, and the folder is shared with library adds through LastDirectory.
		/// </summary>
		private void menuImageSave_Click(object sender, System.EventArgs e)
		{

			Stream myStream;
			// Open a new dlg
			SaveFileDialog saveDlg = new SaveFileDialog();
			saveDlg.Filter = "JPG files (*.jpg)|*.jpg|All files (*.*)|*.*";
			saveDlg.FilterIndex = 2;
			saveDlg.InitialDirectory = RegistryUtils.Read("LastDirectory");
			saveDlg.DefaultExt = ".jpg";
			saveDlg.AddExtension = true;

			if (saveDlg.ShowDialog() == DialogResult.OK)
			{
				RegistryUtils.Write("LastDirectory", Path.GetDirectoryName(saveDlg.FileName));

				if ((myStream = saveDlg.OpenFile()) != null)
				{
					// save as jpeg
					try
					{
						// The stream is closed in finally, even when encoding throws.
						targetBitmap.Save(myStream, ImageFormat.Jpeg);
					}
					finally
					{
						myStream.Close();
					}
				}
			}
		}

		// build HTML file.
		private void menuHTMLSave_Click(object sender, System.EventArgs e)
		{
			// Have the user specify how they want the grid
			htmlOptions opts = new htmlOptions();

			// The grid options come first, then the file. opts.Save writes from the current target
			// and the last build's imageMapList.
			if (DialogResult.OK == opts.ShowDialog())
			{
				// Open a new dlg
				SaveFileDialog saveDlg = new SaveFileDialog();
				saveDlg.Filter = "html files (*.html)|*.html|All files (*.*)|*.*";
				saveDlg.FilterIndex = 1;
				saveDlg.InitialDirectory = RegistryUtils.Read("LastDirectory");

				if (saveDlg.ShowDialog() == DialogResult.OK)
				{
					opts.Save(saveDlg.FileName, this.targetBitmap, this.imageMapList);
				}
			}
		}

		// UI refresh things like number of images and state of menus
		internal void UpdateUiState()
		{
			// update the image count
			toolStripStatusLabel1.Text = string.Format(Resource.CountImages, thumbs.Count);
			bool anyThumbs = this.thumbs != null && this.thumbs.Count > 0;
			// Mosaic and collage need both a master and images, auto arrange only images, and
			// Print and Save As a target. All of them are disabled while progressDialog is
			// non-null.
			bool canBuild = anyThumbs && this.masterBitmap != null;

			//button status
			this.filtersToolStripMenuItem.Enabled = this.progressDialog == null;
			this.buildPictureMosaic.Enabled = this.collageToolStripMenuItem.Enabled = canBuild && this.progressDialog == null;
			this.autoArrangeToolStripMenuItem.Enabled = anyThumbs && this.progressDialog == null;
			this.printToolStripMenuItem.Enabled = this.saveToolStripMenuItem.Enabled = this.targetBitmap != null && this.progressDialog == null;
		}

		/// <summary>
		/// While building, the File and Render menus are locked. The target button needs a target,
		/// and Resize also needs a verified copy.
		/// </summary>
		private void SetBuildingUI(bool building)
		{
			fileToolStripMenuItem.Enabled =
				toolsToolStripMenuItem.Enabled = !building;
			this.toolTargetBitmap.Enabled = this.targetBitmap != null && !building;
			// Reads TrialDialog.info.verified, so Verify must have run first, as the constructor
			// does.
			this.toolStripResize.Enabled = toolTargetBitmap.Enabled && TrialDialog.info.verified;
		}

		/// <summary>
		/// The print dialog picks the printer, then PrintOptions picks the layout. printOptions
		/// stays set while Print runs so that PrintPage can read Selected; using disposes it
		/// afterwards and the field is then cleared.
		/// </summary>
		private void printToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			if (this.targetBitmap != null)
			{
				PrintDialog dialog = new PrintDialog();
				dialog.Document = this.printDoc;
				if (dialog.ShowDialog() == DialogResult.OK)
				{
					// no standard way of selecting orientation. have to do it ourselves.
					using (this.printOptions = new PrintOptions(this.printDoc, this.masterBitmap, this.targetBitmap))
					{
						if (this.printOptions.ShowDialog() == DialogResult.OK)
						{
							this.printDoc.Print();
						}
					}
					this.printOptions = null;
				}
			}
		}

		// page to print -- scale to fit of the print options.
		void printDoc_PrintPage(object sender, PrintPageEventArgs e)
		{
			Rectangle rect;

			// All four layouts draw targetBitmap. Cases 1 and 3 fit it inside the page with
			// ScaleToFit, and 2 and 4 use ScaleToFitOver. Any other Selected value leaves the page
			// blank.
			switch (this.printOptions.Selected)
			{
				case 1: // source image as it is
					rect = Utils.ScaleToFit(new Size(this.targetBitmap.Width, this.targetBitmap.Height), e.PageBounds);
					e.Graphics.DrawImage(this.targetBitmap, rect);
					break;

				case 2: // source image full page.
					rect = Utils.ScaleToFitOver(new Size(this.targetBitmap.Width, this.targetBitmap.Height), e.PageBounds);
					e.Graphics.DrawImage(this.targetBitmap, rect);
					break;

				case 3: // source image as it is, rotated
					// The rotated cases fit the swapped size: a 4000x3000 target is fitted as
					// 3000x4000, its shape after the quarter turn.
					rect = Utils.ScaleToFit(new Size(this.targetBitmap.Height, this.targetBitmap.Width), e.PageBounds);
					DrawTurned(e.Graphics, rect);
					break;

				case 4: // source image full page rotated.
					rect = Utils.ScaleToFitOver(new Size(this.targetBitmap.Height, this.targetBitmap.Width), e.PageBounds);
					DrawTurned(e.Graphics, rect);
					break;
			}
		}

		// The target turned a quarter clockwise into rect: its top edge runs down the right side
		// of rect. A transform turns it, since libgdiplus sizes DrawImage with destination points
		// wrongly when the page unit is not pixels, as on a printer page.
		void DrawTurned(Graphics graphics, Rectangle rect)
		{
			// The origin moves to rect's top-right corner and the axes turn 90 degrees clockwise.
			// A box of rect.Height by rect.Width drawn at 0,0 then has its width running down
			// rect's height and its height running left across rect's width, which fills rect
			// exactly.
			graphics.TranslateTransform(rect.Right, rect.Y);
			graphics.RotateTransform(90);
			graphics.DrawImage(this.targetBitmap, new Rectangle(0, 0, rect.Height, rect.Width));
			// Resetting keeps anything drawn on the page afterwards from being turned.
			graphics.ResetTransform();
		}

		private void listBox1_Resize(object sender, EventArgs e)
		{
			// otherwise we get stale lookings images.
			listBox1.Refresh();
		}

		/// <summary>
		/// Walks from the clicked item up to its Remove submenu, then to the context menu, then to
		/// the list, and removes the thumb at contextIndex. A null at any step ends the handler
		/// quietly.
		/// </summary>
		private void menuItemRemoveThis_Click(object sender, System.EventArgs e)
		{
			MenuItem item = (MenuItem)sender;
			item = item.Parent as MenuItem;
            if (item != null)
            {

                ContextMenu ctxm = item.Parent as ContextMenu;
                if (ctxm != null)
                {

                    ListBox source = ctxm.SourceControl as ListBox;
                    if (source != null)
                    {
                        // contextIndex is a row here, because Popup enables this item only when it
                        // is 0 or more.
                        Thumb thumb = source.Items[this.contextIndex] as Thumb;
                        int topIndex = SideBar.TopIndex;
                        SideBar.SuspendLayout();
                        this.thumbs.Remove(thumb);
                        this.thumbs.RebuildSideBar();
                        SideBar.ResumeLayout();
                        SideBar.TopIndex = topIndex;
                        UpdateUiState();
                        SaveProject(null);
                    }
                }
            }
		}

		private void exitToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			Close();
			// sometimes program lags in closing even the form is exited.
			Environment.Exit(0);
		}

		private void menuItemImage_Click(object sender, System.EventArgs e)
		{
			// Opens on the row under the mouse; Popup shows this item only when there is such a
			// row.
			ViewThumbInfo vti = new ViewThumbInfo(this.thumbs, this.contextIndex);
			vti.ShowDialog();
		}

		private void menuItemSetAsMaster_Click(object sender, System.EventArgs e)
		{
			// This item sits directly in the context menu, unlike Remove This, which is in a
			// submenu. It asks before replacing the master with the row's file, then saves the
			// cache project.
			MenuItem menu = (MenuItem)sender;
			ContextMenu ctxm = menu.Parent as ContextMenu;
			ListBox list = ctxm.SourceControl as ListBox;

			Thumb thumb = list.Items[this.contextIndex] as Thumb;
			if (DialogResult.No == MessageBox.Show(instance, Resource.ReplaceImage,
				Resource.TorreNex, MessageBoxButtons.YesNo, MessageBoxIcon.Question)) return;

			this.LoadMasterImage(thumb.name);
			SaveProject(null);
		}

		// for the target image - decide whether to show the menu and which items are enabled
		private void contextMenuTarget_Opening(object sender, CancelEventArgs e)
		{
			ContextMenuStrip menu = sender as ContextMenuStrip;
			if (menu == null)
				return;
			TorreNexPictureBox pictureBox = menu.SourceControl as TorreNexPictureBox;
			if (pictureBox == null)
				return;

			// The target menu opens only while the picture box has a highlighted tile.
			if (pictureBox.highlight == null)
			{
				e.Cancel = true;
			}
			// Item 1 is Use Different, enabled only when the highlighted tile's lookup has a
			// bitmap.
			if (pictureBox.highlight != null)
				this.contextMenuTarget.Items[1].Enabled = pictureBox.highlight.thumbLookup.bitmap != null;
		}

		private void menuErase_Click(object sender, System.EventArgs e)
		{
			this.pictureBox1.Erase();
		}

		private void menuSubstitute_Click(object sender, System.EventArgs e)
		{
			this.pictureBox1.Substitute();
		}

		private void moreOnLineToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Opens a fixed page in the browser whose path Utils reports.
			System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), "http://photo-app.example/Default.aspx?c=TabDownload&t=mmTabs_TabDownload");
		}

		private void helpToolStripMenuItem1_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), "http://photo-app.example/Default.aspx?c=TabSupport&t=mmTabs_TabSupport");
		}

		// thumb library context menu item
		private void menuItemFindDuplicates_Click(object sender, System.EventArgs e)
		{
			// Compares every pair of rows by name and selects each later row that repeats an
			// earlier one, counting it once. For example, names a, b, a, a select rows 2 and 3 and
			// report 2. The first copy stays unselected, so Remove then deletes only the extra
			// copies.
			int duplicates = 0;
			// The old selection is cleared so the result shows only duplicates.
			this.SideBar.SelectedItems.Clear();
			for (int i = 0; i < this.SideBar.Items.Count; i++)
				for (int j = i + 1; j < this.SideBar.Items.Count; j++)
				{
					Thumb thumb1 = this.SideBar.Items[i] as Thumb;
					Thumb thumb2 = this.SideBar.Items[j] as Thumb;
					// matching name and not already selected
					if (thumb1.name == thumb2.name && !this.SideBar.SelectedItems.Contains(thumb2))
					{
						this.SideBar.SelectedItems.Add(thumb2);
						duplicates++;
					}
				}
			if (duplicates > 0)
				MessageBox.Show(string.Format(Resource.FoundDuplicates, duplicates),
					Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show(Resource.NoDuplicates,
					Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/**
		 * drag-drop images into the image library
		 * */

		private void SideBar_DragDrop(object sender, DragEventArgs e)
		{
			// Each dragged item becomes a thumb and is added at once. The batch goes to one
			// WebImages.getWebImage thread, the last thumb is selected, and the cache project is
			// saved.
			DragItems items = DragItems.Get(sender, e);
			Queue<Thumb> queue = new Queue<Thumb>();
			foreach (DragItem item in items)
			{
				// The item's image URL becomes the thumb's path, along with its site and title.
				Thumb thumb = new Thumb(item.imageUrl, item.siteUrl, item.title);
				thumbs.Add(thumb);
				queue.Enqueue(thumb);
			}
			if (queue.Count > 0)
			{
				// Counts the drops being fetched alongside the download icon; each fetching thread
				// takes its drop off when it ends, so a drop with nothing to fetch is not counted.
				this.toolStripStatusLabel1.Image = global::TorreNex.Properties.Resources.DOWNLOAD_00;
				this.toolStripStatusLabel1.Tag = (int)this.toolStripStatusLabel1.Tag + 1;
				Thread thread = new Thread(new ParameterizedThreadStart(WebImages.getWebImage));
				thread.Priority = ThreadPriority.Highest;
				thread.Start(queue);
			}
			UpdateUiState();
			// The last thumb in the library is the last one added.
			if (thumbs.Count > 0)
				this.SideBar.SelectedItem = thumbs[thumbs.Count - 1];
			SaveProject(null);
			Invalidate();
		}

		private void SideBar_DragEnter(object sender, DragEventArgs e)
		{
			// Bitmaps, file lists and HTML are accepted as a copy; anything else is refused.
			if (e.Data.GetDataPresent(DataFormats.Bitmap) ||
				e.Data.GetDataPresent(DataFormats.FileDrop) ||
				e.Data.GetDataPresent(DataFormats.Html))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		// Options dialog
		private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Options option = new Options();
			option.ShowDialog();
		}

		// load images from flickr
		private void fromFlickrToolStripMenuItem_Click(object sender, EventArgs e)
		{
			WebImages.GetFlickrImages(sender, e);
		}

		// load from photobucket
		private void loadFromPhotobucketToolStripMenuItem_Click(object sender, EventArgs e)
		{
			WebImages.GetPhotobucketImages(sender, e);
		}

		// resize the current target.
		private void toolStripResize_Click(object sender, EventArgs e)
		{
			// Opens at the current target size. On OK the new size goes into bParams and a redraw
			// of the last build runs on a worker thread, so bParams and imageMapList must come
			// from an earlier build.
			ResizeDialog resize = new ResizeDialog();
			resize.Width = this.targetBitmap.Width;
			resize.Height = this.targetBitmap.Height;
			if (DialogResult.OK == resize.ShowDialog())
			{
				bParams.TargetWidth = resize.Width;
				bParams.TargetHeight = resize.Height;
				// This progress dialog has no thread attached; ResizeThread reports through
				// ShowProgress.
				progressDialog = new Progress(null, "Resizing");
				progressDialog.Show();
				Thread thread = new Thread(new ParameterizedThreadStart(ResizeThread));
				thread.Start(resize);
				this.pictureBox1.Invalidate();
			}
		}

		// Thread to redraw the target at the new size
		private void ResizeThread(object data)
		{
			// The dialog object carries no data the thread uses here; the new size is already in
			// bParams.
			ResizeDialog resize = data as ResizeDialog;
			// The builder is chosen by the last build's engine: Mosaic redraws with MosaicBuilder,
			// and any other engine, including the Collage value set by auto arrange, with
			// CollageBuilder.
			if (bParams.RenderingEngine == ImageEngine.BuildParams.RenderingEngines.Mosaic)
			{
				using (ImageEngine.MosaicBuilder mosaicBuilder = new ImageEngine.MosaicBuilder())
				{
					mosaicBuilder.ProgressMonitor += new Progress.ProgressMonitor(progressDialog.ShowProgress);
					targetBitmap = mosaicBuilder.Redraw(ref masterBitmap, ref targetBitmap, imageMapList, bParams, null);
				}
			}
			else
			{
				using (ImageEngine.CollageBuilder collageBuilder = new ImageEngine.CollageBuilder())
				{
					collageBuilder.ProgressMonitor += new Progress.ProgressMonitor(progressDialog.ShowProgress);
					targetBitmap = collageBuilder.Redraw(ref masterBitmap, ref targetBitmap, imageMapList, bParams, null);
				}
			}
			// Phase 3 gets no special handling in ThreadFinished: the result is shown and the UI
			// restored.
			ThreadFinished(targetBitmap, 3); 
		}

		// unlock menu item.
		private void unlockMenuItem_Click(object sender, EventArgs e)
		{
			// Shows the trial dialog with its registration panel visible, owned by this form.
			if (TrialDialog.instance != null)
			{
				TrialDialog.instance.panelReg.Visible = true;
				TrialDialog.instance.ShowDialog(this);
			}
		}

		// release memory for the target bitmap if it is big.
		internal void ReleaseTargetBitmap()
		{
			// Disposes the target and sets it to null, then forces a collection to free the large
			// bitmap at once. After this, UpdateUiState disables Print and Save As, and the target
			// button stays off until a new build.
			if (this.targetBitmap != null)
			{
				this.targetBitmap.Dispose();
				this.targetBitmap = null;

				// force garbage collector
				GC.Collect();
			}
		}
		// don't keep opening this dialog for people who don't want it.
		private static bool limitDialogShown = false;
	}
}
