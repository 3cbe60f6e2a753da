using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DALLALIN.RMS.Tests
{
    /// <summary>
    /// Runs one of the programs as its own Program.Main starts it, in an AppDomain whose base
    /// folder and config are the program's folder of a stand-in install, and reaches into its
    /// main form on the UI thread. Run as an exe ("exit DIR FOLDER EXE"), it starts the program
    /// the same way and then clicks the tray menu's 退出, which ends the whole process.
    /// </summary>
    public class FormHost : MarshalByRefObject, IDisposable
    {
        private const BindingFlags AnyMember = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        private AppDomain _domain;
        private FormHost _remote;
        private Form _form;
        private Thread _uiThread;

        public static FormHost Start(string install, string folder, string exe)
        {
            var host = new FormHost { _domain = CreateDomain(install, folder, exe) };
            host._remote = (FormHost)host._domain.CreateInstanceFromAndUnwrap(typeof(FormHost).Assembly.Location, typeof(FormHost).FullName);
            host._remote.Run(Path.Combine(install, folder, exe));
            return host;
        }

        /// <summary>A domain whose base folder and config are those of the program's folder of the install.</summary>
        public static AppDomain CreateDomain(string install, string folder, string exe)
        {
            string dir = Path.Combine(install, folder);
            var setup = new AppDomainSetup
            {
                ApplicationBase = dir + Path.DirectorySeparatorChar,
                ConfigurationFile = Path.Combine(dir, exe + ".config")
            };
            return AppDomain.CreateDomain(folder, null, setup);
        }

        /// <summary>
        /// "exit DIR FOLDER EXE": starts the program and clicks the tray menu's 退出.
        /// "message DIR FOLDER EXE": starts the program and prints the first message box it shows.
        /// Returns 3 when the program did not end the process.
        /// </summary>
        public static int Main(string[] args)
        {
            using (var host = Start(args[1], args[2], args[3]))
            {
                if (args[0] == "exit")
                {
                    host.Call("tsmiExit_Click", null, EventArgs.Empty);
                }
                else
                {
                    // Read before closing: closing it lets the program go on and end the process.
                    Console.WriteLine(host.TakeMessageBox(30, false));
                    host.TakeMessageBox(5);
                }
                Thread.Sleep(10000);
            }
            return 3;
        }

        public void Run(string exePath)
        {
            Assembly program = Assembly.LoadFrom(exePath);
            _uiThread = new Thread(() => program.EntryPoint.Invoke(null, null));
            _uiThread.SetApartmentState(ApartmentState.STA);
            _uiThread.IsBackground = true;
            _uiThread.Start();
            if (!Wait(() => (_form = Application.OpenForms.Cast<Form>().FirstOrDefault()) != null && _form.IsHandleCreated, 30))
            {
                throw new TimeoutException("the main form did not open");
            }
        }

        /// <summary>Polls the condition for up to the given seconds.</summary>
        public static bool Wait(Func<bool> condition, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                try
                {
                    if (condition())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                Thread.Sleep(200);
            }
            return false;
        }

        private object OnUi(Func<object> action)
        {
            if (_remote != null)
            {
                throw new InvalidOperationException();
            }
            return _form.Invoke(action);
        }

        private static object Member(object target, string name)
        {
            foreach (string part in name.Split('.'))
            {
                Type type = target.GetType();
                FieldInfo field = null;
                PropertyInfo property = null;
                for (; type != null && field == null && property == null; type = type.BaseType)
                {
                    field = type.GetField(part, AnyMember);
                    property = field == null ? type.GetProperty(part, AnyMember) : null;
                }
                target = field != null ? field.GetValue(target) : property.GetValue(target, null);
            }
            return target;
        }

        private Form FindForm(string typeName)
        {
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName);
        }

        /// <summary>Reads a member path of the main form, e.g. "lblError.Text", as a string.</summary>
        public string Get(string member)
        {
            return Get(null, member);
        }

        /// <summary>Reads a member path of an open form (the main form when formType is null).</summary>
        public string Get(string formType, string member)
        {
            return _remote != null ? _remote.Get(formType, member) : Convert.ToString(OnUi(() => Member(formType == null ? _form : FindForm(formType), member)));
        }

        /// <summary>Sets a member path of an open form (the main form when formType is null).</summary>
        public void Set(string formType, string member, object value)
        {
            if (_remote != null)
            {
                _remote.Set(formType, member, value);
                return;
            }
            OnUi(() =>
            {
                object target = formType == null ? _form : FindForm(formType);
                int dot = member.LastIndexOf('.');
                if (dot > 0)
                {
                    target = Member(target, member.Substring(0, dot));
                }
                string name = member.Substring(dot + 1);
                PropertyInfo property = target.GetType().GetProperty(name);
                if (property != null)
                {
                    property.SetValue(target, value, null);
                }
                else
                {
                    target.GetType().GetField(name, AnyMember).SetValue(target, value);
                }
                return null;
            });
        }

        /// <summary>Sets a member path of the main form on the UI thread; returns at once (for modal dialogs).</summary>
        public void PostSet(string member, object value)
        {
            if (_remote != null)
            {
                _remote.PostSet(member, value);
                return;
            }
            _form.BeginInvoke(new Action(() => Set(null, member, value)));
        }

        /// <summary>Column of the main form's grid, one string a row.</summary>
        public string[] Column(string grid, string column)
        {
            return _remote != null ? _remote.Column(grid, column) : (string[])OnUi(() =>
                ((DataGridView)Member(_form, grid)).Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray());
        }

        /// <summary>Calls a method of the main form on the UI thread; returns at once (for modal dialogs).</summary>
        public void Post(string method, params object[] args)
        {
            if (_remote != null)
            {
                _remote.Post(method, args);
                return;
            }
            _form.BeginInvoke(new Action(() => _form.GetType().GetMethod(method, AnyMember).Invoke(_form, args)));
        }

        /// <summary>Calls a method of the main form on the UI thread and waits for it.</summary>
        public void Call(string method, params object[] args)
        {
            if (_remote != null)
            {
                _remote.Call(method, args);
                return;
            }
            OnUi(() => _form.GetType().GetMethod(method, AnyMember).Invoke(_form, args));
        }

        /// <summary>
        /// Clicks a cell of the main form's grid as the grid's CellContentClick does; returns at
        /// once, since the click may open a modal dialog.
        /// </summary>
        public void ClickCell(string grid, string handler, string column, int row)
        {
            if (_remote != null)
            {
                _remote.ClickCell(grid, handler, column, row);
                return;
            }
            _form.BeginInvoke(new Action(() =>
            {
                var view = (DataGridView)Member(_form, grid);
                _form.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(_form, new object[] { view, new DataGridViewCellEventArgs(view.Columns[column].Index, row) });
            }));
        }

        /// <summary>
        /// Chooses an item of a combo-box cell of the main form's grid: makes the cell current,
        /// shows an editing combo box through the grid's EditingControlShowing event and selects
        /// the item in it. (Mono's own combo editing resets the current cell and cannot parse
        /// the cell's value, so the editing control is raised here as the grid raises it.)
        /// </summary>
        public void SelectCombo(string grid, string column, int row, int index)
        {
            if (_remote != null)
            {
                _remote.SelectCombo(grid, column, row, index);
                return;
            }
            OnUi(() =>
            {
                var view = (DataGridView)Member(_form, grid);
                // Mono's grid rebinds when its editing control is first added and loses the
                // current cell, so it is set twice.
                view.CurrentCell = view[column, row];
                view.CurrentCell = view[column, row];
                var combo = new ComboBox();
                combo.Items.AddRange(new object[] { "0", "1" });
                typeof(DataGridView).GetMethod("OnEditingControlShowing", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(view, new object[] { new DataGridViewEditingControlShowingEventArgs(combo, view.CurrentCell.Style) });
                combo.SelectedIndex = index;
                return null;
            });
        }

        /// <summary>Clicks a button of an open form; returns at once.</summary>
        public void ClickButton(string formType, string button)
        {
            if (_remote != null)
            {
                _remote.ClickButton(formType, button);
                return;
            }
            _form.BeginInvoke(new Action(() => ((Button)Member(FindForm(formType), button)).PerformClick()));
        }

        /// <summary>Names of the open forms.</summary>
        public string[] Forms()
        {
            return _remote != null ? _remote.Forms() : (string[])OnUi(() => Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name).ToArray());
        }

        /// <summary>Waits for a message box, closes it and returns its text (null when none came).</summary>
        public string TakeMessageBox(int seconds, bool close = true)
        {
            if (_remote != null)
            {
                return _remote.TakeMessageBox(seconds, close);
            }
            string text = null;
            Wait(() => (text = (string)OnUi(() =>
            {
                Form box = FindForm("MessageBoxForm");
                if (box == null)
                {
                    return null;
                }
                if (close)
                {
                    box.Close();
                }
                return Member(box, "msgbox_text");
            })) != null, seconds);
            return text;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Ends the program's message loop, so that unloading its domain does not abort the UI
        /// thread (the program would show that abort in a message box and never return).
        /// </summary>
        public void Stop()
        {
            try
            {
                _form.BeginInvoke(new Action(Application.ExitThread));
                _uiThread.Join(3000);
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            if (_domain != null)
            {
                _remote.Stop();
                AppDomain domain = _domain;
                var unload = new Thread(() =>
                {
                    try
                    {
                        AppDomain.Unload(domain);
                    }
                    catch (Exception)
                    {
                    }
                });
                unload.IsBackground = true;
                unload.Start();
                unload.Join(15000);
                _domain = null;
            }
        }
    }
}
