/*
 * Raised by RestWebService for transport failures. The wrapping constructor keeps only the cause's
 * message.
 */
using System;

namespace BrilaVan.Utils
{
    public class NotConnectedException : Exception
    {
        public NotConnectedException()
        {
        }

        public NotConnectedException(Exception e) : base(e.Message)
        {

        }
    }
}
