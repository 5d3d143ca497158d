/*
 * An exception type with the usual constructor set: the parameterless and message-only forms chain
 * into the message-plus-inner constructor. The protected serialization constructor, together with
 * [Serializable], lets runtime serialization rebuild instances.
 */
using System;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
    [Serializable()]
    public class ApplicationNotRegisteredException : Exception
    {
        public ApplicationNotRegisteredException() : this(null, null) { }
        public ApplicationNotRegisteredException(string message) : this(message, null) { }

        public ApplicationNotRegisteredException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ApplicationNotRegisteredException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
