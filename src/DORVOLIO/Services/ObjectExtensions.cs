/*
 * Extension helpers on object: a numeric test by parsing ToString() as double, a tolerant int
 * conversion, and JSON serialization with Newtonsoft.
 */
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;

namespace DORVOLIO.Services
{
    public static class ObjectExtensions
    {
        public static bool IsNum(this object t)
        {
            double n;
            return t != null && double.TryParse(t.ToString(), out n);
        }

        /// <summary>
        /// Null or non-numeric input gives 0. A string "3.7" throws in Convert.ToInt32, is caught,
        /// and falls through to (int)3.7 = 3, while a boxed double 3.7 converts directly and rounds
        /// to 4.
        /// </summary>
        public static int ToInt(this object obj)
        {
            if (obj == null) return 0;

            try
            {
                if (obj.IsNum())
                {
                    return Convert.ToInt32(obj);
                }
            }
            catch (Exception )
            {
            }

            {
                if (obj.IsNum()) return (int)Convert.ToDouble(obj);
            }
            return 0;
        }

        public static string ObjectToJson(this object obj) => JsonConvert.SerializeObject(obj);

    }
}
