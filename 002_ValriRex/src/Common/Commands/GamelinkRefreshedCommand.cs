using ValriRex.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace ValriRex.Common.Commands
{
    public class GamelinkRefreshedCommand : Command
    {
        public List<PresetGamelinks> Gamelinks { get; set; }

        /// <summary>
        /// Refreshes the main form's game links and sends no response. The Gamelinks list is not
        /// read here.
        /// </summary>
        protected override Task<ValueSet> RunAsync()
        {
            MainForm.CurrentForm.UpdateGamelinks();
            return base.RunAsync();
        }
    }
}
