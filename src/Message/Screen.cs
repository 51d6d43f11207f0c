/*
 * Builds the function code 2 display test frames, each with one zero data byte: Func2 0 turns
 * everything off, 1 shows red, 2 blue, 3 green and 4 Chinese text. Because the payload is fixed,
 * each checksum is 2 + Func2 + 1, for example 5 for Blue.
 */
namespace Evvalix.Message
{
    public class Screen:Base
    {
        public byte[] AllClose()
        {
            Func1 = 0x02;
            Func2 = 0;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] Red()
        {
            Func1 = 0x02;
            Func2 = 0x1;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] Blue()
        {
            Func1 = 0x02;
            Func2 = 0x02;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] Green()
        {
            Func1 = 0x02;
            Func2 = 0x3;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ShowChinese()
        {
            Func1 = 0x02;
            Func2 = 0x4;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
