/*
 * Builds the function code 7 scale frames, each with a single zero data byte: Func2 0 starts
 * calibration, 1 and 2 are the zero and five-kilogram points, and 3 reads the weight. ReadWeight's
 * frame is F1 07 03 01 00 0B.
 */
namespace Evvalix.Message
{
    public class Weigh : Base
    {
        public byte[] Calibration()
        {
            Func1 = 0x7;
            Func2 = 0;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ZeroKilograms()
        {
            Func1 = 0x7;
            Func2 = 0x1;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] FiveKilograms()
        {
            Func1 = 0x7;
            Func2 = 0x2;
            Datas = new byte[1];

            return CreateMessage();
        }

        /// <summary>
        /// 读取重量
        /// </summary>
        public byte[] ReadWeight()
        {
            Func1 = 0x7;
            Func2 = 0x3;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
