/*
 * Pairs a preset's ID with a list of key-value gamelinks; the constructor starts with an empty
 * list, so the list is not null after construction.
 */
using System;
using System.Collections.Generic;

using ValriRex.Common;

namespace ValriRex.Model
{
    public class PresetGamelinks
    {
        public Guid PresetID { get; set; }
        public List<Common.KeyValue> Gamelinks { get; set; }
        public PresetGamelinks()
        {
            Gamelinks = new List<Common.KeyValue>();
        }
    }
}
