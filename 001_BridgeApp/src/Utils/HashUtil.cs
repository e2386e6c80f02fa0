/*
 * Hashes a string by multiplying the running total by 131 and adding each character's code; empty
 * gives 0, and "ab" gives 12805.
 */
using System.Linq;

namespace BridgeApp.Utils
{
    public class HashUtil{

        public static long Hash(string str)
        {
            long hash = 0;

            for(int i=0; i<str.Length; i++)
            {
                hash = 131 * hash + str.ToCharArray().ElementAt(i);
            }

            return hash;
        }

    }
}
