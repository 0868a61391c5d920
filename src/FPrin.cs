/*
 * Main window that downloads identification records from an RF4000 reader and keeps them in a
 * database table edited through bound controls. The constructor finds the application folder,
 * loads the configuration and creates the reader. Load then opens the database, binds the
 * identification page to the table's default view through one shared binding manager, and tries to
 * connect. A download starts in btnLeer_Click, which opens three output files and starts the
 * reader; the reader reports back through the IRecordProgress methods DoBegin, DoNewRecord and
 * DoEnd, and DoEnd closes the files and may import the parsed file. Live reads go through
 * DoRealTimeRecord, saves go through SaveDatos, and closing asks whether to save pending changes.
 */
using System;

namespace PELVOTO
{
	/// <summary>
	/// Descripción breve de Form1.
	/// </summary>
	public class FPrin : System.Windows.Forms.Form, IRecordProgress
	{
		/// <summary>
		/// Name of the configuration file, joined to pathApp with a backslash in the constructor.
		/// </summary>
		const string _CONFIG_FILE = "Configu.xml";

		private System.Windows.Forms.ImageList ListaImg16;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton toolBarButton7;
		private System.Windows.Forms.ToolBarButton toolBarButton8;
		private System.Windows.Forms.ToolBarButton toolBarButton9;
		private System.Windows.Forms.TabControl tbDatos;
		private System.Windows.Forms.TabPage Page_Util;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.PictureBox pictureBox7;
		private System.Windows.Forms.Button btnFechHor;
		private System.Windows.Forms.Panel panel10;
		private System.Windows.Forms.PictureBox pictureBox6;
		private System.Windows.Forms.Button btnBorrar;
		private System.Windows.Forms.PictureBox pictureBox8;
		private System.Windows.Forms.Button btnLeer;
		private System.Windows.Forms.Label lbTotal;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		private System.Windows.Forms.ToolBarButton toolBarButton5;
		private System.Windows.Forms.Panel panel9;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.Panel panel11;
		private System.Windows.Forms.Button btnExportarRegistros;
		private System.Windows.Forms.TextBox txtStFich;
		private System.Windows.Forms.Button btnImportarRegistros;
		private System.Windows.Forms.TabPage Page_Datos;
		private System.Windows.Forms.VScrollBar vScrollBarPrin;
		private System.Windows.Forms.TabPage Page_Iden;
		private System.Windows.Forms.Panel panel14;
		private System.Windows.Forms.Label label44;
		private System.Windows.Forms.PictureBox pictureBox9;
		private System.Windows.Forms.PictureBox picLogo;
		private System.Windows.Forms.Label label38;
		private System.Windows.Forms.Label label41;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.TextBox txtI_Ex;
		private System.Windows.Forms.TextBox txtI_ID;
		private System.Windows.Forms.Panel panel12;
		private System.Windows.Forms.PictureBox picDes;
		private System.Windows.Forms.PictureBox picCnx;
		private System.Windows.Forms.TextBox txtI_Es;
		private System.Windows.Forms.Label label39;
		private System.Windows.Forms.Label label43;
		private System.Windows.Forms.TextBox txtI_Du;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label32;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.ToolBarButton toolBarButton6;
		private System.Windows.Forms.TextBox txtI_Tec;
		private System.Windows.Forms.Label label34;
		private System.Windows.Forms.TextBox txtI_Cr;
		private System.Windows.Forms.Label label35;
		private System.Windows.Forms.ComboBox cbPuerto;
		private System.Windows.Forms.ProgressBar pbDescarga;
		private System.Windows.Forms.StatusBar sbInfo;
		private System.Windows.Forms.Label txtStatus;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ImageList ListaImg32;
		private System.Windows.Forms.DateTimePicker dtpFIden;
		private System.Windows.Forms.DateTimePicker dtpFNaci;
		private System.Windows.Forms.ComboBox cmbRazas;
		private System.Windows.Forms.ComboBox cmbEspecies;
		private System.Windows.Forms.CheckBox cbCebo;
        private System.Windows.Forms.Label lbRecordCount;
        private System.Windows.Forms.ToolBarButton toolBarButton10;
		/// <summary>
		/// Path of the parsed-record file from the latest download. btnLeer_Click sets it, and
		/// DoEnd reads it for automatic import.
		/// </summary>
		private string lastDownloadedRecords = "";

		/// <summary>
		/// Folder holding the configuration, the logo, the species and breed XML files and the
		/// download outputs. Every path is built by appending a backslash and a file name to it.
		/// </summary>
		string pathApp;
		BaseDatosWin dbData;
		RF4000 lector;
		/// <summary>
		/// Raw log of the current download, one "index;record" line per record. It is opened in
		/// btnLeer_Click and closed in DoEnd, along with registros and errores.
		/// </summary>
		System.IO.StreamWriter fichero;
		/// <summary>
		/// Parsed records of the current download, written in the column layout of the header in
		/// btnLeer_Click.
		/// </summary>
		System.IO.StreamWriter registros;
		/// <summary>
		/// Records that Info.SplitRecord could not split, written in the same "index;record" shape
		/// as fichero.
		/// </summary>
		System.IO.StreamWriter errores;
		/// <summary>
		/// Set by a second click on btnLeer while a download runs, cleared when the next download
		/// starts, and exposed through IsAborting.
		/// </summary>
		bool isAborting;

        /// <summary>
        /// Binding manager of the table's default view, shared by every bound control, so its
        /// Position chooses the row on screen. It stays null when Load fails before the database
        /// opens, and Load and FPrin_Closing both test for that.
        /// </summary>
        private System.Windows.Forms.BindingManagerBase managerDatos;

		AppConfig cfg;
		EspeciesRazas especiesRazas;
        private System.Windows.Forms.ComboBox cbSexo;
		
		public FPrin()
		{
			//
			// Necesario para admitir el Diseñador de Windows Forms
			//
			InitializeComponent();

			// On the full framework the folder is the current directory. Otherwise it is the
			// assembly CodeBase cut at its last backslash, so "\Apps\SG\SG.exe" gives "\Apps\SG".
			if (Info.IsFullFramework())
			{
				pathApp = System.IO.Directory.GetCurrentDirectory();
			}
			else
			{
				pathApp = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
				pathApp = pathApp.Substring(0,pathApp.LastIndexOf("\\"));
			}

			// The configuration has to load before the reader is created, because the reader takes
			// cfg.Port.
			cfg = new AppConfig(pathApp + "\\" + _CONFIG_FILE);

			// The form itself goes to the reader along with the configured port.
			lector = new RF4000(this, cfg.Port);

			// The port names fill cbPuerto, which picDes_Click shows so the user can change
			// cfg.Port.
			string[] sPorts = System.IO.Ports.SerialPort.GetPortNames();
			for (int i=0; i<sPorts.Length; i++)
			{
				cbPuerto.Items.Add(sPorts[i]);
			}
			// The first port is selected when GetPortNames returned any.
			if (cbPuerto.Items.Count > 0)
				cbPuerto.SelectedIndex = 0;
		}

		/// <summary>
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Método necesario para admitir el Diseñador, no se puede modificar
		/// el contenido del método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPrin));
			this.ListaImg16 = new System.Windows.Forms.ImageList();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarButton7 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton8 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton9 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton6 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton5 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton10 = new System.Windows.Forms.ToolBarButton();
			this.ListaImg32 = new System.Windows.Forms.ImageList();
			this.tbDatos = new System.Windows.Forms.TabControl();
			this.Page_Iden = new System.Windows.Forms.TabPage();
			this.panel12 = new System.Windows.Forms.Panel();
			this.picDes = new System.Windows.Forms.PictureBox();
			this.picCnx = new System.Windows.Forms.PictureBox();
			this.panel14 = new System.Windows.Forms.Panel();
			this.lbRecordCount = new System.Windows.Forms.Label();
			this.cbCebo = new System.Windows.Forms.CheckBox();
			this.cmbRazas = new System.Windows.Forms.ComboBox();
			this.dtpFIden = new System.Windows.Forms.DateTimePicker();
			this.dtpFNaci = new System.Windows.Forms.DateTimePicker();
			this.label4 = new System.Windows.Forms.Label();
			this.cbPuerto = new System.Windows.Forms.ComboBox();
			this.picLogo = new System.Windows.Forms.PictureBox();
			this.txtI_Ex = new System.Windows.Forms.TextBox();
			this.txtI_ID = new System.Windows.Forms.TextBox();
			this.txtI_Du = new System.Windows.Forms.TextBox();
			this.txtI_Cr = new System.Windows.Forms.TextBox();
			this.label35 = new System.Windows.Forms.Label();
			this.txtI_Tec = new System.Windows.Forms.TextBox();
			this.label34 = new System.Windows.Forms.Label();
			this.label43 = new System.Windows.Forms.Label();
			this.txtI_Es = new System.Windows.Forms.TextBox();
			this.label39 = new System.Windows.Forms.Label();
			this.label38 = new System.Windows.Forms.Label();
			this.label41 = new System.Windows.Forms.Label();
			this.label42 = new System.Windows.Forms.Label();
			this.label44 = new System.Windows.Forms.Label();
			this.cmbEspecies = new System.Windows.Forms.ComboBox();
			this.Page_Util = new System.Windows.Forms.TabPage();
			this.label29 = new System.Windows.Forms.Label();
			this.lbTotal = new System.Windows.Forms.Label();
			this.pictureBox8 = new System.Windows.Forms.PictureBox();
			this.btnLeer = new System.Windows.Forms.Button();
			this.pictureBox7 = new System.Windows.Forms.PictureBox();
			this.btnFechHor = new System.Windows.Forms.Button();
			this.panel8 = new System.Windows.Forms.Panel();
			this.panel10 = new System.Windows.Forms.Panel();
			this.txtStatus = new System.Windows.Forms.Label();
			this.sbInfo = new System.Windows.Forms.StatusBar();
			this.pbDescarga = new System.Windows.Forms.ProgressBar();
			this.pictureBox6 = new System.Windows.Forms.PictureBox();
			this.btnBorrar = new System.Windows.Forms.Button();
			this.Page_Datos = new System.Windows.Forms.TabPage();
			this.btnImportarRegistros = new System.Windows.Forms.Button();
			this.txtStFich = new System.Windows.Forms.TextBox();
			this.btnExportarRegistros = new System.Windows.Forms.Button();
			this.label31 = new System.Windows.Forms.Label();
			this.panel11 = new System.Windows.Forms.Panel();
			this.panel9 = new System.Windows.Forms.Panel();
			this.vScrollBarPrin = new System.Windows.Forms.VScrollBar();
			this.pictureBox9 = new System.Windows.Forms.PictureBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label30 = new System.Windows.Forms.Label();
			this.label32 = new System.Windows.Forms.Label();
			this.label33 = new System.Windows.Forms.Label();
			this.cbSexo = new System.Windows.Forms.ComboBox();
			this.tbDatos.SuspendLayout();
			this.Page_Iden.SuspendLayout();
			this.panel12.SuspendLayout();
			this.panel14.SuspendLayout();
			this.Page_Util.SuspendLayout();
			this.panel10.SuspendLayout();
			this.Page_Datos.SuspendLayout();
			this.SuspendLayout();
			// 
			// ListaImg16
			// 
			this.ListaImg16.Images.Clear();
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
			this.ListaImg16.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
			this.ListaImg16.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource8"))));
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.ImageIndex = 1;
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.ImageIndex = 2;
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.Add(this.toolBarButton7);
			this.toolBar1.Buttons.Add(this.toolBarButton8);
			this.toolBar1.Buttons.Add(this.toolBarButton9);
			this.toolBar1.Buttons.Add(this.toolBarButton3);
			this.toolBar1.Buttons.Add(this.toolBarButton4);
			this.toolBar1.Buttons.Add(this.toolBarButton6);
			this.toolBar1.Buttons.Add(this.toolBarButton5);
			this.toolBar1.Buttons.Add(this.toolBarButton10);
			this.toolBar1.ImageList = this.ListaImg32;
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarButton7
			// 
			this.toolBarButton7.ImageIndex = 0;
			this.toolBarButton7.Tag = "0";
			// 
			// toolBarButton8
			// 
			this.toolBarButton8.ImageIndex = 1;
			this.toolBarButton8.Tag = "1";
			// 
			// toolBarButton9
			// 
			this.toolBarButton9.ImageIndex = 2;
			this.toolBarButton9.Tag = "2";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.ImageIndex = 3;
			this.toolBarButton3.Tag = "3";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.ImageIndex = 7;
			this.toolBarButton4.Tag = "4";
			// 
			// toolBarButton6
			// 
			this.toolBarButton6.ImageIndex = 5;
			this.toolBarButton6.Tag = "5";
			// 
			// toolBarButton5
			// 
			this.toolBarButton5.ImageIndex = 6;
			this.toolBarButton5.Tag = "6";
			// 
			// toolBarButton10
			// 
			this.toolBarButton10.ImageIndex = 8;
			this.toolBarButton10.Tag = "7";
			// 
			// ListaImg32
			// 
			this.ListaImg32.ImageSize = new System.Drawing.Size(32, 32);
			this.ListaImg32.Images.Clear();
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource9"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource10"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource11"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource12"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource13"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource14"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource15"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource16"))));
			this.ListaImg32.Images.Add(((System.Drawing.Icon)(resources.GetObject("resource17"))));
			// 
			// tbDatos
			// 
			this.tbDatos.Controls.Add(this.Page_Iden);
			this.tbDatos.Controls.Add(this.Page_Util);
			this.tbDatos.Controls.Add(this.Page_Datos);
			this.tbDatos.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
			this.tbDatos.Location = new System.Drawing.Point(0, 0);
			this.tbDatos.Name = "tbDatos";
			this.tbDatos.SelectedIndex = 0;
			this.tbDatos.Size = new System.Drawing.Size(245, 272);
			this.tbDatos.TabIndex = 0;
			this.tbDatos.SelectedIndexChanged += new System.EventHandler(this.tbDatos_SelectedIndexChanged);
			// 
			// Page_Iden
			// 
			this.Page_Iden.Controls.Add(this.panel12);
			this.Page_Iden.Controls.Add(this.panel14);
			this.Page_Iden.Location = new System.Drawing.Point(0, 0);
			this.Page_Iden.Name = "Page_Iden";
			this.Page_Iden.Size = new System.Drawing.Size(245, 245);
			this.Page_Iden.Text = "Identificación";
			// 
			// panel12
			// 
			this.panel12.BackColor = System.Drawing.Color.White;
			this.panel12.Controls.Add(this.picDes);
			this.panel12.Controls.Add(this.picCnx);
			this.panel12.Location = new System.Drawing.Point(209, 5);
			this.panel12.Name = "panel12";
			this.panel12.Size = new System.Drawing.Size(24, 24);
			// 
			// picDes
			// 
			this.picDes.Image = ((System.Drawing.Image)(resources.GetObject("picDes.Image")));
			this.picDes.Location = new System.Drawing.Point(5, 2);
			this.picDes.Name = "picDes";
			this.picDes.Size = new System.Drawing.Size(15, 20);
			this.picDes.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picDes.Tag = "0";
			this.picDes.Click += new System.EventHandler(this.picDes_Click);
			// 
			// picCnx
			// 
			this.picCnx.Image = ((System.Drawing.Image)(resources.GetObject("picCnx.Image")));
			this.picCnx.Location = new System.Drawing.Point(5, 2);
			this.picCnx.Name = "picCnx";
			this.picCnx.Size = new System.Drawing.Size(15, 20);
			this.picCnx.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picCnx.Visible = false;
			// 
			// panel14
			// 
			this.panel14.BackColor = System.Drawing.Color.Gold;
			this.panel14.Controls.Add(this.cbSexo);
            this.panel14.Controls.Add(this.lbRecordCount);
            this.panel14.Controls.Add(this.cbCebo);
			this.panel14.Controls.Add(this.cmbRazas);
			this.panel14.Controls.Add(this.dtpFIden);
			this.panel14.Controls.Add(this.dtpFNaci);
			this.panel14.Controls.Add(this.label4);
			this.panel14.Controls.Add(this.cbPuerto);
			this.panel14.Controls.Add(this.picLogo);
			this.panel14.Controls.Add(this.txtI_Ex);
			this.panel14.Controls.Add(this.txtI_ID);
			this.panel14.Controls.Add(this.txtI_Du);
			this.panel14.Controls.Add(this.txtI_Cr);
			this.panel14.Controls.Add(this.label35);
			this.panel14.Controls.Add(this.txtI_Tec);
			this.panel14.Controls.Add(this.label34);
			this.panel14.Controls.Add(this.label43);
			this.panel14.Controls.Add(this.txtI_Es);
			this.panel14.Controls.Add(this.label39);
			this.panel14.Controls.Add(this.label38);
			this.panel14.Controls.Add(this.label41);
			this.panel14.Controls.Add(this.label42);
			this.panel14.Controls.Add(this.label44);
			this.panel14.Controls.Add(this.cmbEspecies);
			this.panel14.Location = new System.Drawing.Point(0, 0);
			this.panel14.Name = "panel14";
			this.panel14.Size = new System.Drawing.Size(240, 294);
			// 
            // lbRecordCount
            // 
            this.lbRecordCount.BackColor = System.Drawing.Color.Gold;
            this.lbRecordCount.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.lbRecordCount.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lbRecordCount.Location = new System.Drawing.Point(8, 224);
            this.lbRecordCount.Name = "lbRecordCount";
            this.lbRecordCount.Size = new System.Drawing.Size(120, 15);
            this.lbRecordCount.Text = "Counter";
            // 
			// cbCebo
			// 
			this.cbCebo.Location = new System.Drawing.Point(143, 221);
			this.cbCebo.Name = "cbCebo";
			this.cbCebo.Size = new System.Drawing.Size(76, 20);
			this.cbCebo.TabIndex = 12;
			this.cbCebo.Text = "De cebo";
			this.cbCebo.Visible = false;
			// 
			// cmbRazas
			// 
			this.cmbRazas.Location = new System.Drawing.Point(72, 85);
			this.cmbRazas.Name = "cmbRazas";
			this.cmbRazas.Size = new System.Drawing.Size(153, 22);
			this.cmbRazas.TabIndex = 4;
			// 
			// dtpFIden
			// 
			this.dtpFIden.CustomFormat = "yyyy-MM-dd";
			this.dtpFIden.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpFIden.Location = new System.Drawing.Point(143, 131);
			this.dtpFIden.Name = "dtpFIden";
			this.dtpFIden.Size = new System.Drawing.Size(81, 22);
			this.dtpFIden.TabIndex = 7;
			// 
			// dtpFNaci
			// 
			this.dtpFNaci.CustomFormat = "yyyy-MM-dd";
			this.dtpFNaci.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpFNaci.Location = new System.Drawing.Point(60, 131);
			this.dtpFNaci.Name = "dtpFNaci";
			this.dtpFNaci.Size = new System.Drawing.Size(81, 22);
			this.dtpFNaci.TabIndex = 6;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label4.Location = new System.Drawing.Point(4, 201);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.Text = "Sexo";
			// 
			// cbPuerto
			// 
			this.cbPuerto.Location = new System.Drawing.Point(108, 7);
			this.cbPuerto.Name = "cbPuerto";
			this.cbPuerto.Size = new System.Drawing.Size(70, 22);
			this.cbPuerto.TabIndex = 18;
			this.cbPuerto.Visible = false;
			// 
			// picLogo
			// 
			this.picLogo.Location = new System.Drawing.Point(0, 1);
			this.picLogo.Name = "picLogo";
			this.picLogo.Size = new System.Drawing.Size(241, 35);
			this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// txtI_Ex
			// 
			this.txtI_Ex.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtI_Ex.Location = new System.Drawing.Point(72, 109);
			this.txtI_Ex.Name = "txtI_Ex";
			this.txtI_Ex.Size = new System.Drawing.Size(153, 20);
			this.txtI_Ex.TabIndex = 5;
			this.txtI_Ex.LostFocus += new System.EventHandler(this.txtI_ID_LostFocus);
			this.txtI_Ex.GotFocus += new System.EventHandler(this.txtI_ID_GotFocus);
			// 
			// txtI_ID
			// 
			this.txtI_ID.BackColor = System.Drawing.Color.PaleTurquoise;
			this.txtI_ID.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.txtI_ID.Location = new System.Drawing.Point(24, 39);
			this.txtI_ID.Name = "txtI_ID";
			this.txtI_ID.Size = new System.Drawing.Size(147, 20);
			this.txtI_ID.TabIndex = 0;
			this.txtI_ID.LostFocus += new System.EventHandler(this.txtI_ID_LostFocus);
			this.txtI_ID.GotFocus += new System.EventHandler(this.txtI_ID_GotFocus);
			// 
			// txtI_Du
			// 
			this.txtI_Du.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtI_Du.Location = new System.Drawing.Point(208, 39);
			this.txtI_Du.Name = "txtI_Du";
			this.txtI_Du.Size = new System.Drawing.Size(16, 20);
			this.txtI_Du.TabIndex = 1;
			this.txtI_Du.LostFocus += new System.EventHandler(this.txtI_ID_LostFocus);
			this.txtI_Du.GotFocus += new System.EventHandler(this.txtI_ID_GotFocus);
			// 
			// txtI_Cr
			// 
			this.txtI_Cr.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtI_Cr.Location = new System.Drawing.Point(72, 177);
			this.txtI_Cr.Name = "txtI_Cr";
			this.txtI_Cr.Size = new System.Drawing.Size(153, 20);
			this.txtI_Cr.TabIndex = 9;
			this.txtI_Cr.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			this.txtI_Cr.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.txtI_Cr.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			// 
			// label35
			// 
			this.label35.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label35.Location = new System.Drawing.Point(4, 179);
			this.label35.Name = "label35";
			this.label35.Size = new System.Drawing.Size(64, 16);
			this.label35.Text = "Cr Exp.";
			// 
			// txtI_Tec
			// 
			this.txtI_Tec.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtI_Tec.Location = new System.Drawing.Point(72, 155);
			this.txtI_Tec.Name = "txtI_Tec";
			this.txtI_Tec.Size = new System.Drawing.Size(153, 20);
			this.txtI_Tec.TabIndex = 8;
			this.txtI_Tec.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			this.txtI_Tec.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.txtI_Tec.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			// 
			// label34
			// 
			this.label34.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label34.Location = new System.Drawing.Point(4, 157);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(64, 16);
			this.label34.Text = "Técnico";
			// 
			// label43
			// 
			this.label43.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label43.Location = new System.Drawing.Point(176, 41);
			this.label43.Name = "label43";
			this.label43.Size = new System.Drawing.Size(44, 16);
			this.label43.Text = "Dupli.";
			// 
			// txtI_Es
			// 
			this.txtI_Es.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtI_Es.Location = new System.Drawing.Point(72, 62);
			this.txtI_Es.Name = "txtI_Es";
			this.txtI_Es.Size = new System.Drawing.Size(23, 20);
			this.txtI_Es.TabIndex = 2;
			this.txtI_Es.LostFocus += new System.EventHandler(this.txtI_ID_LostFocus);
			this.txtI_Es.GotFocus += new System.EventHandler(this.txtI_ID_GotFocus);
			// 
			// label39
			// 
			this.label39.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label39.Location = new System.Drawing.Point(4, 64);
			this.label39.Name = "label39";
			this.label39.Size = new System.Drawing.Size(64, 16);
			this.label39.Text = "Especie";
			// 
			// label38
			// 
			this.label38.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label38.Location = new System.Drawing.Point(4, 88);
			this.label38.Name = "label38";
			this.label38.Size = new System.Drawing.Size(64, 16);
			this.label38.Text = "Raza";
			// 
			// label41
			// 
			this.label41.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label41.Location = new System.Drawing.Point(4, 134);
			this.label41.Name = "label41";
			this.label41.Size = new System.Drawing.Size(64, 16);
			this.label41.Text = "Fe. Na-ID";
			// 
			// label42
			// 
			this.label42.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label42.Location = new System.Drawing.Point(4, 111);
			this.label42.Name = "label42";
			this.label42.Size = new System.Drawing.Size(64, 16);
			this.label42.Text = "Explot.";
			// 
			// label44
			// 
			this.label44.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label44.Location = new System.Drawing.Point(4, 41);
			this.label44.Name = "label44";
			this.label44.Size = new System.Drawing.Size(64, 16);
			this.label44.Text = "ID";
			// 
			// cmbEspecies
			// 
			this.cmbEspecies.Location = new System.Drawing.Point(108, 61);
			this.cmbEspecies.Name = "cmbEspecies";
			this.cmbEspecies.Size = new System.Drawing.Size(117, 22);
			this.cmbEspecies.TabIndex = 3;
			this.cmbEspecies.SelectedIndexChanged += new System.EventHandler(this.cmbEspecies_SelectedIndexChanged);
			// 
			// Page_Util
			// 
			this.Page_Util.Controls.Add(this.label29);
			this.Page_Util.Controls.Add(this.lbTotal);
			this.Page_Util.Controls.Add(this.pictureBox8);
			this.Page_Util.Controls.Add(this.btnLeer);
			this.Page_Util.Controls.Add(this.pictureBox7);
			this.Page_Util.Controls.Add(this.btnFechHor);
			this.Page_Util.Controls.Add(this.panel8);
			this.Page_Util.Controls.Add(this.panel10);
			this.Page_Util.Location = new System.Drawing.Point(0, 0);
			this.Page_Util.Name = "Page_Util";
			this.Page_Util.Size = new System.Drawing.Size(237, 241);
			this.Page_Util.Text = "Lector";
			// 
			// label29
			// 
			this.label29.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
			this.label29.Location = new System.Drawing.Point(50, 3);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(154, 30);
			this.label29.Text = "U T I L I D A D E S";
			this.label29.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// lbTotal
			// 
			this.lbTotal.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold);
			this.lbTotal.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.lbTotal.Location = new System.Drawing.Point(173, 56);
			this.lbTotal.Name = "lbTotal";
			this.lbTotal.Size = new System.Drawing.Size(58, 22);
			this.lbTotal.Text = "0000";
			this.lbTotal.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// pictureBox8
			// 
			this.pictureBox8.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox8.Image")));
			this.pictureBox8.Location = new System.Drawing.Point(12, 58);
			this.pictureBox8.Name = "pictureBox8";
			this.pictureBox8.Size = new System.Drawing.Size(20, 20);
			this.pictureBox8.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// btnLeer
			// 
			this.btnLeer.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			this.btnLeer.Location = new System.Drawing.Point(6, 52);
			this.btnLeer.Name = "btnLeer";
			this.btnLeer.Size = new System.Drawing.Size(229, 32);
			this.btnLeer.TabIndex = 4;
			this.btnLeer.Tag = "0";
			this.btnLeer.Text = "Descargar   ";
			this.btnLeer.Click += new System.EventHandler(this.btnLeer_Click);
			// 
			// pictureBox7
			// 
			this.pictureBox7.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox7.Image")));
			this.pictureBox7.Location = new System.Drawing.Point(12, 190);
			this.pictureBox7.Name = "pictureBox7";
			this.pictureBox7.Size = new System.Drawing.Size(20, 20);
			this.pictureBox7.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// btnFechHor
			// 
			this.btnFechHor.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			this.btnFechHor.Location = new System.Drawing.Point(6, 185);
			this.btnFechHor.Name = "btnFechHor";
			this.btnFechHor.Size = new System.Drawing.Size(229, 32);
			this.btnFechHor.TabIndex = 6;
			this.btnFechHor.Text = "Fecha / Hora  ";
			this.btnFechHor.Click += new System.EventHandler(this.btnFechHor_Click);
			// 
			// panel8
			// 
			this.panel8.BackColor = System.Drawing.Color.GreenYellow;
			this.panel8.Location = new System.Drawing.Point(0, 0);
			this.panel8.Name = "panel8";
			this.panel8.Size = new System.Drawing.Size(246, 35);
			// 
			// panel10
			// 
			this.panel10.BackColor = System.Drawing.Color.Orange;
			this.panel10.Controls.Add(this.txtStatus);
			this.panel10.Controls.Add(this.sbInfo);
			this.panel10.Controls.Add(this.pbDescarga);
			this.panel10.Controls.Add(this.pictureBox6);
			this.panel10.Controls.Add(this.btnBorrar);
			this.panel10.Location = new System.Drawing.Point(0, 36);
			this.panel10.Name = "panel10";
			this.panel10.Size = new System.Drawing.Size(246, 272);
			// 
			// txtStatus
			// 
			this.txtStatus.BackColor = System.Drawing.SystemColors.Info;
			this.txtStatus.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.txtStatus.Location = new System.Drawing.Point(7, 190);
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.Size = new System.Drawing.Size(228, 15);
			// 
			// sbInfo
			// 
			this.sbInfo.Location = new System.Drawing.Point(0, 250);
			this.sbInfo.Name = "sbInfo";
			this.sbInfo.Size = new System.Drawing.Size(246, 22);
			// 
			// pbDescarga
			// 
			this.pbDescarga.Location = new System.Drawing.Point(6, 50);
			this.pbDescarga.Name = "pbDescarga";
			this.pbDescarga.Size = new System.Drawing.Size(229, 10);
			// 
			// pictureBox6
			// 
			this.pictureBox6.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox6.Image")));
			this.pictureBox6.Location = new System.Drawing.Point(14, 94);
			this.pictureBox6.Name = "pictureBox6";
			this.pictureBox6.Size = new System.Drawing.Size(20, 20);
			this.pictureBox6.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// btnBorrar
			// 
			this.btnBorrar.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			this.btnBorrar.Location = new System.Drawing.Point(8, 88);
			this.btnBorrar.Name = "btnBorrar";
			this.btnBorrar.Size = new System.Drawing.Size(229, 32);
			this.btnBorrar.TabIndex = 5;
			this.btnBorrar.Text = "Borrar  ";
			this.btnBorrar.Click += new System.EventHandler(this.btnBorrar_Click);
			// 
			// Page_Datos
			// 
			this.Page_Datos.Controls.Add(this.btnImportarRegistros);
			this.Page_Datos.Controls.Add(this.txtStFich);
			this.Page_Datos.Controls.Add(this.btnExportarRegistros);
			this.Page_Datos.Controls.Add(this.label31);
			this.Page_Datos.Controls.Add(this.panel11);
			this.Page_Datos.Controls.Add(this.panel9);
			this.Page_Datos.Location = new System.Drawing.Point(0, 0);
			this.Page_Datos.Name = "Page_Datos";
			this.Page_Datos.Size = new System.Drawing.Size(237, 241);
			this.Page_Datos.Text = "Datos";
			// 
			// btnImportarRegistros
			// 
			this.btnImportarRegistros.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.btnImportarRegistros.Location = new System.Drawing.Point(6, 132);
			this.btnImportarRegistros.Name = "btnImportarRegistros";
			this.btnImportarRegistros.Size = new System.Drawing.Size(229, 52);
			this.btnImportarRegistros.TabIndex = 0;
			this.btnImportarRegistros.Text = "I M P O R T A R";
			this.btnImportarRegistros.Click += new System.EventHandler(this.btnImportarRegistros_Click);
			// 
			// txtStFich
			// 
			this.txtStFich.BackColor = System.Drawing.SystemColors.Info;
			this.txtStFich.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
			this.txtStFich.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtStFich.Location = new System.Drawing.Point(6, 206);
			this.txtStFich.Multiline = true;
			this.txtStFich.Name = "txtStFich";
			this.txtStFich.ReadOnly = true;
			this.txtStFich.Size = new System.Drawing.Size(229, 32);
			this.txtStFich.TabIndex = 1;
			// 
			// btnExportarRegistros
			// 
			this.btnExportarRegistros.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
			this.btnExportarRegistros.Location = new System.Drawing.Point(6, 56);
			this.btnExportarRegistros.Name = "btnExportarRegistros";
			this.btnExportarRegistros.Size = new System.Drawing.Size(229, 52);
			this.btnExportarRegistros.TabIndex = 2;
			this.btnExportarRegistros.Text = "E X P O R T A R";
			this.btnExportarRegistros.Click += new System.EventHandler(this.btnExportarRegistros_Click);
			// 
			// label31
			// 
			this.label31.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
			this.label31.Location = new System.Drawing.Point(49, 3);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(154, 30);
			this.label31.Text = "F I C H E R O S";
			this.label31.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panel11
			// 
			this.panel11.BackColor = System.Drawing.Color.Cyan;
			this.panel11.Location = new System.Drawing.Point(0, 0);
			this.panel11.Name = "panel11";
			this.panel11.Size = new System.Drawing.Size(246, 35);
			// 
			// panel9
			// 
			this.panel9.BackColor = System.Drawing.Color.DodgerBlue;
			this.panel9.Location = new System.Drawing.Point(0, 0);
			this.panel9.Name = "panel9";
			this.panel9.Size = new System.Drawing.Size(246, 272);
			// 
			// vScrollBarPrin
			// 
			this.vScrollBarPrin.Location = new System.Drawing.Point(228, 41);
			this.vScrollBarPrin.Maximum = 93;
			this.vScrollBarPrin.Name = "vScrollBarPrin";
			this.vScrollBarPrin.Size = new System.Drawing.Size(11, 94);
			this.vScrollBarPrin.SmallChange = 10;
			this.vScrollBarPrin.TabIndex = 0;
			this.vScrollBarPrin.Visible = false;
			this.vScrollBarPrin.ValueChanged += new System.EventHandler(this.vScrollBarPrin_ValueChanged);
			// 
			// pictureBox9
			// 
			this.pictureBox9.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox9.Image")));
			this.pictureBox9.Location = new System.Drawing.Point(5, -15);
			this.pictureBox9.Name = "pictureBox9";
			this.pictureBox9.Size = new System.Drawing.Size(233, 59);
			this.pictureBox9.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(0, 0);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(100, 20);
			// 
			// label30
			// 
			this.label30.Location = new System.Drawing.Point(0, 0);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(100, 20);
			// 
			// label32
			// 
			this.label32.Location = new System.Drawing.Point(0, 0);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(100, 20);
			// 
			// label33
			// 
			this.label33.Location = new System.Drawing.Point(0, 0);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(100, 20);
			// 
			// cbSexo
			// 
			this.cbSexo.Items.Add("Macho");
			this.cbSexo.Items.Add("Hembra");
			this.cbSexo.Location = new System.Drawing.Point(72, 200);
			this.cbSexo.Name = "cbSexo";
			this.cbSexo.Size = new System.Drawing.Size(88, 22);
			this.cbSexo.TabIndex = 40;
			// 
			// FPrin
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.ActiveCaptionText;
			this.ClientSize = new System.Drawing.Size(245, 296);
			this.Controls.Add(this.toolBar1);
			this.Controls.Add(this.vScrollBarPrin);
			this.Controls.Add(this.tbDatos);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "FPrin";
			this.Text = "SG4000";
			this.Closed += new System.EventHandler(this.FPrin_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FPrin_Closing);
			this.Load += new System.EventHandler(this.FPrin_Load);
			this.tbDatos.ResumeLayout(false);
			this.Page_Iden.ResumeLayout(false);
			this.panel12.ResumeLayout(false);
			this.panel14.ResumeLayout(false);
			this.Page_Util.ResumeLayout(false);
			this.panel10.ResumeLayout(false);
			this.Page_Datos.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// El punto de entrada principal de la aplicación.
		/// </summary>
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new FPrin());
		}

		/// <summary>
		/// Opens the reader on cfg.Port if it is not already open, then checks the link by asking
		/// for the serial number. It returns true only when that query succeeds; a failed query
		/// closes the reader again. Exceptions appear as a warning and the method returns false.
		/// serial is valid only on a true result.
		/// </summary>
		bool ConnectRF4000(ref int serial)
		{
			bool connected = false;

			try
			{
				if (!lector.Connected)
				{
					txtStatus.Text = "Conectando...";
					txtStatus.Update();
					// The port is read from cfg again on each connect, so a port saved through
					// picDes_Click is used on the next attempt.
					lector.Port = cfg.Port;
					lector.Connected = true;
				}
				// Read again after the assignment above, so the serial query runs only when the
				// reader reports that it is open.
				if (lector.Connected)
				{
					serial = 0;
					if (lector.GetSerial(ref serial))
					{
						connected = true;
					}
					else
					{
						// A reader that opens but returns no serial counts as disconnected and is
						// closed.
						lector.Connected = false;
					}
				}
			}
				catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Connect RF4000", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Warning, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
			finally
			{
				// This runs on success, failure and exception alike, so the status text and icons
				// always match the returned value.
				UpdateStatusCnx(connected);
			}

			return connected;
		}

		/// <summary>
		/// Shows exactly one of the two status icons. The connect toolbar button (Tag "6") is
		/// disabled while connected, so it can only start a connection.
		/// </summary>
		private void UpdateStatusCnx(bool connected)
		{
			if (connected)
			{
				txtStatus.Text = "Conectado";
			}
			else
			{
				txtStatus.Text = "Desconectado";
			}
			picDes.Visible = !connected;
			picCnx.Visible = connected;
			toolBarButton5.Enabled = !connected;
		}

		/// <summary>
		/// Binds each identification control to a column of the table's default view. Each
		/// control's bindings are cleared before the new one is added, so this can run again
		/// without binding the same property twice. Dates and sex pass through Format/Parse
		/// handlers that convert between the stored strings and the control values. The species and
		/// breed lists come from especiesRazas, so especiesRazas must exist before this is called.
		/// </summary>
		private void BindControls()
        {
            System.Data.DataView defaultView = dbData.TablaDatosAnimal.DefaultView;
			System.Windows.Forms.Binding binding;

			// ID
			txtI_ID.DataBindings.Clear();
			// The ID has a Format handler but no Parse handler. The focus handlers also make the
			// box read-only while it has focus.
			binding = new System.Windows.Forms.Binding("Text", defaultView,"Formatted_ID");
			binding.Format += new System.Windows.Forms.ConvertEventHandler(this.ID_Format);
			txtI_ID.DataBindings.Add(binding);

			// Explotacion
			txtI_Ex.DataBindings.Clear();
			txtI_Ex.DataBindings.Add(new System.Windows.Forms.Binding("Text", defaultView, "NumExplo"));

			// Espe
			txtI_Es.DataBindings.Clear();
			txtI_Es.DataBindings.Add(new System.Windows.Forms.Binding("Text", defaultView, "Espe"));

			// Dupli
			txtI_Du.DataBindings.Clear();
			txtI_Du.DataBindings.Add(new System.Windows.Forms.Binding("Text", defaultView, "Dupli"));

			// Tec
			txtI_Tec.DataBindings.Clear();
			txtI_Tec.DataBindings.Add(new System.Windows.Forms.Binding("Text", defaultView, "Tec"));

			// Cr
			txtI_Cr.DataBindings.Clear();
			txtI_Cr.DataBindings.Add(new System.Windows.Forms.Binding("Text", defaultView, "Cr"));
			
			// FNaci
			binding = new System.Windows.Forms.Binding("Value", defaultView, "FNaci");
			binding.Format +=new System.Windows.Forms.ConvertEventHandler(this.fecha_Format);
			binding.Parse += new System.Windows.Forms.ConvertEventHandler(this.fecha_Parse);
			dtpFNaci.DataBindings.Clear();
			dtpFNaci.DataBindings.Add(binding);

			// FId
			binding = new System.Windows.Forms.Binding("Value", defaultView, "FId");
			binding.Format +=new System.Windows.Forms.ConvertEventHandler(this.fecha_Format);
			binding.Parse += new System.Windows.Forms.ConvertEventHandler(this.fecha_Parse);
			dtpFIden.DataBindings.Clear();
			dtpFIden.DataBindings.Add(binding);

			// Sexo
			cbSexo.DataBindings.Clear();
			// SelectedIndex maps stored "01"/"02" to items 0/1 (Macho/Hembra) through sexo_Format
			// and sexo_Parse.
			binding = new System.Windows.Forms.Binding("SelectedIndex", defaultView, "Sexo");
			binding.Format +=new System.Windows.Forms.ConvertEventHandler(this.sexo_Format);
			binding.Parse += new System.Windows.Forms.ConvertEventHandler(this.sexo_Parse);
			cbSexo.DataBindings.Add(binding);

			// Especies
			cmbEspecies.ValueMember = "Id";
			cmbEspecies.DisplayMember = "Nombre";
			// DataSource, ValueMember and DisplayMember are set before the SelectedValue binding,
			// so the bound Espe_ID is looked up against the "Id" values of the list.
			cmbEspecies.DataSource = especiesRazas.ArrayEspecies;
			cmbEspecies.DataBindings.Clear();
			cmbEspecies.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", defaultView, "Espe_ID"));

			// Razas
			cmbRazas.ValueMember = "Id";
			cmbRazas.DisplayMember = "Nombre";
			cmbRazas.DataSource = especiesRazas.ArrayRazas;
			cmbRazas.DataBindings.Clear();
			cmbRazas.DataBindings.Add(new System.Windows.Forms.Binding("SelectedValue", defaultView, "Raza"));
		}
		
		/// <summary>
		/// When the stored ID holds a ';', it is shown as two zero-padded parts joined by '-':
		/// "724;123" becomes "0724-000000000123". Values without ';' are shown unchanged. On an
		/// exception a message appears and the value stays as it was.
		/// </summary>
		private void ID_Format(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			try
			{
				string idFull = e.Value.ToString();
				if (idFull.IndexOf(";") >= 0)
				{
					string [] parts = idFull.Split(';');
					e.Value = string.Format("{0}-{1}",
						parts[0].PadLeft(4, '0'),
						parts[1].PadLeft(12, '0'));
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"ID", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Warning, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Turns the picker's DateTime back into the stored "yyyy-MM-dd" string, with month and day
		/// padded to two digits.
		/// </summary>
		private void fecha_Parse(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			e.Value = ((System.DateTime)e.Value).ToString("yyyy-MM-dd");
		}

		/// <summary>
		/// Splits the stored string on '-' and builds a DateTime from year, month and day. An empty
		/// or badly shaped value makes int.Parse throw; a message then appears and e.Value is left
		/// as the original string.
		/// </summary>
		private void fecha_Format(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			try
			{
				string fecha = e.Value.ToString();
				string [] parts = fecha.Split('-');
				e.Value = new System.DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Fecha", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Warning, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Turns the combo index into the stored two-digit code: 0 gives "01", 1 gives "02". An
		/// index of -1 (nothing selected) gives "00".
		/// </summary>
		private void sexo_Parse(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			e.Value = string.Format("{0:00}", (int)e.Value+1);
		}

		/// <summary>
		/// The reverse of sexo_Parse: "02" gives index 1. A stored "00" gives -1, which leaves no
		/// item selected.
		/// </summary>
		private void sexo_Format(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			e.Value = int.Parse(e.Value.ToString()) - 1;
		}

		/// <summary>
		/// Stores a CheckState as 1 when Checked and 0 otherwise. The value must be a boxed
		/// CheckState for the cast to succeed.
		/// </summary>
		private void cebo_Parse(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			System.Windows.Forms.CheckState state = (System.Windows.Forms.CheckState)e.Value;
			e.Value = (state == System.Windows.Forms.CheckState.Checked)?1:0;
		}

		/// <summary>
		/// Shows a stored 1 as Checked and any other int as Unchecked. The value must be a boxed
		/// int.
		/// </summary>
		private void cebo_Format(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			bool enabled = ((int)e.Value == 1);
			System.Windows.Forms.CheckState state = (enabled ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked);
			e.Value = state;
		}

        private void UpdateRecordCount()
        {
            // Position is zero-based, so the display adds 1. For example, the third of 40 rows
            // shows "3/40". An empty view has Position -1 and shows "0/0".
            lbRecordCount.Text = (managerDatos.Position + 1).ToString() + "/" + managerDatos.Count.ToString();
        }

		/// <summary>
		/// The order of the steps matters. The database and managerDatos come first, because
		/// UpdateRecordCount and BindControls use them, and especiesRazas must exist before
		/// BindControls. Next the reader is connected; a failure there doesn't stop Load. Last, the
		/// configuration is checked, and FConfigu opens as a dialog when it is invalid.
		/// </summary>
		private void FPrin_Load(object sender, System.EventArgs e)
		{
			try
			{	
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				// The logo is optional; without the file picLogo stays empty.
				if (System.IO.File.Exists(pathApp + "\\" + cfg.Logo))
				{
					picLogo.Image = new System.Drawing.Bitmap(pathApp + "\\" + cfg.Logo);
				}
				
				Page_Iden.BackColor = System.Drawing.Color.White;
				Page_Util.BackColor = System.Drawing.Color.White;
				Page_Datos.BackColor = System.Drawing.Color.White;

				// At a scale height of 96 the layout switches to the 16-pixel toolbar icons, moves
				// the tab control below the toolbar and sets 8-point fonts on the combos, pickers
				// and check box.
				if (this.CurrentAutoScaleDimensions.Height == 96)
				{
					tbDatos.Location = new System.Drawing.Point(2, 20);
					tbDatos.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height);
					toolBar1.ImageList = ListaImg16;
					cmbEspecies.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
					cmbRazas.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
					dtpFNaci.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
					dtpFIden.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
					cbCebo.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
					cbSexo.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 8F, System.Drawing.FontStyle.Regular);
				}

				dbData = new BaseDatosWin(cfg.SqlServerName, "BDSGAG", cfg.SqlUserId, cfg.SqlPassword);

                managerDatos = this.BindingContext[dbData.TablaDatosAnimal.DefaultView];
                // Keeps lbRecordCount current when the user moves between rows or rows are added.
                managerDatos.PositionChanged += new EventHandler(managerDatos_PositionChanged);

                // RowChanging checks required fields when a row is committed, and TableNewRow
                // fills configured defaults into each new row.
                dbData.TablaDatosAnimal.RowChanging += new System.Data.DataRowChangeEventHandler(TablaDatosAnimal_RowChanging);
                dbData.TablaDatosAnimal.TableNewRow += new System.Data.DataTableNewRowEventHandler(TablaDatosAnimal_TableNewRow);  

                UpdateRecordCount();

				especiesRazas = new EspeciesRazas(pathApp + "\\Co_Especie.xml", pathApp + "\\Co_Razas.xml");
				BindControls();

				int serial = 0;
				// The result is not needed here; ConnectRF4000 shows its own errors and updates
				// the status.
				ConnectRF4000(ref serial);

				// The cursor is reset before the configuration check, which may open a modal
				// dialog.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

				FConfigu fConfigu = new FConfigu(cfg, especiesRazas, pathApp);
				string errorText = "";
				if (!fConfigu.ValidarCfg(ref errorText))
				{
					System.Windows.Forms.MessageBox.Show(errorText, "CONFIGURACIÓN NO VÁLIDA", 
						System.Windows.Forms.MessageBoxButtons.OK, 
						System.Windows.Forms.MessageBoxIcon.Exclamation, 
						System.Windows.Forms.MessageBoxDefaultButton.Button1);
					fConfigu.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "Load", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Exclamation, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
				// Without the database and its binding manager the window can't work, so it closes.
				if (managerDatos == null)
					this.Close();
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

        /// <summary>
        /// Called when the table creates a new row, which includes managerDatos.AddNew in
        /// DoRealTimeRecord. The configured defaults go in first, and the caller's own values
        /// overwrite them afterwards. Binding is resumed if it was suspended, so the bound controls
        /// show the new row.
        /// </summary>
        private void TablaDatosAnimal_TableNewRow(object sender, System.Data.DataTableNewRowEventArgs e)
        {
            cfg.FillDefault(e.Row);
            if (managerDatos.IsBindingSuspended)
                managerDatos.ResumeBinding();
        }

		/// <summary>
		/// When an added or modified row is committed, this throws if Tec, NumExplo, Tipo_Iden,
		/// Espe_ID or Raza is empty, with the row's ID as the first line of the message. The
		/// exception leaves through the call that committed the row. A DBNull in one of these
		/// columns fails the string cast and aborts the commit as well.
		/// </summary>
		private void TablaDatosAnimal_RowChanging(object sender, System.Data.DataRowChangeEventArgs e)
		{
			if (e.Row.RowState == System.Data.DataRowState.Added ||
				e.Row.RowState == System.Data.DataRowState.Modified)
			{
				if (e.Action == System.Data.DataRowAction.Commit)
				{
					if (((string)e.Row["Tec"]) == "")
					{
						throw new Exception((string)e.Row["ID"] + "\nEl campo \"Técnico\" está vacío");
					}
					if (((string)e.Row["NumExplo"]) == "")
					{
						throw new Exception((string)e.Row["ID"] + "\nEl campo \"Explotación\" está vacío");
					}
                    if (((string)e.Row["Tipo_Iden"]) == "")
                    {
                        throw new Exception((string)e.Row["ID"] + "\nEl campo \"Tipo Identificación\" está vacío");
                    }
                    if (((string)e.Row["Espe_ID"]) == "")
                    {
                        throw new Exception((string)e.Row["ID"] + "\nEl campo \"ID Especie\" está vacío");
                    }
                    if (((string)e.Row["Raza"]) == "")
                    {
                        throw new Exception((string)e.Row["ID"] + "\nEl campo \"Raza\" está vacío");
                    }
				}
			}
		}

        private void managerDatos_PositionChanged(object sender, EventArgs e)
        {
            UpdateRecordCount();
        }

		/// <summary>
		/// Closes the reader and exits the application. On an exception it shows the message and
		/// exits anyway.
		/// </summary>
		private void FPrin_Closed(object sender, System.EventArgs e)
		{
			try
			{
				lector.Connected = false;
				lector = null;
				System.Windows.Forms.Application.Exit();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
				System.Windows.Forms.Application.Exit();
			}
		}

		// RecordProgress
		public void DoError(string error)
		{
			// Reader errors appear as a plain message box.
			System.Windows.Forms.MessageBox.Show(error);
		}

		/// <summary>
		/// Closes whichever of the three download files are open, puts btnLeer back in its idle
		/// state and refreshes the connection status. btnLeer_Click also calls this after a failed
		/// connection, when the files may never have been opened. An incomplete download only sets
		/// the status text. A complete download with ImportarAuto set and file type "txt" (any
		/// case) imports the parsed file into the table and saves it.
		/// </summary>
		public void DoEnd(bool completed)
		{
			if (fichero != null)
			{
				fichero.Close();
			}
			if (registros != null)
			{
				registros.Close();
			}
			if (errores != null)
			{
				errores.Close();
			}

			// Tag "0" is the idle state that btnLeer_Click tests; "1" marks a running download.
			btnLeer.Tag = "0";
			btnLeer.Text = "Descargar  ";
			UpdateStatusCnx(lector.Connected);

			if (!completed)
			{
				txtStatus.Text = "Descarga no completada";
			}

			// Importación automática
			else if (cfg.ImportarAuto && cfg.TipoFichero.ToLower()=="txt")
			{
				try
				{
					txtStatus.Text = "Importando Ficheros TXT ...";
					this.Update();
					// lastDownloadedRecords is the _p.txt file written by DoNewRecord. Its header
					// names the table columns in the order the importer reads them.
					ImportExport.ImportFromTxt(lastDownloadedRecords, dbData.TablaDatosAnimal);
					txtStatus.Text = SaveDatos() ? "Fin Importación de Ficheros TXT" : "Error Importación de Ficheros TXT";
				}
				catch(System.Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message, 
						"Error importando", 
						System.Windows.Forms.MessageBoxButtons.OK, 
						System.Windows.Forms.MessageBoxIcon.Stop, 
						System.Windows.Forms.MessageBoxDefaultButton.Button1);
				}
                // The counter is refreshed whether the import succeeded or not.
                UpdateRecordCount();
			}
		}

		/// <summary>
		/// Called once for each downloaded record. The raw record always goes to fichero. Records
		/// that Info.SplitRecord accepts go to registros as one formatted line; the rest go to
		/// errores. On the last record a date and time line closes fichero, and the reader's
		/// records are cleared when cfg.BorrarRegistros is set.
		/// </summary>
		public void DoNewRecord(int index, string record, bool last)
		{
			fichero.WriteLine(index.ToString() + ";" + record);

			// dt starts at the current time before SplitRecord fills it; it is not written to any
			// file.
			int pais=0, recordIndex=0, bitAnimal=0, duplicados=0, especie=0, reservados=0;
			ulong fullCode=0, animal=0;
			DateTime dt = DateTime.Now;

			// Example of the formatted fields: animal 123 gives "000000000123", fullCode 255 gives
			// "00000000000000ff", pais 724 gives "0724" and especie 3 gives "03".
			if (Info.SplitRecord(record,
				ref fullCode, ref recordIndex, ref dt, ref animal, ref pais, ref bitAnimal, ref duplicados, ref especie, ref reservados))
			{
                // The output fields are: the animal as 12 digits, the full code as 16 hex digits,
                // the country as 4 digits, the species as 2 digits and the duplicate. All other
                // fields come from the configuration defaults, and the Cr column is written empty.
                registros.WriteLine(
                    "{0:000000000000};" + 
                    "{1:x16};" + 
                    "{2:0000};" +
                    "{3};" +
                    "{4};" +
                    "{5};" +
                    "{6:00};" +
                    "{7};" + 
                    "{8};" +
                    "{9};" +
                    "{10};" +
                    "{11};" +
                    "{12};" +
                    "{13};" +
                    "{14}",

                    animal,
					fullCode,
					pais,
                    cfg.IdExplotacion,
                    cfg.FechaNacimiento,
                    cfg.FechaIdentificacion,
					especie,
					cfg.C_especie_id,
					duplicados,
                    cfg.C_raza_id,
                    cfg.C_tipo_iden,
                    cfg.Tecnico,
                    "",
                    cfg.Sexo,
                    cfg.Cebo
                    );
			}
			else
			{
				errores.WriteLine(index.ToString() + ";" + record);
			}

			// After a failed split animal is still 0, so the status shows "index: 0".
			txtStatus.Text = index.ToString() + ": " + animal.ToString();
			// index must lie between 0 and the Maximum set by DoBegin (0 to 39 for 40 records), or
			// the assignment throws ArgumentOutOfRangeException.
			pbDescarga.Value = index;

			if (last)
			{
				// This trailer line fills the Fecha and Hora columns of fichero's header.
				fichero.WriteLine(DateTime.Now.ToShortDateString() + ";" +
								  DateTime.Now.ToLongTimeString());
				if (cfg.BorrarRegistros)
				{
					txtStatus.Text = "Borrando...";
					// The status set just above is replaced by "Fin descarga" right after,
					// whatever ResetRecordCount returns.
					lector.ResetRecordCount();
				}
				txtStatus.Text = "Fin descarga";
			}
		}

		/// <summary>
		/// Shows the reader's record count and sets the progress range to 0..counter-1, so 40
		/// records give a Maximum of 39. With no records the range is left unchanged.
		/// </summary>
		public void DoBegin(int counter)
		{
			lbTotal.Text = counter.ToString();

			if (counter > 0)
			{
				txtStatus.Text = "Descargando " + counter.ToString() + " registros...";
				pbDescarga.Value = 0;
				pbDescarga.Maximum = counter-1;
			}
			else
			{
				txtStatus.Text = "Sin registros...";
			}
		}

		/// <summary>
		/// Handles a live read. Any pending edit is committed first, then the record is split into
		/// its fields. An animal whose 12-digit ID is not in the view is added as a new row; one
		/// that is already there becomes the current row and the device beeps. Errors, including
		/// required-field checks raised during commit, appear as a message.
		/// </summary>
		public void DoRealTimeRecord(string record)
		{
			try
			{
                if (managerDatos.Position >= 0)
                    managerDatos.EndCurrentEdit();

				ulong fullCode=0, animal=0;
				int pais=0, bitAnimal=0, duplicados=0, especie=0, reservados=0;
				object [] keyTabla = {"",""};
				if (Info.SplitRealTimeRecord(record,
					ref fullCode, ref animal, ref pais, ref bitAnimal, ref duplicados, ref especie, ref reservados))
				{
					keyTabla[0] = animal.ToString("000000000000");
					// DataView.Find searches the view's sort key for the padded ID and returns -1
					// when it is missing.
					int position = dbData.TablaDatosAnimal.DefaultView.Find(keyTabla[0]);
					if (position == -1)
					{
                        // AddNew creates the row through the table, which raises TableNewRow, so
                        // the configured defaults are filled in before the fields below replace
                        // ID, code, country, species and duplicate.
                        managerDatos.AddNew();
						System.Data.DataRowView row = (System.Data.DataRowView)managerDatos.Current;
						row["ID"] = animal.ToString("000000000000");
						row["Iden_elec"] = fullCode.ToString("x16");
						row["Pais"] = pais.ToString("0000");
						row["espe"] = especie.ToString("00");
						row["dupli"] = duplicados;
                        // The commit adds the row to the table, and the row takes its place in the
                        // view's sort order.
                        managerDatos.EndCurrentEdit();
                        // Mono's bound controls miss the new row's computed ID until the list is refreshed.
                        ((System.Windows.Forms.CurrencyManager)managerDatos).Refresh();
					}
					else
					{
                        // Find returns an index in the same view the manager tracks, so assigning
                        // it shows the existing row.
                        managerDatos.Position = position;
						Beeper.Beep();
					}
                    UpdateRecordCount();
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Real-time record error", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Reports the abort request from btnLeer_Click; it is true from the second click until the
		/// next download starts.
		/// </summary>
		public bool IsAborting
		{
			get
			{
				return isAborting;
			}
		}

		/// <summary>
		/// Returns false when the save failed; the error has then been shown.
		/// </summary>
		private bool SaveDatos()
		{
			try
			{
                // Position is -1 when the view is empty, and there is then no edit to commit.
                if (managerDatos.Position >= 0)
                    managerDatos.EndCurrentEdit();
				// The save result comes straight from dbData.Update.
				return dbData.Update();
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Error", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
				return false;
			}
		}

		/// <summary>
		/// Deletes the current row and writes it to the database at once, while other edits wait
		/// for an explicit save.
		/// </summary>
		private void BorrarRegistroActual()
		{
			try
			{
                if (managerDatos.Position >= 0)
                {
                    System.Data.DataRow dr = ((System.Data.DataRowView)managerDatos.Current).Row;
                    dr.Delete();
                    dbData.Update();
                }
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Delete: " + ex.Message);
			}
		}

		/// <summary>
		/// Moves back one row and stops at the first. Changing Position commits the current edit,
		/// so a failed validation throws here; the message is shown and the edit is cancelled.
		/// </summary>
		private void Reg_Prev()
		{
			try
			{
                if (managerDatos.Position > 0)
                    managerDatos.Position--;
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Error", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);

                managerDatos.CancelCurrentEdit();
			}
		}

		/// <summary>
		/// Moves forward one row and stops at the last. A failed commit is handled as in Reg_Prev.
		/// </summary>
		private void Reg_Next()
		{
			try
			{
                if (managerDatos.Position < (managerDatos.Count-1))
                    managerDatos.Position++;
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Error", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);

                managerDatos.CancelCurrentEdit();
			}
		}

		/// <summary>
		/// Dispatches on the button's Tag, a string "0" to "7" set in InitializeComponent. The Tags
		/// follow the order of the buttons on the toolbar, not the button field names:
		/// toolBarButton6 has Tag "5" and toolBarButton5 has Tag "6". Every click ends by
		/// refreshing the record counter.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			switch (int.Parse((string)e.Button.Tag))
			{
					// Guardar
				case 0:
					// Only Yes saves; No closes the dialog without calling SaveDatos.
					if (System.Windows.Forms.MessageBox.Show("¿Está seguro de que desea guardar los cambios? Pulsar No para descartar todos los cambios.", 
                        "BDSGAG", 
						System.Windows.Forms.MessageBoxButtons.YesNo, 
						System.Windows.Forms.MessageBoxIcon.Asterisk, 
						System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						SaveDatos();
					}
					break;

					// Anterior
				case 1:
					Reg_Prev();
                    break;

					// Siguiente
				case 2:
					Reg_Next();
                    break;

					// Borrar
				case 3:
					if (System.Windows.Forms.MessageBox.Show("¿Está seguro de que desea BORRAR el registro seleccionado? Pulsar No para cancelar la operación.", 
						"BDSGAG", 
						System.Windows.Forms.MessageBoxButtons.YesNo, 
						System.Windows.Forms.MessageBoxIcon.Asterisk, 
						System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						BorrarRegistroActual();
					}
					break;

					// About
				case 4:
					About();
					break;

					// Configurar
				case 5:
					Configurar();
					break;
					
					// Conectar RF4000
				case 6:
					int serial=0;
					ConnectRF4000(ref serial);
					break;

					// Vaciar Base datos
				case 7:
					// Nothing is asked when the view is empty.
					if (this.managerDatos.Count > 0 &&
						System.Windows.Forms.MessageBox.Show("¿DESEA ELIMINAR TODOS LOS REGISTROS DE LA BASE DE DATOS?",
						"VACIAR BASE DE DATOS", 
						System.Windows.Forms.MessageBoxButtons.YesNo, 
						System.Windows.Forms.MessageBoxIcon.Question, 
						System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
                        // Rows are deleted from the highest table index down to 0, and the
                        // deletions are written with one Update.
                        managerDatos.Position = 0;
                        for (
                            int i = this.managerDatos.Count - 1;
                            i >= 0;
                            i--)
						{
							this.dbData.TablaDatosAnimal.Rows[i].Delete();
						}
						this.dbData.Update();
					}
					break;
			}

            UpdateRecordCount();
		}

		/// <summary>
		/// Uses btnLeer's Tag as a toggle. With "0" it starts a download: it connects, opens three
		/// files named after the reader serial (serial 1234 gives 1234.txt, 1234_p.txt and
		/// 1234_err.txt in pathApp), writes the headers, switches the button to Abort and hands the
		/// form to the reader as the progress sink. With "1" it only sets isAborting. A failed
		/// connection or an exception resets the button through DoEnd(false).
		/// </summary>
		private void btnLeer_Click(object sender, System.EventArgs e)
		{
			try
			{
				if ((string)btnLeer.Tag == "0")
				{
					pbDescarga.Value=0;
					lbTotal.Text = "0000";

					isAborting = false;
					
					txtStatus.Text = "Conectando...";
					txtStatus.Update();
					int serial = 0;
					if (ConnectRF4000(ref serial))
					{
						txtStatus.Text = "Conectado";

						// StreamWriter with a path overwrites an existing file, so a new download
						// from the same reader replaces its earlier files.
						fichero = new System.IO.StreamWriter(pathApp + "\\" + serial.ToString() + ".txt");
						lastDownloadedRecords = pathApp + "\\" + serial.ToString() + "_p.txt";
						registros = new System.IO.StreamWriter(lastDownloadedRecords);
						errores = new System.IO.StreamWriter(pathApp + "\\" + serial.ToString() + "_err.txt");
					
						fichero.WriteLine("Indice;Regs;Fecha;Hora");
                        // The column order here must match the format string in DoNewRecord.
                        registros.WriteLine("ID;Iden_elec;Pais;NumExplo;FNaci;FId;Espe;Espe_ID;Dupli;Raza;Tipo_Iden;Tec;Cr;Sexo;Cebo");
						
						btnLeer.Tag = "1";
						btnLeer.Text = "Abortar  ";
                        
						lector.StartGettingRecords(this);
					}
					else
					{
						DoEnd(false);
					}
				}
				else
				{
					isAborting = true;
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
				DoEnd(false);
			}
		}

		private void btnBorrar_Click(object sender, System.EventArgs e)
		{
			if (System.Windows.Forms.MessageBox.Show("¿DESEA BORRAR TODOS LOS REGISTROS DEL LECTOR?",
				"ATENCIÓN", 
				System.Windows.Forms.MessageBoxButtons.YesNo, 
				System.Windows.Forms.MessageBoxIcon.Exclamation, 
				System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
			{
				VaciarRF4000();
			}
		}

		/// <summary>
		/// Acts only on a reader that is already connected; it does not connect, so a disconnected
		/// reader leaves the status unchanged.
		/// </summary>
		private void VaciarRF4000()
		{
			try
			{
				if (lector.Connected)
				{
					if (lector.ResetRecordCount())
					{
						txtStatus.Text = "OK borrado de registros";
					}
					else
					{
						txtStatus.Text = "ERROR borrado de registros";
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"ERROR BORRAR REGISTROS", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Sends the computer's current time to the reader, only when it is already connected.
		/// </summary>
		private void ActualizarFechaHora()
		{
			try
			{
				if (lector.Connected)
				{
					if (lector.SetTime(DateTime.Now))
					{
						txtStatus.Text = "OK al actualizar FECHA-HORA";
					}
					else
					{
						txtStatus.Text = "ERROR al actualizar FECHA-HORA";
					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show("Error FECHA-HORA:" + ex.Message);
			}
		}

		private void btnFechHor_Click(object sender, System.EventArgs e)
		{
			ActualizarFechaHora();
		}

		private void About()
		{
			FAbout fAbout1 = new FAbout();
			fAbout1.ShowDialog();
			fAbout1 = null;
		}

		/// <summary>
		/// After the dialog closes, the breed list for the currently selected species is reloaded.
		/// </summary>
		private void Configurar()
		{
			FConfigu fConfigu1 = new FConfigu(cfg, especiesRazas, pathApp);

			fConfigu1.ShowDialog();

			this.especiesRazas.UpdateRazas((string)this.cmbEspecies.SelectedValue);
		}

		/// <summary>
		/// Exports in the format named by cfg.TipoFichero (case-insensitive); any other value does
		/// nothing. The button is disabled until the work ends so it can't be clicked again. Only a
		/// successful TXT export offers to empty the table, deleting rows from the highest index
		/// down and writing them with one Update.
		/// </summary>
		private void btnExportarRegistros_Click(object sender, System.EventArgs e)
		{
			btnExportarRegistros.Enabled = false;

			try
			{
				switch (cfg.TipoFichero.ToUpper())
				{
						// Fichero de texto
					case "TXT":
						try
						{
							this.txtStFich.Text = "Generando Ficheros TXT ...";
							if (ImportExport.Export2Txt(pathApp, this.dbData.TablaDatosAnimal) == true)
							{
								this.txtStFich.Text = "Fin Generación de Ficheros TXT";
								if (System.Windows.Forms.MessageBox.Show("EXPORTACIÓN CORRECTA. ¿DESEA ELIMINAR TODOS LOS REGISTROS DE LA BASE DE DATOS?",
									"VACIAR BASE DE DATOS", 
									System.Windows.Forms.MessageBoxButtons.YesNo, 
									System.Windows.Forms.MessageBoxIcon.Question, 
									System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
								{
									for (
										int i = this.managerDatos.Count - 1;
										i >= 0;
										i--)
									{
										this.dbData.TablaDatosAnimal.Rows[i].Delete();
									}
									this.dbData.Update();
								}
							}
						}
						catch(System.Exception ex)
						{
							this.txtStFich.Text = "Error Exportación de Ficheros TXT";
							System.Windows.Forms.MessageBox.Show(ex.Message, "Exportación", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
						}
						break;
						// Fichero XML
					case "XML":
						try
						{
							this.txtStFich.Text = "Generando Ficheros XML ...";
							ImportExport.Export2Xml(pathApp, this.dbData.TablaDatosAnimal);
							this.txtStFich.Text = "Fin Generación de Ficheros XML";
						}
						catch(System.Exception ex)
						{
							this.txtStFich.Text = "Error Exportación de Ficheros XML";
							System.Windows.Forms.MessageBox.Show(ex.Message, "Exportación", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
						}
						break;
				}

			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Exportar", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}

			btnExportarRegistros.Enabled = true;
		}

		/// <summary>
		/// Imports in the format named by cfg.TipoFichero. TXT lets the user pick a file relative
		/// to pathApp; XML imports from pathApp using cfg. Both save afterwards and report the
		/// result of SaveDatos. The button is disabled during the work, and the record counter is
		/// refreshed at the end.
		/// </summary>
		private void btnImportarRegistros_Click(object sender, System.EventArgs e)
		{
			this.btnImportarRegistros.Enabled = false;

			try
			{
				FOpenFile fOpenFile1;
				switch(cfg.TipoFichero.ToUpper())
				{
						// Fichero texto
					case "TXT":
						try
						{
							fOpenFile1 = new FOpenFile(pathApp);
							if (fOpenFile1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
							{
								this.Update();
								this.txtStFich.Text = "Importando Ficheros TXT ...";
								ImportExport.ImportFromTxt(pathApp + "\\" + fOpenFile1.FileName, this.dbData.TablaDatosAnimal);
								this.txtStFich.Text = SaveDatos() ? "Fin Importación de Ficheros TXT" : "Error Importación de Ficheros TXT";
							}
							fOpenFile1 = null;
						}
						catch(System.Exception ex)
						{
							this.txtStFich.Text = "Error Importación de Ficheros TXT";
							System.Windows.Forms.MessageBox.Show(ex.Message, "Importación", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
						}
						break;
						// Fichero XML
					case "XML":
						try
						{
							this.txtStFich.Text = "Importando Ficheros XML ...";
							ImportExport.ImportFromXml(pathApp, this.dbData.TablaDatosAnimal, cfg);
							this.txtStFich.Text = SaveDatos() ? "Fin Importación de Ficheros XML" : "Error Importación de Ficheros XML";
						}
						catch(System.Exception ex)
						{
							this.txtStFich.Text = "Error Importación de Ficheros XML";
							System.Windows.Forms.MessageBox.Show(ex.Message, "Importación", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);
						}
						break;
				}
			}
			catch(Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, 
					"Importar", 
					System.Windows.Forms.MessageBoxButtons.OK, 
					System.Windows.Forms.MessageBoxIcon.Stop, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);
			}

			this.btnImportarRegistros.Enabled = true;
            UpdateRecordCount();
		}

		/// <summary>
		/// Switching tabs commits a pending edit, so values typed on the identification page reach
		/// the table.
		/// </summary>
		private void tbDatos_SelectedIndexChanged(object sender, System.EventArgs e)
		{
            if (this.managerDatos.Position >= 0)
			{
                System.Data.DataRowView drv = ((System.Data.DataRowView)managerDatos.Current);
				if (drv.IsEdit)
				{
					managerDatos.EndCurrentEdit();
				}
			}
		}

		private void vScrollBarPrin_ValueChanged(object sender, System.EventArgs e)
		{
			// Both panels move up by the scrollbar Value in pixels and stay aligned with each
			// other.
			this.panel12.Top = -this.vScrollBarPrin.Value;
			this.panel14.Top = -this.vScrollBarPrin.Value;
		}

		private void textBox_GotFocus(object sender, System.EventArgs e)
		{
		}

		private void textBox_LostFocus(object sender, System.EventArgs e)
		{
		}

		private void textBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter moves focus to the next control instead of being inserted into the text.
			if (e.KeyChar == (char)System.Windows.Forms.Keys.Enter)
			{
				e.Handled = true;
				this.SelectNextControl((System.Windows.Forms.Control)sender, true, true, true, true);
			}
		}

		/// <summary>
		/// picDes is visible only while disconnected. The first click shows the port combo set to
		/// cfg.Port; the second click stores the selected port in cfg, hides the combo and saves
		/// the configuration.
		/// </summary>
		private void picDes_Click(object sender, System.EventArgs e)
		{
			if (!this.cbPuerto.Visible)
			{
				this.cbPuerto.SelectedItem = cfg.Port;
				this.cbPuerto.Visible = true;
			}
			else
			{
				cfg.Port = this.cbPuerto.SelectedItem.ToString();
				this.cbPuerto.Visible = false;
				cfg.Save();
			}
		}

		/// <summary>
		/// Reloads the breeds for the chosen species and assigns the new list to cmbRazas.
		/// </summary>
		private void cmbEspecies_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.especiesRazas.UpdateRazas((string)this.cmbEspecies.SelectedValue);
			this.cmbRazas.DataSource = this.especiesRazas.ArrayRazas;
		}

		/// <summary>
		/// Shared by the ID, Dupli, Especie and Explotación boxes: each is read-only while it has
		/// focus.
		/// </summary>
		private void txtI_ID_GotFocus(object sender, System.EventArgs e)
		{
			((System.Windows.Forms.TextBox)sender).ReadOnly = true;
		}

		/// <summary>
		/// The box becomes editable again once focus leaves it.
		/// </summary>
		private void txtI_ID_LostFocus(object sender, System.EventArgs e)
		{
			((System.Windows.Forms.TextBox)sender).ReadOnly = false;
		}

		private void FPrin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// With no database, as after a failed start, there is nothing to save.
			if (this.managerDatos == null)
				return;
			// A pending edit is committed first, so it counts among the changes checked below.
			if (this.managerDatos.Position >= 0)
			{
                System.Data.DataRowView drv = ((System.Data.DataRowView)managerDatos.Current);
				if (drv.IsEdit)
				{
					managerDatos.EndCurrentEdit();
				}
			}

			// Añadidos
			System.Data.DataTable addedTable = this.dbData.TablaDatosAnimal.GetChanges(System.Data.DataRowState.Added);
			// Eliminados
			System.Data.DataTable deletedTable = this.dbData.TablaDatosAnimal.GetChanges(System.Data.DataRowState.Deleted);
			// Modificados
			System.Data.DataTable modifiedTable = this.dbData.TablaDatosAnimal.GetChanges(System.Data.DataRowState.Modified);

			// GetChanges returns null when no row is in that state, so three nulls mean there is
			// nothing to save. Otherwise Cancel keeps the form open, No closes without saving, and
			// Yes saves.
			if (addedTable != null || deletedTable != null || modifiedTable != null)
			{
				System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show("¿DESEA GUARDAR LOS CAMBIOS REALIZADOS EN LA BASE DE DATOS?",
					"ATENCIÓN", 
					System.Windows.Forms.MessageBoxButtons.YesNoCancel, 
					System.Windows.Forms.MessageBoxIcon.Exclamation, 
					System.Windows.Forms.MessageBoxDefaultButton.Button1);

				if (res == System.Windows.Forms.DialogResult.Cancel)
				{
					e.Cancel = true;
				}
				else if (res == System.Windows.Forms.DialogResult.Yes)
				{
					// A save that fails keeps the form open, so the changes are not lost.
					e.Cancel = !SaveDatos();
				}
			}
		}
	}
}
