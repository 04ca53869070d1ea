/*
 * Signals a null or empty argument, passing only the parameter name to ArgumentNullException.
 */
using System;

namespace ScrumTable.Common
{
    public class ArgumentNullOrEmptyException : ArgumentNullException
    {
         public ArgumentNullOrEmptyException(string paramName) : base(paramName)
         { }
    }
}
