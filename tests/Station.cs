using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Evvalix;
using Xunit;

/// <summary>
/// The station as the program joins it: TaskManager with its three task classes, the IO card stand-in, and the
/// cooker stand-in on the far end of a socat pty pair. Tasks are written as .ini files and run through LoadTask and ExecuteTask.
/// </summary>
public class Station : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "revisit-" + Guid.NewGuid().ToString("N"));
    public readonly TaskManager Manager;
    public readonly ExternalTask External;
    public readonly List<CommandExecutionCompletedEventArgs> Completed = new List<CommandExecutionCompletedEventArgs>();
    private readonly Process socat, cooker;

    public string Port => Path.Combine(Dir, "tty0");

    public Station()
    {
        Directory.CreateDirectory(Dir);
        socat = Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={Dir}/tty1");
        while (!File.Exists(Dir + "/tty1"))
        {
            Thread.Sleep(20);
        }
        cooker = Start("mono", $"{Root}/stubs/CookerSim/bin/Debug/net48/CookerSim.exe {Dir}/tty1");
        Manager = TaskManager.CreateInstance();
        External = ExternalTask.CreateInstance();
        Manager.CommandExecutionCompleted += (sender, e) => Completed.Add(e);
        Assert.True(Run("SetBaud|OK," + Port + ",115200")[0].Result);
    }

    public static Process Start(string file, string arguments)
    {
        return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
    }

    /// <summary>Writes a task of the steps "Command|parameters" and returns its path.</summary>
    public string Write(params string[] steps)
    {
        var path = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".ini");
        File.WriteAllText(path, string.Concat(steps.Select((step, i) =>
            $"[STEP{i + 1}]\nSP_INFO={step.Split('|')[0]},说明\nSP_PARA={step.Split('|')[1]}\n")), Encoding.UTF8);
        return path;
    }

    /// <summary>Loads and runs a task as the program does after the start button, and returns each step's completion.</summary>
    public List<CommandExecutionCompletedEventArgs> Run(params string[] steps)
    {
        Assert.True(Manager.LoadTask(Write(steps)));
        Completed.Clear();
        ExternalTask.MachineState = ExternalTask.MachineStatus.Running;
        Manager.ExecuteTask();
        return Completed.ToList();
    }

    public Task<List<CommandExecutionCompletedEventArgs>> RunAsync(params string[] steps)
    {
        return Task.Run(() => Run(steps));
    }

    /// <summary>A line to the cooker stand-in: "name value".</summary>
    public void Cooker(string line)
    {
        cooker.StandardInput.WriteLine(line);
        Thread.Sleep(200);
    }

    public static T WaitForm<T>(Func<T, bool> match = null, int timeout = 10000) where T : Form
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < timeout)
        {
            try
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(p => p.Visible && (match == null || match(p)));
                if (form != null)
                {
                    return form;
                }
            }
            catch (InvalidOperationException)
            {
                // a window opened or closed while the list was read: read it again
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException("no " + typeof(T).Name);
    }

    /// <summary>Answers the message box whose text holds the given words with its OK button, and returns its text.</summary>
    public static string AnswerBox(string words = "")
    {
        var box = WaitForm<Form>(p => !(p is FrmScanner) && !(p is FrmProcessInfo) && !(p is FrmCurrentDataChart) && Text(p).Contains(words));
        var text = Text(box);
        box.Invoke(new Action(() => Controls(box).OfType<Button>().First().PerformClick()));
        return text;
    }

    /// <summary>Types a code into the open scanner window and presses Enter.</summary>
    public static FrmScanner Scan(string code)
    {
        var scanner = WaitForm<FrmScanner>();
        scanner.Invoke(new Action(() =>
        {
            Controls(scanner).OfType<TextBox>().First().Text = code;
            ((Button)scanner.AcceptButton).PerformClick();
        }));
        return scanner;
    }

    public static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(p => new[] { p }.Concat(Controls(p)));
    }

    /// <summary>What a window shows: its caption, its controls' texts and, for a message box that draws its text, that text.</summary>
    public static string Text(Form form)
    {
        return string.Join(" ", new[] { form.Text }.Concat(Controls(form).Select(p => p.Text))
            .Concat(form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(p => p.FieldType == typeof(string)).Select(p => (string)p.GetValue(form))));
    }

    public static void Until(Func<bool> condition, int timeout = 5000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.ElapsedMilliseconds < timeout, "timed out");
            Thread.Sleep(20);
        }
    }

    public string CurrentLog => File.ReadAllText(Path.Combine(Evvalix_MES.SystemConfig.CurrentDataPath, CookerTask.ProductSN + ".txt"));

    public static string DayLog => File.ReadAllText(Directory.GetFiles(".//log").OrderBy(p => p).Last());

    public void Dispose()
    {
        cooker.Kill();
        socat.Kill();
    }
}

[CollectionDefinition("station")]
public class StationCollection : ICollectionFixture<Station>
{
}
