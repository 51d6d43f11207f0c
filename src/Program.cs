/*
 * A console entry point that drives one test run on the fixture. It wires handlers to the external
 * task's buttons and alarms and to the task manager's progress events. It then selects and loads a
 * task, taking the first argument or else the first listed task, resets the fixture, blocks until
 * the start button fires, and runs the task. The exit code is 0 only when the count of passing
 * commands equals the number of command lines; a failed load or reset also returns 1.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyai.AutomationWorkBase.Frame.Log;

namespace Evvalix
{
    static class Program
    {
        /// <summary>
        /// 程序入口：加载任务，复位治具，按启动按钮后执行任务
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            var taskManager = TaskManager.CreateInstance();
            var external = ExternalTask.CreateInstance();
            var startPressed = new ManualResetEventSlim();
            var isRunning = false;
            var passed = 0;
            external.StartButtonClik += (sender, e) => startPressed.Set();
            external.StopButtonClik += (sender, e) =>
            {
                // Stop resets the fixture only while no task is running. isRunning is set once
                // start is pressed and is not cleared in this method.
                if (!isRunning)
                {
                    external.Ini();
                }
            };
            external.MachineAlarming += (sender, e) => Console.WriteLine("报警：" + e.Info);
            taskManager.CommandExecuting += (sender, e) =>
                Console.WriteLine($"[{e.CurrentTaskId}/{e.TotalTaskNum}] {e.StepName} {e.CommandName}({string.Join(",", e.Parameters)}) {e.Description[1]}");
            taskManager.CommandExecutionCompleted += (sender, e) =>
            {
                passed += e.Result ? 1 : 0;
                Console.WriteLine($"[{e.CurrentTaskId}/{e.TotalTaskNum}] {e.StepName} {e.CommandName} {(e.Result ? "PASS" : "FAIL")} Data={e.Data} {e.Error?.Message}");
            };
            taskManager.ComandExecutionAllCompleted += (sender, e) =>
                Console.WriteLine($"任务结束：{(e.IsSuccess ? "成功" : "失败")}，执行到第{e.TaskCount}步");

            taskManager.SelectedTask = args.Length > 0 ? args[0] : taskManager.GetAllTask().First();
            Console.WriteLine("任务：" + taskManager.SelectedTask);
            if (!taskManager.LoadTask(taskManager.SelectedTask))
            {
                return 1;
            }

            try
            {
                external.Ini();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                LogNetManager.LogNet.WriteException(external.GetType().Name, ex);
                return 1;
            }
            external.StartCheckSensorTimeout();
            Console.WriteLine("治具已复位，请按启动按钮");
            // A start press that came before this point has already set the event, so Wait returns
            // at once.
            startPressed.Wait();
            isRunning = true;
            ExternalTask.MachineState = ExternalTask.MachineStatus.Running;
            taskManager.ExecuteTask();
            external.EndTask();
            // For example, 11 passing commands out of 12 command lines gives 1.
            return passed == taskManager.CmdLines.Count ? 0 : 1;
        }
    }
}
