// Plain stand-in of the EC8001 IO card and the fixture behind it (cylinders, lamps, buttons, doors, light curtain,
// encoder, displacement sensor). The cylinders follow their valves; the operator's hands are lines on standard input,
// or Operate(line): "DI <address> <0|1>" sets an input, "PULSE <count>" the encoder, "AI <value>" the analog input.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Cyai.AutomationWork.Base.LCT.EC8001
{
    public static class EC8001
    {
        public class IOUnitInfo
        {
            public int Address { get; set; }
            public bool State { get; set; }
        }

        public class IOUnitInfoEventArgs : EventArgs
        {
            public List<IOUnitInfo> ChangedIOs { get; set; }
        }

        public static event EventHandler<Exception> ReturnValueException;
        public static event EventHandler<IOUnitInfoEventArgs> InputStatusChanged;

        private const int Count = 32;
        private static readonly bool[] inputs = new bool[Count];
        private static readonly bool[] outputs = new bool[Count];
        private static bool isOpen, scanDI, operatorStarted;
        private static long pulse;
        private static short analog = 19632;

        static EC8001()
        {
            // At rest: E-stop released, light curtain clear, cylinders on their origins, the lid down, doors closed.
            foreach (var address in new[] { 2, 6, 8, 10, 12, 14, 16, 19, 20, 21 })
            {
                inputs[address] = true;
            }
        }

        public static void Open()
        {
            isOpen = true;
            if (!operatorStarted)
            {
                operatorStarted = true;
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        try
                        {
                            Operate(line);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine(line + ": " + ex.Message);
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        public static void Close()
        {
            isOpen = false;
        }

        public static void Operate(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3 && words[0] == "DI")
            {
                inputs[int.Parse(words[1])] = words[2] == "1";
            }
            else if (words.Length == 2 && words[0] == "PULSE")
            {
                pulse = long.Parse(words[1]);
            }
            else if (words.Length == 2 && words[0] == "AI")
            {
                analog = short.Parse(words[1]);
            }
        }

        public static void StartScanDIAsync(int card, int start, int intervalMs)
        {
            scanDI = true;
            var last = new bool[Count];
            new Thread(() =>
            {
                while (scanDI)
                {
                    // one interval before each scan, so that a handler subscribed just after the start sees the inputs at rest
                    Thread.Sleep(intervalMs);
                    var changed = new List<IOUnitInfo>();
                    for (int i = 0; i < Count; i++)
                    {
                        if (inputs[i] != last[i])
                        {
                            last[i] = inputs[i];
                            changed.Add(new IOUnitInfo { Address = i, State = last[i] });
                        }
                    }
                    if (changed.Count > 0)
                    {
                        Call(() => { InputStatusChanged?.Invoke(null, new IOUnitInfoEventArgs { ChangedIOs = changed }); return true; });
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void StartScanDOAsync(int card, int start, int intervalMs)
        {
        }

        public static void StopScanDI()
        {
            scanDI = false;
        }

        public static void StopScanDO()
        {
        }

        public static bool GetDI(int address)
        {
            return Call(() => inputs[address]);
        }

        public static bool GetDO(int address)
        {
            return Call(() => outputs[address]);
        }

        public static void SetDO(int card, int bit, bool value)
        {
            Call(() =>
            {
                outputs[bit - 1] = value;
                Follow(8, 9, 8, 9);
                Follow(10, 11, 10, 11);
                Follow(10, 11, 12, 13);
                Follow(-1, 13, 14, 15);
                Follow(-1, 15, 16, 17);
                return true;
            });
        }

        public static long GetPulse(int card, int axis)
        {
            return Call(() => pulse);
        }

        public static void ClearPulse(int card, int axis)
        {
            Call(() => pulse = 0);
        }

        public static short GetAI(int card, int channel)
        {
            return Call(() => analog);
        }

        /// <summary>A cylinder goes to its origin while its back valve is on (or, with one valve, while that is off), and to its moved point while its valve is on.</summary>
        private static void Follow(int backValve, int valve, int originSensor, int movedSensor)
        {
            if (outputs[valve] || (backValve < 0 ? !outputs[valve] : outputs[backValve]))
            {
                inputs[originSensor] = !outputs[valve];
                inputs[movedSensor] = outputs[valve];
            }
        }

        private static T Call<T>(Func<T> action)
        {
            try
            {
                if (!isOpen)
                {
                    throw new InvalidOperationException("EC8001未打开");
                }
                return action();
            }
            catch (Exception ex)
            {
                ReturnValueException?.Invoke(typeof(EC8001), ex);
                return default(T);
            }
        }
    }
}
