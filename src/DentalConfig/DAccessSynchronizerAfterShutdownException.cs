/*
 * Marker exception with only a parameterless constructor, carrying no message or inner exception.
 */
using System;

namespace DentalConfig
{

    public class DAccessSynchronizerAfterShutdownException : Exception {

        public DAccessSynchronizerAfterShutdownException() : base() { }

    }
}
