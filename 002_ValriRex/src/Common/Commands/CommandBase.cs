/*
 * Command invocation kinds (property get or set, action, function) and event modes, each numbered
 * from zero by position.
 */
using System;
using Windows.ApplicationModel.AppService;

namespace ValriRex.Common.Commands
{
    public enum CommandInvokeType
    {
        GetProperty,
        SetProperty,
        Action,
        Function,
    }

    public enum EventCommandMode
    {
        Subscribe,
        Unsubscribe,
        Event,
    }

}
