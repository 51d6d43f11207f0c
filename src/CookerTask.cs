/*
 * Runs production-line tests on a cooker connected over a serial port, with each public method
 * marked by RegisterCommand standing as one named test step that returns a RiceCookerResult. A
 * step builds a request frame with one of the Message objects, then sends it and reads the reply
 * through the single shared SerialPortExtend. Most steps retry up to three times and accept the
 * first reply that passes CompareFunc1Code. Sensor polling through GetAllStateInfo decodes one
 * status reply into the private fields, and the check methods and the lid and stir loops then read
 * those fields. The cached values stay in place between calls, so a check such as CheckNTC1 sees
 * whatever the most recent poll left. Current traces and calibration values are appended to a text
 * file named after the static ProductSN, so that value should be set before any step that logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyai.ProjectTEK.CommandFrame;
using Communication;
using System.Diagnostics;
using System.Windows.Forms;
using MessageInfoBox;
using System.IO;
using System.Threading;
using FileHelper;

namespace Evvalix
{
    public class CookerTask
    {
        #region 串口相关  

        /// <summary>
        /// One message builder per device area; each produces request frames and validates replies
        /// for its own function code.
        /// </summary>
        Message.Motor motor;
        Message.HostInfo hostInfo;
        Message.Heat heat;
        Message.Weigh weigh;
        Message.Bluetooth bluetooth;
        Message.LidAdjust lidAdjust;
        /// <summary>
        /// A single chart window shared by the lid-opening, lid-closing and stir-current loops;
        /// each loop shows it, feeds samples and closes it before returning.
        /// </summary>
        FrmCurrentDataChart frmCurrentDataChart = new FrmCurrentDataChart();
        ExternalTask externalTask = ExternalTask.CreateInstance();
        FrmTip frmTip = new FrmTip();
        List<byte> stateInfoList = new List<byte>();


        SerialPortExtend serialPort;
        /// <summary>
        /// Lazily created singleton shared by every caller; see CreateInstance for how the port
        /// argument is handled.
        /// </summary>
        static CookerTask _instance;
        static object syncObj = new object();

        /// <summary>
        /// Double-checked locking creates the instance once; the port passed on later calls is
        /// discarded, so the first caller's port is the one every command uses.
        /// </summary>
        public static CookerTask CreateInstance(SerialPortExtend _serialPort)
        {
            if (_instance == null)
            {
                // The second null test inside the lock stops two threads that both passed the
                // outer test from each building an instance.
                lock (syncObj)
                {
                    if (_instance == null)
                    {
                        _instance = new CookerTask(_serialPort);
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Private so construction only happens through CreateInstance; the constructor builds one
        /// message builder for each device area and keeps the port.
        /// </summary>
        private CookerTask(SerialPortExtend _serialPort)
        {
            serialPort = _serialPort;
            motor = new Message.Motor();
            hostInfo = new Message.HostInfo();
            heat = new Message.Heat();
            weigh = new Message.Weigh();
            bluetooth = new Message.Bluetooth();
            lidAdjust = new Message.LidAdjust();
        }

        #endregion

        #region 字段

        /// <summary>
        /// 按钮按下
        /// </summary>
        bool isSpinButtonDown;

        /// <summary>
        /// 按钮释放
        /// </summary>
        bool isSpinButtonUp;

        /// <summary>
        /// 按钮正转
        /// </summary>
        bool isSpinButtonP;

        /// <summary>
        /// 按钮反转
        /// </summary>
        bool isSpinButtonN;

        /// <summary>
        /// 左右编种电流
        /// </summary>
        short lidCurrent;

        /// <summary>
        /// 搅拌电机电流
        /// </summary>
        short stirCurrent;

        /// <summary>
        /// Cast directly from a raw status byte in GetLidStatus, so a byte outside 1 to 3 yields an
        /// enum value with no named member.
        /// </summary>
        LidStateMode lidState;

        /// <summary>
        /// True when the sensor byte at payload offset 8 equals 0x01; CheckSlice treats true as "no
        /// spatula fitted".
        /// </summary>
        bool isHallAlarm;

        byte pulse;

        byte direction;

        short weight;

        short ntc1;

        short ntc2;

        bool microswitch;

        byte productType;


        /// <summary>
        /// True when payload offset 17 is 0x00, which CheckFlue treats as the flue being installed.
        /// </summary>
        bool isFlue;


        short lidUpPulse;

        short ad_Max;

        short ad_Min;

        #endregion

        #region 属性

        public bool IsSpinButtonDown
        {
            get
            {
                return isSpinButtonDown;
            }
        }
        public bool IsSpinButtonUp
        {
            get
            {
                return isSpinButtonUp;
            }
        }
        public bool IsSpinButtonP
        {
            get
            {
                return isSpinButtonP;
            }
        }
        public bool IsSpinButtonN
        {
            get
            {
                return isSpinButtonN;
            }
        }
        public short LidCurrent
        {
            get
            {
                return lidCurrent;
            }
        }
        public short StirCurrent
        {
            get
            {
                return stirCurrent;
            }
        }
        public LidStateMode LidState
        {
            get
            {
                return lidState;
            }
        }
        public bool IsHallAlarm
        {
            get
            {
                return isHallAlarm;
            }
        }
        public byte Pulse
        {
            get
            {
                return pulse;
            }
        }
        public byte Direction
        {
            get
            {
                return direction;
            }
        }
        public short Weight
        {
            get
            {
                return weight;
            }
        }

        public short NTC1
        {
            get
            {
                return ntc1;
            }
        }

        public short NTC2
        {
            get
            {
                return ntc2;
            }
        }

        public bool Microswitch
        {
            get
            {
                return microswitch;
            }
        }

        public byte ProductType
        {
            get
            {
                return productType;
            }
        }
        
        public bool IsFlue
        {
            get
            {
                return isFlue;
            }
        }

        public short LidUpPulse
        {
            get
            {
                return lidUpPulse;
            }
        }

        public short AD_Max
        {
            get
            {
                return ad_Max;
            }
        }

        public short AD_Min
        {
            get
            {
                return ad_Min;
            }
        }

        /// <summary>
        /// 内部SN
        /// </summary>
        public string SN
        {
            get;set;
        }

        /// <summary>
        /// 锅盖开启传感器
        /// </summary>
        public static bool LidOpenedSensor
        {
            get;set;
        }


        /// <summary>
        /// 锅盖关闭传感器
        /// </summary>
        public static bool LidClosedSensor
        {
            get;set;
        }

        /// <summary>
        /// 产品外部SN
        /// </summary>
        public static string ProductSN
        {
            get;set;
        }

        #endregion

        #region 枚举

        public enum LidStateMode
        {
            Opening=1,

            Closing=2,

            Stopped=3
        }
        #endregion

        #region 开关锅盖操作

        /// <summary>
        /// Passes only if the board answers and its ASCII payload contains requementVersion, e.g. a
        /// reply "V1.2.3" passes for "1.2".
        /// </summary>
        [RegisterCommand("ReadVersion", "读取主板版本号", "实际需要的版本内容")]
        public RiceCookerResult ReadVersion(string requementVersion)
        {
            try
            {
                return CommonSN(hostInfo.ReadVersion(), requementVersion);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the static ProductSN and then requires the reply text to contain that same
        /// ProductSN, so ProductSN must be set first.
        /// </summary>
        [RegisterCommand("WriteSN", "写入SN到主机", "期待结果")]
        public RiceCookerResult WriteSN(string expectation)
        {
            try
            {
                return CommonSN(hostInfo.WriteSN(ProductSN), ProductSN);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses CommonMethod, so success only means a reply with a matching function code arrived
        /// within three tries.
        /// </summary>
        [RegisterCommand("WriteDate", "写入日期到主机", "需要写入的实际日期")]
        public RiceCookerResult WriteDate(string date)
        {
            try
            {
                return CommonMethod(hostInfo, hostInfo.WriteDate(date), date.Length, "写入测试日期");
            }
            catch (Exception)
            {
                throw;
            }
        }


        [RegisterCommand("ReadSN", "读取主机条形码SN", "实际的SN")]
        public RiceCookerResult ReadSN(string sn)
        {
            try
            {
                return CommonSN(hostInfo.ReadSN(), sn);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the frame up to three times and stops at the first reply whose function code
        /// matches; only then is the text comparison made, so a non-matching reply never sets Data.
        /// </summary>
        private RiceCookerResult CommonSN(byte[] sendDatas, string sn)
        {
            try
            {
                RiceCookerResult rst = new RiceCookerResult();

                for (int i = 0; i < 3; i++)
                {
                    serialPort.Send(sendDatas);

                    byte[] buffer = serialPort.Received();

                    rst.IsSuccess = hostInfo.CompareFunc1Code(buffer);
                    if (rst.IsSuccess)
                    {
                        // Byte 3 of the reply is taken as the payload length and the payload
                        // starts at byte 4; e.g. a reply with buffer[3] = 6 yields the six ASCII
                        // characters at indices 4 to 9.
                        rst.Data = Encoding.ASCII.GetString(buffer.Skip(4).Take(buffer[3]).ToArray());

                        // A substring test, not equality: an expected value of "" would pass any
                        // readable reply.
                        rst.IsSuccess = rst.Data.Contains(sn);
                        break;
                    }
                }


                return rst;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Logs the lid calibration limits cached by the last GetAllStateInfo call; it sends
        /// nothing itself, so a sensor poll must run earlier for the logged values to be current.
        /// </summary>
        [RegisterCommand("RecordAD", "记录AD值", "预期结果")]
        public RiceCookerResult RecordAD(string expectation)
        {
            try
            {
                CurrentDataLog("锅盖AD_Max", AD_Max.ToString());
                CurrentDataLog("锅盖AD_Min", AD_Min.ToString());

                return new RiceCookerResult()
                {
                    IsSuccess = true,
                    Data = "Finish"
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The state argument is narrowed to a byte for the frame; 0 and 1 map directly to the
        /// adjust command.
        /// </summary>
        [RegisterCommand("LidAdjusting", "开关盖校准", "预期结果", "状态（0:关闭校准，1：开启校准）")]
        public RiceCookerResult LidAdjusting(string expectation, int state)
        {
            return CommonMethod<Message.LidAdjust>(lidAdjust, lidAdjust.Adjust((byte)state), 1, "开关盖校准");
        }

        /// <summary>
        /// Two phases: the motor command must be acknowledged first, and only then is the lid
        /// motion polled; if the command fails, no chart is shown and nothing is logged.
        /// </summary>
        [RegisterCommand("OpenLid", "打开锅盖", "预期结果", "执行超时时间,单位：ms")]
        public RiceCookerResult OpenLid(string expectation, int timeout)
        {
            try
            {
                // The step result keeps the hex reply in Data while its success flag is replaced
                // by the outcome of the motion wait.
                RiceCookerResult result = CommonMethod<Message.Motor>(motor, motor.OpenLid(), 1, "锅盖电机开");

                if (result.IsSuccess)
                {

                    result.IsSuccess = OnLidOpening(timeout).IsSuccess;
                }
                
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("CloseLid", "关闭锅盖", "预期结果", "执行超时时间,单位：ms")]
        public RiceCookerResult CloseLid(string expectation,int timeout)
        {
            try
            {
                RiceCookerResult result = CommonMethod<Message.Motor>(motor, motor.CloseLid(), 1, "锅盖电机关");

                if (result.IsSuccess)
                {
                    result.IsSuccess = OnLidClosing(timeout).IsSuccess;
                }

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 锅盖正在开启时
        /// </summary>
        public event EventHandler LidOpening;

        /// <summary>
        /// 锅盖开启过程中
        /// </summary>
        /// <param name="timeout"></param>
        private RiceCookerResult OnLidOpening(int timeout)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                result.IsSuccess = true;

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                frmCurrentDataChart.ShowChart();

                List<short> currentRecords = new List<short>();

                frmCurrentDataChart.Title = "锅盖开启电流曲线图";

                do
                {
                    // Subscribers get a callback on every poll, before the sleep and the status
                    // read, which lets outside code refresh LidOpenedSensor.
                    LidOpening?.Invoke(this, new EventArgs());

                    Thread.Sleep(100);

                    GetAllStateInfo();


                    frmCurrentDataChart.Data = lidCurrent;
                    currentRecords.Add(lidCurrent);

                    // Timeout is checked after each sample, so e.g. timeout 3000 fails on the
                    // first sample taken after 3000 ms, with CmdException describing the timeout.
                    if (stopwatch.ElapsedMilliseconds > timeout)
                    {
                        result.IsSuccess = false;
                        result.CmdException = new Exception("执行锅盖开启任务超时");
                        break;
                    }
                } while (LidState != LidStateMode.Stopped && !LidOpenedSensor);

                // A half-second pause after the loop ends gives the motor time to settle before
                // the chart is closed.
                Thread.Sleep(500);

                frmCurrentDataChart.CloseChart();

                //记录锅盖开盖电流数据
                CurrentDataLog("开盖电流", string.Join(",", currentRecords));

                return result;

            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 锅盖正在关闭时
        /// </summary>
        public event EventHandler LidClosing;

        /// <summary>
        /// 锅盖关闭过程中
        /// </summary>
        /// <param name="timeout"></param>
        private RiceCookerResult OnLidClosing(int timeout)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                result.IsSuccess = true;

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                frmCurrentDataChart.ShowChart();

                List<short> currentRecords = new List<short>();

                do
                {
                    LidClosing?.Invoke(this, new EventArgs());

                    GetAllStateInfo();

                    frmCurrentDataChart.Title = "锅盖关闭电流曲线图";
                    frmCurrentDataChart.Data = lidCurrent;
                    currentRecords.Add(lidCurrent);

                    if (stopwatch.ElapsedMilliseconds > timeout)
                    {
                        result.IsSuccess = false;
                        result.CmdException = new Exception("执行锅盖关闭任务超时");
                        break;
                    }
                } while (LidState != LidStateMode.Stopped || !LidClosedSensor);

                frmCurrentDataChart.CloseChart();

                //记录锅盖合盖电流数据
                CurrentDataLog("关盖电流", string.Join(",", currentRecords));

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 锅盖开启后触发
        /// </summary>
        public event EventHandler LidOpened;


        /// <summary>
        /// 执行锅盖电机打开后
        /// </summary>
        public virtual void OnLidOpened()
        {
            LidOpened?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// 锅盖关闭后触发
        /// </summary>
        public event EventHandler LidClosed;

        /// <summary>
        /// 执行锅盖电机关闭后
        /// </summary>
        public virtual void OnLidClosed()
        {
            LidClosed?.Invoke(this, new EventArgs());
        }
        #endregion

        #region 称重


        [RegisterCommand("WeightAdjusting", "预期结果", "称重校准")]
        public RiceCookerResult WeightAdjusting(string expectation)
        {
            try
            {
                return CommonMethod<Message.Weigh>(weigh, weigh.Calibration(), 1, "称重校准");
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("FiveKilogramsAdjusting", "称重5Kg校准", "预期结果")]
        public RiceCookerResult FiveKilogramsAdjusting(string expectation)
        {
            return CommonMethod<Message.Weigh>(weigh, weigh.FiveKilograms(), 1, "称重5Kg校准");
        }

        [RegisterCommand("ZeroKilogramsAdjusting", "称重0Kg校准", "预期结果")]
        public RiceCookerResult ZeroKilogramsAdjusting(string expectation)
        {
            return CommonMethod<Message.Weigh>(weigh, weigh.ZeroKilograms(), 1, "称重0Kg校准");
        }

        /// <summary>
        /// 读取重量
        /// </summary>
        /// <param name="hi"></param>
        /// <param name="lo"></param>
        /// <returns></returns>
        [RegisterCommand("ReadWeight", "读取重量", "预期结果", "上限", "下限")]
        public RiceCookerResult ReadWeight(string expectation, int hi, int lo)
        {
            RiceCookerResult result = new RiceCookerResult();

            for (int i = 0; i < 3; i++)
            {
                serialPort.Send(weigh.ReadWeight());

                byte[] buffer = serialPort.Received();

                bool rst = weigh.CompareFunc1Code(buffer);

                if (rst)
                {

                    short weightRst = BitConverter.ToInt16(new byte[] { buffer[5], buffer[4] }, 0);

                    // Both limits are exclusive: with lo = 490 and hi = 510, a reading of 500
                    // passes but exactly 490 or 510 fails.
                    if ((lo < weightRst) && (weightRst < hi))
                    {
                        result.IsSuccess = true;
                    }
                    else
                    {
                        result.IsSuccess = false;
                    }


                    result.Data = weightRst.ToString();


                    break;
                }
            }

            return result;
        }

        [RegisterCommand("CheckSlice", "检测是否有锅铲", "预期结果","锅铲有无(0：有锅铲；1：无锅铲)", "失败重复检测次数")]
        public RiceCookerResult CheckSlice(string expectation, int state,int repeatNum)
        {
            RiceCookerResult result = new RiceCookerResult();

            for (int i = 0; i < repeatNum; i++)
            {
                GetAllStateInfo();

                if (state == 1)
                {
                    if (!IsHallAlarm)
                    {
                        CheckSliceFail("检测到产品已安装锅铲,请卸除锅铲后,重新检测!");
                    } 
                    else
                    {
                        result.IsSuccess = true;
                        result.Data = "01";
                        return result;
                    }
                }
                else if (state == 0)
                {
                    if (IsHallAlarm)
                    {
                        CheckSliceFail("检测到产品未安装锅铲,请安装锅铲后,重新检测!");
                    }
                    else
                    {
                        result.IsSuccess = true;
                        result.Data = "00";
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Recovery between attempts: sends a forward-stir command with factor 0, waits for the
        /// operator to acknowledge the prompt, sends factor 99, then blocks ten seconds before the
        /// next poll.
        /// </summary>
        private void CheckSliceFail(string tipInfo)
        {
            //锅铲正转
            StirCW("", 0);

            Prompt(tipInfo);

            StirCW("", 99);

            //等待 锅铲停止
            Thread.Sleep(10 * 1000);
        }

    #endregion

        #region 锅铲

        /// <summary>
        /// The int factor is narrowed to a byte before the range check, so e.g. 300 arrives as 44
        /// and is sent as 44.
        /// </summary>
        [RegisterCommand("StirCW", "锅铲正转", "预期结果", "转动因数")]
        public RiceCookerResult StirCW(string expectation, int dutyfactor)
        {
            try
            {
                RiceCookerResult result = Stir(motor.StirForward((byte)dutyfactor), (byte)dutyfactor, "锅铲正转");

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        [RegisterCommand("StirCCW", "锅铲反转", "预期结果", "转动因数")]
        public RiceCookerResult StirCCW(string expectation, int dutyfactor)
        {
            RiceCookerResult result = Stir(motor.StirInversion((byte)dutyfactor), (byte)dutyfactor, "锅铲反转");
            return result;
        }

        /// <summary>
        /// Factors in 0 to 99 go out through CommonMethod; factors above 99 return a failed result
        /// carrying an ArgumentOutOfRangeException without anything being sent.
        /// </summary>
        private RiceCookerResult Stir(byte[] sendDatas, byte dutyfactor, string methodName)
        {
            try
            {
                RiceCookerResult rst = new RiceCookerResult();

                if (dutyfactor < 0 || dutyfactor > 99)
                {
                    rst.IsSuccess = false;
                    rst.CmdException = new ArgumentOutOfRangeException("参数超出0-99范围!");
                }
                else
                {
                    rst = CommonMethod<Message.Motor>(motor, sendDatas, 1, methodName);
                }

                return rst;
            }
            catch (Exception)
            {
                throw;
            }

        }


        /// <summary>
        /// Samples the stir-motor current about every 100 ms plus one serial round trip for
        /// recordTime milliseconds, raising Stirring each pass; the loop body runs at least once,
        /// even when recordTime is 0, and the step always reports success with Data "Finish".
        /// </summary>
        [RegisterCommand("RecordCurrentData", "记录电流数据", "预期结果", "持续记录时间")]
        public RiceCookerResult RecordCurrentData(string expectation, int recordTime)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                result.IsSuccess = true;
                result.Data = "Finish";

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();

                frmCurrentDataChart.ShowChart();

                List<short> currentRecords = new List<short>();

                frmCurrentDataChart.Title = "电流曲线图";

                while (true)
                {
                    Stirring?.Invoke(this, new EventArgs());

                    Thread.Sleep(100);


                    GetAllStateInfo();

                    frmCurrentDataChart.Data = StirCurrent;
                    currentRecords.Add(StirCurrent);

                    if (stopwatch.ElapsedMilliseconds > recordTime)
                    {
                        break;
                    }
                }

                frmCurrentDataChart.CloseChart();

                //记录搅拌电机电流数据
                CurrentDataLog("搅拌电流", string.Join(",", currentRecords));

                return result;
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// 锅铲上升
        /// </summary>
        /// <returns></returns>
        [RegisterCommand("StirUp", "锅铲上升", "预期结果")]
        public RiceCookerResult StirUp(string expectation)
        {
            try
            {
                return CommonMethod<Message.Motor>(motor, motor.StirUp(), 1, "锅铲上升");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 锅铲下降
        /// </summary>
        /// <returns></returns>
        [RegisterCommand("StirDown", "锅铲下降", "预期结果")]
        public RiceCookerResult StirDown(string expectation)
        {
            try
            {
                return CommonMethod<Message.Motor>(motor, motor.StirDown(), 1, "锅铲下降");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 锅铲转动时
        /// </summary>
        public event EventHandler Stirring;

        #endregion

        #region 快热盖口


        [RegisterCommand("OpenFan", "开启风扇", "预期结果")]
        public RiceCookerResult OpenFan(string expectation)
        {
            try
            {
                return CommonMethod<Message.Heat>(heat, heat.OpenCoolFan(), 1, "开启风扇");
            }
            catch (Exception)
            {
                throw;
            }
        }


        [RegisterCommand("CloseFan", "关闭风扇", "预期结果")]
        public RiceCookerResult CloseFan(string expectation)
        {
            try
            {
                return CommonMethod<Message.Heat>(heat, heat.CloseCoolFan(), 1, "开启风扇");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// isValue 0 expects a pot (reply byte 4 equals 0) and isValue 1 expects none; a mismatch
        /// shows a prompt and polls again, while an invalid reply prompts once and ends the loop.
        /// </summary>
        [RegisterCommand("CheckLid", "检测是否有锅", "预期结果", "失败重复检测次数", "是否有锅：0，有锅；1，没有锅")]
        public RiceCookerResult CheckLid(string expectation, int repeatNum, int isValue)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                for (int i = 0; i < repeatNum; i++)
                {
                    serialPort.Send(heat.ReadFault());

                    byte[] buffer = serialPort.Received();

                    // Data holds the hex of the latest reply, so a failing run still reports what
                    // was last received.
                    result.Data = ByteArrayToHex(buffer);

                    if (!motor.CompareFunc1Code(buffer))
                    {
                        Prompt("执行检测是否有锅方法失败！");
                        break;
                    }

                    if (isValue == 0)
                    {
                        if (buffer[4] == isValue)
                        {
                            result.IsSuccess = true;
                            return result;
                        }
                        else
                        {
                            Prompt("未检测到锅，请放入锅后，重新测试！");
                        }
                    }
                    else if (isValue == 1)
                    {
                        if (buffer[4] == isValue)
                        {
                            result.IsSuccess = true;
                            return result;
                        }
                        else
                        {
                            Prompt("检测到有锅，请取出锅后，重新测试！");
                        }
                    }
                }
                // Reached when every attempt missed, the loop was cut short, or repeatNum is 0 or
                // less.
                result.IsSuccess = false;
                return result;

            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Polls once and compares the product-type byte against exclusive limits, e.g. lo 2 and hi
        /// 6 accept 3, 4 and 5.
        /// </summary>
        [RegisterCommand("CheckCookerPosition", "检测锅没有放到固定位置", "预期结果", "上限值", "下限值")]
        public RiceCookerResult CheckCookerPosition(string expectation, int hi, int lo)
        {
            RiceCookerResult result = new RiceCookerResult();

            try
            {
                GetAllStateInfo();

                if ((lo < ProductType) && (productType < hi))
                {
                    result.IsSuccess = true;

                }
                else
                {
                    result.IsSuccess = false;
                }

                result.Data = ProductType.ToString();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Polls once, logs the lift pulse count to the current-data file and then checks it
        /// against exclusive limits; the log is written whether or not the check passes.
        /// </summary>
        [RegisterCommand("CheckLidUpPulse", "检测锅抬起脉冲", "预期结果", "脉冲上限", "脉冲下限")]
        public RiceCookerResult CheckLidUpPulse(string expectation, int hi, int lo)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                GetAllStateInfo();

                CurrentDataLog("锅抬起脉冲", LidUpPulse.ToString());

                if ((lo < LidUpPulse) && (LidUpPulse < hi))
                {
                    result.IsSuccess = true;
                }
                else
                {
                    result.IsSuccess = false;
                }

                result.Data = LidUpPulse.ToString();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clamps the heat level into 0 to 11 before narrowing it to a byte, e.g. -3 becomes 0 and
        /// 15 becomes 11.
        /// </summary>
        [RegisterCommand("StartHeat", "开始加热", "预期结果", "加热量（加热范围：0-11)")]
        public RiceCookerResult StartHeat(string expectation, int iValue)
        {
            try
            {
                int val = iValue;
                if (iValue < 0)
                {
                    val = 0;
                }

                if (iValue > 11)
                {
                    val = 11;
                }

                return CommonMethod<Message.Heat>(heat, heat.Heating((byte)val), 1, "开始加热");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the temperature cached by the last sensor poll, since nothing here reads the port;
        /// the limits are exclusive.
        /// </summary>
        [RegisterCommand("CheckNTC1", "检测NTC1温度", "预期结果", "上限", "下限")]
        public RiceCookerResult CheckNTC1(string expectation, int hiLimit, int loLimit)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                result.IsSuccess = loLimit < NTC1 && NTC1 < hiLimit;

                result.Data = NTC1.ToString();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("CheckNTC2", "检测NTC2温度", "预期结果", "上限", "下限")]
        public RiceCookerResult CheckNTC2(string expectation, int hiLimit, int loLimit)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                result.IsSuccess = loLimit < NTC2 && NTC2 < hiLimit;

                result.Data = NTC2.ToString();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [RegisterCommand("CheckNTCRange", "检测NTC1与NTC2差值", "预期结果", "上限", "下限")]
        public RiceCookerResult CheckNTCRange(string expectation, int hiLimit, int loLimit)
        {
            try
            {
                RiceCookerResult result = new RiceCookerResult();

                // Absolute difference of the two cached readings, e.g. 60 and 52 give 8, which
                // passes for lo 0 and hi 10.
                int temp = Math.Abs(NTC1 - NTC2);

                result.IsSuccess = loLimit < temp && temp < hiLimit;

                result.Data = temp.ToString();

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// state 0 waits until the flue reads as installed and any other value waits until it reads
        /// as removed, re-polling sensors for up to timeout ms while the operator is prompted.
        /// </summary>
        [RegisterCommand("CheckFlue", "烟道检测", "预期结果", "检测时间","是否有无烟道（0：有烟道；1：无烟道）")]
        public RiceCookerResult CheckFlue(string expectation,int timeout,int state)
        {
            RiceCookerResult result = new RiceCookerResult();


            try
            {
                string tipInfo = string.Empty;
                if (state == 0)
                {
                    tipInfo = "请安装烟道！";

                    // Index 21 is the raw-reply position of the flue byte: GetAllStateInfo returns
                    // the whole reply, and its decoders skip a four-byte header, so payload offset
                    // 17 sits at 21.
                    result = GetStateMethod(timeout, 21, tipInfo, () =>
                    {
                        return IsFlue;
                    }, () =>
                    {
                        return GetAllStateInfo();
                    });
                }
                else
                {
                    tipInfo = "请拆除烟道！";

                    result = GetStateMethod(timeout, 21, tipInfo, () =>
                    {
                        return !IsFlue;
                    }, () =>
                    {
                        return GetAllStateInfo();
                    });
                }


                return result;
            }
            catch (Exception)
            {

                throw;
            }

        }

        #endregion

        #region 按钮

        [RegisterCommand("ButtonUp", "按钮释放检查", "预期结果", "检查时间")]
        public RiceCookerResult ButtonUp(string expectation, int timeout)
        {
            RiceCookerResult result;
            try
            {
                // Index 4 is the press byte in the switch reply, so the release check shows the
                // same byte as ButtonPress and succeeds once it is no longer 0x01.
                result = ButtonMethod(timeout, 4, "请将按钮释放！", () =>
                {
                    return !IsSpinButtonDown;
                });

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        [RegisterCommand("ButtonPositiveRotation", "旋转按钮顺时针旋转", "预期结果", "检查时间")]
        public RiceCookerResult ButtonPositiveRotation(string expectation, int timeout)
        {
            RiceCookerResult result;
            try
            {

                result = ButtonMethod(timeout, 5, "请将按钮顺时针旋转！", () =>
                {
                    return IsSpinButtonP;
                });

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        [RegisterCommand("ButtonNegativeRotation", "旋转按钮逆时针旋转", "预期结果", "检查时间")]
        public RiceCookerResult ButtonNegativeRotation(string expectation, int timeout)
        {
            RiceCookerResult result;
            try
            {
                result = ButtonMethod(timeout, 6, "请将按钮逆时针旋转！", () =>
                {
                    return IsSpinButtonN;
                });

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        [RegisterCommand("ButtonPress", "旋转按钮按压", "预期结果", "检查时间")]
        public RiceCookerResult ButtonPress(string expectation, int timeout)
        {
            RiceCookerResult result;
            try
            {
                result = ButtonMethod(timeout, 4, "请将按钮按压！", () =>
                {
                    return IsSpinButtonDown;
                });

            }
            catch (Exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Shows a progress window sized to timeout, then polls the switch status every 50 ms plus
        /// one serial round trip until the predicate holds or the time runs out; the finally block
        /// closes the window on every exit path, including exceptions.
        /// </summary>
        private RiceCookerResult ButtonMethod(int timeout,int stateBit, string tips, Func<bool> func)
        {
            FrmProcessInfo frmProcess = new FrmProcessInfo();
            try
            {
                frmProcess = FrmProcessInfoFactory(tips, timeout);

                List<byte> dataCaches = new List<byte>();

                RiceCookerResult result = new RiceCookerResult();

                Stopwatch stopwatch = new Stopwatch();

                stopwatch.Start();

                do
                {
                    // Progress is measured in elapsed milliseconds, matching TotalStep set to the
                    // timeout, so the bar fills as the deadline nears.
                    frmProcess.CurrentStep = (int)stopwatch.ElapsedMilliseconds;

                    dataCaches.Clear();

                    dataCaches.AddRange(GetSpinButtonStatus());

                    if (dataCaches.Count > 0)
                    {
                        // Data records the raw byte at stateBit as two hex digits, e.g. "01" for
                        // pressed, so a failed step still shows the last value seen.
                        result.Data = dataCaches[stateBit].ToString("X2");
                    }

                    Thread.Sleep(50);

                    // The predicate reads the flags that GetSpinButtonStatus just updated, so it
                    // must run after that call in each pass.
                    if (func.Invoke())
                    {
                        result.IsSuccess = true;

                        return result;
                    }

                } while (stopwatch.ElapsedMilliseconds < timeout);

                result.IsSuccess = false;

                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                frmProcess.CustomClose();
            }
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 得到状态的通用方法
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="stateBit"></param>
        /// <param name="tips"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        private RiceCookerResult GetStateMethod(int timeout, int stateBit, string tips, Func<bool> func,Func<byte[]> func1)
        {
            FrmProcessInfo frmProcess = new FrmProcessInfo();
            try
            {
                frmProcess = FrmProcessInfoFactory(tips, timeout);

                List<byte> dataCaches = new List<byte>();

                RiceCookerResult result = new RiceCookerResult();

                Stopwatch stopwatch = new Stopwatch();

                stopwatch.Start();

                do
                {
                    frmProcess.CurrentStep = (int)stopwatch.ElapsedMilliseconds;

                    dataCaches.Clear();

                    dataCaches.AddRange(func1.Invoke());

                    if (dataCaches.Count > 0)
                    {
                        result.Data = dataCaches[stateBit].ToString("X2");
                    }

                    Thread.Sleep(50);

                    if (func.Invoke())
                    {
                        result.IsSuccess = true;

                        return result;
                    }

                } while (stopwatch.ElapsedMilliseconds < timeout);

                result.IsSuccess = false;

                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                frmProcess.CustomClose();
            }
        }

        /// <summary>
        /// Blocks until the window handle exists so that the Tips and TotalStep setters do not run
        /// against a window that is not yet created.
        /// </summary>
        private FrmProcessInfo FrmProcessInfoFactory(string tips, int totalStep)
        {
            FrmProcessInfo frmProcess = new FrmProcessInfo();

            frmProcess.CustomShow();

            while (!frmProcess.IsHandleCreated)
            {
                Thread.Sleep(50);
            }

            frmProcess.Tips = tips;
            frmProcess.TotalStep = totalStep;

            return frmProcess;
        }
        #endregion

        #region 其他操作

        [RegisterCommand("BluetoothReset", "蓝牙复位", "预期结果")]
        public RiceCookerResult BluetoothReset(string expectation)
        {
            try
            {
                return CommonMethod<Message.Bluetooth>(bluetooth, bluetooth.Reset(), 1, "蓝牙复位");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Blocks the calling thread for the given number of milliseconds and always succeeds.
        /// </summary>
        [RegisterCommand("Delay", "等待", "等待时间")]
        public RiceCookerResult Delay(int time)
        {
            System.Threading.Thread.Sleep(time);

            return new RiceCookerResult() { IsSuccess = true ,Data=time.ToString() };
        }


        [RegisterCommand("PromptMessage", "提示信息", "预期结果", "提示内容")]
        public RiceCookerResult PromptMessage(string expectation, string message)
        {
            RiceCookerResult result = new RiceCookerResult() { Data = "Finish" };
            // Success depends only on the dialog returning OK; any other result leaves the success
            // flag unchanged.
            DialogResult dlgResult = MessageInfoBox.MessageInfoBox.Show("提示信息", message, MessageBoxButtons.OK);

            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                result.IsSuccess = true;
            }

            return result;
        }

        [RegisterCommand("ReadNFC", "读取NFC信息", "需要的内容","截取信息的起始位置","截取长度")]
        public RiceCookerResult ReadNFC(string content, int startPosition, int length)
        {
            RiceCookerResult result = new RiceCookerResult();

            byte[] nfcDatas = NFC.Read();

            string strNFCData = string.Empty;

            if (nfcDatas.Length >= (startPosition + length))
            {
                strNFCData = Encoding.ASCII.GetString(nfcDatas.Skip(startPosition).Take(length).ToArray());

                if (strNFCData.Equals(content))
                {
                    result.IsSuccess = true;
                }
            }

            // When the tag is too short the slice is skipped, so Data stays as the empty string.
            result.Data = strNFCData;

            return result;
        }

        #endregion

        #region 状态值
        /// <summary>
        /// 获取除按钮外的所有传感器状态
        /// </summary>
        private byte[] GetAllStateInfo()
        {
            List<byte> dataCaches = new List<byte>();

            for (int i = 0; i < 3; i++)
            {
                dataCaches.Clear();

                serialPort.Send(motor.ReadSensorData());

                byte[] buffer = serialPort.Received();

                if (motor.CompareFunc1Code(buffer))
                {
                    dataCaches.AddRange(buffer);

                    // Payload offsets used by the decoders start after this skip, so offset n
                    // corresponds to raw index n + 4.
                    byte[] datas = buffer.Skip(4).ToArray();

                    GetLidCurrent(datas);

                    GetStirCurrent(datas);

                    GetLidStatus(datas);

                    GetHallStatus(datas);

                    GetPulse(datas);

                    GetDirection(datas);

                    GetWeight(datas);

                    GetTemp(datas);

                    GetMicroswithStatus(datas);

                    GetProductType(datas);

                    GetFlueStatus(datas);

                    GetLidUpPulse(datas);

                    GetProductType(datas);

                    GetAD_Max(datas);

                    GetAD_Min(datas);

                    break;
                }
            }

            return dataCaches.ToArray();
        }


        /// <summary>
        /// 得到按钮状态
        /// </summary>
        /// <returns></returns>
        private byte[] GetSpinButtonStatus()
        {
            List<byte> dataCaches = new List<byte>();

            try
            {
                for (int i = 0; i < 3; i++)
                {
                    dataCaches.Clear();

                    serialPort.Send(motor.ReadSwitchStatus());

                    byte[] buffer = serialPort.Received();

                    dataCaches.AddRange(buffer);

                    if (motor.CompareFunc1Code(buffer))
                    {
                        isSpinButtonDown = buffer[4] == 0x01;
                        isSpinButtonP = buffer[5] == 0x01;
                        isSpinButtonN = buffer[6] == 0x01;
                        break;
                    }
                }

                return dataCaches.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Big-endian 16-bit value: BitConverter reads little-endian on common hosts, so the bytes
        /// are passed swapped, e.g. offsets 3 and 4 of 0x01 and 0x2C give 300.
        /// </summary>
        private void GetLidCurrent(byte[] datas)
        {
            lidCurrent = BitConverter.ToInt16(new byte[] { datas[4], datas[3] }, 0);
        }

        private void GetStirCurrent(byte[] datas)
        {
            stirCurrent = BitConverter.ToInt16(new byte[] { datas[6], datas[5] }, 0);
        }

        private void GetLidStatus(byte[] datas)
        {
            lidState = (LidStateMode)datas[7];
        }

        private void GetHallStatus(byte[] datas)
        {
            isHallAlarm = datas[8] == 0x01;
        }

        private void GetPulse(byte[] datas)
        {
            pulse = datas[9];
        }

        private void GetDirection(byte[] datas)
        {
            direction = datas[10];
        }

        private void GetWeight(byte[] datas)
        {
            weight = BitConverter.ToInt16(new byte[] { datas[12], datas[11] }, 0);
        }

        /// <summary>
        /// Each temperature is a single unsigned byte, so the stored values range from 0 to 255.
        /// </summary>
        private void GetTemp(byte[] datas)
        {
            ntc1 = datas[13];
            ntc2 = datas[14];
        }

        private void GetMicroswithStatus(byte[] datas)
        {
            microswitch = datas[15] == 0x01;
        }

        private void GetProductType(byte[] datas)
        {
            productType = datas[16];
        }
        private void GetFlueStatus(byte[] datas)
        {
            isFlue = datas[17] == 0x00;
        }

        private void GetLidUpPulse(byte[] datas)
        {
            // Same swapped-byte decoding as the current readers, with offset 18 as the high byte.
            lidUpPulse =BitConverter.ToInt16(new byte[] { datas[19], datas[18] }, 0);
        }

        private void GetAD_Max(byte[] datas)
        {
            ad_Max = BitConverter.ToInt16(new byte[] { datas[21], datas[20] }, 0);
        }

        private void GetAD_Min(byte[] datas)
        {
            ad_Min = BitConverter.ToInt16(new byte[] { datas[23], datas[22] }, 0);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// Shared send-and-verify: up to three send/receive rounds, stopping at the first reply
        /// whose function code t accepts; Data becomes the hex of that reply, and if no round
        /// succeeds the result is returned as constructed.
        /// </summary>
        private RiceCookerResult CommonMethod<T>(T t, byte[] sendDatas, int dataLength, string methodName) where T : Evvalix.Message.Base
        {
            RiceCookerResult result = new RiceCookerResult();

            for (int i = 0; i < 3; i++)
            {
                serialPort.Send(sendDatas);

                byte[] buffer = serialPort.Received();

                bool rst = t.CompareFunc1Code(buffer);
                if (rst)
                {
                    result.IsSuccess = rst;
                    result.Data = ByteArrayToHex(buffer);
                    break;
                }
            }

            return result;
        }


        /// <summary>
        /// 记录电流数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        private void CurrentDataLog(string name, string data)
        {
            // Appends one line "name,value1,value2,..." to a file named after ProductSN in the
            // configured current-data folder; blank data, such as an empty sample list, writes
            // nothing.
            if (!string.IsNullOrWhiteSpace(data))
            {
                string path = Path.Combine(Evvalix_MES.SystemConfig.CurrentDataPath, ProductSN + ".txt");
                TxtHelper txtHelper = new TxtHelper();
                txtHelper.Write(path, name + "," + data + "\r\n", FileMode.Append, Encoding.Default);
            }
        }


        /// <summary>
        /// byte数组转换为16进制字符
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        private string ByteArrayToHex(byte[] datas)
        {
            // Two uppercase hex digits per byte with no separator, e.g. {0x0A, 0xFF} becomes
            // "0AFF".
            return string.Join("", datas.Select(p => p.ToString("X2")));
        }

        private void Prompt(string message)
        {
            // Modal, so the test step blocks until the operator dismisses the box.
            MessageBox.Show(message,"提示框",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
        }
        #endregion
    }
}
