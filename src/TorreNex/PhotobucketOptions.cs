/*
 * A dialog collects Photobucket download settings: the image count, the search mode (tag keywords
 * or a user's album), keywords, user name, image size and API keys. The constructor restores the
 * count, keywords and size from RegistryUtils, and the change handlers write them back as the user
 * edits. The user name is not stored. The caller reads the results through the internal
 * properties, which turn the radio buttons into numeric codes.
 */
using System;
using System.Windows.Forms;

namespace TorreNex
{
    class PhotobucketOptions : Form
    {
        private Button button1;
        private Button button2;
        private Label label2;
        TextBox textBoxFlickrImages;
        private Label label1;
        TextBox textKeyWords;
        private GroupBox groupBoxFIBT;
        private GroupBox groupBoxGUI;
        private RadioButton radioButtonFIBT;
        private RadioButton radioButtonGUI;
        private Label label3;
        TextBox textBoxUser;
        private RadioButton radioButtonLarge;
        private RadioButton radioButtonThumbnail;
        private GroupBox groupBoxSize;

        internal int Count { get { return count; } }

        internal string KeyWords { get { return textKeyWords.Text; } }
        internal string User { get { return textBoxUser.Text; } }
        /// <summary>
        /// Returns 1 for the keyword mode, 2 for the user album mode, and 0 if neither is checked.
        /// </summary>
        internal int Option { get { if (radioButtonFIBT.Checked) return 1; else if (radioButtonGUI.Checked) return 2; else return 0; } }
        internal int ImageSize
        {
            get { if (radioButtonThumbnail.Checked) return 1; else if (radioButtonLarge.Checked) return 4; else return 0; }
            // Values other than 1 and 4 are ignored, so the designer's Thumbnail default stays
            // checked.
            set { if (value == 1) radioButtonThumbnail.Checked = true; else if (value == 4) radioButtonLarge.Checked = true; }
        }

        private string APIkey = "YOUR_PHOTOBUCKET_API_KEY";
        private string APIprivateKey = "YOUR_PHOTOBUCKET_SECRET_KEY";
        /// <summary>
        /// A non-empty registry value takes precedence over the field.
        /// </summary>
        internal string ApiKey { get { string apiKey = RegistryUtils.Read("PhotobucketAPIKey"); if (!string.IsNullOrEmpty(apiKey)) return apiKey; else return APIkey; } }
        internal string SecretKey { get { string secretKey = RegistryUtils.Read("PhotobucketSecretKey"); if (!string.IsNullOrEmpty(secretKey)) return secretKey; else return APIprivateKey; } }


        int count = 20;

        private System.ComponentModel.IContainer components = null;

        internal PhotobucketOptions()
        {
            InitializeComponent();
            // Setting these texts fires the TextChanged handlers, so valid loaded values are
            // written straight back to the registry.
            textBoxFlickrImages.Text = RegistryUtils.Read("PbImageCount");
            textKeyWords.Text = RegistryUtils.Read("PbKeyWords");
            if (string.IsNullOrEmpty(textBoxFlickrImages.Text))
                textBoxFlickrImages.Text = "20";
            // If parsing fails, count becomes 0.
            int.TryParse(textBoxFlickrImages.Text, out count);
            int size = 1;
            // If no stored size parses, ImageSize is not set and the initial 1 is unused.
            if (int.TryParse(RegistryUtils.Read("PhotobucketSize"), out size))
                ImageSize = size;
        }

        private void textKeyWords_TextChanged(object sender, EventArgs e)
        {
            RegistryUtils.Write("PbKeyWords", textKeyWords.Text);
        }

        private void textBoxFlickrImages_TextChanged(object sender, EventArgs e)
        {
            // Only 1 to 999 is accepted. If "1500" is typed, count becomes 1500 and the text
            // reverts to the stored value, for example "20". That change re-runs this handler,
            // which sets count back to 20.
            if (int.TryParse(textBoxFlickrImages.Text, out count) && count > 0 && count < 1000)
            {
                Invalidate();
                RegistryUtils.Write("PbImageCount", textBoxFlickrImages.Text);
            }
            else
                textBoxFlickrImages.Text = RegistryUtils.Read("PbImageCount");
        }

        private void radioButtonFIBT_CheckedChanged(object sender, EventArgs e)
        {
            // This does not read Checked, so it does the same thing whether the button was checked
            // or unchecked.
            groupBoxFIBT.Enabled = true;
            groupBoxGUI.Enabled = false;
        }

        private void radioButtonGUI_CheckedChanged(object sender, EventArgs e)
        {
            groupBoxFIBT.Enabled = false;
            groupBoxGUI.Enabled = true;
        }

        private void radioButtonSize_CheckedChanged(object sender, EventArgs e)
        {
            // Both size buttons share this handler, which stores 1 or 4, or 0 if neither is
            // checked.
            RegistryUtils.Write("PhotobucketSize", ImageSize.ToString());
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
        /// Builds the layout with Thumbnail and keyword mode checked and the user group disabled.
        /// button1 and button2 close the dialog with OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PhotobucketOptions));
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
            this.radioButtonFIBT = new System.Windows.Forms.RadioButton();
            this.radioButtonGUI = new System.Windows.Forms.RadioButton();
            this.radioButtonLarge = new System.Windows.Forms.RadioButton();
            this.radioButtonThumbnail = new System.Windows.Forms.RadioButton();
            this.groupBoxSize = new System.Windows.Forms.GroupBox();
            this.groupBoxFIBT.SuspendLayout();
            this.groupBoxGUI.SuspendLayout();
            this.groupBoxSize.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(326, 211);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 7;
            this.button1.Text = global::TorreNex.Resource.OK;
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(406, 211);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 8;
            this.button2.Text = global::TorreNex.Resource.Cancel;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(23, 216);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(156, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = global::TorreNex.Resource.NumberImages;
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxFlickrImages
            // 
            this.textBoxFlickrImages.Location = new System.Drawing.Point(185, 213);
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
            this.groupBoxGUI.Text = global::TorreNex.Resource.GetUserAlbumImages;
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
            this.textBoxUser.Size = new System.Drawing.Size(206, 20);
            this.textBoxUser.TabIndex = 0;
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
            this.radioButtonFIBT.CheckedChanged += new System.EventHandler(this.radioButtonFIBT_CheckedChanged);
            // 
            // radioButtonGUI
            // 
            this.radioButtonGUI.AutoSize = true;
            this.radioButtonGUI.Location = new System.Drawing.Point(26, 154);
            this.radioButtonGUI.Name = "radioButtonGUI";
            this.radioButtonGUI.Size = new System.Drawing.Size(14, 13);
            this.radioButtonGUI.TabIndex = 20;
            this.radioButtonGUI.UseVisualStyleBackColor = true;
            this.radioButtonGUI.CheckedChanged += new System.EventHandler(this.radioButtonGUI_CheckedChanged);
            // 
            // radioButtonLarge
            // 
            this.radioButtonLarge.AutoSize = true;
            this.radioButtonLarge.Location = new System.Drawing.Point(114, 19);
            this.radioButtonLarge.Name = "radioButtonLarge";
            this.radioButtonLarge.Size = new System.Drawing.Size(52, 17);
            this.radioButtonLarge.TabIndex = 24;
            this.radioButtonLarge.Text = global::TorreNex.Resource.Large;
            this.radioButtonLarge.UseVisualStyleBackColor = true;
            this.radioButtonLarge.CheckedChanged += new System.EventHandler(this.radioButtonSize_CheckedChanged);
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
            this.groupBoxSize.Controls.Add(this.radioButtonThumbnail);
            this.groupBoxSize.Location = new System.Drawing.Point(46, 28);
            this.groupBoxSize.Name = "groupBoxSize";
            this.groupBoxSize.Size = new System.Drawing.Size(435, 50);
            this.groupBoxSize.TabIndex = 25;
            this.groupBoxSize.TabStop = false;
            this.groupBoxSize.Text = global::TorreNex.Resource.DownloadImageSize;
            // 
            // PhotobucketOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(507, 266);
            this.Controls.Add(this.groupBoxSize);
            this.Controls.Add(this.radioButtonGUI);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.radioButtonFIBT);
            this.Controls.Add(this.textBoxFlickrImages);
            this.Controls.Add(this.groupBoxGUI);
            this.Controls.Add(this.groupBoxFIBT);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PhotobucketOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = global::TorreNex.Resource.LoadPhotobucket;
            this.groupBoxFIBT.ResumeLayout(false);
            this.groupBoxFIBT.PerformLayout();
            this.groupBoxGUI.ResumeLayout(false);
            this.groupBoxGUI.PerformLayout();
            this.groupBoxSize.ResumeLayout(false);
            this.groupBoxSize.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
