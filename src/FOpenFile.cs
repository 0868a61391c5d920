/*
 * Dialog that lists the files in a folder matching "*_datos_animales.txt" or "*_p.txt" and returns
 * the name the user picks. The dialog result starts as Cancel and becomes OK only when OK is
 * clicked with an item selected. FileName then holds that bare name; otherwise it stays "".
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace PELVOTO								 
{
	public class FOpenFile : System.Windows.Forms.Form
	{
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox lbFicheros;
        private System.Windows.Forms.Button bAceptar;
        private System.Windows.Forms.Label label1;

        

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbFicheros = new System.Windows.Forms.ListBox();
            this.bAceptar = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbFicheros
            // 
            this.lbFicheros.Location = new System.Drawing.Point(8, 40);
            this.lbFicheros.Name = "lbFicheros";
            this.lbFicheros.Size = new System.Drawing.Size(224, 184);
            this.lbFicheros.TabIndex = 0;
            // 
            // bAceptar
            // 
            this.bAceptar.Location = new System.Drawing.Point(136, 248);
            this.bAceptar.Name = "bAceptar";
            this.bAceptar.Size = new System.Drawing.Size(96, 32);
            this.bAceptar.TabIndex = 1;
            this.bAceptar.Text = "OK";
            this.bAceptar.Click += new System.EventHandler(this.bAceptar_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this.label1.Location = new System.Drawing.Point(64, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 16);
            this.label1.Text = "Importar fichero";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FOpenFile
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = Color.PeachPuff;
            this.ClientSize = new System.Drawing.Size(240, 294);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bAceptar);
            this.Controls.Add(this.lbFicheros);
            this.MinimizeBox = false;
            this.Name = "FOpenFile";
            this.Text = "Importar fichero";
            this.ResumeLayout(false);

        }

        private string fileName = "";
		public FOpenFile(string pathApp)
		{
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            LoadListBox(pathApp);
            
            // Closing the dialog without choosing a file leaves the result as Cancel.
            DialogResult = DialogResult.Cancel;

        }


        private void LoadListBox(string pathApp)
        {
            lbFicheros.Items.Clear();
            string[] fileEntries = Directory.GetFiles(pathApp, "*_datos_animales.txt");
           

            foreach (string s in fileEntries)
            {
                // Only the file's name is kept, so callers get a bare name and must add the
                // folder themselves.
                lbFicheros.Items.Add(Path.GetFileName(s));
            }

            // The "_p" files are added after all of the animal data files.
            fileEntries = Directory.GetFiles(pathApp, "*_p.txt");
           

            foreach (string s in fileEntries)
            {
                lbFicheros.Items.Add(Path.GetFileName(s));
            }
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        private void bAceptar_Click(object sender, System.EventArgs e)
        {
            // With nothing selected the click does nothing and the dialog stays open. Setting
            // DialogResult to OK closes the modal dialog.
            if (lbFicheros.SelectedIndex >= 0)
            {
                fileName = lbFicheros.SelectedItem.ToString();
                DialogResult = DialogResult.OK;
            }
        }
	}
}
