/*
 * Builds the frames under function code 1. Func2 1 drives the lid, with data 0 to stop, 1 to open
 * and 3 to close. Func2 2 and 3 stir forward and in reverse with a duty byte from the caller, and
 * Func2 4 covers the remaining motions. StirUp and the three feeder methods produce the same bytes
 * (Func2 4, data 0), so a reply cannot tell them apart.
 */
namespace Evvalix.Message
{
    public class Motor : Base
    {
        public byte[] Stop()
        {
            Func1 = 0x1;
            Func2 = 0x01;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] OpenLid()
        {
            Func1 = 0x1;
            Func2 = 0x01;
            Datas = new byte[] { 0x1 };

            return CreateMessage();
        }

        public byte[] CloseLid()
        {
            Func1 = 0x1;
            Func2 = 0x01;
            Datas = new byte[] { 0x3 };

            return CreateMessage();
        }

        /// <summary>
        /// The duty byte goes out unchanged, anywhere from 0 to 255; no range is enforced here.
        /// </summary>
        public byte[] StirForward(byte dutyfactor)
        {
            Func1 = 0x1;
            Func2 = 0x02;
            Datas = new byte[] { dutyfactor };

            return CreateMessage();
        }

        public byte[] StirInversion(byte dutyfactor)
        {
            Func1 = 0x1;
            Func2 = 0x03;
            Datas = new byte[] { dutyfactor };

            return CreateMessage();
        }

        public byte[] StirUp()
        {
            Func1 = 0x1;
            Func2 = 0x04;
            Datas = new byte[] { 0 };

            return CreateMessage();
        }

        public byte[] StirDown()
        {
            Func1 = 0x1;
            Func2 = 0x04;
            Datas = new byte[] { 0x1 };

            return CreateMessage();
        }

        public byte[] FeederReset()
        {
            Func1 = 0x1;
            Func2 = 0x04;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] FeederForwardOneGrid()
        {
            Func1 = 0x1;
            Func2 = 0x04;
            Datas = new byte[1];

            return CreateMessage();
        }

        public byte[] FeederInversionOneGrid()
        {
            Func1 = 0x1;
            Func2 = 0x04;
            Datas = new byte[1];

            return CreateMessage();
        }
    }
}
