/*
 * Builds the frames under function code 0x88, which is 136 in decimal, the same value ClearLog and
 * ReadLog write. They read and write the host's version, serial number, date, type, screen flag
 * and log. Write methods that take a string send its ASCII bytes as the payload, while reads send
 * one zero byte.
 */
namespace Evvalix.Message
{
    public class HostInfo : Base
    {
        /// <summary>
        /// 读取版本号
        /// </summary>
        public byte[] ReadVersion()
        {
            Func1 = 0x88;
            Func2 = 0;
            Datas = new byte[1];

            return CreateMessage();
        }

        /// <summary>
        /// 写SN
        /// </summary>
        public byte[] WriteSN(string sn)
        {
            Func1 = 0x88;
            Func2 = 1;
            // Encoding.ASCII turns each non-ASCII character into '?' and throws on null. An empty
            // string gives an empty payload and a length byte of 0.
            Datas = ConvertByteArray(sn);

            return CreateMessage();
        }

        /// <summary>
        /// 读SN
        /// </summary>
        public byte[] ReadSN()
        {
            Func1 = 0x88;
            Func2 = 2;
            Datas = new byte[1];

            return CreateMessage();
        }

        /// <summary>
        /// The date is sent as given, as ASCII bytes; no format is checked here.
        /// </summary>
        public byte[] WriteDate(string date)
        {
            Func1 = 0x88;
            Func2 = 3;
            Datas = ConvertByteArray(date);

            return CreateMessage();
        }

        public byte[] ReadDate()
        {
            Func1 = 0x88;
            Func2 = 4;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] WriteType(string type)
        {
            Func1 = 0x88;
            Func2 = 5;
            Datas = ConvertByteArray(type);

            return CreateMessage();
        }

        public byte[] ReadType()
        {
            Func1 = 0x88;
            Func2 = 6;
            Datas = new byte[1];

            return CreateMessage();
        }

        /// <summary>
        /// 写入是否有屏幕
        /// </summary>
        /// <returns></returns>
        public byte[] WriteScreenHaveOrNot(byte data = 0x0a)
        {
            Func1 = 0x88;
            Func2 = 7;
            Datas = new byte[] { data };

            return CreateMessage();
        }


        /// <summary>
        /// 清除记录
        /// </summary>
        public byte[] ClearLog()
        {
            Func1 = 136;
            Func2 = 9;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadLog()
        {
            Func1 = 136;
            Func2 = 10;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
