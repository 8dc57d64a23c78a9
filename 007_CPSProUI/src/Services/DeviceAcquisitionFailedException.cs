/*
 * Declares two exception types that only pass a message to Exception, so callers can catch each
 * failure kind separately.
 */
namespace CPSProUI.Services
{
   using System;

   public class DeviceAcquisitionFailedException : Exception
   {
      public DeviceAcquisitionFailedException(string message) : base(message)
      {
      }
   }

   public class SourceNotFoundException : Exception
   {
       public SourceNotFoundException(string message) : base(message)
       {
       }
   }
}
