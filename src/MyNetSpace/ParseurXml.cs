/*
 * Holds a TrameType value and a linear search for one byte value in a byte array.
 */
using System;

namespace MyNetSpace
{
    public class ParseurXml
    {
       

        public int TrameType = 0;
                
        public ParseurXml()
           
        {
        }

        /// <summary>
        /// Returns the first index among a[0] to a[count-1] holding v, or -1; a={5,7,7}, count 3, v
        /// 7 gives 1.
        /// </summary>
        public int FindValueInArray(Byte[] a, int start , int count, byte v) {

            int pos = 0;
            if (0 < count)
            {
                do {
                    if (a[pos] == v)
                        return pos;
                    ++pos;
                    } while(pos < count);
            }
            return -1;
        }
        
    }
}
