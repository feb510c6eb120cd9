/*
 * Event data that carries one IP address string to handlers of RAPI events.
 */
namespace Intermec.Application.SmartSystems.SS_AS_Monitor
{
    using System;

    public class RAPIEventArgs : EventArgs
    {
        public string IPAddress;

        public RAPIEventArgs(string IPAddress)
        {
            // Stored without checks, so a null value passes through.
            this.IPAddress = IPAddress;
        }
    }
}
