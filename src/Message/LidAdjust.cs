/*
 * Builds the function code 0x0A frame that carries one adjust byte from the caller.
 */
namespace Evvalix.Message
{
    public class LidAdjust : Base
    {
        public byte[] Adjust(byte bValue)
        {
            Func1 = 0x0A;
            Func2 = 0;
            Datas = new byte[1] { bValue };

            return CreateMessage();
        }
    }
}
