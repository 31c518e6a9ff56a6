/*
 * Defines two exception types, each adding only a constructor that hands a message and inner
 * exception to Exception.
 */
namespace Jalsalix.Container.Inj.Triad
{
    using System;

    public class ResolveProductInstallationPathException : Exception
    {
        /// <summary>
        /// Declaring this constructor removes the implicit parameterless one, so every construction
        /// must pass both arguments.
        /// </summary>
        public ResolveProductInstallationPathException(string message, Exception innerException)
        : base(message, innerException)
        {
        }
    }

    public class AddFileToLibraryException : Exception
    {
        public AddFileToLibraryException(string message, Exception innerException)
        : base(message, innerException)
        {
        }
    }
}
