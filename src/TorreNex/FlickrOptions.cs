/*
 * Shows the Flickr download dialog and saves its keywords, image count and image size to the
 * registry as they change, not only on OK. The constructor reads the saved values back, and
 * setting them fires the same change handlers that save them. Three radio buttons pick the search
 * kind, and each enables only its own group box.
 */
using System;
using System.Windows.Forms;

namespace TorreNex
{
    /// <summary>
    /// Asks how to load images from Flickr: by keywords, a user's photos or a group pool, the
    /// image size and the number of images.
    /// </summary>
    class FlickrOptions : Form
    {
        private Button button1;
        private Button button2;
        private Label label2;
        TextBox textBoxFlickrImages;
        private Label label1;
        TextBox textKeyWords;
        private GroupBox groupBoxFIBT;
        private GroupBox groupBoxGUI;
        private GroupBox groupBoxGGI;
        private RadioButton radioButtonFIBT;
        private RadioButton radioButtonGUI;
        private RadioButton radioButtonGGI;
        private Label label3;
        TextBox textBoxUser;
        private Label label4;
        TextBox textBoxGroup;
        private RadioButton radioButtonLarge;
        private RadioButton radioButtonMedium;
        private RadioButton radioButtonSmall;
        private RadioButton radioButtonThumbnail;
        private GroupBox groupBoxSize;

        internal int Count { get { return count; } }

        /// <summary>
        /// Empty means the most recent photos.
        /// </summary>
        internal string KeyWords { get { return textKeyWords.Text; } }
        /// <summary>
        /// An e-mail address, a user name or a profile address.
        /// </summary>
        internal string User { get { return textBoxUser.Text; } }
        /// <summary>
        /// A group id or a group address.
        /// </summary>
        internal string Group { get { return textBoxGroup.Text; } }
        /// <summary>
        /// 1 means keywords, 2 a user's photos, 3 a group pool, and 0 means no button is checked.
        /// </summary>
        internal int Option { get { if (radioButtonFIBT.Checked) return 1; else if (radioButtonGUI.Checked) return 2; else if (radioButtonGGI.Checked) return 3; else return 0; } }
        internal int ImageSize
        {
            // 1 thumbnail, 2 small, 3 medium, 4 large. The setter ignores other values.
            get { if (radioButtonThumbnail.Checked) return 1; else if (radioButtonSmall.Checked) return 2; else if (radioButtonMedium.Checked) return 3; else if (radioButtonLarge.Checked) return 4; else return 0; }
            set { if (value == 1) radioButtonThumbnail.Checked = true; else if (value == 2) radioButtonSmall.Checked = true; else if (value == 3) radioButtonMedium.Checked = true; else if (value == 4) radioButtonLarge.Checked = true; }
        }

        private string APIkey = "YOUR_FLICKR_API_KEY";
        /// <summary>
        /// A non-empty registry value overrides the built-in key.
        /// </summary>
        internal string ApiKey { get { string apiKey = RegistryUtils.Read("FlickrAPIKey"); if (!string.IsNullOrEmpty(apiKey)) return apiKey; else return APIkey; } }


        /// <summary>
        /// Kept in step with the count box by its TextChanged handler; this is the value Count
        /// returns.
        /// </summary>
        int count = 20;

        private System.ComponentModel.IContainer components = null;

        internal FlickrOptions()
        {
            InitializeComponent();
            // Setting Text here runs textBoxFlickrImages_TextChanged. With an empty saved count
            // the box stays empty, then the next step sets it to 20, and that second change saves
            // 20.
            textBoxFlickrImages.Text = RegistryUtils.Read("FlickrImageCount");
            textKeyWords.Text = RegistryUtils.Read("FlickrKeyWords");
            if (string.IsNullOrEmpty(textBoxFlickrImages.Text))
                textBoxFlickrImages.Text = "20";
            // A failed parse sets count to 0, because TryParse always writes its out value.
            int.TryParse(textBoxFlickrImages.Text, out count);
            int size = 1;
            // Only a saved size that parses is applied. The setter ignores values outside 1..4,
            // which leaves Thumbnail checked.
            if (int.TryParse(RegistryUtils.Read("FlickrSize"), out size))
                ImageSize = size;
        }

        private void textKeyWords_TextChanged(object sender, EventArgs e)
        {
            // Saves on every keystroke, and also when the constructor loads the saved keywords.
            RegistryUtils.Write("FlickrKeyWords", textKeyWords.Text);
        }

        /// <summary>
        /// For example, typing 1500 parses but is out of range, so the saved text (say 20) is put
        /// back. That change reruns this handler, which sets count to 20 and saves it again.
        /// </summary>
        private void textBoxFlickrImages_TextChanged(object sender, EventArgs e)
        {
            // Only counts from 1 to 999 are saved; any other entry puts back the last saved value.
            if (int.TryParse(textBoxFlickrImages.Text, out count) && count > 0 && count < 1000)
            {
                Invalidate();
                RegistryUtils.Write("FlickrImageCount", textBoxFlickrImages.Text);
            }
            else
                textBoxFlickrImages.Text = RegistryUtils.Read("FlickrImageCount");
        }

        /// <summary>
        /// Each option button raises this as it turns on or off; afterwards only the checked
        /// option's group box is enabled.
        /// </summary>
        private void radioButtonOption_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxFIBT.Enabled = radioButtonFIBT.Checked;
            groupBoxGUI.Enabled = radioButtonGUI.Checked;
            groupBoxGGI.Enabled = radioButtonGGI.Checked;
        }

        private void radioButtonSize_CheckedChanged(object sender, EventArgs e)
        {
            // Saves ImageSize as the buttons stand when the handler runs, not the sender's value.
            // It runs for the button turning off as well as the one turning on.
            RegistryUtils.Write("FlickrSize", ImageSize.ToString());
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The three option buttons sit directly on the form, so they form one radio group, while
        /// the size buttons form their own group inside groupBoxSize. FIBT and Thumbnail start
        /// checked, and only groupBoxFIBT starts enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxFlickrImages = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textKeyWords = new System.Windows.Forms.TextBox();
            this.groupBoxFIBT = new System.Windows.Forms.GroupBox();
            this.groupBoxGUI = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.groupBoxGGI = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxGroup = new System.Windows.Forms.TextBox();
            this.radioButtonFIBT = new System.Windows.Forms.RadioButton();
            this.radioButtonGUI = new System.Windows.Forms.RadioButton();
            this.radioButtonGGI = new System.Windows.Forms.RadioButton();
            this.radioButtonLarge = new System.Windows.Forms.RadioButton();
            this.radioButtonMedium = new System.Windows.Forms.RadioButton();
            this.radioButtonSmall = new System.Windows.Forms.RadioButton();
            this.radioButtonThumbnail = new System.Windows.Forms.RadioButton();
            this.groupBoxSize = new System.Windows.Forms.GroupBox();
            this.groupBoxFIBT.SuspendLayout();
            this.groupBoxGUI.SuspendLayout();
            this.groupBoxGGI.SuspendLayout();
            this.groupBoxSize.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(326, 263);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 7;
            this.button1.Text = global::TorreNex.Resource.OK;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(406, 263);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 8;
            this.button2.Text = global::TorreNex.Resource.Cancel;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(23, 268);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = global::TorreNex.Resource.NumberImages;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxFlickrImages
            // 
            this.textBoxFlickrImages.Location = new System.Drawing.Point(185, 265);
            this.textBoxFlickrImages.MaxLength = 4;
            this.textBoxFlickrImages.Name = "textBoxFlickrImages";
            this.textBoxFlickrImages.Size = new System.Drawing.Size(50, 20);
            this.textBoxFlickrImages.TabIndex = 3;
            this.textBoxFlickrImages.Text = "20";
            this.textBoxFlickrImages.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxFlickrImages.TextChanged += new System.EventHandler(this.textBoxFlickrImages_TextChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(6, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(127, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = global::TorreNex.Resource.SearchKeywords;
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textKeyWords
            // 
            this.textKeyWords.Location = new System.Drawing.Point(139, 17);
            this.textKeyWords.Name = "textKeyWords";
            this.textKeyWords.Size = new System.Drawing.Size(288, 20);
            this.textKeyWords.TabIndex = 16;
            this.textKeyWords.TextChanged += new System.EventHandler(this.textKeyWords_TextChanged);
            // 
            // groupBoxFIBT
            // 
            this.groupBoxFIBT.Controls.Add(this.label1);
            this.groupBoxFIBT.Controls.Add(this.textKeyWords);
            this.groupBoxFIBT.Location = new System.Drawing.Point(46, 84);
            this.groupBoxFIBT.Name = "groupBoxFIBT";
            this.groupBoxFIBT.Size = new System.Drawing.Size(435, 44);
            this.groupBoxFIBT.TabIndex = 17;
            this.groupBoxFIBT.TabStop = false;
            this.groupBoxFIBT.Text = global::TorreNex.Resource.FindByTags;
            // 
            // groupBoxGUI
            // 
            this.groupBoxGUI.Controls.Add(this.label3);
            this.groupBoxGUI.Controls.Add(this.textBoxUser);
            this.groupBoxGUI.Enabled = false;
            this.groupBoxGUI.Location = new System.Drawing.Point(46, 134);
            this.groupBoxGUI.Name = "groupBoxGUI";
            this.groupBoxGUI.Size = new System.Drawing.Size(435, 46);
            this.groupBoxGUI.TabIndex = 18;
            this.groupBoxGUI.TabStop = false;
            this.groupBoxGUI.Text = global::TorreNex.Resource.GetUserImages;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(9, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 13);
            this.label3.TabIndex = 17;
            this.label3.Text = global::TorreNex.Resource.User;
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(139, 17);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(288, 20);
            this.textBoxUser.TabIndex = 0;
            // 
            // groupBoxGGI
            // 
            this.groupBoxGGI.Controls.Add(this.label4);
            this.groupBoxGGI.Controls.Add(this.textBoxGroup);
            this.groupBoxGGI.Enabled = false;
            this.groupBoxGGI.Location = new System.Drawing.Point(46, 186);
            this.groupBoxGGI.Name = "groupBoxGGI";
            this.groupBoxGGI.Size = new System.Drawing.Size(435, 46);
            this.groupBoxGGI.TabIndex = 26;
            this.groupBoxGGI.TabStop = false;
            this.groupBoxGGI.Text = global::TorreNex.Resource.GetGroupImages;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(9, 20);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(124, 13);
            this.label4.TabIndex = 17;
            this.label4.Text = global::TorreNex.Resource.Group;
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxGroup
            // 
            this.textBoxGroup.Location = new System.Drawing.Point(139, 17);
            this.textBoxGroup.Name = "textBoxGroup";
            this.textBoxGroup.Size = new System.Drawing.Size(288, 20);
            this.textBoxGroup.TabIndex = 0;
            // 
            // radioButtonFIBT
            // 
            this.radioButtonFIBT.AutoSize = true;
            this.radioButtonFIBT.Checked = true;
            this.radioButtonFIBT.Location = new System.Drawing.Point(26, 101);
            this.radioButtonFIBT.Name = "radioButtonFIBT";
            this.radioButtonFIBT.Size = new System.Drawing.Size(14, 13);
            this.radioButtonFIBT.TabIndex = 19;
            this.radioButtonFIBT.TabStop = true;
            this.radioButtonFIBT.UseVisualStyleBackColor = true;
            this.radioButtonFIBT.CheckedChanged += new System.EventHandler(this.radioButtonOption_CheckedChanged);
            // 
            // radioButtonGUI
            // 
            this.radioButtonGUI.AutoSize = true;
            this.radioButtonGUI.Location = new System.Drawing.Point(26, 154);
            this.radioButtonGUI.Name = "radioButtonGUI";
            this.radioButtonGUI.Size = new System.Drawing.Size(14, 13);
            this.radioButtonGUI.TabIndex = 20;
            this.radioButtonGUI.UseVisualStyleBackColor = true;
            this.radioButtonGUI.CheckedChanged += new System.EventHandler(this.radioButtonOption_CheckedChanged);
            // 
            // radioButtonGGI
            // 
            this.radioButtonGGI.AutoSize = true;
            this.radioButtonGGI.Location = new System.Drawing.Point(26, 206);
            this.radioButtonGGI.Name = "radioButtonGGI";
            this.radioButtonGGI.Size = new System.Drawing.Size(14, 13);
            this.radioButtonGGI.TabIndex = 27;
            this.radioButtonGGI.UseVisualStyleBackColor = true;
            this.radioButtonGGI.CheckedChanged += new System.EventHandler(this.radioButtonOption_CheckedChanged);
            // 
            // radioButtonLarge
            // 
            this.radioButtonLarge.AutoSize = true;
            this.radioButtonLarge.Location = new System.Drawing.Point(324, 19);
            this.radioButtonLarge.Name = "radioButtonLarge";
            this.radioButtonLarge.Size = new System.Drawing.Size(52, 17);
            this.radioButtonLarge.TabIndex = 24;
            this.radioButtonLarge.Text = global::TorreNex.Resource.Large;
            this.radioButtonLarge.UseVisualStyleBackColor = true;
            this.radioButtonLarge.CheckedChanged += new System.EventHandler(this.radioButtonSize_CheckedChanged);
            // 
            // radioButtonMedium
            // 
            this.radioButtonMedium.AutoSize = true;
            this.radioButtonMedium.Location = new System.Drawing.Point(219, 19);
            this.radioButtonMedium.Name = "radioButtonMedium";
            this.radioButtonMedium.Size = new System.Drawing.Size(62, 17);
            this.radioButtonMedium.TabIndex = 23;
            this.radioButtonMedium.Text = global::TorreNex.Resource.Medium;
            this.radioButtonMedium.UseVisualStyleBackColor = true;
            this.radioButtonMedium.CheckedChanged += new System.EventHandler(this.radioButtonSize_CheckedChanged);
            // 
            // radioButtonSmall
            // 
            this.radioButtonSmall.AutoSize = true;
            this.radioButtonSmall.Location = new System.Drawing.Point(114, 19);
            this.radioButtonSmall.Name = "radioButtonSmall";
            this.radioButtonSmall.Size = new System.Drawing.Size(50, 17);
            this.radioButtonSmall.TabIndex = 22;
            this.radioButtonSmall.Text = global::TorreNex.Resource.Small;
            this.radioButtonSmall.UseVisualStyleBackColor = true;
            this.radioButtonSmall.CheckedChanged += new System.EventHandler(this.radioButtonSize_CheckedChanged);
            // 
            // radioButtonThumbnail
            // 
            this.radioButtonThumbnail.AutoSize = true;
            this.radioButtonThumbnail.Checked = true;
            this.radioButtonThumbnail.Location = new System.Drawing.Point(9, 19);
            this.radioButtonThumbnail.Name = "radioButtonThumbnail";
            this.radioButtonThumbnail.Size = new System.Drawing.Size(74, 17);
            this.radioButtonThumbnail.TabIndex = 21;
            this.radioButtonThumbnail.TabStop = true;
            this.radioButtonThumbnail.Text = global::TorreNex.Resource.Thumbnail;
            this.radioButtonThumbnail.UseVisualStyleBackColor = true;
            this.radioButtonThumbnail.CheckedChanged += new System.EventHandler(this.radioButtonSize_CheckedChanged);
            // 
            // groupBoxSize
            // 
            this.groupBoxSize.Controls.Add(this.radioButtonLarge);
            this.groupBoxSize.Controls.Add(this.radioButtonMedium);
            this.groupBoxSize.Controls.Add(this.radioButtonSmall);
            this.groupBoxSize.Controls.Add(this.radioButtonThumbnail);
            this.groupBoxSize.Location = new System.Drawing.Point(46, 28);
            this.groupBoxSize.Name = "groupBoxSize";
            this.groupBoxSize.Size = new System.Drawing.Size(435, 50);
            this.groupBoxSize.TabIndex = 25;
            this.groupBoxSize.TabStop = false;
            this.groupBoxSize.Text = global::TorreNex.Resource.DownloadImageSize;
            // 
            // FlickrOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(507, 318);
            this.Controls.Add(this.groupBoxSize);
            this.Controls.Add(this.radioButtonGGI);
            this.Controls.Add(this.radioButtonGUI);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.radioButtonFIBT);
            this.Controls.Add(this.textBoxFlickrImages);
            this.Controls.Add(this.groupBoxGGI);
            this.Controls.Add(this.groupBoxGUI);
            this.Controls.Add(this.groupBoxFIBT);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FlickrOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::TorreNex.Resource.LoadFlickr;
            this.groupBoxFIBT.ResumeLayout(false);
            this.groupBoxFIBT.PerformLayout();
            this.groupBoxGUI.ResumeLayout(false);
            this.groupBoxGUI.PerformLayout();
            this.groupBoxGGI.ResumeLayout(false);
            this.groupBoxGGI.PerformLayout();
            this.groupBoxSize.ResumeLayout(false);
            this.groupBoxSize.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
