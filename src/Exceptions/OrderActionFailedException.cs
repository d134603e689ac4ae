/*
 * Lets order actions fail with the eSignal trading exception type, either with a message alone or
 * wrapping a lower-level cause.
 */
using InteractiveData.eSignalDesktop.Trading;
using System;

namespace Norbefen.ESignal.Plugin.Exceptions
{
    public class OrderActionFailedException : InteractiveData.eSignalDesktop.Trading.Exceptions.Exception
    {
        public OrderActionFailedException(string message) : base(message) { }

        public OrderActionFailedException(string message, System.Exception inner) : base(message, inner) { }


    }

}
