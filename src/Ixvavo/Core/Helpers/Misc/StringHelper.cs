using System;

namespace Ixvavo.Core.Helpers.Misc
{
    public class StringHelper
    {
        private const string CHARACTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static Random random = new Random();

        /// <summary>
        /// Upper-case letters and digits only, so the result is safe as a folder name.
        /// </summary>
        public static string generateRandomString(int length)
        {
            char[] result = new char[length];
            lock (random)
            {
                for (int i = 0; i < length; i++)
                {
                    result[i] = CHARACTERS[random.Next(CHARACTERS.Length)];
                }
            }
            return new string(result);
        }
    }
}
