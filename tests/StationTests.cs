using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cyai.AutomationWork.Base.LCT.EC8001;
using Evvalix;
using Xunit;

/// <summary>The station's steps, panel and alarms, through TaskManager as the program joins it.</summary>
[Collection("station")]
public class StationTests
{
    /// <summary>
    /// One Station instance serves every test in the "station" collection, so the socat pair and
    /// cooker process start once and tests run one after another against them.
    /// </summary>
    private readonly Station station;

    public StationTests(Station station)
    {
        this.station = station;
        // Ticks make the serial different for each test, and CurrentLog reads the file named after
        // ProductSN.
        CookerTask.ProductSN = "EVX" + DateTime.Now.Ticks;
    }

    [Fact]
    public void ProgramListsTheTaskFolderAndRunsAGivenTaskOnStart()
    {
        // Without arguments the program prints the task file it would use; only that first line is
        // needed before the process is killed.
        var program = Station.Start("mono", $"{Station.Root}/src/bin/Debug/net48/RevisitTest.exe");
        Assert.EndsWith("Task/RevisitTest.ini", program.StandardOutput.ReadLine());
        program.Kill();

        // a double-start button held while homing: its warning box, the day's log, exit 1
        program = Station.Start("mono", $"{Station.Root}/src/bin/Debug/net48/RevisitTest.exe {station.Write("Delay|10")}");
        // The input is written to the child's standard input, so it is set in the started program
        // rather than in this test process.
        program.StandardInput.WriteLine("DI 3 1");
        // xdotool prints every window name; the wait ends once one caption holds the warning text,
        // allowing 20 s for mono to start and home.
        Station.Until(() => Station.Start("xdotool", "search --name . getwindowname %@").StandardOutput.ReadToEnd().Contains("警告"), 20000);
        // The click and a 500 ms wait for exit are retried together until both succeed, since the
        // click can come before the box accepts it.
        Station.Until(() => Station.Start("xdotool", "search --name ^OK$ mousemove --window %1 10 10 click 1").WaitForExit(5000) && program.WaitForExit(500), 20000);
        Assert.Equal(1, program.ExitCode);
        Assert.Contains("[ExternalTask] System.Exception: IN1-3\t双手启动左按钮状态不是初始位置", Station.DayLog);

        // With a task path the program prints a line holding that path, then a prompt, and waits
        // for input 0 before it runs the task.
        program = Station.Start("mono", $"{Station.Root}/src/bin/Debug/net48/RevisitTest.exe {station.Write("Delay|10")}");
        Assert.Contains(station.Dir, program.StandardOutput.ReadLine());
        Assert.Contains("启动", program.StandardOutput.ReadLine());
        program.StandardInput.WriteLine("DI 0 1");
        // ReadToEnd returns only once the program closes its output, so it also waits for the task
        // to finish.
        var output = program.StandardOutput.ReadToEnd();
        Assert.True(program.WaitForExit(20000));
        Assert.Contains("Delay PASS Data=10", output);
        Assert.Equal(0, program.ExitCode);
    }

    /// <summary>
    /// Each case breaks one rule of the task file: a section not named STEPn, no SP_INFO, an
    /// SP_INFO without its comma and description, no SP_PARA, an unknown command, too many
    /// parameters, and a non-numeric ReadWeight limit; the second value is text the refusal box
    /// must hold.
    /// </summary>
    [Theory]
    [InlineData("[TEST1]\nSP_INFO=Delay,等待\nSP_PARA=10\n", "步序错误")]
    [InlineData("[STEP1]\nSP_PARA=10\n", "SP_INFO获取失败")]
    [InlineData("[STEP1]\nSP_INFO=Delay\nSP_PARA=10\n", "SP_INFO内容不符合规则")]
    [InlineData("[STEP1]\nSP_INFO=Delay,等待\n", "SP_PARA获取失败")]
    [InlineData("[STEP1]\nSP_INFO=Fly,飞\nSP_PARA=10\n", "Fly")]
    [InlineData("[STEP1]\nSP_INFO=Delay,等待\nSP_PARA=10,20\n", "参数")]
    [InlineData("[STEP1]\nSP_INFO=ReadWeight,读取重量\nSP_PARA=OK,high,4900\n", "high")]
    public void LoadTaskRefusesABadTaskWithItsDialog(string ini, string reason)
    {
        // CmdLines lists the loaded step names in file order, so the refusal below is tried on a
        // manager that already holds a task.
        Assert.True(station.Manager.LoadTask(station.Write("SetBaud|OK,COM1,9600", "ReadVersion|V1", "PowerOn|OK")));
        Assert.Equal(new[] { "SetBaud", "ReadVersion", "PowerOn" }, station.Manager.CmdLines.Select(p => p.CmdName));

        var path = Path.Combine(station.Dir, "bad.ini");
        File.WriteAllText(path, ini);
        // LoadTask does not return until its box is answered, so it runs on a worker while this
        // thread finds and clicks the box.
        var load = System.Threading.Tasks.Task.Run(() => station.Manager.LoadTask(path));
        Assert.Contains(reason, Station.AnswerBox());
        Assert.False(load.Result);
    }

    [Fact]
    public void ExecuteTaskRunsStepsInOrderAndStopsAtTheFirstFailure()
    {
        // Handlers are attached only for this run and removed right after it, since the Manager is
        // shared; SetPowerOn is set so the test can see a failing task switch it off.
        CommandExecutionAllCompletedEventArgs end = null;
        EventHandler<CommandExecutionAllCompletedEventArgs> onEnd = (sender, e) => end = e;
        var executing = 0;
        EventHandler<CommandExecutingEventArgs> onExecuting = (sender, e) => executing++;
        station.Manager.ComandExecutionAllCompleted += onEnd;
        station.Manager.CommandExecuting += onExecuting;
        station.External.SetPowerOn = true;

        // The cooker reports about 5000 against a ReadWeight range of 0 to 1, so STEP2 fails and
        // STEP3 never starts: two completions, two executing events and a TaskCount of 2.
        var steps = station.Run("Delay|10", "ReadWeight|OK,1,0", "Delay|20");
        station.Manager.ComandExecutionAllCompleted -= onEnd;
        station.Manager.CommandExecuting -= onExecuting;

        Assert.Equal(new[] { "STEP1", "STEP2" }, steps.Select(p => p.StepName));
        Assert.Equal(new[] { true, false }, steps.Select(p => p.Result));
        Assert.Equal(2, executing);
        Assert.False(end.IsSuccess);
        Assert.Equal(2, end.TaskCount);
        // A failed task leaves the power off, weight sensor 1 set and the machine back in Ready.
        Assert.False(station.External.SetPowerOn);
        Assert.True(station.External.GetWeightSensor1);
        Assert.Equal(ExternalTask.MachineStatus.Ready, ExternalTask.MachineState);
    }

    [Fact]
    public void AStepThatThrowsIsShownAndLoggedWithItsOwnFault()
    {
        try
        {
            // The port file does not exist, so opening it throws inside the step; the fatal error
            // box must be answered, hence the worker.
            var run = station.RunAsync("SetBaud|OK," + station.Dir + "/missing,115200");
            Assert.Contains("致命错误", Station.AnswerBox());
            Assert.False(run.Result.Last().Result);
            // A step that throws reports false with the text Null as its data.
            Assert.Equal("Null", run.Result.Last().Data);
            Assert.Matches("IOException|FileNotFoundException", Station.DayLog);
            // The day log must name the step's own IO exception, not the reflection wrapper around
            // it.
            Assert.DoesNotContain("TargetInvocationException", Station.DayLog);
        }
        finally
        {
            // Puts back the 115200 link to the pty so later tests reach the cooker again.
            station.Run("SetBaud|OK," + station.Port + ",115200");
        }
    }

    [Fact]
    public void BluetoothLinksToTheProductWhoseCodeWasScanned()
    {
        // Scanning waits for a code from the scanner window, so the task runs on a worker while
        // Scan types the code.
        var run = station.RunAsync("SetBaud|OK," + station.Port + ",115200", "OpenBluetooth|OK", "SetMaster|OK", "Scanning|OK",
            "SearchBluetooth|OK,100", "ConnectBluetoothClient|OK,2,100");
        Station.Scan("7A8B9C");
        var steps = run.Result;
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        // The scanned code becomes the Scanning step's data, and the client that connects is named
        // by that code with an EVX_ prefix.
        Assert.Equal("7A8B9C", steps[3].Data);
        Assert.Equal("EVX_7A8B9C", steps[5].Data);
    }

    [Fact]
    public void MainBoardIdentityIsReadAndWritten()
    {
        // ReadVersion passes with V1.0 and fails with V2 against what the cooker reports; the
        // serial written by WriteSN is read back as ProductSN.
        var steps = station.Run("ReadVersion|V1.0", "WriteSN|OK", "ReadSN|" + CookerTask.ProductSN, "WriteDate|20240712", "ReadVersion|V2");
        Assert.Equal(new[] { true, true, true, true, false }, steps.Select(p => p.Result));
        Assert.Equal(CookerTask.ProductSN, steps[2].Data);
    }

    [Fact]
    public void LidOpensAndClosesWithItsCurrentChartAndLog()
    {
        // a lid that does not close in time fails, and the operator's close box only hides the chart
        station.Cooker("lidtime 100000");
        // With the lid taking 100000 ms, a 3000 ms limit fails; the chart window opens while the
        // step runs and is closed from the test thread.
        var run = station.RunAsync("CloseLid|OK,3000");
        var chart = Station.WaitForm<FrmCurrentDataChart>();
        chart.Invoke(new Action(chart.Close));
        Assert.False(run.Result.Single().Result);
        station.Cooker("lidtime 300");
        // Started before the run so it catches the chart when shown again; Assert.Same then proves
        // the closed window was reused.
        var shown = System.Threading.Tasks.Task.Run(() => Station.WaitForm<FrmCurrentDataChart>());
        var steps = station.Run("LidAdjusting|OK,1", "CloseLid|OK,1000", "OpenLid|OK,3000", "CloseLid|OK,1000", "RecordAD|OK");
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        Assert.Same(chart, shown.Result);
        Assert.False(chart.Visible);
        var log = station.CurrentLog;
        // Records are label,value lines ending in CRLF; the three close-current records come from
        // the failed close and the two in this run, and RecordAD writes max 3000 and min 1000.
        Assert.Matches("开盖电流,250,.*,0\r\n", log);
        Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(log, "关盖电流,250,").Count);
        Assert.Contains("锅盖AD_Max,3000\r\n锅盖AD_Min,1000", log);
    }

    [Fact]
    public void WeighingPassesInRangeAndFailsOutOfIt()
    {
        // ReadWeight's parameters are max 5100 and min 4900, so the cooker's 5000 passes and is
        // reported as the data.
        var steps = station.Run("WeightAdjusting|OK", "ZeroKilogramsAdjusting|OK", "FiveKilogramsAdjusting|OK", "ReadWeight|OK,5100,4900");
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        Assert.Equal("5000", steps[3].Data);
        // 4800 falls below the 4900 minimum; finally puts back 5000 for later tests.
        station.Cooker("weight 4800");
        try
        {
            steps = station.Run("ReadWeight|OK,5100,4900");
            Assert.False(steps[0].Result);
            Assert.Equal("4800", steps[0].Data);
        }
        finally
        {
            station.Cooker("weight 5000");
        }
    }

    [Fact]
    public void StirringRecordsItsCurrentAndRefusesADutyOver99()
    {
        // A duty of 0 is accepted; the StirCW data is the frame sent, compared as text, and
        // RecordCurrentData writes the stirring current record.
        var steps = station.Run("StirDown|OK", "StirCW|OK,50", "RecordCurrentData|OK,300", "StirCCW|OK,30", "StirCW|OK,0", "StirUp|OK");
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        Assert.Equal("F20102013236", steps[1].Data);
        Assert.Matches("搅拌电流,500,500,", station.CurrentLog);

        // A duty of 100 is out of the 0-99 range, so the step throws ArgumentOutOfRangeException,
        // which is shown in a box and logged.
        var run = station.RunAsync("StirCW|OK,100");
        Assert.Contains("0-99", Station.AnswerBox());
        Assert.False(run.Result.Last().Result);
        Assert.Contains("ArgumentOutOfRangeException", Station.DayLog);
    }

    [Fact]
    public void ProductChecksReadTheBoardsSensorData()
    {
        // CheckFlue shows a progress window with its prompt; waiting for it proves the window
        // appears while the task runs.
        var run = station.RunAsync("CheckSlice|OK,0,1", "CheckCookerPosition|OK,5,0", "CheckLidUpPulse|OK,200,50", "CheckFlue|OK,2000,0", "CheckLid|OK,1,0");
        Station.WaitForm<FrmProcessInfo>(p => Station.Text(p).Contains("请安装烟道！"));
        var steps = run.Result;
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        // Only the first four steps' data is compared; the pulse count 120 is also written to the
        // current log.
        Assert.Equal(new[] { "00", "2", "120", "00" }, steps.Take(4).Select(p => p.Data));
        Assert.Contains("锅抬起脉冲,120", station.CurrentLog);

        // These cooker settings make CheckSlice, CheckCookerPosition and CheckLid fail; finally
        // restores the values the first half passed with.
        station.Cooker("pot 1");
        station.Cooker("type 9");
        station.Cooker("hall 1");
        try
        {
            run = station.RunAsync("CheckSlice|OK,0,1");
            Assert.Contains("未安装锅铲", Station.AnswerBox());
            Assert.False(run.Result.Single().Result);
            Assert.False(station.Run("CheckCookerPosition|OK,5,0").Single().Result);
            run = station.RunAsync("CheckLid|OK,1,0");
            Assert.Contains("未检测到锅", Station.AnswerBox());
            Assert.False(run.Result.Single().Result);
        }
        finally
        {
            station.Cooker("pot 0");
            station.Cooker("type 2");
            station.Cooker("hall 0");
        }
    }

    [Fact]
    public void HeatingIsClampedAndTemperaturesChecked()
    {
        // Neither out-of-range heating power fails its step; the two frames sent are compared as
        // text and differ.
        var steps = station.Run("StartHeat|OK,20", "StartHeat|OK,-3", "OpenFan|OK", "CloseFan|OK", "CheckLidUpPulse|OK,200,50",
            "CheckNTC1|OK,40,10", "CheckNTC2|OK,40,10", "CheckNTCRange|OK,5,-1");
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        Assert.Equal("F20600010B12", steps[0].Data);
        Assert.Equal("F20600010007", steps[1].Data);
        // CheckNTC1, CheckNTC2 and CheckNTCRange report 25, 26 and 1; the range check passes with
        // limits 5 and -1.
        Assert.Equal(new[] { "25", "26", "1" }, steps.Skip(5).Select(p => p.Data));

        // 50 is above CheckNTC1's maximum of 40, so the step fails and reports 50; finally puts
        // back 25.
        station.Cooker("ntc1 50");
        try
        {
            steps = station.Run("CheckLidUpPulse|OK,200,50", "CheckNTC1|OK,40,10");
            Assert.False(steps[1].Result);
            Assert.Equal("50", steps[1].Data);
        }
        finally
        {
            station.Cooker("ntc1 25");
        }
    }

    [Fact]
    public void KnobChecksShowTheProgressWindowAndTimeOut()
    {
        // ButtonPress waits up to 5000 ms; the test waits for its progress window before pressing
        // through the cooker.
        var run = station.RunAsync("ButtonUp|OK,2000", "ButtonPositiveRotation|OK,2000", "ButtonNegativeRotation|OK,2000", "ButtonPress|OK,5000");
        var window = Station.WaitForm<FrmProcessInfo>(p => Station.Text(p).Contains("请将按钮按压！"));
        station.Cooker("press 1");
        try
        {
            var steps = run.Result;
            Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
            Assert.Equal("01", steps[3].Data);
            // The progress window closes or hides once the step ends.
            Station.Until(() => window.IsDisposed || !window.Visible);
        }
        finally
        {
            station.Cooker("press 0");
        }
        // With press back at 0, a 300 ms limit times out and reports 00.
        var timedOut = station.Run("ButtonPress|OK,300").Single();
        Assert.False(timedOut.Result);
        Assert.Equal("00", timedOut.Data);
    }

    [Fact]
    public void OtherStepsResetBluetoothWaitPromptAndReadNfc()
    {
        // The file named by REVISIT_NFC_TAG supplies the tag text; with 3,6 the step takes six
        // characters from index 3, so EVXCOOKER-001 gives COOKER and passes, while EVXKETTLE-001
        // gives KETTLE and fails.
        var tag = Path.Combine(station.Dir, "tag");
        File.WriteAllText(tag, "EVXCOOKER-001");
        Environment.SetEnvironmentVariable("REVISIT_NFC_TAG", tag);
        var run = station.RunAsync("BluetoothReset|OK", "Delay|100", "PromptMessage|OK,取下产品", "ReadNFC|COOKER,3,6");
        Assert.Contains("取下产品", Station.AnswerBox());
        var steps = run.Result;
        Assert.All(steps, p => Assert.True(p.Result, p.CommandName));
        Assert.Equal(new[] { "F20800010009", "100", "Finish", "COOKER" }, steps.Select(p => p.Data));

        File.WriteAllText(tag, "EVXKETTLE-001");
        Assert.False(station.Run("ReadNFC|COOKER,3,6").Single().Result);
    }

    [Fact]
    public void FixtureStepsPowerTheProductMoveTheWeightAndReadSensors()
    {
        EC8001.Operate("PULSE 50");
        var run = station.RunAsync("PowerOn|OK", "PlaceWeight5Kg|OK", "ReadPluse|OK,100,10", "ClearPluse|OK", "ReadOffsetValue|OK,6,4", "PickWeight5Kg|OK", "PowerOff|OK");
        // EVX123 is refused and the scanner stays open; the longer code is taken and its first 16
        // characters, EVX2024071200001, become ProductSN.
        var scanner = Station.Scan("EVX123");
        Thread.Sleep(300);
        Assert.True(scanner.Visible);
        Station.Scan("EVX2024071200001ABCD");
        Thread.Sleep(300);
        // After the scan the power is still off; PowerOn waits until inputs 3 and 7 are both set.
        Assert.False(station.External.SetPowerOn);
        EC8001.Operate("DI 3 1");
        EC8001.Operate("DI 7 1");
        Station.Until(() => station.External.SetPowerOn);
        EC8001.Operate("DI 3 0");
        EC8001.Operate("DI 7 0");
        var steps = run.Result;
        Assert.Equal("EVX2024071200001", CookerTask.ProductSN);
        Assert.Equal(new[] { true, true, true, true, true, true, true }, steps.Select(p => p.Result));
        Assert.Equal("50", steps[2].Data);
        Assert.Equal("5.000", steps[4].Data);
        Assert.False(station.External.SetPowerOn);
        Assert.True(station.External.GetWeightSensor1);

        // ClearPluse reset the count, so a new ReadPluse falls below the minimum of 10.
        Assert.False(station.Run("ReadPluse|OK,100,10").Single().Result);

        // the light curtain blocked while the weight is picked up holds the cylinders
        var pick = station.RunAsync("PlaceWeight5Kg|OK", "Delay|500");
        // Waiting for up/down sensor 2 catches the weight in mid-move, and input 6 at 0 during the
        // next 1.5 s keeps up/down sensor 1 off.
        Station.Until(() => station.External.GetUpDownSensor2, 10000);
        EC8001.Operate("DI 6 0");
        try
        {
            Thread.Sleep(1500);
            Assert.False(station.External.GetUpDownSensor1);
        }
        finally
        {
            EC8001.Operate("DI 6 1");
        }
        Assert.All(pick.Result, p => Assert.True(p.Result, p.CommandName));
        Assert.True(station.External.GetWeightSensor1);
    }

    [Fact]
    public void HomingReachesReadyAndThePanelButtonsReachTheirHandlers()
    {
        var external = station.External;
        int starts = 0, stops = 0, eStops = 0;
        EventHandler onStart = (sender, e) => starts++, onStop = (sender, e) => stops++, onEStop = (sender, e) => eStops++;
        external.StartButtonClik += onStart;
        external.StopButtonClik += onStop;
        external.E_StopButtonDown += onEStop;
        try
        {
            // Ini homes the machine into Ready; the green light then goes on, off and on again,
            // and after Running is set it stays on with the start lamp.
            external.Ini();
            Assert.Equal(ExternalTask.MachineStatus.Ready, ExternalTask.MachineState);
            Assert.True(external.GoHomeState);
            Station.Until(() => external.SetGreenLight);
            Station.Until(() => !external.SetGreenLight);
            Station.Until(() => external.SetGreenLight);
            ExternalTask.MachineState = ExternalTask.MachineStatus.Running;
            Thread.Sleep(700);
            Assert.True(external.SetGreenLight && external.SetStartLamp);

            // Input 0 raises the start event, input 1 the stop event with Stop state and reset
            // lamp, inputs 4 and 5 select Manual and Auto, and input 18 follows the lid-open
            // sensor.
            EC8001.Operate("DI 0 1");
            Station.Until(() => starts == 1);
            EC8001.Operate("DI 0 0");
            EC8001.Operate("DI 1 1");
            Station.Until(() => stops == 1);
            Assert.Equal(ExternalTask.MachineStatus.Stop, ExternalTask.MachineState);
            Assert.True(external.SetResetLamp);
            EC8001.Operate("DI 1 0");

            EC8001.Operate("DI 4 1");
            Station.Until(() => ExternalTask.RunningType == ExternalTask.RunType.Manual);
            EC8001.Operate("DI 5 1");
            Station.Until(() => ExternalTask.RunningType == ExternalTask.RunType.Auto);
            EC8001.Operate("DI 18 1");
            Station.Until(() => CookerTask.LidOpenedSensor);
            EC8001.Operate("DI 18 0");
            Station.Until(() => !CookerTask.LidOpenedSensor);

            // The E-stop input is active at 0; setting it back to 1 returns the machine to Ready.
            EC8001.Operate("DI 2 0");
            Station.Until(() => eStops == 1);
            Assert.Equal(ExternalTask.MachineStatus.E_Stop, ExternalTask.MachineState);
            EC8001.Operate("DI 2 1");
            Station.Until(() => ExternalTask.MachineState == ExternalTask.MachineStatus.Ready);

            // other inputs are handled while the E-stop is held, and a failed homing after it is shown and logged
            EC8001.Operate("DI 2 0");
            // While the E-stop is held, input 4 going to 0 still selects Manual; releasing the
            // E-stop with input 1 set ends in the IN1-2 box and day log entry.
            Station.Until(() => eStops == 2);
            EC8001.Operate("DI 4 0");
            Station.Until(() => ExternalTask.RunningType == ExternalTask.RunType.Manual);
            EC8001.Operate("DI 1 1");
            EC8001.Operate("DI 2 1");
            Station.AnswerBox("IN1-2");
            Station.Until(() => Directory.Exists("log") && Station.DayLog.Contains("[ExternalTask] System.Exception: IN1-2"));
            EC8001.Operate("DI 1 0");
            // Homes again with input 1 released, so later tests start from Ready.
            external.Ini();
        }
        finally
        {
            // External is shared, so the handlers are removed even when an assertion fails.
            external.StartButtonClik -= onStart;
            external.StopButtonClik -= onStop;
            external.E_StopButtonDown -= onEStop;
        }
    }

    [Fact]
    public void AnOpenSafetyDoorRaisesItsAlarmUntilClosed()
    {
        var alarms = new System.Collections.Concurrent.ConcurrentQueue<string>();
        EventHandler<MachineAlarmEventArgs> onAlarm = (sender, e) => alarms.Enqueue(e.Info);
        station.External.MachineAlarming += onAlarm;
        // Input checks run only between StartCheckSensorTimeout and StopCheckSensorTimeout, which
        // finally calls.
        station.External.StartCheckSensorTimeout();
        try
        {
            // Input 20 at 0 raises the door alarm, the Alarm state, red light and buzzer; setting
            // it back clears the Alarm list and red light with exactly one event raised.
            EC8001.Operate("DI 20 0");
            Station.Until(() => alarms.Contains("左安全门被打开！"));
            Assert.Equal(ExternalTask.MachineStatus.Alarm, ExternalTask.MachineState);
            Station.Until(() => station.External.SetRedLight && station.External.SetBuzzer);
            EC8001.Operate("DI 20 1");
            Station.Until(() => Alarm.Alarms.Count == 0);
            Station.Until(() => !station.External.SetRedLight);
            Assert.Single(alarms);

            // A blocked light curtain raises no alarm until SetSafetyLamp is on.
            EC8001.Operate("DI 6 0");
            Thread.Sleep(300);
            Assert.Single(alarms);
            station.External.SetSafetyLamp = true;
            Station.Until(() => alarms.Contains("光栅被遮挡！"));
            EC8001.Operate("DI 6 1");
            Station.Until(() => Alarm.Alarms.Count == 0);
        }
        finally
        {
            station.External.StopCheckSensorTimeout();
            station.External.MachineAlarming -= onAlarm;
            // Turns the lamp off and sets inputs 20 and 6 back to 1 so later tests start with the
            // door closed and the curtain clear.
            station.External.SetSafetyLamp = false;
            EC8001.Operate("DI 20 1");
            EC8001.Operate("DI 6 1");
        }
    }
}
