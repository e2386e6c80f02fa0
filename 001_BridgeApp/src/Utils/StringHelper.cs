/*
 * Turns any string into one usable as a file name. Each character from a fixed list of forbidden
 * ones is replaced with a space, and spaces at both ends are trimmed.
 */
using BridgeApp.Model;
using System;


namespace BridgeApp.Utils
{
    class StringHelper
    {
        static char[] illegalCharList = { '<', '>', ':', '/', '\\','|','?', '*', '\'', '[', ']', '+', '"' };

        public static string LegalFileName(string filename)
        {
            string legalFilename = "";
            bool illegalChar = false;

            for(int i = 0; i < filename.Length;i++)
            {
                illegalChar = false;
                for(int j = 0; j < illegalCharList.Length;j++)
                {
                    if(filename[i] == illegalCharList[j])
                    {
                        illegalChar = true;
                        break;
                    }
                }

                // Tracing "a/b?": the slash and the question mark become spaces, giving "a b ",
                // which the trim turns into "a b". A name made only of forbidden characters ends
                // up empty.
                legalFilename += illegalChar ? ' ' : filename[i];
                
            }

            //Remove leading and trailing whitespace for file name
            return legalFilename.Trim();
        }
    }
}
