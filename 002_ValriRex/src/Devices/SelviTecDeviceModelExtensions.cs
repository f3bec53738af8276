/*
 * Turns a SelviTecDeviceModel value into display text by reading the DescriptionAttribute on its
 * enum member through reflection, and falls back to the member name when there is none.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ValriRex.Devices
{
    public static class SelviTecDeviceModelExtensions
    {
        public static string GetDisplayName(this Devices.SelviTecDeviceModel model)
        {
            string description = string.Empty;
            // GetField finds no field when the value is not a named member. The ?. then leaves the
            // attribute null, and the fallback ToString gives the numeric value.
            FieldInfo fieldInfo = model.GetType().GetField(model.ToString());
            var desrciptionAttribute = fieldInfo?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            if (desrciptionAttribute != null)
            {
                description = desrciptionAttribute.Description;
            }
            else
            {
                description = model.ToString();
            }

            return description;
        }

    }
}
