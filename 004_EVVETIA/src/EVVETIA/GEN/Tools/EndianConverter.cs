/*
 * Reverses a byte array in place by swapping pairs from both ends toward the middle and returns
 * the same array. In an odd-length array the middle byte stays put.
 */
namespace EVVETIA.GEN.Tools
{
    public class EndianConverter
    {
        //// Methods
        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            int highCtr = inArray.Length - 1;

            for (int ctr = 0; ctr < inArray.Length / 2; ctr++)
            {
                temp = inArray[ctr]; //swap the outer pair
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = temp;

                highCtr--; //advance the inner pair
            }
            return inArray;

        }
    }
}
