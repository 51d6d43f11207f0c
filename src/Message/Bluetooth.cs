/*
 * Builds the reset frame: function code 0x08 with a single zero data byte.
 */
namespace Evvalix.Message {
    public class Bluetooth:Base {
        public byte[] Reset()
        {
            Func1 = 0x08;
            Func2 = 0;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
