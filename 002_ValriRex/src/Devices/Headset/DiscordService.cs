/*
 * Builds a device list for a local Discord client's RPC endpoint and posts it with the
 * SET_CERTIFIED_DEVICES command, reporting the headset's audio endpoints as certified.
 * SendCertifiedDeviceNotificationAsync turns the given MMDevice list into AudioDevice entries and
 * splits them by data flow. It renders each entry as a hand-built JSON object, then tries loopback
 * ports one by one until a POST goes through. Shared state is limited to the single lazily created
 * instance and the field that records which port answered. A reply with a body also raises a
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;

namespace ValriRex.Devices.Headset
{
    public class DiscordService
    {
        /// <summary>
        /// Created on the first read of Service. The constructor is private, so that getter is the
        /// only way to obtain an instance.
        /// </summary>
        private static DiscordService _service;
        /// <summary>
        /// Port of the endpoint that accepted the POST, or 0 if none has. The method clears it on
        /// entry, so each call scans the whole range again.
        /// </summary>
        private int _connnected_port = 0;

        private DiscordService() { }
        public static DiscordService Service
        {
            get
            {
                if (_service == null)
                {
                    _service = new DiscordService();
                }
                return _service;
            }
        }

        /// <summary>
        /// The devices list must not be null. Names come from each MMDevice, and modelName replaces
        /// any name that is empty or too long.
        /// </summary>
        public async void SendCertifiedDeviceNotificationAsync(string modelName, string productUrl, List<MMDevice> devices)
        {

            // Ports 6463 through 6473 inclusive are tried in ascending order, eleven candidates in
            // all.
            int from = 6463;
            int to = 6473;
            _connnected_port = 0;
            List<AudioDevice> input_devices = new List<AudioDevice>();
            List<AudioDevice> output_devices = new List<AudioDevice>();
            foreach (var mmDevice in devices)
            {
                AudioDevice device = new AudioDevice
                {
                    Type = 0,
                    Name = mmDevice.Name,
                    Id = mmDevice.Id,
                };
                // A name longer than 25 characters, say 30, is replaced entirely by modelName
                // rather than shortened. A null or empty name is replaced the same way.
                if (string.IsNullOrEmpty(device.Name) || device.Name.Length > 25)
                {
                    device.Name = modelName;
                }
                // Render-flow devices go into input_devices and are emitted with type
                // "audiooutput". Every other flow goes into output_devices and becomes
                // "audioinput".
                if (mmDevice.DataFlow == AudioDeviceDataFlow.Render)
                {
                    input_devices.Add(device);
                }
                else
                {
                    output_devices.Add(device);
                }
            }

            string json = null;
            StringBuilder sb = new StringBuilder();
            //先处理input_devices音频设备列表
            if (input_devices.Count > 0)
            {
                foreach (var mmDevice in input_devices)
                {
                    if (sb.Length > 0)
                    {
                        // Both loops share one builder, so a separator goes before every entry
                        // except the very first. This keeps the array free of a trailing comma.
                        sb.Append($",\r\n");
                    }
                    string related = "\"" + mmDevice.Id + "\"";
                    if (output_devices.Count > 0)
                    {
                        // Each render entry lists its own Id plus the Id of the first device of
                        // the other flow. For example, two render devices and one capture device
                        // give two entries that both point at that capture device.
                        related += ", \"" + output_devices[0].Id + "\"";
                    }
                    // Doubled braces are literal braces in the interpolated string. The model name
                    // here is the device's own name, or modelName if that name was replaced.
                    json = $"\r\n{{\r\n        \"type\": \"audiooutput\",\r\n                        \"id\": \"{mmDevice.Id}\",\r\n                        \"vendor\": {{\r\n          \"name\": \"SelviTec\",\r\n                          \"url\": \"https://www.gaming-gear.example/\"\r\n        }},\r\n        \"model\": {{\r\n          \"name\": \"{mmDevice.Name}\",\r\n          \"url\": \"{productUrl}\"\r\n        }},\r\n        \"related\": [{related}],\r\n        \"echo_cancellation\": false,\r\n        \"noise_suppression\": false,\r\n        \"automatic_gain_control\": true,\r\n        \"hardware_mute\": false\r\n      }}";
                    sb.Append(json);
                }
            }
            //再处理ouput_devices音频设备列表
            foreach (var mmDevice in output_devices)
            {
                if (sb.Length > 0)
                {
                    sb.Append($",\r\n");
                }
                string related = "\"" + mmDevice.Id + "\"";
                // Unlike the render entries, these always use modelName as the model name and list
                // only their own Id as related.
                json = $"\r\n{{\r\n        \"type\": \"audioinput\",\r\n                        \"id\": \"{mmDevice.Id}\",\r\n                        \"vendor\": {{\r\n          \"name\": \"SelviTec\",\r\n                          \"url\": \"https://www.gaming-gear.example/\"\r\n        }},\r\n        \"model\": {{\r\n          \"name\": \"{modelName}\",\r\n          \"url\": \"{productUrl}\"\r\n        }},\r\n        \"related\": [{related}],\r\n        \"echo_cancellation\": false,\r\n        \"noise_suppression\": false,\r\n        \"automatic_gain_control\": true,\r\n        \"hardware_mute\": false\r\n      }}";
                sb.Append(json);
            }

            if (_connnected_port > 0)
            {
                from = _connnected_port;
                to = _connnected_port;
            }
            var client = new HttpClient();
            for (int i = from; i <= to; i++)
            {
                var url = new Uri($"http://127.0.0.1:{i}/rpc?v=1&client_id=YOUR_DISCORD_CLIENT_ID");
                var id = Guid.NewGuid().ToString();
                // Each request carries a fresh GUID as its nonce, and the joined entries are
                // wrapped in the devices array under args.
                var content = new StringContent($"{{\r\n  \"nonce\": \"{id}\",\r\n  \"cmd\": \"SET_CERTIFIED_DEVICES\",\r\n  \"args\": {{\r\n                    \"devices\": [\r\n                      {sb.ToString()}\r\n    ]\r\n  }}\r\n}}");
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                var postMessage = new HttpRequestMessage();
                postMessage.RequestUri = url;
                postMessage.Content = content;
                postMessage.Method = HttpMethod.Post;
                try
                {

                    // PostAsync throws on transport failures such as a refused connection, but not
                    // on error status codes. Any HTTP response from a port therefore counts as a
                    // hit here.
                    var response = await client.PostAsync(url, content);
                    Logger.WriteLine(modelName + " is verified by discord!");
                    // Only the first answering port is kept, and because the loop breaks right
                    // after, it is also the last port tried.
                    if (_connnected_port == 0)
                    {
                        _connnected_port = i;
                    }
                    var content2 = await response.Content.ReadAsStringAsync();
                    // The notification pops only when the reply body is non-empty.
                    if (!string.IsNullOrEmpty(content2))
                    {
                        NotificationCenter.PopMessage(modelName, "Optimized for Discord");
                    }
                }
                catch (Exception)
                {
                }


                // The empty catch swallows a failure on a port and leaves the field at 0, so the
                // loop moves on to the next port. Once a port answers, scanning stops.
                if (_connnected_port > 0)
                {
                    break;
                }
            }

        }

        /// <summary>
        /// Type is set to 0 for every device built here. The data flow is carried by which list the
        /// object is in, not by this field.
        /// </summary>
        public class AudioDevice
        {
            public int Type { get; set; }
            public string Id { get; set; }
            public string Name { get; set; }
        }
    }
}
