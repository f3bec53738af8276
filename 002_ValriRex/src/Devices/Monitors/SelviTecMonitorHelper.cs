/*
 * Lists the monitor identifiers the program supports and builds monitor objects for them.
 * SUPPORT_DEVICES maps each identifier to the class to create, and CreateHXMonitorInstance creates
 * that class by reflection from a PhysicalMonitorInfo.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common.Monitors.Models;

namespace ValriRex.Devices.Monitors
{
    public class SelviTecMonitorHelper
    {
        /// <summary>
        /// Six keys, all mapped to HXArmada. The constants are compile-time values inlined here, so
        /// declaring them below the dictionary still gives the right keys. A duplicate key would
        /// make the type's static initialization fail.
        /// </summary>
        public static IReadOnlyDictionary<string, Type> SUPPORT_DEVICES = new Dictionary<string, Type>()
        {
            { HX_ARMADA_25_DISPLAY, typeof(HXArmada) },
            { HX_ARMADA_25_HDMI1, typeof(HXArmada) },
            { HX_ARMADA_25_HDMI2, typeof(HXArmada) },
            {
                HX_ARMADA_27_DISPLAY, typeof(HXArmada)
            },

            {
                HX_ARMADA_27_HDMI1, typeof(HXArmada)
            },

            {
                HX_ARMADA_27_HDMI2, typeof(HXArmada)
            }
        };


        public const string HX_ARMADA_25_DISPLAY = "HPN380C";

        public const string HX_ARMADA_25_HDMI1 = "HPN380E";

        public const string HX_ARMADA_25_HDMI2 = "HPN380F";
        
        public const string HX_ARMADA_27_DISPLAY = "HPN3810";
        public const string HX_ARMADA_27_HDMI1 = "HPN3811";
        public const string HX_ARMADA_27_HDMI2 = "HPN3812";

        /// <summary>
        /// classType needs a public constructor that takes a PhysicalMonitorInfo, otherwise
        /// Activator throws MissingMethodException. The result must derive from SelviTecMonitorBase,
        /// or the cast throws.
        /// </summary>
        public static SelviTecMonitorBase CreateHXMonitorInstance(Type classType, PhysicalMonitorInfo physicalMonitorInfo)
        {
            return  (SelviTecMonitorBase) Activator.CreateInstance(classType, physicalMonitorInfo);
        }
    }
}
