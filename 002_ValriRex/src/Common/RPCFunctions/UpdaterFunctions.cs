/*
 * Holds an updater query whose version lookup always completes with null, so callers must treat
 * null as having no version.
 */
using Newtonsoft.Json;
using ValriRex.Analytics;
using ValriRex.Devices;
using System;
using System.Threading.Tasks;
using ValriRex.VideoCaptureForms;

namespace ValriRex.Common.RPCFunctions
{
    public class UpdaterFunctions
    {
        public static async Task<Version> GetQuadcastSMediaVersionAsync()
        {
            return null;
        }
    }
}
