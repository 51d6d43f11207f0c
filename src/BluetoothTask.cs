/*
 * Drives a serial Bluetooth module with AT commands through one shared instance, as a set of
 * registered test commands. The commands are meant to run in order: SetBaud opens the port,
 * OpenBluetooth and SetMaster send simple commands, Scanning reads a barcode from a scanner
 * dialog, and SearchBluetooth stores the device lines that the module reports.
 * ConnectBluetoothClient then pairs those lines with the scanned barcode and retries the
 * connection. Each command returns a BluetoothTaskResult with IsSuccess and a Data string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cyai.ProjectTEK.CommandFrame;
using Communication;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace Evvalix
{
	public class BluetoothTask
    {
        /// <summary>
        /// 串口
        /// </summary>
        public SerialPortExtend serialPort = new SerialPortExtend();
        private static BluetoothTask _instance;
        private static object syncObj = new object();
        private BluetoothTask()
        {
        }
        /// <summary>
        /// Uses double-checked locking, so the lock is taken only while no instance exists yet, and
        /// the null test is repeated inside it.
        /// </summary>
        public static BluetoothTask CreateInstance()
        {
            if (_instance == null)
            {
                lock (syncObj)
                {
                    if (_instance == null)
                        _instance = new BluetoothTask();
                }
            }
            return _instance;
        }
        /// <summary>
        /// Set only by SearchBluetooth and read by ConnectBluetoothClient, so a search must run
        /// before any connect.
        /// </summary>
        private IEnumerable<string> bluetoothNames;

        /// <summary>
        /// 设置波特率
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <returns></returns>
        [RegisterCommand("SetBaud", "初始化蓝牙代理", new string[] { "预期结果", "串口名称","波特率",})]
        public BluetoothTaskResult SetBaud(string expectation, string portName,int baudRate)
        {
            try
            {
                BluetoothTaskResult result = new BluetoothTaskResult();
                // The port is closed first so it can be opened again with the new settings (8 data
                // bits, no parity, one stop bit). If it fails to open, the result keeps its
                // default values.
                serialPort.Close();
                serialPort.OpenPort(portName,baudRate, Parity.None, 8, StopBits.One);
                if (serialPort.IsOpen)
                {
                    result.IsSuccess = true;
                    result.Data = "Finsh";
                }
                return result;
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        /// <summary>
        /// 打开蓝牙
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <returns></returns>
        [RegisterCommand("OpenBluetooth", "打开蓝牙", new string[] { "预期结果" })]
        public BluetoothTaskResult OpenBluetooth(string expectation)
        {
            try
            {
                // A reply containing "OK" counts as success. Data holds the reply with CRLF pairs
                // removed.
                return SendBluetoothMessage("AT");
            }
            catch (Exception)
            {
                
                throw;
            }
        }
        /// <summary>
        /// 设定为主端
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <returns></returns>
        [RegisterCommand("SetMaster", "设定主站", new string[] { "预期结果" })]
        public BluetoothTaskResult SetMaster(string expectation)
        {
            try
            {
                return SendBluetoothMessage("AT+ROLE=1");
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 扫描产品屏幕上的二维码
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <returns></returns>
        [RegisterCommand("Scanning", "扫描蓝牙二维码", new string[] { "预期结果" })]
        public BluetoothTaskResult Scanning(string expectation)
        {
            try
            {
                BluetoothTaskResult result = new BluetoothTaskResult();
                FrmScanner frmScanner = FrmScanner.CreateInstance();
                frmScanner.Title = "请扫描产品屏幕上的二维码";
                frmScanner.Intercept = false;
                // A cancelled or closed dialog returns failure with the DialogResult name, for
                // example "Cancel", as Data.
                DialogResult dr = frmScanner.ShowDialog();
                if (dr != DialogResult.OK)
                {
                    result.IsSuccess = false;
                    result.Data = dr.ToString();
                    return result;
                }
                result.IsSuccess = true;
                result.Data = frmScanner.Barcode;
                return result;
            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// 搜索蓝牙
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <param name="delayTime">搜索等待时间</param>
        /// <returns></returns>
        [RegisterCommand("SearchBluetooth", "搜索蓝牙", new string[] { "预期结果", "搜索等待时间" })]
        public BluetoothTaskResult SearchBluetooth(string expectation, int delayTime)
        {
            try
            {
                BluetoothTaskResult result = new BluetoothTaskResult();
                // The reply to this command is read and discarded. Only the inquiry below decides
                // the result.
                SendBluetoothMessage("AT+SINQ");
                //标准AT协议参数
                byte[] data = Encoding.ASCII.GetBytes("AT+INQ" + "\r\n");
                serialPort.Send(data);
                // The whole wait happens before the single read, so devices that report after
                // delayTime milliseconds are missed.
                Thread.Sleep(delayTime);
                string str = Encoding.ASCII.GetString(serialPort.Received());
                var temp = str.Split('\r', '\n');
                // Keeps only the reply lines that contain a colon. ToList fixes the list once, so
                // the connect step enumerates stored lines and does not re-parse the reply.
                bluetoothNames = temp.Where(p => p.Contains(":")).ToList();
                if (bluetoothNames.Count() == 0)
                {
                    result.IsSuccess = false;
                    return result;
                }
                result.Data = "Finish";
                result.IsSuccess = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 链接蓝牙
        /// </summary>
        /// <param name="expectation">预期结果</param>
        /// <param name="repeatNum">重复连接次数</param>
        /// <param name="waitTime">连接等待时间</param>
        /// <returns></returns>
        [RegisterCommand("ConnectBluetoothClient", "连接蓝牙", new string[] { "预期结果", "重复连接次数","连接等待时间" })]
        public BluetoothTaskResult ConnectBluetoothClient(string expectation,int repeatNum, int waitTime)
        {
            try
            {
                BluetoothTaskResult result = new BluetoothTaskResult();
                //获取到标签上机器的名字
                FrmScanner frmScanner = FrmScanner.CreateInstance();
                // The barcode comes from the scanner form, which Scanning must have filled. A line
                // matches when the part after its single colon contains that barcode, and the part
                // before the colon is sent as the AT+CONN target.
                foreach (string temp in bluetoothNames)
                {
                    var arr = temp.Split(new char[] { ':' });
                    // Lines with more than one colon are skipped as well, so only "left:right"
                    // lines are tried.
                    if (arr.Length ==2)
                    {
                        if (arr[1].Contains(frmScanner.Barcode))
                        {
                            int count = 0;
                            bool isFinsh = false;
                            do
                            {
                                byte[] data = Encoding.ASCII.GetBytes("AT+CONN=" + arr[0] + "\r\n");
                                serialPort.Send(data);
                                Thread.Sleep(waitTime);
                                string str1 = Encoding.ASCII.GetString(serialPort.Received());
                                //如果没有收到模块回复则为有异常
                                if (string.IsNullOrWhiteSpace(str1))
                                {
                                    result.IsSuccess = false;
                                    result.Data = "无响应";
                                    return result;
                                }
                                string[] replyLines = str1.Split(new char[] { '\r', '\n' });
                                // An attempt counts as connected when no reply line contains
                                // "+DISCONNECT".
                                isFinsh = replyLines.Where(p => p.Contains("+DISCONNECT")).Count() == 0 ? true : false;
                                // The limit is checked before the loop ends, even after a good
                                // reply. With repeatNum 2, attempts at count 0, 1 and 2 can
                                // succeed, and a fourth attempt returns failure whatever it
                                // receives.
                                if (count > repeatNum)
                                {
                                    result.IsSuccess = false;
                                    result.Data = "重复连接失败！";
                                    return result;
                                }
                                count++;
                            } while (!isFinsh);
                            result.IsSuccess = true;
                            result.Data = arr[1];
                            return result;
                        }
                    }
                    else
                    {
                        // Only a line with a name and barcode match returns early. Otherwise the
                        // loop falls through to the failure result below.
                        result.IsSuccess = false;
                        continue;
                    }
                }
                result.IsSuccess = false;
                return result;
            }
            catch (Exception)
            {

                throw;
            }
        }
        private BluetoothTaskResult SendBluetoothMessage(string message)
        {
            try
            {
                BluetoothTaskResult result = new BluetoothTaskResult();
                // The command string is sent as given, without an added CRLF, unlike the byte
                // sends in SearchBluetooth and ConnectBluetoothClient.
                serialPort.Send(message);
                string str = Encoding.ASCII.GetString(serialPort.Received());
                if (str.Contains("OK"))
                {
                    result.IsSuccess = true;
                }
                else
                {
                    result.IsSuccess = false;
                }
                result.Data = str.Replace("\r\n", string.Empty);
                return result;
            }
            catch (Exception)
            {
                
                throw;
            }
        }
    }

    /// <summary>
    /// Adds no members of its own. IsSuccess and Data come from TaskResult, and the type gives the
    /// registered Bluetooth commands their own result type.
    /// </summary>
    public class BluetoothTaskResult : TaskResult
    {}
}
