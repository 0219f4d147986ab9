/*
 * Exception raised when the USB device cannot be opened or claimed, or cannot be reopened yet.
 */
using System;

namespace WeltaRel
{
    public class UsbOpenException : Exception
    {
        public UsbOpenException() { }
    }
}
