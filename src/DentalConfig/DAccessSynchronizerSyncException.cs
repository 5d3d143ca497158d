/*
 * Plain exception type with the three usual constructors, so synchronization failures can be
 * caught apart from other exceptions.
 */
using System;

namespace DentalConfig
{

    public class DAccessSynchronizerSyncException : Exception {

        public DAccessSynchronizerSyncException() : base() { }

        public DAccessSynchronizerSyncException(string str) : base(str) { }

        public DAccessSynchronizerSyncException(string str, Exception exc) : base(str, exc) { }

    }
}
