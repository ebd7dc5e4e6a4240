/*
 * Small extension helpers for value conversion: sex codes to gender names, swaps between DBNull
 * and null, trimmed strings, nullable defaults, enum names and the innermost exception.
 */
using System;
using CORE.DataObjects;
using Enum = System.Enum;

namespace Norneno.SyncSide
{
    public static class Extensions
    {
        public static string ConvertSLSexToGender(this string sex) //Convert SLS Gender Code toCore Gender Code
        {
            // Matching ignores case. Any other code is returned unchanged, with its original case,
            // and a null argument throws.
            switch (sex.ToLower())
            {
                case "gaweca":
                    return "Male";
                case "weca":
                    return "Female";
                case "f":
                    return "Female";
                case "m":
                    return "Male";
                case "u":
                    return "Unknown";
                case "":
                    return "";
            }

            return sex;
        }

        public static object DbNullToNull(this object obj)
        {
            switch (obj)
            {
                case DBNull _: return null;
            }

            return obj;
        }

        public static string ToStringFromObject(this object obj)
        {
            if (obj == null)
                return "";

            string result = obj.ToString().Trim();

            // The text of an empty JSON array counts as empty: "  [] " trims to "[]" and yields
            // "".
            return result == "[]" ? "" : result;
        }

        public static object NullToDbNull(this object obj)
        {
            return obj ?? DBNull.Value;
        }

        public static bool IsDbNull(this object obj)
        {
            return obj is DBNull;
        }

        public static T DefaultIfNull<T>(this T? obj, T defaultValue = default(T)) where T : struct
        {
            // Example: a null int? with default 5 gives 5; without a default it gives 0.
            return obj ?? defaultValue;
        }

        public static string EnumToString(this Enum obj)
        {
            return Enum.GetName(obj.GetType(), obj);
        }

        public static Exception GetInnerException(this Exception ex)
        {
            Exception e = ex;
            // Follows the chain to the deepest inner exception, and returns ex itself when it has
            // none.
            while (e.InnerException != null)
                e = e.InnerException;

            return e;
        }
    }
}
