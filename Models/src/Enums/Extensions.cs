/*
 * Turns an enum value into a readable label, using its Description attribute where one is present.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Models.Enums
{
    public static class Extensions
    {
        public static string GetDisplayName(this Enum value)
        {
            // ToString gives a member name only for defined values; a combined or undefined value
            // finds no field and falls back to that text.
            var field = value.GetType().GetField(value.ToString());
            if (field == null)
            {
                return value.ToString();
            }

            // The first Description attribute wins, so OracleCategory.UFCMMA yields "UFC/MMA"
            // while an undecorated member yields its own name.
            return
            field
                            .GetCustomAttributes(false).Where(a => a is DescriptionAttribute)
                            .FirstOrDefault() is DescriptionAttribute attribute ? attribute.Description : value.ToString();
        }
    }
}
