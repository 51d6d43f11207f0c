/*
 * Builds the frames under function code 6: Func2 0 heats with a byte the caller gives, 1 drives
 * the cooling fan, 2 reads the version and 3 reads faults. The fan uses one code for both states,
 * with data byte 1 to open and 0 to close. Reads send a single zero byte.
 */
namespace Evvalix.Message
{
    public class Heat : Base
    {
        /// <summary>
        /// 加热
        /// </summary>
        /// <param name="bValue">加热参数</param>
        /// <returns></returns>
        public byte[] Heating(byte bValue)
        {
            Func1 = 6;
            Func2 = 0;
            Datas = new byte[1] { bValue };

            return CreateMessage();
        }

        public byte[] OpenCoolFan()
        {
            Func1 = 6;
            Func2 = 1;
            Datas = new byte[] { 0x01 };

            return CreateMessage();
        }

        public byte[] CloseCoolFan()
        {
            Func1 = 6;
            Func2 = 1;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadVersion()
        {
            Func1 = 6;
            Func2 = 2;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadFault()
        {
            Func1 = 6;
            Func2 = 3;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
