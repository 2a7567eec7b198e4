/*
 * Shows a borderless form without a control box that holds one bold, bordered label of
 * introductory text. The first form built stores that label's designer text in a static property
 * that all instances share.
 */
#region

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace wlcClientGUI
{
    #region

    public class HomeForm : Form
    {
        #region Fields

        public Label informationLabel;

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Static, so one value is shared by every HomeForm. The first constructor fills it through
        /// defaultMsg.
        /// </summary>
        private static string msg;

        public static string defaultMsg { get => msg; set => msg = value; }

        #endregion

        #region Constructors

        public HomeForm()
        {
            InitializeComponent();
            // Only a construction that finds defaultMsg null or empty copies the label's designer
            // text. Later instances keep the stored value, even if a label's public Text has been
            // changed since.
            if (string.IsNullOrEmpty(defaultMsg)) defaultMsg = informationLabel.Text;
        }

        #endregion

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            informationLabel = new Label();
            SuspendLayout();
            // 
            // informationLabel
            // 
            informationLabel.BackColor = Color.Lavender;
            informationLabel.BorderStyle = BorderStyle.Fixed3D;
            informationLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold,
                GraphicsUnit.Point, ((Byte) (0)));
            informationLabel.ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (128)))), ((Int32) (((Byte) (255)))));
            informationLabel.Location = new Point(8, 9);
            informationLabel.Name = "informationLabel";
            informationLabel.Size = new Size(259, 86);
            informationLabel.TabIndex = 18;
            informationLabel.Text = " WLAN Controller - Client Settings Tool. You can configure server settings via Settings tab.";
            informationLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // HomeForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Lavender;
            ClientSize = new Size(279, 104);
            ControlBox = false;
            Controls.Add(informationLabel);
            ForeColor = Color.FromArgb(((Int32) (((Byte) (128)))), ((Int32) (((Byte) (128)))),
                ((Int32) (((Byte) (255)))));
            FormBorderStyle = FormBorderStyle.None;
            Name = "HomeForm";
            Text = "HomeForm";
            ResumeLayout(false);
        }

        #endregion
    }

    #endregion
}
