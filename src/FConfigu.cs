/*
 * Edits an AppConfig through a small form. The constructor copies the config values into the
 * controls, binds the three combo boxes to lists from TiposIdentificacion and EspeciesRazas, and
 * creates an Explotacion checker only when FormatExplotacion is set. The GUARDAR button runs
 * ValidarCfg, writes the control values back into the same AppConfig, calls Save and closes the
 * form. Picking a species reloads the race list, and each text box is trimmed when it validates.
 */
namespace PELVOTO
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class FConfigu : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label38;
		private System.Windows.Forms.Label label40;
		private System.Windows.Forms.Label label41;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.TextBox txtIDEx;
		private System.Windows.Forms.TextBox txtEx;
		private System.Windows.Forms.VScrollBar vScrollBarConfi;
		private System.Windows.Forms.MainMenu mainMenu1;

		AppConfig cfg;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.Panel panel8;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Button btnGuardar;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtTec;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbEspecies;
		private System.Windows.Forms.ComboBox cmbCias;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbRazas;
		private System.Windows.Forms.CheckBox chCebo;
		
		Explotacion explotacion;
		EspeciesRazas especiesRazas;
		TiposIdentificacion tipos;
		private System.Windows.Forms.RadioButton rbHembra;
		private System.Windows.Forms.RadioButton rbMacho;
		private System.Windows.Forms.DateTimePicker dtFechaID;
		private System.Windows.Forms.DateTimePicker dtFechaNaci;
		
		public FConfigu(AppConfig cfg, EspeciesRazas especies, String appPath)
		{
			InitializeComponent();
            
            this.cfg = cfg;
            // especiesRazas must be assigned before the combos are bound, because binding
            // cmbEspecies can raise its SelectedIndexChanged handler, which uses this field.
            this.especiesRazas = especies;
            
			this.txtEx.Text     = cfg.NombreExplotacion;
			this.txtIDEx.Text   = cfg.IdExplotacion;
            
            // A null or unparsable stored date throws inside DateTime.Parse and falls back to
            // today, so the picker always gets a value.
            try { dtFechaNaci.Value = DateTime.Parse(cfg.FechaNacimiento); }
            catch (Exception) { dtFechaNaci.Value = DateTime.Today; }
            
            try { dtFechaID.Value = DateTime.Parse(cfg.FechaIdentificacion); }
            catch (Exception) { dtFechaID.Value = DateTime.Today; }
                        
			this.txtTec.Text = cfg.Tecnico;
			
			// Any Sexo other than "01" leaves rbHembra checked, which is its default from
			// InitializeComponent.
			this.rbMacho.Checked = (cfg.Sexo == "01");
			
			this.chCebo.Checked = cfg.Cebo == "1";
			
			tipos = new TiposIdentificacion(appPath + "\\Co_Tipo_Cias.xml");
			
			cmbCias.ValueMember = "Id";
			cmbCias.DisplayMember = "Nombre";
			this.cmbCias.DataSource = tipos.ArrayTipos;
			cmbCias.SelectedValue = cfg.C_tipo_iden;
			
			cmbEspecies.ValueMember = "Id";
			cmbEspecies.DisplayMember = "Nombre";
			this.cmbEspecies.DataSource = especiesRazas.ArrayEspecies;
			cmbEspecies.SelectedValue = cfg.C_especie_id;
			
			cmbRazas.ValueMember = "Id";
			cmbRazas.DisplayMember = "Nombre";
			this.cmbRazas.DataSource = especiesRazas.ArrayRazas;
			cmbRazas.SelectedValue = cfg.C_raza_id;
			
			// The checker is only created when FormatExplotacion is true, and ValidarCfg only
			// calls it under that same condition.
			if (cfg.FormatExplotacion) {
				explotacion = new Explotacion(appPath + "\\municipiosAndalucia.xml");
			}
		}
		
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			explotacion = null;
		}


		private void InitializeComponent()
		{
			this.panel5 = new System.Windows.Forms.Panel();
			this.dtFechaID = new System.Windows.Forms.DateTimePicker();
			this.dtFechaNaci = new System.Windows.Forms.DateTimePicker();
			this.rbHembra = new System.Windows.Forms.RadioButton();
			this.rbMacho = new System.Windows.Forms.RadioButton();
			this.cmbRazas = new System.Windows.Forms.ComboBox();
			this.cmbCias = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cmbEspecies = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.txtTec = new System.Windows.Forms.TextBox();
			this.btnGuardar = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.label29 = new System.Windows.Forms.Label();
			this.panel8 = new System.Windows.Forms.Panel();
			this.label38 = new System.Windows.Forms.Label();
			this.label40 = new System.Windows.Forms.Label();
			this.label41 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label42 = new System.Windows.Forms.Label();
			this.txtIDEx = new System.Windows.Forms.TextBox();
			this.txtEx = new System.Windows.Forms.TextBox();
			this.chCebo = new System.Windows.Forms.CheckBox();
			this.vScrollBarConfi = new System.Windows.Forms.VScrollBar();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.panel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.Lime;
			this.panel5.Controls.Add(this.dtFechaID);
			this.panel5.Controls.Add(this.dtFechaNaci);
			this.panel5.Controls.Add(this.rbHembra);
			this.panel5.Controls.Add(this.rbMacho);
			this.panel5.Controls.Add(this.cmbRazas);
			this.panel5.Controls.Add(this.cmbCias);
			this.panel5.Controls.Add(this.label4);
			this.panel5.Controls.Add(this.cmbEspecies);
			this.panel5.Controls.Add(this.label3);
			this.panel5.Controls.Add(this.label1);
			this.panel5.Controls.Add(this.txtTec);
			this.panel5.Controls.Add(this.btnGuardar);
			this.panel5.Controls.Add(this.panel2);
			this.panel5.Controls.Add(this.label29);
			this.panel5.Controls.Add(this.panel8);
			this.panel5.Controls.Add(this.label38);
			this.panel5.Controls.Add(this.label40);
			this.panel5.Controls.Add(this.label41);
			this.panel5.Controls.Add(this.label2);
			this.panel5.Controls.Add(this.label42);
			this.panel5.Controls.Add(this.txtIDEx);
			this.panel5.Controls.Add(this.txtEx);
			this.panel5.Controls.Add(this.chCebo);
			this.panel5.Location = new System.Drawing.Point(0, 0);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(240, 296);
			// 
			// dtFechaID
			// 
			this.dtFechaID.CustomFormat = "yyyy-MM-dd";
			this.dtFechaID.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtFechaID.Location = new System.Drawing.Point(91, 100);
			this.dtFechaID.Name = "dtFechaID";
			this.dtFechaID.Size = new System.Drawing.Size(133, 22);
			this.dtFechaID.TabIndex = 4;
			// 
			// dtFechaNaci
			// 
			this.dtFechaNaci.CustomFormat = "yyyy-MM-dd";
			this.dtFechaNaci.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtFechaNaci.Location = new System.Drawing.Point(91, 75);
			this.dtFechaNaci.Name = "dtFechaNaci";
			this.dtFechaNaci.Size = new System.Drawing.Size(133, 22);
			this.dtFechaNaci.TabIndex = 3;
			// 
			// rbHembra
			// 
			this.rbHembra.Checked = true;
			this.rbHembra.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.rbHembra.Location = new System.Drawing.Point(6, 240);
			this.rbHembra.Name = "rbHembra";
			this.rbHembra.Size = new System.Drawing.Size(73, 20);
			this.rbHembra.TabIndex = 10;
			this.rbHembra.Text = "Hembra";
			// 
			// rbMacho
			// 
			this.rbMacho.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.rbMacho.Location = new System.Drawing.Point(6, 222);
			this.rbMacho.Name = "rbMacho";
			this.rbMacho.Size = new System.Drawing.Size(71, 20);
			this.rbMacho.TabIndex = 9;
			this.rbMacho.TabStop = false;
			this.rbMacho.Text = "Macho";
			// 
			// cmbRazas
			// 
			this.cmbRazas.Location = new System.Drawing.Point(91, 150);
			this.cmbRazas.Name = "cmbRazas";
			this.cmbRazas.Size = new System.Drawing.Size(133, 22);
			this.cmbRazas.TabIndex = 6;
			// 
			// cmbCias
			// 
			this.cmbCias.Location = new System.Drawing.Point(91, 175);
			this.cmbCias.Name = "cmbCias";
			this.cmbCias.Size = new System.Drawing.Size(133, 22);
			this.cmbCias.TabIndex = 7;
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label4.Location = new System.Drawing.Point(4, 179);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(85, 25);
			this.label4.Text = "Tipo_Cias:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// cmbEspecies
			// 
			this.cmbEspecies.Location = new System.Drawing.Point(91, 125);
			this.cmbEspecies.Name = "cmbEspecies";
			this.cmbEspecies.Size = new System.Drawing.Size(133, 22);
			this.cmbEspecies.TabIndex = 5;
			this.cmbEspecies.SelectedIndexChanged += new System.EventHandler(this.cmbEspe_SelectedIndexChanged);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label3.Location = new System.Drawing.Point(4, 129);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(85, 25);
			this.label3.Text = "Especie:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label1.Location = new System.Drawing.Point(4, 204);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 25);
			this.label1.Text = "Técnico:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// txtTec
			// 
			this.txtTec.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtTec.Location = new System.Drawing.Point(91, 200);
			this.txtTec.Name = "txtTec";
			this.txtTec.Size = new System.Drawing.Size(133, 20);
			this.txtTec.TabIndex = 8;
			this.txtTec.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			this.txtTec.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.txtTec.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.txtTec.Validating += new System.ComponentModel.CancelEventHandler(this.txtEx_Validating);
			// 
			// btnGuardar
			// 
			this.btnGuardar.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
			this.btnGuardar.Location = new System.Drawing.Point(141, 232);
			this.btnGuardar.Name = "btnGuardar";
			this.btnGuardar.Size = new System.Drawing.Size(83, 28);
			this.btnGuardar.TabIndex = 12;
			this.btnGuardar.Text = "GUARDAR";
			this.btnGuardar.Click += new System.EventHandler(this.btnGuardar_Click);
			// 
			// panel2
			// 
			this.panel2.BackColor = System.Drawing.Color.White;
			this.panel2.Location = new System.Drawing.Point(1, 22);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(239, 4);
			// 
			// label29
			// 
			this.label29.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold);
			this.label29.Location = new System.Drawing.Point(20, 1);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(200, 18);
			this.label29.Text = "C O N F I G U R A C I Ó N";
			this.label29.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// panel8
			// 
			this.panel8.BackColor = System.Drawing.Color.LimeGreen;
			this.panel8.Location = new System.Drawing.Point(0, -2);
			this.panel8.Name = "panel8";
			this.panel8.Size = new System.Drawing.Size(240, 21);
			// 
			// label38
			// 
			this.label38.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label38.Location = new System.Drawing.Point(4, 154);
			this.label38.Name = "label38";
			this.label38.Size = new System.Drawing.Size(85, 25);
			this.label38.Text = "Raza:";
			this.label38.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label40
			// 
			this.label40.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label40.Location = new System.Drawing.Point(4, 104);
			this.label40.Name = "label40";
			this.label40.Size = new System.Drawing.Size(85, 25);
			this.label40.Text = "Fecha ID:";
			this.label40.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label41
			// 
			this.label41.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label41.Location = new System.Drawing.Point(4, 79);
			this.label41.Name = "label41";
			this.label41.Size = new System.Drawing.Size(85, 25);
			this.label41.Text = "Fecha Naci.:";
			this.label41.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label2.Location = new System.Drawing.Point(4, 54);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 25);
			this.label2.Text = "Num. Explo:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label42
			// 
			this.label42.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.label42.Location = new System.Drawing.Point(4, 29);
			this.label42.Name = "label42";
			this.label42.Size = new System.Drawing.Size(85, 25);
			this.label42.Text = "Explotación:";
			this.label42.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// txtIDEx
			// 
			this.txtIDEx.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtIDEx.Location = new System.Drawing.Point(91, 52);
			this.txtIDEx.Name = "txtIDEx";
			this.txtIDEx.Size = new System.Drawing.Size(133, 20);
			this.txtIDEx.TabIndex = 2;
			this.txtIDEx.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			this.txtIDEx.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.txtIDEx.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.txtIDEx.Validating += new System.ComponentModel.CancelEventHandler(this.txtEx_Validating);
			// 
			// txtEx
			// 
			this.txtEx.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
			this.txtEx.Location = new System.Drawing.Point(91, 29);
			this.txtEx.Name = "txtEx";
			this.txtEx.Size = new System.Drawing.Size(133, 20);
			this.txtEx.TabIndex = 1;
			this.txtEx.LostFocus += new System.EventHandler(this.textBox_LostFocus);
			this.txtEx.GotFocus += new System.EventHandler(this.textBox_GotFocus);
			this.txtEx.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_KeyPress);
			this.txtEx.Validating += new System.ComponentModel.CancelEventHandler(this.txtEx_Validating);
			// 
			// chCebo
			// 
			this.chCebo.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.chCebo.Location = new System.Drawing.Point(80, 240);
			this.chCebo.Name = "chCebo";
			this.chCebo.Size = new System.Drawing.Size(64, 19);
			this.chCebo.TabIndex = 11;
			this.chCebo.Text = "Cebo";
			this.chCebo.Visible = false;
			// 
			// vScrollBarConfi
			// 
			this.vScrollBarConfi.Location = new System.Drawing.Point(228, 28);
			this.vScrollBarConfi.Maximum = 93;
			this.vScrollBarConfi.Name = "vScrollBarConfi";
			this.vScrollBarConfi.Size = new System.Drawing.Size(11, 94);
			this.vScrollBarConfi.SmallChange = 10;
			this.vScrollBarConfi.TabIndex = 0;
			this.vScrollBarConfi.Visible = false;
			this.vScrollBarConfi.ValueChanged += new System.EventHandler(this.vScrollBarConfi_ValueChanged);
			// 
			// FConfigu
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 298);
			this.Controls.Add(this.vScrollBarConfi);
			this.Controls.Add(this.panel5);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.Name = "FConfigu";
			this.Text = "SG4000";
			this.Closed += new System.EventHandler(this.FConfigu_Closed);
			this.Load += new System.EventHandler(this.FConfigu_Load);
			this.panel5.ResumeLayout(false);
			this.ResumeLayout(false);

		}




		
		private void FConfigu_Load(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Nothing is written to cfg unless every check passes. Dates are stored as yyyy-MM-dd
		/// text, the same form the constructor parses back.
		/// </summary>
		private void btnGuardar_Click(object sender, System.EventArgs e)
		{
			String error = "";
			
			if (!ValidarCfg(ref error)) {
				MessageBox.Show(error, "ATENCIÓN", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				return ;
			}
			
			cfg.NombreExplotacion   = this.txtEx.Text;
			cfg.IdExplotacion       = this.txtIDEx.Text;
            cfg.FechaNacimiento     = dtFechaNaci.Value.ToString ("yyyy-MM-dd");
            cfg.FechaIdentificacion = dtFechaID.Value.ToString   ("yyyy-MM-dd");
			cfg.Sexo                = (this.rbMacho.Checked) ? "01" : "02";
			cfg.Tecnico             = this.txtTec.Text;
			cfg.Cebo                = this.chCebo.Checked ? "1" : "0";
			// These casts expect each bound item's Id to be a String.
			cfg.C_especie_id        = (String) this.cmbEspecies.SelectedValue;
			cfg.C_raza_id           = (String) this.cmbRazas.SelectedValue;
			cfg.C_tipo_iden         = (String) this.cmbCias.SelectedValue;
            
            cfg.Save();
            
            this.Close();
		}
		
		/// <summary>
		/// Runs the checks in form order and stops at the first failure, putting its message in
		/// error. On success it returns true and leaves error unchanged.
		/// </summary>
		public bool ValidarCfg(ref String error) {
			if ((txtIDEx.Text == "") ||
			    ((cfg.FormatExplotacion) && !explotacion.Validate(txtIDEx.Text))
			   ) {
				error = "\"NUM. EXPLO.\" NO VÁLIDO";
				return false;
			}
			
			if (txtTec.Text == "") {
				error = "\"TÉCNICO\" NO VÁLIDO";
				return false;
			}
			
			if (cmbEspecies.SelectedIndex == -1) {
				error = "\"ESPECIE\" NO VÁLIDA";
				return false;
			}
			
			if (cmbRazas.SelectedIndex == -1) {
				error = "\"RAZA\" NO VÁLIDA";
				return false;
			}
			
			if (cmbCias.SelectedIndex == -1) {
				error = "\"TIPO IDEN.\" NO VÁLIDO";
				return false;
			}
			
			return true;
		}
		
		private void textBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter moves to the next control instead of being typed into the box.
			if (e.KeyChar == (char)Keys.Enter) {
				e.Handled = true;
				// The sender is passed as the starting point, so focus goes to the next tab stop
				// after the box where Enter was pressed.
				this.SelectNextControl((Control)sender, true, true, true, true);
			}
		}
		

		private void textBox_GotFocus(object sender, System.EventArgs e)
		{
		}
		///<summary>evento Al salirse del textbox</summary>
		private void textBox_LostFocus(object sender, System.EventArgs e)
		{
		}
		
		private void vScrollBarConfi_ValueChanged(object sender, System.EventArgs e)
		{
			// The scroll value moves the whole panel up: for example, a value of 40 puts panel5 at
			// Top -40, up to the Maximum of 93.
			this.panel5.Top = -vScrollBarConfi.Value;
		}
		
		private void FConfigu_Closed(object sender, System.EventArgs e)
		{
			
		}
		
		private void cmbEspe_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The race list is rebuilt for the new species and rebound, so any earlier race
			// selection may no longer apply.
			especiesRazas.UpdateRazas((String) cmbEspecies.SelectedValue);
			this.cmbRazas.DataSource = especiesRazas.ArrayRazas;
		}
		
		/// <summary>
		/// All three text boxes share this handler, so values saved from them carry no leading or
		/// trailing spaces.
		/// </summary>
		private void txtEx_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			var s = (TextBox) sender;
			s.Text = s.Text.Trim();
		}
	}
}
