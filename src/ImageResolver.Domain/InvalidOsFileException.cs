/*
 * Exception for an invalid OS file; the parameterless form supplies a default message.
 */
using System;

namespace ImageResolver.Domain;

public sealed class InvalidOsFileException : Exception
{
    public InvalidOsFileException() : this("Invalid OS file")
    {
    }

    public InvalidOsFileException(string message) : base(message)
    {
    }
}
