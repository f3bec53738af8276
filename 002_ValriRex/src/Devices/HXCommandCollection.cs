/*
 * Groups commands of one type into a single command. Execute runs them in insertion order on the
 * same device, then invokes the collection's own Handler with itself as sender and null arguments.
 */
using System;
using System.Collections.Generic;

namespace ValriRex.Devices
{
    public sealed class HXCommandCollection<T> : HXCommandBase where T : HXCommandBase
    {
        public List<T> Commands { get; private set; }

        public HXCommandCollection() : base()
        {
            Commands = new List<T>();
        }

        public override void Execute(SelviTecDevice device)
        {
            if (Commands.Count > 0)
            {
                foreach (var command in Commands)
                {
                    // An exception from any command stops the loop, so the later commands and the
                    // Handler do not run.
                    try
                    {
                        command.Execute(device);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            if (Handler != null)
            {
                Handler.Invoke(this, null);
            }
        }

        public void AddCommand(T cmd)
        {
            Commands.Add(cmd);
        }
    }
}
