/*
 * Builds and checks the device's serial frames. A derived class's method sets the two function
 * codes and the payload, and CreateMessage writes header, codes, length, payload and checksum in
 * that order. The Compare methods check a reply against the codes and payload left by the last
 * builder call on the same instance, so build the request and check its reply with one object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evvalix.Message
{
    public class Base
    {
        protected byte Header { get; set; } = 0xF1;

        protected byte Func1 { get; set; }

        protected byte Func2 { get; set; }

        protected byte DataLength => (byte)Datas.Length;

        protected byte[] Datas { get; set; }

        /// <summary>
        /// Adds both codes, the length byte and every payload byte, then keeps only the low 8 bits
        /// through the byte cast. For ReadSensorData, 4 + 1 + 1 + 0 gives 6, so the frame is F1 04
        /// 01 01 00 06.
        /// </summary>
        protected byte CheckSum { get { return (byte)(Func1 + Func2 + DataLength + Datas.Sum(p => p)); } }

        protected byte[] CreateMessage()
        {
            var buffer = new List<byte>();

            buffer.Add(Header);
            buffer.Add(Func1);
            buffer.Add(Func2);
            buffer.Add(DataLength);

            buffer.AddRange(Datas);

            buffer.Add(CheckSum);

            return buffer.ToArray();
        }

        protected byte[] ConvertByteArray(string txt) => Encoding.ASCII.GetBytes(txt);

        /// <summary>
        /// 读取传感器的数据
        /// </summary>
        public byte[] ReadSensorData()
        {
            Func1 = 4;
            Func2 = 1;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadSwitchStatus()
        {
            Func1 = 4;
            Func2 = 2;
            Datas = new byte[1];

            return CreateMessage();
        }

        public bool Compare(byte[] datas, int count)
        {
            if (datas.Length < 4)
            {
                return false;
            }

            if (datas[0] == 0xF2 && Func1 == datas[1] && Func2 == datas[2] && count == datas[3])
            {
                return true;
            }

            return false;
        }

        public bool Compare(byte[] datas)
        {
            // A reply must start with 0xF2, repeat both codes and the request's length byte, and
            // have a byte after the payload. The byte at index length + 4 must equal the checksum
            // computed from this request's own fields.
            if (datas.Length > DataLength + 4 && datas[0] == 0xF2 && Func1 == datas[1] && Func2 == datas[2] && DataLength == datas[3])
            {
                if (datas.Skip(DataLength + 4).Take(1).First() == CheckSum)
                {
                    return true;
                }
            }

            return false;
        }

        public bool CompareFunc1Code(byte[] datas)
        {
            if (datas.Length != 0)
            {
                if (datas[0] == 0xF2)
                {
                    return true;
                }
            }

            return false;
        }


    }
}
