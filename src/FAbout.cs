/*
 * Shows a small fixed tool window with a picture, product and version labels, and a description
 * text loaded from the form's resources.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Security;

namespace PELVOTO
{
	public class FAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label4;
		private bool m_frame;
        private Label label1;
        private Panel panel2;
        private Panel panel1;
        private Label label2;

        private string m_wid = "800";
        private string m_hei = "600";

		public FAbout()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // Set after InitializeComponent so it overrides the designer value and matches panel1,
            // which sits behind label1 in the title strip.
            label1.BackColor = Color.LightSkyBlue;

		}
        /// <summary>
        /// Builds the same window, then stores the frame flag and the width and height strings
        /// given by the caller in place of the defaults of 800 and 600.
        /// </summary>
        public FAbout(bool frame, string wid, string hei)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            label1.BackColor = Color.LightSkyBlue;
            
            this.m_frame = frame;
            this.m_wid = wid;
            this.m_hei = hei;
        }
		/// 
		/// Clean up any resources being used.
		/// 
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FAbout));
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular);
            this.label3.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.label3.Location = new System.Drawing.Point(4, 116);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(236, 156);
            this.label3.Text = resources.GetString("label3.Text");
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(68, 34);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 56);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
            this.label4.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.label4.Location = new System.Drawing.Point(156, 271);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(72, 29);
            this.label4.Text = "Ver4.01";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Century Schoolbook", 12F, System.Drawing.FontStyle.Bold);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(34, -1);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(166, 29);
            this.label1.Text = "SG4000 SYSTEM";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.AliceBlue;
            this.panel2.Location = new System.Drawing.Point(-5, 28);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(264, 4);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightSkyBlue;
            this.panel1.Location = new System.Drawing.Point(-5, -1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(256, 29);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.label2.Location = new System.Drawing.Point(6, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(228, 19);
            this.label2.Text = "System Mobile -  PC";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.DodgerBlue;
            this.ClientSize = new System.Drawing.Size(238, 298);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MinimizeBox = false;
            this.Name = "FAbout";
            this.Text = "SG4000";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FAbout_Paint);
            this.Load += new System.EventHandler(this.FAbout_Load);
            this.ResumeLayout(false);

		}
		#endregion
		private void FAbout_Load(object sender, System.EventArgs e)
		{
		}

		private void FAbout_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}
	}
}
