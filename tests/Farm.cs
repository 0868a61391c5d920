using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PELVOTO.Tests
{
    /// <summary>
    /// The program's folder with its data files and Configu.xml, a reader stand-in on a port of its
    /// own, and FPrin started there as Main starts it, on an empty BDSGAG.
    /// </summary>
    sealed class Farm : IDisposable
    {
        static readonly string Top = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public readonly string Folder = Harness.NewFolder();
        public readonly string Port = "/dev/ttyUSB-t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly AppConfig Config;
        public FPrin Form;
        Process reader;

        public Farm(bool valid = true)
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.xml"))
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            Config = new AppConfig(Path.Combine(Folder, "Configu.xml"));
            Config.Port = Port;
            Config.SqlServerName = Harness.Server;
            if (valid)
            {
                Config.NombreExplotacion = "La Dehesa";
                Config.IdExplotacion = "ES410910000001";
                Config.Tecnico = "Ana";
                Config.C_especie_id = "02";
                Config.C_raza_id = "10";
            }
            Config.Save();
            Harness.DropDatabase();
        }

        /// <summary>Puts these animals into BDSGAG before the start.</summary>
        public Farm WithAnimals(params string[] ids)
        {
            BaseDatosWin db = Harness.OpenDatabase();
            foreach (string id in ids)
                Harness.AddAnimal(db.TablaDatosAnimal, id, "Ana");
            db.Update();
            return this;
        }

        /// <summary>Starts the reader stand-in with these tag codes (and ddMMyyHHmmss stamps).</summary>
        public Farm WithReader(params string[] readings)
        {
            string file = Path.Combine(Folder, "readings.txt");
            File.WriteAllLines(file, readings);
            reader = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --link {1} --readings \"{2}\"",
                Path.Combine(Top, "stubs", "rf4000", "rf4000.py"), Port, file)) { UseShellExecute = false, RedirectStandardInput = true });
            Ui.WaitFor(() => File.Exists(Port));
            return this;
        }

        /// <summary>A live reading, as the reader sends it when a tag comes near.</summary>
        public void Read(string code)
        {
            reader.StandardInput.WriteLine(code);
            reader.StandardInput.Flush();
        }

        /// <summary>Starts FPrin in the folder and returns the messages that its start showed.</summary>
        public List<string> Start(params object[] answers)
        {
            Environment.CurrentDirectory = Folder;
            Form = new FPrin();
            return Ui.Run(() => Form.Show(), answers);
        }

        public AppConfig SavedConfig()
        {
            return new AppConfig(Path.Combine(Folder, "Configu.xml"));
        }

        /// <summary>Clicks the toolbar button at this place (0 to 7), as the user does.</summary>
        public List<string> Toolbar(int place, params object[] answers)
        {
            ToolBar bar = Ui.Field<ToolBar>(Form, "toolBar1");
            return Ui.Run(() => Ui.Call(Form, "toolBar1_ButtonClick", bar, new ToolBarButtonClickEventArgs(bar.Buttons[place])), answers);
        }

        /// <summary>Opens the tab that holds the button and clicks it.</summary>
        public List<string> Click(string button, params object[] answers)
        {
            Button b = Ui.Field<Button>(Form, button);
            Control page = b.Parent;
            while (!(page is TabPage))
                page = page.Parent;
            Ui.Field<TabControl>(Form, "tbDatos").SelectedTab = (TabPage)page;
            return Ui.Run(() => b.PerformClick(), answers);
        }

        public string Text(string control)
        {
            return Ui.Field<Control>(Form, control).Text;
        }

        public void Dispose()
        {
            // A window that closed itself has already let the reader go.
            if (Form != null && !Form.IsDisposed)
            {
                RF4000 lector = Ui.Field<RF4000>(Form, "lector");
                lector.Connected = false;
                Form.Hide();
                Form.Dispose();
            }
            if (reader != null && !reader.HasExited)
            {
                reader.Kill();
                reader.WaitForExit();
            }
            File.Delete(Port);
        }
    }

    /// <summary>Drives the forms: answers the modal windows that an action opens, waits, reaches inside.</summary>
    static class Ui
    {
        /// <summary>
        /// Runs the action while a timer on this thread answers each modal window it opens, in turn,
        /// with the next answer: a DialogResult for a message box, or an Action for a dialog. It
        /// returns the text of each message box, and the type name of each dialog.
        /// </summary>
        public static List<string> Run(Action action, params object[] answers)
        {
            List<string> seen = new List<string>();
            Queue<object> queue = new Queue<object>(answers);
            HashSet<Form> handled = new HashSet<Form>();
            Exception failure = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (!f.Modal || !f.Visible || handled.Contains(f))
                        continue;
                    handled.Add(f);
                    FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    seen.Add(text != null ? (string)text.GetValue(f) : f.GetType().Name);
                    object answer = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
                    // A dialog is worked after the tick, so that this timer answers what it opens.
                    Action<Form> work = answer as Action<Form>;
                    if (work != null)
                        f.BeginInvoke((Action)(() =>
                        {
                            try { work(f); }
                            catch (Exception e) { failure = e; f.Close(); }
                        }));
                    else
                        f.DialogResult = (DialogResult)answer;
                    break;
                }
            };
            timer.Start();
            try
            {
                action();
                Application.DoEvents();
            }
            finally
            {
                timer.Dispose();
            }
            if (failure != null)
                throw failure;
            return seen;
        }

        /// <summary>Lets the form work (and answers as Run does) until the condition holds.</summary>
        public static List<string> WaitFor(Func<bool> condition, params object[] answers)
        {
            return Run(() =>
            {
                DateTime end = DateTime.Now.AddSeconds(15);
                while (!condition() && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Xunit.Assert.True(condition(), "waited 15 s in vain");
            }, answers);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string method, params object[] args)
        {
            try
            {
                return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
