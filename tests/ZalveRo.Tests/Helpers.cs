using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalveRo.ToolStripExtraModel;

// The device tests share /dev/ttyACM0 and the settings file: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalveRo.Tests
{
    static class Helpers
    {
        public static readonly string Root = FindRoot();
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "ZalveRo.Tests." + Process.GetCurrentProcess().Id);

        // A control on the one thread that runs every window: Mono's Windows Forms
        // synchronization context posts to the thread that made the first control.
        static Control ui;

        static Helpers()
        {
            // The settings go to a folder of the tests' own, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);

            ManualResetEvent ready = new ManualResetEvent(false);
            Control control = null;
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = control;
        }

        /// <summary>Runs on the windows' thread and returns its result.</summary>
        public static T Ui<T>(Func<T> function)
        {
            return (T)ui.Invoke(function);
        }

        public static void Post(Action action)
        {
            ui.BeginInvoke(action);
        }

        /// <summary>The settings file, where IniFile keeps it for an environment.</summary>
        public static string SettingsPath(string configHome, string environment)
        {
            return configHome + @"\ZalveRo\ZalveRo\" + environment + @"\ZalveRo.xml";
        }

        public static string SettingsPath()
        {
            return SettingsPath(ConfigHome, "default");
        }

        public static void Wait(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public static string TempFile(byte[] bytes)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public static byte[] Firmware(int length)
        {
            byte[] bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return bytes;
        }

        public static object Field(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }
            return null;
        }

        static string FindRoot()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(Helpers).Assembly.CodeBase).LocalPath);
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return folder;
        }
    }

    /// <summary>The device stand-in, stubs/device.py, playing one board on /dev/ttyACM0.</summary>
    sealed class Board : IDisposable
    {
        public const string PORT = "/dev/ttyACM0";
        public const string VERSION = "2.3.4";
        public const string SERIAL = "SN-42";
        public readonly string FlashPath;
        readonly Process process;
        readonly List<string> lines = new List<string>();

        public Board(byte[] flash)
        {
            FlashPath = Helpers.TempFile(flash);
            ProcessStartInfo info = new ProcessStartInfo("python3", "-u \"" + Path.Combine(Helpers.Root, "stubs", "device.py") + "\" " + PORT
                                                         + " --flash \"" + FlashPath + "\" --version " + VERSION + " --serial " + SERIAL);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            process = Process.Start(info);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            Helpers.Wait(() => Printed("mode ") != null, 10);
        }

        public static Board Blank()
        {
            return new Board(new byte[0]);
        }

        public static Board Programmed()
        {
            return new Board(Helpers.Firmware(100));
        }

        public byte[] Flash
        {
            get { return File.ReadAllBytes(FlashPath); }
        }

        /// <summary>The last line the stand-in printed that starts so, or null.</summary>
        public string Printed(string start)
        {
            lock (lines)
            {
                return lines.LastOrDefault(line => line.StartsWith(start));
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                Process.Start("kill", process.Id.ToString()).WaitForExit();
                process.WaitForExit(5000);
            }
            File.Delete(FlashPath);
        }
    }

    /// <summary>The main window, shown on the windows' thread.</summary>
    sealed class Window : IDisposable
    {
        public MainForm Form;

        /// <summary>settings: the settings file to start with; null starts without one.</summary>
        public Window(string settings = null)
        {
            string path = Helpers.SettingsPath();
            File.Delete(path);
            if (settings != null)
            {
                Directory.CreateDirectory(path.Substring(0, path.LastIndexOf('\\')));
                File.WriteAllText(path, settings);
            }

            ManualResetEvent created = new ManualResetEvent(false);
            Helpers.Post(() =>
            {
                Form = new MainForm();
                Form.HandleCreated += (sender, e) => created.Set();
                Form.Show();
            });
            Assert.True(created.WaitOne(30000));
        }

        public T Do<T>(Func<T> function)
        {
            return Helpers.Ui(function);
        }

        public string Label
        {
            get { return Do(() => Form.statusBar.LabelText); }
        }

        /// <summary>Clicks; returns once the click is handled or has opened a dialog.</summary>
        public void Click(Func<ToolStripExtra, ButtonExtra> button)
        {
            Helpers.Post(() => button(Form.toolStrip).PerformClick());
            Do(() => 0);
        }

        /// <summary>Clicks and waits until the operation it started has ended.</summary>
        public string Run(Func<ToolStripExtra, ButtonExtra> button)
        {
            Click(button);
            WaitIdle();
            return Label;
        }

        public void WaitIdle()
        {
            Helpers.Wait(() => Do(() => !Form.programmerWorker.IsBusy && Form.toolStrip.searchButton.Responsive));
        }

        /// <summary>Answers the open message box; returns its text.</summary>
        public string AnswerMessageBox(DialogResult result)
        {
            Form box = Dialog("MessageBoxForm");
            string text = (string)Helpers.Field(box, "msgbox_text");
            Answer(box, () => box.DialogResult = result);
            return text;
        }

        /// <summary>Chooses a file in the open file dialog.</summary>
        public void ChooseFile(string path)
        {
            Form dialog = Dialog("DialogForm");
            object fileDialog = Helpers.Field(dialog, "owner");
            Answer(dialog, () =>
            {
                ((ComboBox)Helpers.Field(fileDialog, "fileNameComboBox")).Text = path;
                ((Button)Helpers.Field(fileDialog, "openSaveButton")).PerformClick();
            });
        }

        /// <summary>Answers a dialog and waits until it has gone and its caller has gone on.</summary>
        void Answer(Form dialog, Action answer)
        {
            Do(() => { answer(); return 0; });
            Helpers.Wait(() => !Do(() => dialog.Visible), 10);
        }

        Form Dialog(string typeName)
        {
            Form dialog = null;
            Helpers.Wait(() => (dialog = Do(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == typeName && f.Visible))) != null, 10);
            return dialog;
        }

        public void Dispose()
        {
            // Closes what a failed test may have left open too, the dialogs first.
            Helpers.Post(() => Application.OpenForms.Cast<Form>().Reverse().ToList().ForEach(f => f.Close()));
            Helpers.Wait(() => Form.IsDisposed, 10);
        }
    }
}
