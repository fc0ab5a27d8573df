/*
 * Declares the five events a communication object raises: one for an outgoing packet, and one each
 * for updated health parameters, ECG and pulse data, status and errors.
 */
using System;

namespace CalriNia
{
    public interface INautilusCom
    {
        event EventHandler<SendPacketEventArgs> SendPacket;
        event EventHandler<HealthParamsUpdatedEventArgs> HealthParamsUpdated;
        event EventHandler<EcgPulseUpdatedEventArgs> EcgPulseUpdated;
        event EventHandler<StatusUpdatedEventArgs> StatusUpdated;
        event EventHandler<ErrorUpdatedEventArgs> ErrorUpdated;
    }
}
