// Plain stand-in of the cooker under test, on the far end of the serial cable (a pty named as the first argument):
// its Bluetooth master module answers AT commands, its main board answers the binary frames of src/Message
// (request F1 func1 func2 length data checksum, reply F2 ... by the same checksum rule) from the board's state.
// Lines "name value" on standard input change that state while it runs (see README for the names).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

static class CookerSim
{
    static readonly Dictionary<string, int> values = new Dictionary<string, int>
    {
        ["weight"] = 5000, ["ntc1"] = 25, ["ntc2"] = 26, ["hall"] = 0, ["pot"] = 0, ["flue"] = 0, ["type"] = 2,
        ["lidup"] = 120, ["admax"] = 3000, ["admin"] = 1000, ["pulse"] = 0, ["direction"] = 0, ["microswitch"] = 1,
        ["press"] = 0, ["cw"] = 1, ["ccw"] = 1, ["lidcurrent"] = 250, ["lidtime"] = 1500,
    };
    static readonly Dictionary<byte, string> texts = new Dictionary<byte, string> { [0] = "V1.0.3", [2] = "", [4] = "", [6] = "" };
    static string code = "4D5E6F";
    static int lidState = 3, stirDuty;
    static readonly Stopwatch lidWatch = new Stopwatch();

    static void Main(string[] args)
    {
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                lock (values)
                {
                    if (words.Length == 2 && words[0] == "code") code = words[1];
                    else if (words.Length == 2 && words[0] == "version") texts[0] = words[1];
                    else if (words.Length == 2 && values.ContainsKey(words[0]) && int.TryParse(words[1], out var value)) values[words[0]] = value;
                    else Console.Error.WriteLine("unknown: " + line);
                }
            }
        }) { IsBackground = true }.Start();

        using (var port = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
        {
            var pending = new List<byte>();
            var buffer = new byte[4096];
            int count;
            while ((count = port.Read(buffer, 0, buffer.Length)) > 0)
            {
                pending.AddRange(buffer.Take(count));
                byte[] reply;
                lock (values)
                {
                    reply = Answer(pending);
                }
                if (reply != null)
                {
                    output.Write(reply, 0, reply.Length);
                    output.Flush();
                }
            }
        }
    }

    /// <summary>Answers the request that stands complete at the head of pending, and takes it off; null while none is complete.</summary>
    static byte[] Answer(List<byte> pending)
    {
        if (pending[0] != 0xF1)
        {
            var command = Encoding.ASCII.GetString(pending.ToArray()).Trim();
            pending.Clear();
            Console.Error.WriteLine("<< " + command);
            return Encoding.ASCII.GetBytes(Module(command) + "\r\n");
        }
        if (pending.Count < 4 || pending.Count < pending[3] + 5)
        {
            return null;
        }
        byte func1 = pending[1], func2 = pending[2];
        var data = pending.Skip(4).Take(pending[3]).ToArray();
        pending.RemoveRange(0, data.Length + 5);
        Console.Error.WriteLine($"<< {func1:X2} {func2:X2} {BitConverter.ToString(data)}");
        return Frame(func1, func2, Board(func1, func2, data));
    }

    static string Module(string command)
    {
        var devices = new[] { "EVX_1A2B3C", "Band:4", "EVX_" + code, "EVX_7A8B9C" };
        if (command == "AT+INQ")
        {
            return string.Concat(devices.Select((name, i) => $"{i}:{name}\r\n")) + "OK";
        }
        if (command.StartsWith("AT+CONN="))
        {
            return int.TryParse(command.Substring(8), out var index) && index >= 0 && index < devices.Length ? "+CONNECTED" : "+DISCONNECT";
        }
        return command.StartsWith("AT") ? "OK" : "ERROR";
    }

    static byte[] Board(byte func1, byte func2, byte[] data)
    {
        if (func1 == 0x01 && func2 == 0x01)
        {
            lidState = data[0] == 1 ? 1 : data[0] == 3 ? 2 : 3;
            lidWatch.Restart();
        }
        else if (func1 == 0x01 && (func2 == 0x02 || func2 == 0x03))
        {
            stirDuty = data[0];
        }
        else if (func1 == 0x04 && func2 == 0x01)
        {
            if (lidState != 3 && lidWatch.ElapsedMilliseconds >= values["lidtime"])
            {
                lidState = 3;
            }
            var lidCurrent = lidState == 3 ? 0 : values["lidcurrent"];
            return new byte[3].Concat(Word(lidCurrent)).Concat(Word(stirDuty * 10))
                .Concat(new[] { lidState, values["hall"], values["pulse"], values["direction"] }.Select(v => (byte)v))
                .Concat(Word(values["weight"]))
                .Concat(new[] { values["ntc1"], values["ntc2"], values["microswitch"], values["type"], values["flue"] }.Select(v => (byte)v))
                .Concat(Word(values["lidup"])).Concat(Word(values["admax"])).Concat(Word(values["admin"])).ToArray();
        }
        else if (func1 == 0x04 && func2 == 0x02)
        {
            return new[] { (byte)values["press"], (byte)values["cw"], (byte)values["ccw"] };
        }
        else if (func1 == 0x07 && func2 == 0x03)
        {
            return Word(values["weight"]);
        }
        else if (func1 == 0x06 && func2 == 0x03)
        {
            return new[] { (byte)values["pot"] };
        }
        else if (func1 == 0x88 && func2 <= 6)
        {
            if (func2 % 2 == 1)
            {
                texts[(byte)(func2 + 1)] = Encoding.ASCII.GetString(data);
                return data;
            }
            return Encoding.ASCII.GetBytes(texts[func2]);
        }
        return data;
    }

    static byte[] Word(int value)
    {
        return new[] { (byte)(value >> 8), (byte)value };
    }

    static byte[] Frame(byte func1, byte func2, byte[] data)
    {
        var frame = new List<byte> { 0xF2, func1, func2, (byte)data.Length };
        frame.AddRange(data);
        frame.Add((byte)frame.Skip(1).Sum(p => p));
        return frame.ToArray();
    }
}
