/*
 * Defines the exception for application-level failures, with the usual empty, message, and
 * message-plus-inner-exception constructors of ApplicationException.
 */
using System;

namespace JaldeBex.Application
{
    public class JaldeBexApplicationException : ApplicationException
    {
        public JaldeBexApplicationException()
        {

        }

        public JaldeBexApplicationException(String message)
            : base(message)
        {
        }

        public JaldeBexApplicationException(String message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
