/*
 * Declares an exception predicate delegate and a failure-reporting contract.
 */
using System;

using UEHandling.Model;

namespace UEHandling
{
    public delegate bool ExceptionHandler(Exception e);

    public interface IFailHandler
    {
        void Fail(string title, string message, string supportEmail, Exception e, object customerInfo);
    }
}
