/*
 * Holds the outcome of an operation as a success flag plus a list of exceptions. Static factories
 * build success and failure results, and a generic subclass also carries a result value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig.Utils;

namespace DentalConfig
{
    /// <summary>
    /// Outcome of an operation: success, or the errors that stopped it.
    /// </summary>
    public class OpResult
    {
        public bool Success { get; set; }
        public List<Exception> Errors { get; set; }

        /// <summary>
        /// A new instance starts with Success false and an empty error list; the error factories
        /// replace that list with one holding the given exception.
        /// </summary>
        public OpResult()
        {
            Errors = new List<Exception>();
        }

        public string GetErrorMessage()
        {
            if (Errors == null)
            {
                return "";
            }
            // ExceptionHelper expands each exception with its inner exceptions, and the texts are
            // joined one per line; a null list gives an empty string.
            return string.Join(Environment.NewLine, Errors.Select(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions));
        }

        public static OpResult FromSuccess()
        {
            return new OpResult { Success = true };
        }

        public static OpResult FromError(Exception e)
        {
            return new OpResult { Success = false, Errors = new List<Exception> { e } };
        }

        public static OpResult FromError(string message)
        {
            return FromError(new Exception(message));
        }

        public static OpResult<T> FromSuccess<T>(T result)
        {
            return new OpResult<T> { Success = true, Result = result };
        }

        public static OpResult<T> FromError<T>(Exception e)
        {
            return new OpResult<T> { Success = false, Errors = new List<Exception> { e } };
        }

        public static OpResult<T> FromError<T>(string message)
        {
            return FromError<T>(new Exception(message));
        }
    }

    public class OpResult<T> : OpResult
    {
        public T Result { get; set; }
    }
}
