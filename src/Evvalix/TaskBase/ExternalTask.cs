/*
 * Wraps one EC8001 I/O card in a single shared instance that turns its digital inputs into machine
 * events and exposes each input and output as a bool property. CreateInstance builds that
 * instance, which opens the card, starts DI/DO scanning and subscribes to input changes. Button
 * changes set the static MachineState, and its setter runs a handler that sets the tower lamps
 * and, for Ready, starts a blinking task. An E-stop press runs Ini on a background thread: it
 * holds every output off until the button is released, homes the cylinders and checks the home
 * sensors before setting Ready. Methods tagged RegisterCommand run blocking cylinder sequences and
 * encoder or analog reads and return ExternalTaskResult, while ExecuteAlarm and
 * StartCheckSensorTimeout run background loops for alarms.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Cyai.AutomationWork.Base.LCT.EC8001;
using Cyai.ProjectTEK.CommandFrame;
using System.Windows.Forms;
using Cyai.AutomationWorkBase.Frame.Log;
using System.Media;


namespace Evvalix
{
    /// <summary>
    /// 八轴控制卡设备信息描述类
    /// </summary>
    public class ExternalTask
    {
        /// <summary>
        /// Static backing value shared by the whole process and written only through MachineState.
        /// </summary>
        private static MachineStatus _MachineStatus;

        public static MachineStatus MachineState
        {
            get { return _MachineStatus; }
            // The handler runs while lampLock is held, so its lamp writes cannot interleave with a
            // Ready blinker, which takes the same lock in Blink. Assigning the value the machine
            // already has still raises the event.
            set
            {
                lock (lampLock)
                {
                    _MachineStatus = value;
                    if (MachineStatusChanged!=null)
                    {
                        MachineStatusChanged(null, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// 输入输出定义 位号对应枚举值
        /// </summary>
        /// 
        public enum InputName
        {
            /// <summary>
            /// Values start at 0 and follow DI address order, because EC8001_InputStatusChanged
            /// casts io.Address straight to this enum. The Get... properties use the same indices:
            /// 急停按钮 = 2 and GetBtnEStop reads GetDI(2).
            /// </summary>
            启动按钮,
            复位按钮,
            急停按钮,
            双手启动按钮左,
            手动模式,
            自动模式,
            光栅传感器,
            双手启动按钮右,
            顶升气缸原点传感器,
            顶升气缸动点传感器,
            伸出气缸原点传感器,
            伸出气缸动点传感器,
            砝码归位传感器,
            砝码到位传感器,
            产品通电气缸原点,
            产品通电气缸动点,
            开关气缸原点传器,
            开关气缸动点传感器,
            锅盖开启状态感应上,
            锅盖开启状态感应下,
            安全门1,
            安全门2,
        }

        /// <summary>
        /// Values 0 to 13, from 安全指示灯 through 通电连接阀闭合, equal the GetDO indices read by the output
        /// properties below; for example, 蜂鸣器 = 4 and SetBuzzer reads GetDO(4).
        /// </summary>
        public enum OutputName
        {
            安全指示灯,
            绿色指示灯,
            黄色指示灯,
            红色指示灯,
            蜂鸣器,
            复位灯,
            启动灯,
            双手启动灯,
            升降电磁阀上升,
            升降电磁阀下降,
            伸缩电磁阀收缩,
            伸缩电磁阀伸出,
            通电连接阀断开,
            通电连接阀闭合,
            产品通电,
            
        }


        /// <summary>
        /// 机台状态：急停、运行、停止、报警、就绪
        /// </summary>
        public enum MachineStatus
        {
            /// <summary>
            /// E_Stop has no case in the status handler, so entering it leaves every tower lamp
            /// that the handler controls switched off.
            /// </summary>
            E_Stop,
            Running,
            Stop,
            Alarm,
            Ready
        }

        /// <summary>
        /// The single instance created by CreateInstance. Ini and the alarm loop reach the card
        /// through this field rather than through this.
        /// </summary>
        private static ExternalTask externalTask;
        /// <summary>
        /// Lock used only by CreateInstance's double-checked creation.
        /// </summary>
        private static readonly object obj = new object();
        /// <summary>
        /// Makes a second ExecuteAlarm task wait until the current flash loop has finished.
        /// </summary>
        private static readonly object alarmLock = new object();
        /// <summary>
        /// Shared by the MachineState setter and Blink, so a state change and a blink step never
        /// write lamps at the same moment.
        /// </summary>
        private static readonly object lampLock = new object();
        /// <summary>
        /// Generation counter for Ready blinking, incremented each time Ready is entered. A blink
        /// task keeps running only while its captured number still equals this value.
        /// </summary>
        private int readyBlinks;

        public event EventHandler<MachineAlarmEventArgs> MachineAlarming;
        public bool IsAlarm { get; set; }
        /// <summary>
        /// Read on every cycle of the ExecuteAlarm flash loop. When true the buzzer stays off while
        /// the red light keeps flashing.
        /// </summary>
        public bool IsCloseBuzzer { get; set; }
        /// <summary>
        /// Static event; the constructor attaches the lamp handler, which captures the instance
        /// being built.
        /// </summary>
        private static event EventHandler MachineStatusChanged;

        private ExternalTask()
        {
            try
            {
                // Subscribed before Open, so a failure reported by Open reaches the message box
                // and the log.
                EC8001.ReturnValueException += EC8001_ReturnValueException;
                EC8001.Open();
                EC8001.StartScanDIAsync(1, 1, 10);
                EC8001.StartScanDOAsync(1, 1, 10);
                EC8001.InputStatusChanged += new System.EventHandler<EC8001.IOUnitInfoEventArgs>(EC8001_InputStatusChanged);
                // Each state change first switches off green, start, red, yellow and reset lamps,
                // so every state begins from the same lamp set. Alarm shows no steady lamp here
                // because ExecuteAlarm flashes the red light itself.
                MachineStatusChanged += (sender, e) =>
                 {
                     SetGreenLight = false;
                     SetStartLamp = false;
                     SetRedLight = false;
                     SetYellowLight = false;
                     SetResetLamp = false;
                     switch (MachineState)
                     {
                         case MachineStatus.Running:
                             SetGreenLight = true;
                             SetStartLamp = true;
                             break;
                         case MachineStatus.Stop:
                             SetYellowLight = true;
                             SetResetLamp = true;
                             break;
                         case MachineStatus.Ready:
                             // Example: the first entry into Ready makes readyBlinks 1, and that
                             // task toggles green and start every 500 ms. A change to Stop and
                             // back to Ready makes it 2, so task 1's next Blink returns false and
                             // it ends. Only the "on" call decides whether the loop continues.
                             var blinker = ++readyBlinks;
                             Task.Run(() =>
                             {
                                 while (Blink(blinker, true))
                                 {
                                     Thread.Sleep(500);
                                     Blink(blinker, false);
                                     Thread.Sleep(500);
                                 }                                 
                             });
                             break;
                         case MachineStatus.Alarm:
                             SetGreenLight = false;
                             SetStartLamp = false;
                             break;
                         default:
                             break;
                     }
                 };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 就绪闪烁：仍是这一次就绪时才亮灭绿灯与启动灯
        /// </summary>
        private bool Blink(int blinker, bool on)
        {
            // Checks the state and the generation under the same lock the setter uses. A blinker
            // that sees a newer state therefore stops before it can overwrite the new lamp
            // pattern.
            lock (lampLock)
            {
                if (MachineState != MachineStatus.Ready || blinker != readyBlinks)
                {
                    return false;
                }
                SetGreenLight = on;
                SetStartLamp = on;
                return true;
            }
        }

        /// <summary>
        /// Double-checked creation. If the constructor throws, externalTask stays null and the next
        /// call tries to open the card again.
        /// </summary>
        public static ExternalTask CreateInstance()
        {
            try
            {
                if (externalTask == null)
                {
                    lock (obj)
                    {
                        if (externalTask == null)
                        {
                            externalTask = new ExternalTask();
                        }
                    }
                }
                return externalTask;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void EC8001_ReturnValueException(object sender, Exception e)
        {
            // MessageBox.Show is modal, so the thread that raised the error waits here until the
            // operator closes the box. The entry is logged only after that.
            System.Windows.Forms.MessageBox.Show(e.Message, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            LogNetManager.LogNet.WriteException(sender.GetType().Name,e);
        }

        public enum RunType
        {
            Manual = 1,
            Auto,
        }

        /// <summary>
        /// Holds 0 until a mode input changes, and 0 matches neither Manual (1) nor Auto (2).
        /// </summary>
        public static RunType RunningType = default(RunType);

        /// <summary>
        /// 机台单个事件发生过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EC8001_InputStatusChanged(object sender, EC8001.IOUnitInfoEventArgs e)
        {
            // Only the inputs that changed in this scan are delivered. Addresses with no case,
            // such as the cylinder sensors, are ignored here and are polled through the Get...
            // properties instead.
            foreach (EC8001.IOUnitInfo io in e.ChangedIOs)
            {
                switch ((InputName)io.Address)
                {
                    case InputName.急停按钮:
                        // The E-stop reads false while pressed, so a falling edge starts the stop
                        // sequence.
                        if (!io.State)
                        {
                            if (E_StopButtonDown!=null)
                            {
                                E_StopButtonDown(this, new EventArgs());
                            }
                            MachineState = MachineStatus.E_Stop;
                            // Ini blocks inside EStop until the button is released, so it runs off
                            // the scan thread. Any failure, including the homing check's
                            // exception, is shown through the same warning box.
                            Task.Run(() =>
                            {
                                try
                                {
                                    Ini();
                                }
                                catch (Exception ex)
                                {
                                    EC8001_ReturnValueException(this, ex);
                                }
                            });
                        }
                        else
                        {
                            if (E_StopButtonUp != null)
                            {
                                E_StopButtonUp(this, new EventArgs());
                            }
                        }
                        break;
                    case InputName.启动按钮:
                        // Reacts only when the input turns true; the release is ignored.
                        if (io.State)
                        {
                            StartButtonClik(this, new EventArgs());
                        }
                        break;
                    case InputName.复位按钮:
                        if (io.State)
                        {
                            // The state changes to Stop (yellow and reset lamps) before
                            // subscribers of StopButtonClik run.
                            MachineState = MachineStatus.Stop;
                            StopButtonClik(this, new EventArgs());
                        }
                        break;
                    case InputName.双手启动按钮左:
                        break;
                    // Each change of this input, on or off, sets Manual; the 自动模式 case works the
                    // same way for Auto.
                    case InputName.手动模式:
                        RunningType = RunType.Manual;
                        break;
                    case InputName.自动模式:
                        RunningType = RunType.Auto;
                        break;
                    case InputName.双手启动按钮右:
                        break;
                    case InputName.光栅传感器:
                        // Stores the inverse of the light-curtain input. PickWeight5Kg pauses its
                        // cylinders while this is true, and it changes only when the scan reports
                        // a change.
                        _IsSafetySensor = !io.State;
                        break;
                    case InputName.锅盖开启状态感应上:
                        // The lid sensor states are copied into CookerTask's static properties on
                        // each change.
                        CookerTask.LidOpenedSensor = io.State;
                        break;
                    case InputName.锅盖开启状态感应下:
                        CookerTask.LidClosedSensor = io.State;
                        break;
                    default:
                        break;
                }
            }
        }

        public event EventHandler StartButtonClik;
        public event EventHandler StopButtonClik;

        public event EventHandler E_StopButtonDown;
        public event EventHandler E_StopButtonUp;

        public bool GetBtnStart
        {
            // Each input property reads GetDI at the index equal to its InputName value when
            // called.
            get
            {
                return EC8001.GetDI(0);
            }
        }
        public bool GetBtnReset
        {
            get
            {
                return EC8001.GetDI(1);
            }
        }
        /// <summary>
        /// True while the emergency stop is released: EStop loops until this is true, and the input
        /// handler treats false as pressed.
        /// </summary>
        public bool GetBtnEStop
        {
            get
            {
                return EC8001.GetDI(2);
            }
        }
        public bool GetBtnDoubleStart1
        {
            get
            {
                return EC8001.GetDI(3);
            }
        }
        public bool GetBtnManual
        {
            get
            {
                return EC8001.GetDI(4);
            }
        }
        public bool GetBtnAuto
        {
            get
            {
                return EC8001.GetDI(5);
            }
        }
        /// <summary>
        /// While the curtain is clear this is true: PlaceWeight5Kg moves only while it is true, and
        /// StartCheckSensorTimeout clears its alarm on true.
        /// </summary>
        public bool GetSafetySensor
        {
            get
            {
                return EC8001.GetDI(6);
            }
        }
        public bool GetBtnDoubleStart2
        {
            get
            {
                return EC8001.GetDI(7);
            }
        }
        /// <summary>
        /// 顶升气缸 原点
        /// </summary>
        public bool GetUpDownSensor1
        {
            get
            {
                return EC8001.GetDI(8);
            }
        }
        /// <summary>
        /// 顶升气缸 动点
        /// </summary>
        public bool GetUpDownSensor2
        {
            get
            {
                return EC8001.GetDI(9);
            }
        }
        /// <summary>
        /// 伸出气缸 原点
        /// </summary>
        public bool GetLeftRightSensor1
        {
            get
            {
                return EC8001.GetDI(10);
            }
        }
        /// <summary>
        /// 伸出气缸 动点
        /// </summary>
        public bool GetLeftRightSensor2
        {
            get
            {
                return EC8001.GetDI(11);
            }
        }
        /// <summary>
        /// 砝码归位
        /// </summary>
        public bool GetWeightSensor1
        {
            get
            {
                return EC8001.GetDI(12);
            }
        }
        /// <summary>
        /// 砝码到位
        /// </summary>
        public bool GetWeightSensor2
        {
            get
            {
                return EC8001.GetDI(13);
            }
        }
        /// <summary>
        /// 产品通电气缸 原点
        /// </summary>
        public bool GetPowerOnSensor1
        {
            get
            {
                return EC8001.GetDI(14);
            }
        }
        /// <summary>
        /// 产品通电气缸 动点
        /// </summary>
        public bool GetPowerOnSensor2
        {
            get
            {
                return EC8001.GetDI(15);
            }
        }
        /// <summary>
        /// 开关气缸 原点
        /// </summary>
        public bool GetSwitchSensor1
        {
            get
            {
                return EC8001.GetDI(16);
            }
        }
        /// <summary>
        /// 开关气缸 动点
        /// </summary>
        public bool GetSwitchSensor2
        {
            get
            {
                return EC8001.GetDI(17);
            }
        }
        /// <summary>
        /// 开锅盖气缸 上
        /// </summary>
        public bool GetOpenLidSensor1
        {
            get
            {
                return EC8001.GetDI(18);
            }
        }
        /// <summary>
        /// 开锅盖气缸 下
        /// </summary>
        public bool GetOpenLidSensor2
        {
            get
            {
                return EC8001.GetDI(19);
            }
        }

        /// <summary>
        /// 安全门 左
        /// </summary>
        public bool GetSafetyDoor1
        {
            get
            {
                return EC8001.GetDI(20);
            }
        }
        /// <summary>
        /// 安全门 右
        /// </summary>
        public bool GetSafetyDoor2
        {
            get
            {
                return EC8001.GetDI(21);
            }
        }
        /// <summary>
        /// 安全光幕
        /// </summary>
        public bool SetSafetyLamp
        {
            // Each output property reads GetDO at a zero-based index n and writes SetDO(1, n + 1,
            // value); every output below keeps this offset of one, e.g. here GetDO(0) and SetDO(1,
            // 1, value).
            get
            {
                return EC8001.GetDO(0);
            }
            set
            {
                EC8001.SetDO(1, 1, value);
            }
        }
        /// <summary>
        /// Written by the status handler and, in Ready, by the blinker through Blink.
        /// </summary>
        public bool SetGreenLight
        {
            get
            {
                return EC8001.GetDO(1);
            }
            set
            {
                EC8001.SetDO(1, 2, value);
            }
        }
        public bool SetYellowLight
        {
            get
            {
                return EC8001.GetDO(2);
            }
            set
            {
                EC8001.SetDO(1, 3, value);
            }
        }
        public bool SetRedLight
        {
            get
            {
                return EC8001.GetDO(3);
            }
            set
            {
                EC8001.SetDO(1, 4, value);
            }
        }
        /// <summary>
        /// Toggled every 500 ms by the ExecuteAlarm flash loop while alarms remain.
        /// </summary>
        public bool SetBuzzer
        {
            get
            {
                return EC8001.GetDO(4);
            }
            set
            {
                EC8001.SetDO(1, 5, value);
            }
        }
        public bool SetResetLamp
        {
            get
            {
                return EC8001.GetDO(5);
            }
            set
            {
                EC8001.SetDO(1, 6, value);
            }
        }
        public bool SetStartLamp
        {
            get
            {
                return EC8001.GetDO(6);
            }
            set
            {
                EC8001.SetDO(1, 7, value);
            }
        }
        public bool SetDoubleStartLamp
        {
            get
            {
                return EC8001.GetDO(7);
            }
            set
            {
                EC8001.SetDO(1, 8, value);
            }
        }
        /// <summary>
        /// Up true with Down false returns the lift cylinder to its origin (GetUpDownSensor1); Down
        /// true drives it to GetUpDownSensor2 in PlaceWeight5Kg.
        /// </summary>
        public bool SetUpValve
        {
            get
            {
                return EC8001.GetDO(8);
            }
            set
            {
                EC8001.SetDO(1, 9, value);
            }
        }

        public bool SetDownValve
        {
            get
            {
                return EC8001.GetDO(9);
            }
            set
            {
                EC8001.SetDO(1, 10, value);
            }
        }

        /// <summary>
        /// Left true returns the extension cylinder to GetLeftRightSensor1; Right true extends it
        /// toward GetLeftRightSensor2 in PlaceWeight5Kg.
        /// </summary>
        public bool SetLeftValve
        {
            get
            {
                return EC8001.GetDO(10);
            }
            set
            {
                EC8001.SetDO(1, 11, value);
            }
        }
        /// <summary>
        /// 伸缩电磁阀 伸出
        /// </summary>
        public bool SetRightValve
        {
            get
            {
                return EC8001.GetDO(11);
            }
            set
            {
                EC8001.SetDO(1, 12, value);
            }
        }

        public bool SetPowerOffValve
        {
            get
            {
                return EC8001.GetDO(12);
            }
            set
            {
                EC8001.SetDO(1, 13, value);
            }
        }

        /// <summary>
        /// PowerOn holds this true until GetPowerOnSensor2, and PowerOff holds it false until
        /// GetPowerOnSensor1.
        /// </summary>
        public bool SetPowerOnValve
        {
            get
            {
                return EC8001.GetDO(13);
            }
            set
            {
                EC8001.SetDO(1, 14, value);
            }
        }
        /// <summary>
        /// 开关气缸 关机方向
        /// </summary>
        public bool SetSwitchOffValve
        {
            get
            {
                return EC8001.GetDO(14);
            }
            set
            {
                EC8001.SetDO(1, 15, value);
            }
        }
        /// <summary>
        /// 开关气缸 开机方向
        /// </summary>
        public bool SetSwitchOnValve
        {
            // PowerOn and PowerOff each drive this true until GetSwitchSensor2, then false until
            // GetSwitchSensor1.
            get
            {
                return EC8001.GetDO(15);
            }
            set
            {
                EC8001.SetDO(1, 16, value);
            }
        }
        /// <summary>
        /// 产品通电
        /// </summary>
        public bool SetPowerOn
        {
            // Switched on by PowerOn only after the power-on cylinder has reached
            // GetPowerOnSensor2.
            get
            {
                return EC8001.GetDO(16);
            }
            set
            {
                EC8001.SetDO(1, 17, value);
            }
        }
        /// <summary>
        /// 急停
        /// </summary>
        private void EStop()
        {
            // The body runs at least once and then every 50 ms until GetBtnEStop reads true.
            // Outputs are rewritten while the button stays pressed, and the calling thread is held
            // for that whole time.
            do
            {
                SetSafetyLamp = false;
                SetGreenLight = false;
                SetYellowLight = false;
                SetRedLight = false;
                SetBuzzer = false;
                SetResetLamp = false;
                SetStartLamp = false;
                SetDoubleStartLamp = false;
                SetUpValve = false;
                SetDownValve = false;
                SetLeftValve = false;
                SetRightValve = false;
                SetPowerOnValve = false;
                SetSwitchOnValve = false;
                SetPowerOn = false;
                System.Threading.Thread.Sleep(50);
            } while (!GetBtnEStop);
        }



        /// <summary>
        /// 运动部件初始状态化
        /// </summary>
        public void Ini()
        {
            try
            {
                //复位状态
                EStop();
                // Homing starts only after the release plus a 300 ms pause.
                Thread.Sleep(300);
                //光幕 ，3色灯，蜂鸣器，绿色，红色指示灯,启动灯，复位灯，通电开关关闭
                SetSafetyLamp = false;
                SetGreenLight = false;
                SetYellowLight = false;
                SetRedLight = false;
                SetBuzzer = false;
                SetResetLamp = false;
                SetStartLamp = false;
                SetDoubleStartLamp = false;
                //寻原
                SetUpValve = true;
                // The lift is homed first and given 1 s before the extension cylinder is sent
                // home.
                SetDownValve = false;
                Thread.Sleep(1000);
                SetLeftValve = true;
                SetRightValve = false;

                SetPowerOnValve = false;//关
                SetSwitchOnValve = false;//关
                SetPowerOn = false;//通电关

                // A second 1 s pause lets the cylinders settle before their home sensors are read.
                Thread.Sleep(1000);

                #region 判断是否复位
                // Each input found away from home adds one line. For example, a held start button
                // and an unhomed lift give two lines joined by \r\n, so the exception message is
                // two lines long.
                List<string> warningMsgList = new List<string>();
                //IN1
                if (externalTask.GetBtnStart)
                    warningMsgList.Add("IN1-1\t启动按钮状态不是初始位置");
                if (externalTask.GetBtnReset)
                    warningMsgList.Add("IN1-2\t复位按钮状态不是初始位置");
                if (externalTask.GetBtnDoubleStart1)
                    warningMsgList.Add("IN1-3\t双手启动左按钮状态不是初始位置");
                //IN2
                if (!externalTask.GetUpDownSensor1)
                    warningMsgList.Add("IN2-1\t顶升气缸状态不是初始位置");
                if (!externalTask.GetLeftRightSensor1)
                    warningMsgList.Add("IN2-3\t伸出气缸状态不是初始位置");
                if (!externalTask.GetWeightSensor1)
                    warningMsgList.Add("IN2-5\t砝码归位状态不是初始位置");
                if (!externalTask.GetPowerOnSensor1)
                    warningMsgList.Add("IN2-7\t产品通电气缸状态不是初始位置");
                //IN3
                if (!externalTask.GetSwitchSensor1)
                    warningMsgList.Add("IN3-1\t开关气缸状态不是初始位置");
                if (warningMsgList.Count != 0)
                {
                    // When this throws, GoHomeState and MachineState are left unchanged, which is
                    // E_Stop when Ini was called from the input handler.
                    throw new Exception(string.Join("\r\n", warningMsgList));
                }
                #endregion
                // Only Ini sets GoHomeState, and nothing in this class clears it afterwards.
                GoHomeState = true;

                // Entering Ready makes the status handler start blinking green and start lamps.
                MachineState = MachineStatus.Ready;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ExecuteAlarm(string info)
        {
            // Setting Alarm switches the steady lamps off before subscribers receive the text.
            MachineState = MachineStatus.Alarm;
            if (MachineAlarming!=null)
            {
                MachineAlarming(this, new MachineAlarmEventArgs() { Info = info });
            }
            Task.Run(() =>
            {
                // The count is checked outside the lock and again inside it. A task queued behind
                // a running flash loop rechecks once that loop has ended, finds zero and exits, so
                // only one loop flashes at a time.
                if (Alarm.Alarms.Count>0)
                {
                    lock (alarmLock)
                    {
                        if (Alarm.Alarms.Count > 0)
                        {
                            // One cycle is 500 ms with red and buzzer off, then 500 ms with them
                            // on. The loop ends only when Alarm.Alarms is empty, and both outputs
                            // are then switched off.
                            while (Alarm.Alarms.Count > 0)
                            {
                                externalTask.SetBuzzer = false;
                                externalTask.SetRedLight = false;
                                Thread.Sleep(500);
                                if (!IsCloseBuzzer)
                                {
                                    externalTask.SetBuzzer = true;
                                }
                                externalTask.SetRedLight = true;
                                Thread.Sleep(500);
                            }
                            externalTask.SetBuzzer = false;
                            externalTask.SetRedLight = false;
                        }
                    }
                }
            });
        }

        public bool GoHomeState { get; private set; }

        /// <summary>
        /// Starts false and is updated only by the light-curtain input change event.
        /// </summary>
        bool _IsSafetySensor = false;
       
        /// <summary>
        /// Shared by every monitoring loop started by StartCheckSensorTimeout, so
        /// StopCheckSensorTimeout stops all of them after their current pass.
        /// </summary>
        bool _IsCheckSensorTimeout = false;

        /// <summary>
        /// Milliseconds that CheckValveSensor waits for a sensor before raising an alarm.
        /// </summary>
        int _SensorTimeout = 20000;
        public void StopCheckSensorTimeout()
        {
            _IsCheckSensorTimeout = false;
        }

        public void StartCheckSensorTimeout()
        {
            Task.Run(() =>
            {
                // The loop has no pause between passes. Each pass creates Alarm objects for the
                // curtain and both doors, passing true when the fault is present and false
                // otherwise, with the same message in both cases.
                _IsCheckSensorTimeout = true;
                while (_IsCheckSensorTimeout)
                {
                    if (GetSafetySensor)
                    {
                        new Alarm(false, "光栅被遮挡！");
                    }
                    else
                    {
                        // A blocked curtain is reported only while the curtain output reads on,
                        // which PlaceWeight5Kg sets and PickWeight5Kg clears.
                        if (SetSafetyLamp)
                        {
                            new Alarm(true, "光栅被遮挡！");
                        }
                    }

                    if (GetSafetyDoor1)
                    {
                        new Alarm(false, "左安全门被打开！");
                    }
                    else
                    {
                        new Alarm(true, "左安全门被打开！");
                    }

                    if (GetSafetyDoor2)
                    {
                        new Alarm(false, "右安全门被打开！");
                    }
                    else
                    {
                        new Alarm(true, "右安全门被打开！");
                    }
                }
            });
        }

        /// <summary>
        /// One stopwatch for every call, so only one valve's wait is timed at a time.
        /// </summary>
        Stopwatch valveWatch = null;
        private void CheckValveSensor(bool outPutValue, bool inputSensor, string sensorName)
        {

            try
            {
                // Nothing is checked while the output is off, and an existing stopwatch keeps
                // running.
                if (outPutValue)
                {                    
                    if (!inputSensor)
                    {
                        // The first call that finds the sensor missing only starts the timer.
                        // Later calls alarm once 20000 ms have passed, so with a call every 100 ms
                        // the alarm fires on about the 200th call.
                        if (valveWatch==null)
                        {
                            valveWatch = new Stopwatch();
                            valveWatch.Start();
                            return;
                        }
                        if (valveWatch.ElapsedMilliseconds>=_SensorTimeout)
                        {
                            new Alarm(true, sensorName + "未到位！");
                            return;
                        }
                    }
                    else
                    {
                        // The sensor arrived, so the timer is discarded and the matching alarm is
                        // created with false.
                        if (valveWatch!=null)
                        {
                            valveWatch.Stop();
                            valveWatch = null;
                        }
                        new Alarm(false, sensorName + "未到位！");
                        return;
                    }
                }
            }
            catch (Exception)
            {

                throw;
            }
        }        

        /// <summary>
        /// 开机
        /// </summary>     
        [RegisterCommand("PowerOn", "开启电源",new string[] { "预期结果" })]
        public ExternalTaskResult PowerOn(string expectation)
        {
            // Operator cancel on the scan dialog returns IsSuccess false before any output
            // changes. After a scan the barcode goes to CookerTask.ProductSN, and the method
            // blocks until both two-hand buttons read true in the same 100 ms poll, with no time
            // limit.
            try
            {
                ExternalTaskResult result = new ExternalTaskResult();                
                
                var pcbInfo = Evvalix_MES.PcbInfo.CreateInstance();
                FrmScanner frmScanner = FrmScanner.CreateInstance();
                frmScanner.Title = "请扫描产品自身条码：";
                frmScanner.Intercept = true;
                // Both lengths come from the shared PcbInfo instance.
                frmScanner.TotalLength = pcbInfo.CutLength;
                frmScanner.TargetLength = pcbInfo.SnLength;
                if (frmScanner.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    result.IsSuccess = false;
                    return result;
                }
                else
                {
                    CookerTask.ProductSN = frmScanner.Barcode;
                }
                //等待双手按下
                do
                {
                    Thread.Sleep(100);
                } while (!GetBtnDoubleStart1 || !GetBtnDoubleStart2);
                //双手启动灯
                SetDoubleStartLamp = true;

                // The valve is rewritten every 100 ms until the cylinder reports
                // GetPowerOnSensor2, and only then is the product powered.
                do
                {
                    //产品通电气缸 动点
                    SetPowerOnValve = true;
                    Thread.Sleep(100);
                } while (!GetPowerOnSensor2);
                //产品通电
                SetPowerOn = true;
                Thread.Sleep(1000);

                //开关气缸 动点方向
                do
                {
                    // This loop and the next have no pause: the valve is rewritten continuously
                    // until the cylinder reaches GetSwitchSensor2, held there 300 ms, then
                    // retracted until GetSwitchSensor1.
                    SetSwitchOnValve = true;
                } while (!GetSwitchSensor2);
                Thread.Sleep(300);

                do
                {
                    //开关气缸 原点
                    SetSwitchOnValve = false;
                } while (!GetSwitchSensor1);

                result.IsSuccess = true;
                result.Data = "Finish";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 关机
        /// </summary>       
        [RegisterCommand("PowerOff", "关闭电源", new string[] { "预期结果" })]
        public ExternalTaskResult PowerOff(string expectation)
        {
            try
            {
                // Reverses PowerOn: the switch cylinder is cycled first, product power is cut 100
                // ms later, and the power-on cylinder is retracted 300 ms after that.
                do
                {
                    //开关气缸 动点方向
                    SetSwitchOnValve = true;
                } while (!GetSwitchSensor2);

                do
                {
                    //开关气缸 原点
                    SetSwitchOnValve = false;
                } while (!GetSwitchSensor1);
                Thread.Sleep(100);

                //产品通电关
                SetPowerOn = false;
                Thread.Sleep(300);

                do
                {
                    //产品通电气缸 原点
                    SetPowerOnValve = false;
                } while (!GetPowerOnSensor1);

                // The two-hand lamp turned on by PowerOn is switched off only here.
                SetDoubleStartLamp = false;

                ExternalTaskResult result = new ExternalTaskResult();
                result.IsSuccess = true;
                result.Data = "Finish";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 砝码装载
        /// </summary>
        /// <returns></returns>        
        [RegisterCommand("PlaceWeight5Kg", "放置砝码", new string[] { "预期结果" })]
        public ExternalTaskResult PlaceWeight5Kg(string expecation)
        {
            // Powers the curtain and releases the retract valve before extending. The extend valve
            // is forced off for as long as GetSafetySensor reads false, so a blocked curtain
            // pauses the stroke. The stroke resumes once the curtain clears.
            try
            {
                //安全光栅电源
                SetSafetyLamp = true;
                //伸出气缸 原点方向
                SetLeftValve = false;
                // Repeats until the extension cylinder and the weight position sensor both report
                // true.
                do
                {

                    while (!GetSafetySensor)
                    {
                        SetRightValve = false;
                        Thread.Sleep(1);
                    }

                    //伸出气缸 动点方向电磁阀
                    SetRightValve = true;
                    Thread.Sleep(1);
                } while (!GetLeftRightSensor2 || !GetWeightSensor2);

                //最后推到位
                Thread.Sleep(2000);

                //顶升气缸 原点方向
                SetUpValve = false;
                // The lift is lowered toward GetUpDownSensor2 under the same curtain pause as the
                // extension.
                do
                {
                    while (!GetSafetySensor)
                    {
                        SetDownValve = false;
                        Thread.Sleep(1);
                    }
                    Thread.Sleep(1);
                    SetDownValve = true;
                } while (!GetUpDownSensor2);
                ExternalTaskResult result = new ExternalTaskResult();
                result.IsSuccess = true;
                result.Data = "Finish";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 砝码回收
        /// </summary>
        /// <returns></returns>        
        [RegisterCommand("PickWeight5Kg", "回收砝码", new string[] { "预期结果" })]
        public ExternalTaskResult PickWeight5Kg(string expectation)
        {
            try
            {
                //顶升气缸 下降
                SetDownValve = false;
                do
                {
                    // Pauses on the cached _IsSafetySensor flag rather than reading the input
                    // directly. True here matches GetSafetySensor being false in PlaceWeight5Kg.
                    while (_IsSafetySensor)
                    {
                        SetUpValve = false;
                        Thread.Sleep(1);
                    }
                    Thread.Sleep(5);
                    //顶升气缸 上升
                    SetUpValve = true;
                } while (!GetUpDownSensor1);

                //伸出气缸 记录砝码
                SetRightValve = false;
                // Retracts until both the extension home sensor and the weight return sensor are
                // true, then switches the curtain off.
                do
                {
                    while (_IsSafetySensor)
                    {
                        SetLeftValve = false;
                        Thread.Sleep(1);
                    }
                    //伸出气缸 记录砝码
                    SetLeftValve = true;
                    Thread.Sleep(5);
                } while (!GetLeftRightSensor1 || !GetWeightSensor1);
                SetSafetyLamp = false;
                ExternalTaskResult result = new ExternalTaskResult();
                result.IsSuccess = true;
                result.Data = "Finish";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }       
        /// <summary>
        /// 读取编码器
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <param name="hiLimit">上限</param>
        /// <param name="loLimit">下限</param>
        /// <returns></returns>
        [RegisterCommand("ReadPluse", "读取编码器", new string[] { "预期结果", "上限", "下限" })]
        public ExternalTaskResult ReadPluse(string expectation, int hiLimit, int loLimit)
        {
            try
            {
                int pulse1 = (int)EC8001.GetPulse(1, 1);
                // Example with loLimit 0 and hiLimit 100: a pulse of 50 succeeds, while 100 fails
                // because Compare excludes both limits. The count is returned as text either way.
                ExternalTaskResult result = Compare(pulse1, hiLimit, loLimit);
                result.Data = pulse1.ToString();
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("ClearPluse", "清除编码器脉冲", new string[] { "预期结果" })]
        public ExternalTaskResult ClearPluse(string expectation)
        {
            try
            {
                EC8001.ClearPulse(1, 1);
                // The read after clearing is discarded; the result always reports success once
                // neither call throws.
                EC8001.GetPulse(1, 1);
                return new ExternalTaskResult { IsSuccess = true, Data = "Finish" };
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("ReadOffsetValue", "预期结果", new string[] { "读取位移传感器值", "上限", "下限" })]
        public ExternalTaskResult ReadOffsetValue(string expectation, int hiLimit, int loLimit)
        {
            try
            {
                ExternalTaskResult result = new ExternalTaskResult();
                short analogValue = EC8001.GetAI(1, 1);
                // The reading is mapped linearly so that l gives 0 and h gives 10. Example: 19633
                // gives (19633 − 6520) × 10 / 26225 ≈ 5.000.
                int h = 32745;
                int l = 6520;
                double coe = 10d / (h - l);
                double displacement = (analogValue - l) * coe;
                // Both limits are excluded, as in Compare. When the value is outside them
                // IsSuccess is not assigned here, but the formatted value is still returned.
                if (loLimit < displacement && displacement < hiLimit)
                {
                    result.IsSuccess = true;
                }
                result.Data = displacement.ToString("0.000");
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private ExternalTaskResult Compare(double data, double hiLimit, double loLimit)
        {
            ExternalTaskResult externalTaskResult = new ExternalTaskResult();
            // Example with limits 0 and 10: a value of 10 fails and 9.9 succeeds.
            if (loLimit < data && data < hiLimit)
                externalTaskResult.IsSuccess = true;
            else
                externalTaskResult.IsSuccess = false;
            return externalTaskResult;
        }

        public void EndTask()
        {
            // Scanning stops and a 300 ms pause passes before the card is closed. externalTask
            // stays set, so a later CreateInstance returns this closed instance without opening
            // the card again.
            EC8001.StopScanDI();
            EC8001.StopScanDO();            
            Thread.Sleep(300);
            EC8001.Close();
            StopCheckSensorTimeout();
        }
    }
}
