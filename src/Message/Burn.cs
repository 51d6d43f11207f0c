/*
 * Builds the frames under function code 0xAA: Func2 0 selects a burn mode and Func2 1 carries a
 * raw data block.
 */
namespace Evvalix.Message
{
    public class Burn : Base
    {
        public enum BurnMode
        {
            Test,
            Burn,
            Normal,
            TheRecipe,
            Voice,
            App,

            NewApp
        }

        public byte[] SetBurnMode(BurnMode burnMode)
        {
            Func1 = 0xaa;
            Func2 = 0x00;
            // The enum's position becomes the data byte, so Test sends 0 and NewApp sends 6.
            Datas = new byte[1]
            {
                (byte)burnMode
            };

            return CreateMessage();
        }

        public byte[] BurnData(byte[] data)
        {
            Func1 = 0xaa;
            Func2 = 0x01;
            Datas = data;

            return CreateMessage();
        }
    }
}
