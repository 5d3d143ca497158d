/*
 * Flattens an exception tree, depth first, into one message per line.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The messages of the exception and its inner exceptions, outermost first, one per line.
        /// </summary>
        public static string GetExceptionMessageIncludingInnerExceptions(Exception e)
        {
            List<string> lines = new List<string>();
            Collect(e, lines);
            return string.Join(Environment.NewLine, lines);
        }

        private static void Collect(Exception e, List<string> lines)
        {
            // Null ends the recursion, so a null top-level exception yields an empty string.
            if (e == null)
            {
                return;
            }
            lines.Add(e.Message);
            AggregateException ae = e as AggregateException;
            if (ae != null)
            {
                // For an AggregateException only InnerExceptions is walked, because its
                // InnerException is the first element and would repeat. For example, A holding X
                // (with inner Y) and Z gives A, X, Y, Z.
                foreach (Exception inner in ae.InnerExceptions)
                {
                    Collect(inner, lines);
                }
            }
            else
            {
                Collect(e.InnerException, lines);
            }
        }
    }
}
