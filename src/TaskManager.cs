/*
 * Loads test procedures from ini files and runs them step by step through a command dispatcher
 * built over the Bluetooth, cooker and external device tasks. LoadTask turns each step section
 * into a CmdLine in _cmdLines. ExecuteTask then walks that list, raising an event before and after
 * each step and one when the run ends. Call LoadTask before ExecuteTask on the shared instance.
 * However a run ends, it powers off through ExternalTask and sets the machine back to Ready.
 */
using Cyai.ProjectTEK.CommandFrame;
using FileHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyai.AutomationWorkBase.Frame.Log;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Communication;

namespace Evvalix
{
    public class TaskManager
    {
        private static object syncObj = new object();
        private static TaskManager _instance = null;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static TaskManager CreateInstance()
        {
            if (TaskManager._instance == null)
            {
                lock (syncObj)
                {
                    if (TaskManager._instance == null)
                    {
                        TaskManager._instance = new TaskManager();
                    }
                }
            }

            return TaskManager._instance;
        }

        private CommandsManager _CommandsManager = null;       
        private List<CmdLine> _cmdLines = new List<CmdLine>();

        /// <summary>
        /// Sets up a daily log under .//log, then creates the three task objects. The cooker task
        /// gets the Bluetooth task's serial port, so both use the same port. The dispatcher
        /// receives the objects and their runtime types in matching order.
        /// </summary>
        private TaskManager()
        {
            try
            {
                LogNetManager.LogNet = new LogNet(".//log", GenerateMode.ByEveryDay);
                var bluetoothTask = BluetoothTask.CreateInstance();
                var cookerTask = CookerTask.CreateInstance(bluetoothTask.serialPort);
                var externalTask = ExternalTask.CreateInstance();
                _CommandsManager = new CommandsManager(
                    new object[] { bluetoothTask, cookerTask, externalTask },
                    new Type[] { bluetoothTask.GetType(), cookerTask.GetType(), externalTask.GetType()
                });
            }
            catch (Exception)
            {
                throw;
            }
        }

        public event EventHandler<CommandExecutingEventArgs> CommandExecuting;
        public event EventHandler<CommandExecutionCompletedEventArgs> CommandExecutionCompleted;
        public event EventHandler<CommandExecutionAllCompletedEventArgs> ComandExecutionAllCompleted;
        public List<CmdLine> CmdLines { get { return _cmdLines; } }
        public string TaskDirectory
        {
            get
            {
                return Path.Combine(Application.StartupPath, "Task");
            }
        }

        public string SelectedTask { get; set; }

        public string[] GetAllTask()
        {
            // Returns the full paths of the *.ini files directly in the Task folder beside the
            // executable. GetFiles throws if that folder is missing.
            var dic = new DirectoryInfo(TaskDirectory);
            var fiIni = dic.GetFiles("*.ini");
            var pathlist = new List<string>();
            foreach (var fileInfo in fiIni)
            {
                pathlist.Add(fileInfo.FullName);
            }
            return pathlist.ToArray();
        }

        public bool LoadTask(string path)
        {
            var steps = IniHelper.ReadSections(path).ToArray();

            // The list is cleared first, so a failed load keeps only the steps read before the
            // failing section.
            _cmdLines.Clear();
            foreach (var step in steps)
            {
                // The name is upper-cased and only has to contain STEP followed by digits, because
                // the pattern is not anchored; step1 and Step12 both pass.
                if (!Regex.IsMatch(step.ToUpper(), "STEP[0-9]+"))
                {
                    MessageBox.Show($"步序错误：{step}", "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                var spInfoTemp = IniHelper.ReadData(step, "SP_INFO", path);
                if (string.IsNullOrEmpty(spInfoTemp))
                {
                    MessageBox.Show(step + "的SP_INFO获取失败,", "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Fields are split on both the ASCII comma and the full-width comma. At least two
                // are required, and the first is the command name, so "X,Y" names command X.
                var spInfo = spInfoTemp.Split(new[] { ',', '，' });
                if (spInfo.Length < 2)
                {
                    MessageBox.Show(step + "的SP_INFO内容不符合规则,", "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                var spParaTemp = IniHelper.ReadData(step, "SP_PARA", path);
                if (string.IsNullOrEmpty(spParaTemp))
                {
                    MessageBox.Show(step + "的SP_PARA获取失败,", "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                var spPara = spParaTemp.Split(new[] { ',', '，' });
                string err = string.Empty;
                if (!_CommandsManager.CheckParms(spInfo[0], ref err, spPara))
                {
                    MessageBox.Show(step + "  " + err, "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The whole SP_INFO array, name included, becomes the step's description, and the
                // section name becomes its step label.
                _cmdLines.Add(new CmdLine(spInfo[0], spPara, spInfo, step));
            }
            return true;
        }

        public void ExecuteTask()
        {
            var result = new TaskResult();
            CmdLine cmdVal = null;
            // currentTaskId starts at 1 and goes up only after a step succeeds. It ends as the
            // number of the failing step, or the step count plus one when all pass, so three
            // passing steps report TaskCount 4.
            var currentTaskId = 1;
            try
            {
                foreach (var item in _cmdLines)
                {
                    // A stop request is checked only between steps, so a command that is running
                    // finishes before the loop ends.
                    if (ExternalTask.MachineState == ExternalTask.MachineStatus.Stop)
                    {
                        Thread.Sleep(50);
                        break;
                    }
                    cmdVal = item;
                    CommandExecuting?.Invoke(this, new CommandExecutingEventArgs() { CommandName = item.CmdName, Parameters = item.CmdParams, StepName = item.AddInfo, Description = item.CmdParamsAttribute, CurrentTaskId = currentTaskId, TotalTaskNum = _cmdLines.Count });
                    result = _CommandsManager.ExeCmd(item.CmdName, item.CmdParams) as TaskResult;
                    OnTaskExecutionComleted(item, result, currentTaskId);
                    // A failure that carries an exception is rethrown to the catch below, which
                    // raises CommandExecutionCompleted a second time for that step with Data
                    // "Null". A failure without an exception just ends the loop.
                    if (!result.IsSuccess)
                    {
                        if (result.CmdException != null)
                        {
                            throw result.CmdException;
                        }
                        break;
                    }
                    currentTaskId++;
                }
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.Data = "Null";
                OnTaskExecutionComleted(cmdVal, result, currentTaskId);
                LogNetManager.LogNet.WriteException(GetType().Name, ex);
                MessageBox.Show(ex.Message, "致命错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs after success, failure and stop alike. It calls PowerOff and PickWeight5Kg
                // with empty arguments, resets MachineState to Ready so the next run is not
                // stopped at once, then reports the overall result.
                var external = ExternalTask.CreateInstance();
                external.PowerOff("");
                external.PickWeight5Kg("");
                ExternalTask.MachineState = ExternalTask.MachineStatus.Ready;
                ComandExecutionAllCompleted?.Invoke(this, new CommandExecutionAllCompletedEventArgs()
                {
                    IsSuccess = result.IsSuccess,
                    TaskCount = currentTaskId
                });
            }
        }

        /// <summary>
        /// Raises CommandExecutionCompleted with the step's fields and the result; TotalTaskNum is
        /// read from the list's current size.
        /// </summary>
        private void OnTaskExecutionComleted(CmdLine cmdLine, TaskResult taskResult, int taskId)
        {
            if (CommandExecutionCompleted != null)
            {
                CommandExecutionCompleted(this, new CommandExecutionCompletedEventArgs()
                {
                    CommandName = cmdLine.CmdName,
                    Parameters = cmdLine.CmdParams,
                    StepName = cmdLine.AddInfo,
                    Description = cmdLine.CmdParamsAttribute,
                    CurrentTaskId = taskId,
                    TotalTaskNum = _cmdLines.Count,
                    Result = taskResult.IsSuccess,
                    Error = taskResult.CmdException,
                    Data = taskResult.Data
                });
            }
        }
    }

    /// <summary>
    /// Carries a step's label, command name, parameters, its SP_INFO fields as Description, and its
    /// 1-based position among the loaded steps.
    /// </summary>
    public class CommandExecutingEventArgs : EventArgs
    {
        public string StepName { get; set; }
        public string CommandName { get; set; }
        public string[] Description { get; set; }
        public string[] Parameters { get; set; }
        public int CurrentTaskId { get; set; }
        public int TotalTaskNum { get; set; }
    }

    public class CommandExecutionCompletedEventArgs : CommandExecutingEventArgs
    {
        public bool Result { get; set; }
        public string Data { get; set; }
        public Exception Error { get; set; }
    }

    public class CommandExecutionAllCompletedEventArgs : EventArgs
    {
        //流程是否全部执行成功
        public bool IsSuccess { get; set; }
        //流程执行到的步数
        public int TaskCount { get; set; }
    }
}
