/*
 * Builds the function code 3 network frames: Func2 1 and 2 read the version and activation data, 3
 * and 4 send the SSID and password as ASCII, and 5 to 7 connect, clear and read the SSID. Connect,
 * Clear and ReadSSID send one zero data byte whatever string is passed, so their frames are fixed.
 */
namespace Evvalix.Message
{
    public class Wifi : Base
    {
        public byte[] ReadVersion()
        {
            Func1 = 0x3;
            Func2 = 0x1;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadActivationInfo()
        {
            Func1 = 0x3;
            Func2 = 0x2;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] SetSSID(string ssid)
        {
            Func1 = 0x3;
            Func2 = 0x3;
            // An SSID longer than 255 bytes keeps all its bytes, but its length byte wraps, as in
            // Base.
            Datas = ConvertByteArray(ssid);

            return CreateMessage();
        }

        public byte[] SetPassword(string password)
        {
            Func1 = 0x3;
            Func2 = 0x4;
            Datas = ConvertByteArray(password);

            return CreateMessage();
        }

        public byte[] Connect(string password)
        {
            Func1 = 0x3;
            Func2 = 0x5;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] Clear(string password)
        {
            Func1 = 0x3;
            Func2 = 0x6;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] ReadSSID(string password)
        {
            Func1 = 0x3;
            Func2 = 0x7;
            Datas = new byte[1];

            return CreateMessage();
        }


    }
}
